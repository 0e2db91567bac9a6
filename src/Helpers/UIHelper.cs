/*
 * Decides whether a dictation counts as newly arrived. Only a Secretary, for a dictation in the
 * Finished or Pre_EditingSigning state, gets a cache lookup: WebDriveUtility builds the cache item
 * from the dictation path and view, and the repository's stored newly-arrived value is returned.
 * Any other role or state returns false without touching the cache.
 */
using SpExec.WebDrive.Client.Interfaces;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Core;
using DictController = Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Shared;
using SpExec.WebDrive.LocalCache.Repositories;
using SpExec.WebDrive.LocalCache.Interfaces;

namespace SpExec.WebDrive.Client.Helpers
{
    public class UIHelper
    {
        public bool IsNewlyArrived(string dictationPath, IWebDriveViewBase webDriveViewBase, DictController.enDictationState dictationState, enWorklistUserRoleEnum userRole)
        {
            Trace.LogEnter(nameof(UIHelper), nameof(IsNewlyArrived), "{0}",dictationPath);
            if (dictationState == DictController.enDictationState.Finished || dictationState == DictController.enDictationState.Pre_EditingSigning)
            {
                if (userRole == enWorklistUserRoleEnum.Secretary)
                {
                    return ObjectFactory.GetInstance<ILocalCacheRepository, LocalCacheRepository>().GetCacheItemNewlyArrivedValue(ObjectFactory.GetInstance<WebDriveUtility>(true)
                                .ConstructDictationCacheItem(dictationPath, webDriveViewBase));
                }
            }
            return false;
        }
    }
}
