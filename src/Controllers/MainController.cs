using System;
using System.IO;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpExec.WebDrive.Client.Exceptions;
using SpExec.WebDrive.Client.Helpers;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.Properties;
using SpExec.WebDrive.Client.WebDriveServer;
using SpExec.WebDrive.LocalCache.Interfaces;
using SpExec.WebDrive.LocalCache.Model;
using SpExec.WebDrive.LocalCache.Repositories;

namespace SpExec.WebDrive.Client.Controllers
{
    /// <summary>
    /// Logs on to the SpeechExec List server and uploads the dictations changed by the editing
    /// operations.
    /// </summary>
    public class MainController
    {
        #region Public methods

        /// <summary>
        /// Logs on to the server for the view's subscription. When the server cannot be reached the
        /// program goes offline, the error goes to the view unless errors are ignored, and null is
        /// returned.
        /// </summary>
        public virtual UserSettingsContext TryGoOnline(IWebDriveViewBase webDriveViewBase, ErrorHandlingType errorHandlingType, bool showProgress)
        {
            Trace.LogEnter(nameof(MainController), nameof(TryGoOnline), "{0}", errorHandlingType);

            ConnectionManager connectionManager = ObjectFactory.GetInstance<ConnectionManager>();
            try
            {
                if (showProgress)
                {
                    webDriveViewBase.UpdateProgressText(Resources.CheckingUserCredentials);
                }
                UserSettingsContext userSettings = connectionManager.GetWebDriveService().LogOn(webDriveViewBase.SubscriptionId);
                connectionManager.IsOffline = false;
                return userSettings;
            }
            catch (Exception ex)
            {
                Trace.LogError("Logging on to the SpeechExec List server failed.", ex);
                connectionManager.IsOffline = true;
                if (errorHandlingType != ErrorHandlingType.DoNotShowErrorsAndIgnoreConnectionErrors)
                {
                    webDriveViewBase.HandleExceptions(ex);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the dictation's files with their hashes, under the dictation id that the cache
        /// holds, or a new one for a dictation the cache does not hold.
        /// </summary>
        public virtual CacheItemInfoWithHash[] CreateCacheItemsOfDictation(DictationProperty dictationProperty, IWebDriveViewBase webDriveViewBase)
        {
            Trace.LogEnter(nameof(MainController), nameof(CreateCacheItemsOfDictation), "{0}", dictationProperty.FilePath);

            CacheItemInfoWithoutId dictationCacheItem = ObjectFactory.GetInstance<WebDriveUtility>().ConstructDictationCacheItem(dictationProperty.FilePath, webDriveViewBase);
            CacheItemChangeInfo[] cachedItems = ObjectFactory.GetInstance<ILocalCacheRepository, LocalCacheRepository>().GetCacheItemsOfDictation(dictationCacheItem);
            Guid dictationId = cachedItems.Length > 0 ? cachedItems[0].CacheItemInfoWithHash.DictationId : Guid.NewGuid();
            string dictationName = Path.GetFileNameWithoutExtension(dictationProperty.FilePath);
            LocalCacheHelper localCacheHelper = ObjectFactory.GetInstance<LocalCacheHelper>();

            return ObjectFactory.GetInstance<IOOperation>().GetFiles(Path.GetDirectoryName(dictationProperty.FilePath), "*")
                .Where(filePath => string.Equals(Path.GetFileNameWithoutExtension(filePath), dictationName, StringComparison.OrdinalIgnoreCase))
                .Select(filePath => new CacheItemInfoWithHash(dictationId, Path.GetFileName(filePath), dictationCacheItem.Hierarchy,
                    dictationCacheItem.WebfolderId, dictationCacheItem.SubscriptionId, localCacheHelper.ComputeFileHash(filePath)))
                .ToArray();
        }

        /// <summary>
        /// Records the dictation's changes in the local cache and uploads them. A failed upload
        /// comes out as SynchronizeFromClientException with the cause as InnerException, unless
        /// ignoreUploadFailure is set: the changes then stay pending in the cache.
        /// </summary>
        public virtual void UploadModifiedXML(CacheItemInfoWithHash[] cacheItemInfos, IWebDriveViewBase webDriveViewBase, bool ignoreUploadFailure = false)
        {
            Trace.LogEnter(nameof(MainController), nameof(UploadModifiedXML));

            LocalCacheHelper localCacheHelper = ObjectFactory.GetInstance<LocalCacheHelper>();
            Guid dictationId = cacheItemInfos.GetDictationId();
            localCacheHelper.UpdateDictationInLocalCache(dictationId, cacheItemInfos);
            CacheItemChangeInfo[] dictationCacheItems = localCacheHelper.GetCacheItemsOfDictation(dictationId);
            try
            {
                Guid webfolderId = localCacheHelper.GetWebfolderIdForDictation(dictationCacheItems);
                CacheItemInfoWithHash[] relevantCacheItems = dictationCacheItems.Where(c => c.Operation.HasValue).Select(c => c.CacheItemInfoWithHash).ToArray();

                localCacheHelper.SetBeginUploadStartedOfDictation(relevantCacheItems);
                if (ObjectFactory.GetInstance<FileTransferController>().UploadDictation(dictationId, webfolderId,
                    ObjectFactory.GetInstance<WebDriveUtility>().GetLocalPathForWebfolderId(webDriveViewBase.SubscriptionId, webfolderId),
                    dictationCacheItems, webDriveViewBase, ignoreUploadFailure))
                {
                    localCacheHelper.FinalizeCachedOperations(relevantCacheItems);
                }
            }
            catch (Exception ex)
            {
                throw new SynchronizeFromClientException(dictationCacheItems, ex);
            }
        }

        #endregion
    }
}
