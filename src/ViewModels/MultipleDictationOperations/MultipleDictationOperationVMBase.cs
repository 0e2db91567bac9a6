/*
 * Base for view models that act on several dictations at once. It keeps the view passed in and
 * offers one step: connecting to WebDrive only when at least one path is a WebDrive path, with
 * failures reported through that view.
 */
using Zentevik.GALNENIA.SpeechExec.Common.Helpers;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.Properties;
using SpExec.WebDrive.Client.WebDriveServer;
using System;

namespace SpExec.WebDrive.Client.ViewModels.MultipleDictationOperations
{
    public class MultipleDictationOperationVMBase
    {
        protected IWebDriveViewBase _webDriveViewBase;

        public MultipleDictationOperationVMBase(IWebDriveViewBase webDriveViewBase)
        {
            LogHelper.LogEnter();

            _webDriveViewBase = webDriveViewBase;
        }

        /// <summary>
        /// Returns true when no connection is needed or the connect attempt finishes. It returns
        /// false only when an exception was handled, or when
        /// DoNotShowErrorsAndIgnoreConnectionErrors is used and TryGoOnline returned null settings.
        /// </summary>
        public virtual bool TryLoginToWebDriveIfNeeded(string[] dictationFilePaths, ErrorHandlingType errorHandlingType = ErrorHandlingType.ShowOnlyConnectionErrors)
        {
            LogHelper.LogEnter();

            try
            {
                if (!ObjectFactory.GetInstance<WebDriveUtility>().IsAnyWebDrivePath(dictationFilePaths))
                    return true; //no need, all dictations are local-only

                // Background synchronization is interrupted and awaited before going online, so it
                // does not overlap this connect.
                _webDriveViewBase.InterruptBackgroundSynchronizationAndWaitForExitIfRunning();
                _webDriveViewBase.UpdateProgressText(Resources.ConnectingToWebDrive);
                UserSettingsContext userSettings = ObjectFactory.GetInstance<MainController>().TryGoOnline(_webDriveViewBase, errorHandlingType,true);

                if ((errorHandlingType == ErrorHandlingType.DoNotShowErrorsAndIgnoreConnectionErrors) && (userSettings == null))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                _webDriveViewBase.HandleExceptions(ex);
                return false;
            }
        }
    }
}
