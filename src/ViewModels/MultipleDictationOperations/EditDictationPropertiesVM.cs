/*
 * Runs a batch edit of dictation properties in three calls on one instance.
 * CollectWebDrivenDictationsNotInUploadQueue fills a work list, CheckOut marks each listed
 * dictation in progress or treats it as locked or read-only, and CheckIn restores the original
 * states that CheckOut saved. The work list and the saved-state map are shared state, so the calls
 * must come in that order. Progress and exceptions go to the injected view, and the connection
 * state chooses between local-cache updates and XML uploads.
 */
using Zentevik.GALNENIA.SpeechExec.Common.Helpers;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;
using Zentevik.GALNENIA.SpeechExec.Internal;
using Zentevik.GALNENIA.SpeechExec.Shared.Utility;
using Zentevik.GALNENIA.SpeechExec.Trace;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Exceptions;
using SpExec.WebDrive.Client.Helpers;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.Properties;
using SpExec.WebDrive.Client.WebDriveServer;
using SpExec.WebDrive.LocalCache.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using static SpExec.WebDrive.Client.ViewModels.SingleDictationOperations.CheckOutDictationVM;

namespace SpExec.WebDrive.Client.ViewModels.MultipleDictationOperations
{
    public class EditDictationPropertiesVM
    {
        #region Properties

        public IEditDictationPropertiesView EditDictationPropertiesView { get; set; }
        
        /// <summary>
        /// Set true for every dictation CheckOut visits and set false when one is made read-only,
        /// so afterwards it reflects only the last dictation. With an empty work list it keeps its
        /// previous value.
        /// </summary>
        public bool BypassLockedFlag { get; private set; }

        /// <summary>
        /// Size of the work list, which is 0 after a collect call that met a non-WebDrive path
        /// because the list is cleared then.
        /// </summary>
        public int NumberOfWebDrivenDictationsNotInUploadQueue
        {
            get { return _webDrivenDictations?.Count ?? 0; }
        }

        /// <summary>
        /// Paths whose upload-queue state was Deleted. It is assigned only when a collect call
        /// succeeds, so after a false result it keeps the earlier array, which is null at first.
        /// </summary>
        public string[] WebDriveDictationInUploadQueueAndOnlyExistsLocally { get; private set; }

        #endregion

        #region Fields

        /// <summary>
        /// Work list for CheckOut: WebDrive paths that are not in the upload queue, filled only by
        /// the collect call.
        /// </summary>
        List<string> _webDrivenDictations;
        /// <summary>
        /// Maps each dictation that CheckOut put in progress to its state before that change, and
        /// CheckIn passes that state back to restore it.
        /// </summary>
        Dictionary<string, enDictationState> _inprogressDictations;

        #endregion

        public EditDictationPropertiesVM(IEditDictationPropertiesView editDictationPropertiesView)
        {
            LogHelper.LogEnter();

            _webDrivenDictations = new List<string>();
            _inprogressDictations = new Dictionary<string, enDictationState>();
            this.EditDictationPropertiesView = editDictationPropertiesView;
        }

        /// <summary>
        /// Returns true only when every path is a WebDrive path and no exception occurs; a null
        /// array fails in the foreach and returns false. Example: A not queued, B Deleted and C in
        /// another queue state give the work list [A], the local-only array [B], and true.
        /// </summary>
        public bool CollectWebDrivenDictationsNotInUploadQueue(string[] dictationFilePaths)
        {
            LogHelper.LogEnter();

            try
            {
                _webDrivenDictations.Clear();
                var webDriveDictationInUploadQueueAndOnlyExistsLocally = new List<string>();

                bool foundNonWebDrivenDictations = false;
                var webDriveUtility = ObjectFactory.GetInstance<WebDriveUtility>();
                var localCacheHelper = ObjectFactory.GetInstance<LocalCacheHelper>();
                foreach (var path in dictationFilePaths)
                {
                    if (!webDriveUtility.IsWebDrivePath(path))
                    {
                        foundNonWebDrivenDictations = true;
                        break;
                    }

                    // A path in any other upload-queue state ends up in neither list.
                    var cacheItemState = localCacheHelper.GetCacheItemStateInUploadQueue(path, EditDictationPropertiesView);
                    if (cacheItemState == CacheItemStateInUploadQueue.Deleted)
                        webDriveDictationInUploadQueueAndOnlyExistsLocally.Add(path);

                    if (cacheItemState == CacheItemStateInUploadQueue.NotInUploadQueue)
                        _webDrivenDictations.Add(path);
                }

                // Clearing drops the paths added before the break, while the local-only array
                // keeps its old value.
                if (foundNonWebDrivenDictations)
                {
                    _webDrivenDictations.Clear();
                    return false;
                }
                else
                    WebDriveDictationInUploadQueueAndOnlyExistsLocally = webDriveDictationInUploadQueueAndOnlyExistsLocally.ToArray();
            }
            catch (Exception ex)
            {
                EditDictationPropertiesView.HandleExceptions(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when at least one dictation was recorded as in progress or found read-only.
        /// It returns false otherwise, or when an exception escapes the loop. A dictation skipped
        /// with an error dialog counts for neither.
        /// </summary>
        public bool CheckOut(bool isSimplePlayer)
        {
            LogHelper.LogEnter();

            bool anyDictationIsReadOnly = false;
            try
            {
                // Only this call's checkouts are kept, so CheckIn cannot restore states left from
                // an earlier run.
                this._inprogressDictations.Clear();
                this.EditDictationPropertiesView.UpdateProgressText(Resources.ConnectingToWebDrive);
                MainController mainController = ObjectFactory.GetInstance<MainController>();
                // The result is ignored, because each dictation below picks its branch from
                // ConnectionManager.IsOffline.
                mainController.TryGoOnline(this.EditDictationPropertiesView, ErrorHandlingType.ShowOnlyConnectionErrors, true);
                List<string> lockedDictations = new List<string>();

                foreach (string webDriveDictationFilePath in this._webDrivenDictations)
                {
                    // Copied because simple-player mode may replace the path with the one that
                    // ObtainMissingDictationFiles returns.
                    string dictationFilePath = webDriveDictationFilePath;
                    this.EditDictationPropertiesView.UpdateProgressText(string.Format(Resources.PreparingDictationToEdit, Path.GetFileName(dictationFilePath)));
                    BypassLockedFlag = true;

                    CacheItemInfoWithHash[] cacheItemInfos = null;
                    var webDriveUtility = ObjectFactory.GetInstance<WebDriveUtility>();

                    if (ObjectFactory.GetInstance<ConnectionManager>(false).IsOffline)
                    {
                        var localCacheHelper = ObjectFactory.GetInstance<LocalCacheHelper>();
                        var dictationProperty = this.EditDictationPropertiesView.GetDictationPropertyObjectWithoutCaching(dictationFilePath);
                        enDictationState dictationState = dictationProperty.State;
                        if (webDriveUtility.IsInprogressState(dictationState))
                        {
                            anyDictationIsReadOnly = true;
                            lockedDictations.Add(dictationFilePath);
                        }
                        else 
                        {
                            cacheItemInfos = mainController.CreateCacheItemsOfDictation(dictationProperty, this.EditDictationPropertiesView);

                            // The first cache items serve only this newness test. After
                            // SetStateToInProgress they are built again so the local cache stores
                            // the new state, and the old state is saved for CheckIn.
                            if (localCacheHelper.IsNewlyCreatedDictation(cacheItemInfos))
                            {
                                webDriveUtility.SetStateToInProgress(dictationProperty);
                                cacheItemInfos = mainController.CreateCacheItemsOfDictation(dictationProperty, this.EditDictationPropertiesView);
                                localCacheHelper.UpdateDictationInLocalCache(cacheItemInfos.GetDictationId(), cacheItemInfos);
                                this._inprogressDictations.Add(dictationFilePath, dictationState);
                            }
                            else if (isSimplePlayer)
                            {
                                // Without a properly downloaded audio file the user sees an error
                                // and the dictation counts for nothing; otherwise it is read-only
                                // but not added to the locked list.
                                if (!ObjectFactory.GetInstance<LocalCacheHelper>(false).IsAudioFileProperlyDownloaded(dictationFilePath, this.EditDictationPropertiesView))
                                    this.EditDictationPropertiesView.ShowErrorDialog(Resources.NotSupportedOperation);
                                else
                                    anyDictationIsReadOnly = true;
                            }
                            else
                            {
                                // Any other existing dictation is not edited offline: its
                                // properties become read-only and it is locked.
                                this.EditDictationPropertiesView.SetDictationPropertiesReadOnly();
                                BypassLockedFlag = false;

                                anyDictationIsReadOnly = true;
                                lockedDictations.Add(dictationFilePath);
                            }
                        }
                    }
                    else
                    {
                        //Make sure audio file is available locally and downloaded from repository before working in Simple player mode
                        if (isSimplePlayer)
                        {
                            dictationFilePath = webDriveUtility.ObtainMissingDictationFiles(
                                dictationFilePath,
                                this.EditDictationPropertiesView, false,
                                GetWebDriveFileTypes.Audio | GetWebDriveFileTypes.Document | GetWebDriveFileTypes.Xml);
                        }

                        // An empty path is reported as a deleted dictation and skipped, so it is
                        // neither recorded nor locked.
                        if (string.IsNullOrEmpty(dictationFilePath))
                        {
                            this.EditDictationPropertiesView.ShowErrorDialog(Resources.ErrorDictationDeleted);
                            continue;
                        }

                        var dictationProperty = this.EditDictationPropertiesView.GetDictationPropertyObjectWithoutCaching(dictationFilePath);
                        enDictationState dictationState = dictationProperty.State;

                        // The in-progress test comes first, so an archived dictation that is in
                        // progress is locked rather than only read-only.
                        if (webDriveUtility.IsInprogressState(dictationState))
                        {
                            anyDictationIsReadOnly = true;
                            lockedDictations.Add(dictationFilePath);
                        }
                        else if (isSimplePlayer && dictationState == enDictationState.Archived)
                        {
                            // This dictation is read-only but not locked, so it stays out of
                            // OpenedDictations.
                            anyDictationIsReadOnly = true;
                        }
                        else if (Utilities.IsDictationSentForTS(dictationState) || Utilities.IsDictationSentForSpeechLiveSR(dictationState))
                        {
                            this.EditDictationPropertiesView.SetDictationPropertiesReadOnly();
                            BypassLockedFlag = false;

                            anyDictationIsReadOnly = true;
                            lockedDictations.Add(dictationFilePath);
                        }
                        else
                        {
                            // The state changes before the cache items are built, so the uploaded
                            // XML carries the in-progress state.
                            webDriveUtility.SetStateToInProgress(dictationProperty);
                            cacheItemInfos = mainController.CreateCacheItemsOfDictation(dictationProperty, this.EditDictationPropertiesView);
                            try
                            {
                                mainController.UploadModifiedXML(cacheItemInfos, this.EditDictationPropertiesView);
                            }
                            catch (Exception ex)
                            {
                                // The in-progress state is rolled back unless the exception is a
                                // SynchronizeFromClientException wrapping
                                // DictationChangedOnServerFault, or its inner exception is
                                // MainDocumentNotFoundFault. Example: an IOException with no inner
                                // exception is rolled back, while the
                                // DictationChangedOnServerFault wrapper is not.
                                if (!(ex is SynchronizeFromClientException) || (ex.InnerException == null) || !(ex.InnerException is FaultException<DictationChangedOnServerFault>))
                                {
                                    if (!(ex.InnerException is FaultException<MainDocumentNotFoundFault>))
                                        webDriveUtility.ClearInProgressState(dictationProperty, dictationState);
                                }

                                // A suspended subscription locks the dictation instead of showing
                                // the error. Either way the continue skips the recording below, so
                                // CheckIn never revisits this dictation even where its in-progress
                                // state was kept.
                                if (ex is SynchronizeFromClientException && ex.InnerException != null && ex.InnerException is FaultException<SubscriptionSuspendedFault>)
                                {
                                    this.EditDictationPropertiesView.SetDictationPropertiesReadOnly();
                                    BypassLockedFlag = false;
                                    anyDictationIsReadOnly = true;
                                    lockedDictations.Add(dictationFilePath);
                                }
                                else
                                {
                                    this.EditDictationPropertiesView.HandleExceptions(ex);
                                }
                                continue;
                            }
                            this._inprogressDictations.Add(dictationFilePath, dictationState);
                        }
                    }
                }

                // Union drops paths found in both lists. When both lists are empty the view keeps
                // its previous OpenedDictations.
                if (this._inprogressDictations.Count > 0 || lockedDictations.Count > 0)
                    EditDictationPropertiesView.OpenedDictations = _inprogressDictations.Keys.Union(lockedDictations).ToArray();
            }
            catch (Exception ex)
            {
                // Dictations recorded before the failure stay in progress and stay in the map for
                // CheckIn.
                this.EditDictationPropertiesView.HandleExceptions(ex);
                return false;
            }

            return this._inprogressDictations.Count > 0 || anyDictationIsReadOnly;
        }

        /// <summary>
        /// checkInType only chooses the progress text, since applying and reverting run the same
        /// steps here. The map is not cleared afterwards, so a second call repeats the restore for
        /// the same dictations.
        /// </summary>
        public void CheckIn(EditDictationPropertiesCheckInType checkInType)
        {
            LogHelper.LogEnter();

            try
            {
                this.EditDictationPropertiesView.UpdateProgressText(Resources.ConnectingToWebDrive);

                MainController mainController = ObjectFactory.GetInstance<MainController>();
                mainController.TryGoOnline(this.EditDictationPropertiesView, ErrorHandlingType.ShowOnlyConnectionErrors, true);

                // For each entry the properties are re-read without caching, the saved state is
                // put back, and the cache items are rebuilt from the restored state before being
                // stored or uploaded.
                foreach (var inprogressDictation in this._inprogressDictations)
                {
                    var dictationProperty = this.EditDictationPropertiesView.GetDictationPropertyObjectWithoutCaching(inprogressDictation.Key);
                    this.EditDictationPropertiesView.UpdateProgressText(String.Format(
                        checkInType == EditDictationPropertiesCheckInType.CheckInChanges ? Resources.ApplyingChangesOnDictation : Resources.RevertingDictation,
                        Path.GetFileName(inprogressDictation.Key)));

                    ObjectFactory.GetInstance<WebDriveUtility>().ClearInProgressState(dictationProperty, inprogressDictation.Value);
                    var cacheItemInfos = mainController.CreateCacheItemsOfDictation(dictationProperty, this.EditDictationPropertiesView);

                    if (ObjectFactory.GetInstance<ConnectionManager>(false).IsOffline)
                        ObjectFactory.GetInstance<LocalCacheHelper>().UpdateDictationInLocalCache(cacheItemInfos.GetDictationId(), cacheItemInfos);
                    else
                        mainController.UploadModifiedXML(cacheItemInfos, this.EditDictationPropertiesView, true);
                }
            }
            catch (Exception ex)
            {
                // One failure stops the loop, so later dictations keep their in-progress state,
                // and the void return tells the caller nothing.
                this.EditDictationPropertiesView.HandleExceptions(ex);
            }
        }
    }
}
