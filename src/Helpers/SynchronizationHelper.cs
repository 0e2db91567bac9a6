/*
 * Keeps a dictation's local webfolder copy and the server in step, in both directions. Server to
 * client, SynchronizeDictationFromServer gets the dictation's changes from FileTransferController
 * and hands the download and delete lists to SynchronizeDictationFilesFromServer, which keeps
 * every path inside the local webfolder and drives LocalCacheHelper. Client to server,
 * SynchronizeFromClient handles all pending dictations and SynchronizeDictationFromUploadQueue
 * handles one queued dictation. Both skip the transfer when CheckIfDictationAlreadySynchronized
 * reports a match and then finalize the cached operations. Progress handlers stay attached to
 * controller events only during a transfer and are removed in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Exceptions;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.WebDriveServer;
using WebDriveResources = SpExec.WebDrive.Client.Properties.Resources;
using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using SpExec.WebDrive.LocalCache.Interfaces;
using SpExec.WebDrive.LocalCache.Model;
using SpExec.WebDrive.LocalCache.Repositories;
using System.Collections.Generic;

namespace SpExec.WebDrive.Client.Helpers
{
    /// <summary>
    /// The class has no fields. Every collaborator is fetched from ObjectFactory inside the method
    /// that uses it, and the public methods are virtual.
    /// </summary>
    public class SynchronizationHelper
    {
        /// <summary>
        ///     Synchronize the offline copy of the Dictation with the contents from the server.
        /// </summary>
        /// <param name="dictationCacheItems">The Dictation cache items for which data from the server has to be synchronized into the client.</param>
        /// <param name="webDriveViewBase">The webdrive view containing progress bar etc...</param>
        /// <param name="fileTypes">the file types which should be synchronized, defaults to .xml, .document and audio (all types)</param>
        /// <returns>list of filenames that were downloaded</returns>
        public virtual string[] SynchronizeDictationFromServer(CacheItemInfo[] dictationCacheItems, IWebDriveViewBase webDriveViewBase, GetWebDriveFileTypes fileTypes = GetWebDriveFileTypes.Xml | GetWebDriveFileTypes.Audio | GetWebDriveFileTypes.Document)
        {
            Trace.LogEnter(nameof(SynchronizationHelper), nameof(SynchronizeDictationFromServer));

            // The webfolder id is derived from the dictation's cache items. It is used both for
            // the change query and later to locate the local folder.
            var webfolderId = ObjectFactory.GetInstance<LocalCacheHelper>().GetWebfolderIdForDictation(dictationCacheItems);
            var dictationChangesResult = ObjectFactory.GetInstance<FileTransferController>().GetChangesForDictation(webfolderId, dictationCacheItems, webDriveViewBase);
            // A null change result means nothing is synchronized, so an empty array is returned.
            // Otherwise the server's download and delete lists are passed on with the same
            // fileTypes filter.
            if (dictationChangesResult != null)
            {
                return this.SynchronizeDictationFilesFromServer(dictationChangesResult.FilesToDownload, dictationChangesResult.FilesToDelete, webfolderId, webDriveViewBase, fileTypes);
            }
            return new string[0];            
        }

        /// <summary>
        ///     Synchronize the offline copy of the Dictation with the contents from the server.
        /// </summary>
        /// <param name="filesToDownload">The server side Dictation files that needs to be downloaded.</param>
        /// <param name="filesToDelete">The Dictation files that need to be deleted from local</param>
        /// <param name="webfolderId">Unique identifier for webfolder location</param>
        /// <param name="webDriveViewBase">The webdrive view containing progress bar etc...</param>
        /// <param name="fileTypes">the file types which should be synchronized, defaults to .xml, .document and audio (all types)</param>

        /// <returns>list of filenames that were downloaded</returns>
        public virtual string[] SynchronizeDictationFilesFromServer(WebDriveFileInfoWithDictationId[] filesToDownload, WebDriveFileInfoWithHash[] filesToDelete, Guid webfolderId, IWebDriveViewBase webDriveViewBase, GetWebDriveFileTypes fileTypes = GetWebDriveFileTypes.Xml | GetWebDriveFileTypes.Audio | GetWebDriveFileTypes.Document)
        {
            Trace.LogEnter(nameof(SynchronizationHelper), nameof(SynchronizeDictationFilesFromServer));

            // A single controller instance is fetched for the whole call and shared by the
            // progress subscription and every download below.
            var fileTransferController = ObjectFactory.GetInstance<FileTransferController>();
            // Each progress report sets the view's text from the DownloadingFile resource and
            // updates its percentage. The lambda is kept in a variable so the same delegate can be
            // removed in the finally block.
            Action<string, int> fileTransferController_TextAndPercentTransferProgress = (fileName, progress) =>
            {
                webDriveViewBase.UpdateProgressText(string.Format(WebDriveResources.DownloadingFile, fileName));
                webDriveViewBase.UpdateProgressPercent(progress);
            };

            // If WebDriveUtility reports the dictation as corrupt, nothing is deleted or
            // downloaded and an empty array is returned. This check runs before the handler is
            // attached, so the early return leaves nothing to detach.
            if (ObjectFactory.GetInstance<WebDriveUtility>().IsDictationCorrupt(filesToDownload, filesToDelete))
            {
                return new string[0];
            }
            fileTransferController.TextAndPercentTransferProgress += fileTransferController_TextAndPercentTransferProgress;
            try
            {
                // Determine local path of the local webfolder.
                var subscriptionId = webDriveViewBase.SubscriptionId;
                // Every delete and download path is built under this folder and checked against it
                // with IsInsideFolder.
                var localPath = ObjectFactory.GetInstance<WebDriveUtility>().GetLocalPathForWebfolderId(subscriptionId, webfolderId);
                // Holds the names of both deleted and downloaded files. The Contains checks keep
                // each name once, even when it appears in both lists.
                var filesDownloaded = new List<string>();

                // Iterate through list of files that need to be deleted.
                if (filesToDelete != null)
                {
                    // Deletions run before downloads. Each file has its own try/catch, so a
                    // failure on one file, including a rejected path, is logged and the loop goes
                    // on to the next file.
                    foreach (var fileToDelete in filesToDelete)
                    {
                        try
                        {
                            var localCacheHelper = ObjectFactory.GetInstance<LocalCacheHelper>();
                            // Hierarchy and Name come from the server. Path.Combine drops
                            // localPath if Hierarchy is rooted, and a value such as "..\other"
                            // climbs out of the folder. IsInsideFolder rejects both, and the
                            // InvalidDataException lands in the catch below, so that file is
                            // skipped.
                            var filePath = Path.Combine(localPath, fileToDelete.Hierarchy, fileToDelete.Name);
                            if (!IsInsideFolder(localPath, filePath))
                            {
                                throw new InvalidDataException("The file path lies outside of the local webfolder.");
                            }

                            //Delete the physical file from the local file system and also the cache registration.
                            var cacheItemInfoWithoutId = new CacheItemInfoWithoutId(fileToDelete.Name, fileToDelete.Hierarchy, webfolderId, subscriptionId);
                            // The dictation id for the deletion is looked up from the cache items
                            // that match this file's name, hierarchy, webfolder and subscription.
                            var cacheItemChanges = ObjectFactory.GetInstance<ILocalCacheRepository, LocalCacheRepository>().GetCacheItemsOfDictation(cacheItemInfoWithoutId);
                            var dictationId = localCacheHelper.GetDictationIdForDictation(cacheItemChanges);
                            localCacheHelper.DeleteFileWithCacheRegistration(dictationId, cacheItemInfoWithoutId, filePath, webDriveViewBase, true);
                            
                            if (!filesDownloaded.Contains(fileToDelete.Name))
                            {
                                filesDownloaded.Add(fileToDelete.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is logged only, and the name of a file that failed is not
                            // added to the result.
                            Trace.LogError(ex);
                        }
                    }
                }

                // Iterate through list of files that need to be downloaded.
                if (filesToDownload != null)
                {
                    foreach (var fileToDownload in filesToDownload)
                    {
                        // Files that IsFileDownloadable rejects are skipped without a log entry
                        // and left out of the returned names.
                        if (IsFileDownloadable(fileToDownload.Name, fileTypes))
                        {
                            try
                            {
                                // A file whose DictationId is Guid.Empty gets a newly generated id
                                // for its cache entry; otherwise the server's dictation id is
                                // kept.
                                var cacheItemInfo = new CacheItemInfo(fileToDownload.DictationId == Guid.Empty ? Guid.NewGuid() : fileToDownload.DictationId, fileToDownload.Name, fileToDownload.Hierarchy, webfolderId, subscriptionId);
                                // Unlike in the delete loop, filePath here is the target folder,
                                // not the file itself.
                                var filePath = Path.Combine(localPath, fileToDownload.Hierarchy);
                                // Both the target folder and the folder plus file name must stay
                                // inside localPath. With an empty Hierarchy, a name such as
                                // "..\x.xml" passes the folder test but fails the second.
                                if (!IsInsideFolder(localPath, filePath) || !IsInsideFolder(localPath, Path.Combine(filePath, fileToDownload.Name)))
                                {
                                    throw new InvalidDataException("The file path lies outside of the local webfolder.");
                                }

                                // This is the same controller whose progress event was subscribed
                                // above.
                                ObjectFactory.GetInstance<LocalCacheHelper>().DownloadFileWithCacheRegistrationIfLocalFileHasNoOperation(cacheItemInfo, filePath, webDriveViewBase, fileTransferController);

                                // The name is recorded only after the call returns without an
                                // exception. A name already added by the delete loop is not added
                                // again.
                                if (!filesDownloaded.Contains(fileToDownload.Name))
                                {
                                    filesDownloaded.Add(fileToDownload.Name);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Trace it but continue with rest of the methods for current Dictation and also for other items.
                                Trace.LogError(ex);
                            }
                        }
                    }

                }

                //Returnes the downloaded filenames
                return filesDownloaded.ToArray();
            }
            finally
            {
                // Runs on every exit, including exceptions thrown outside the per-file catches, so
                // the handler never stays attached to the controller after this method.
                fileTransferController.TextAndPercentTransferProgress -= fileTransferController_TextAndPercentTransferProgress;
            }
            
        }
        /// <summary>
        /// Both paths are made absolute with Path.GetFullPath, which also resolves ".." segments,
        /// and a null or empty value stands for the current directory. Trailing separators are
        /// trimmed and exactly one is added back, so the test is a prefix match on whole folder
        /// names.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath).TrimEnd(separators) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            // Example: base C:\Web becomes C:\Web\. C:\Web\a\f.xml becomes C:\Web\a\f.xml\ and
            // matches, and C:\Web itself matches. C:\WebOther\f.xml becomes C:\WebOther\f.xml\ and
            // does not match. Case is ignored.
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsFileDownloadable(string filename, GetWebDriveFileTypes fileTypes)
        {
            // An .xml file passes whatever fileTypes holds. The name is lowercased first, so
            // "A.XML" also passes.
            if (Path.GetExtension(filename.ToLower()) == ".xml")
            {
                return true;
            }

            // Other files are split by ExtensionConstants.fileHasMediaExtension. Media files need
            // the audio flag, all remaining files need the document flag, and a file without its
            // matching flag is not downloadable.
            var mediaFile = ExtensionConstants.fileHasMediaExtension(filename) ;
            if(mediaFile && fileTypes.IsAudioNeeded())
            {
                return true;
            }
            if(!mediaFile && fileTypes.IsDocumentNeeded())
            {
                return true;
            }
            return false;

        }

        /// <summary>
        ///     Synchronize the local offline copy of the Dictation with the server contents.
        /// </summary>
        /// <param name="webDriveViewBase">The webdrive view containing progress bar etc...</param>
        public virtual void SynchronizeFromClient(IWebDriveViewBase webDriveViewBase)
        {
            Trace.LogEnter(nameof(SynchronizationHelper), nameof(SynchronizeFromClient));

            // Each element is one dictation's array of pending cache changes, handled in turn. The
            // view supplies the subscription and the two filter flags for the query.
            var pendingDictationCacheItemsList = ObjectFactory.GetInstance<ILocalCacheRepository, LocalCacheRepository>().GetPendingDictationCacheItemsNotInUploadQueue(webDriveViewBase.SubscriptionId, webDriveViewBase.ExcludeBackgroundProcessedItems, webDriveViewBase.IsSRQueueRunning);
            // A null list means there is nothing to process, and the method returns without
            // raising anything.
            if (pendingDictationCacheItemsList == null)
            {
                return;
            }

            var localCacheHelper = ObjectFactory.GetInstance<LocalCacheHelper>();
            // Tracks the dictation being processed so the catch can report which one failed. It
            // stays null only if the failure happens before the first dictation is taken from the
            // list.
            CacheItemChangeInfo[] currentDictationCacheItemChanges = null;

            try
            {
                foreach (var pendingDictationCacheItems in pendingDictationCacheItemsList)
                {
                    currentDictationCacheItemChanges = pendingDictationCacheItems;
                    var dictationWebfolderId = localCacheHelper.GetWebfolderIdForDictation(pendingDictationCacheItems);
                    var localPath = ObjectFactory.GetInstance<WebDriveUtility>().GetLocalPathForWebfolderId(webDriveViewBase.SubscriptionId, dictationWebfolderId);
                    var dictationId = localCacheHelper.GetDictationIdForDictation(pendingDictationCacheItems);
                    // Only items with an Operation value count as relevant. This is a deferred
                    // query, so each ToArray below evaluates it again against the current items.
                    var relevantCacheItems = pendingDictationCacheItems.Where(pendingCacheItem => pendingCacheItem.Operation.HasValue).Select(pendingCacheItem => pendingCacheItem.CacheItemInfoWithHash);

                    // When the server already matches, the delete or upload is skipped, but the
                    // cached operations are still finalized below.
                    if (!CheckIfDictationAlreadySynchronized(pendingDictationCacheItems, relevantCacheItems.ToArray(), dictationWebfolderId, webDriveViewBase))
                    {
                        var fileTransferController = ObjectFactory.GetInstance<FileTransferController>();
                        // A dictation whose pending items are all deletions is removed on the
                        // server and reports text-only progress; any other mix is uploaded. All
                        // returns true for an empty array, so an empty array also takes the delete
                        // branch.
                        if (pendingDictationCacheItems.All(p => p.Operation == LocalCacheOperation.Delete))
                        {
                            Action<string> fileTransferController_TextTransferProgress = (fileName) =>
                            {
                                webDriveViewBase.UpdateProgressText(string.Format(WebDriveResources.DeletingFile, fileName));
                            };

                            try
                            {
                                // The handler is attached inside the try, so the finally detaches
                                // it even when DeleteDictation throws.
                                fileTransferController.TextTransferProgress += fileTransferController_TextTransferProgress;

                                fileTransferController.DeleteDictation(dictationWebfolderId, pendingDictationCacheItems);

                            }
                            finally
                            {
                                fileTransferController.TextTransferProgress -= fileTransferController_TextTransferProgress;
                            }
                            
                        }
                        else
                        {
                            Action<string, int> fileTransferController_TextAndPercentTransferProgress = (fileName, progress) =>
                            {
                                webDriveViewBase.UpdateProgressText(string.Format(WebDriveResources.UploadingFile, fileName));
                                webDriveViewBase.UpdateProgressPercent(progress);
                            };

                            try
                            {
                                fileTransferController.TextAndPercentTransferProgress += fileTransferController_TextAndPercentTransferProgress;
                                // Called before UploadDictation, so it has already run even if the
                                // upload throws. CheckIfDictationAlreadySynchronized only asks the
                                // server once every pending item has BeginUploadStarted set.
                                localCacheHelper.SetBeginUploadStartedOfDictation(relevantCacheItems.ToArray());
                                // Unlike SynchronizeDictationFromUploadQueue, which passes true,
                                // this call passes false as the last argument and ignores the
                                // boolean result.
                                fileTransferController.UploadDictation(dictationId.Value, dictationWebfolderId, localPath, pendingDictationCacheItems,
                                    webDriveViewBase, false);
                            }
                            finally
                            {
                                fileTransferController.TextAndPercentTransferProgress -= fileTransferController_TextAndPercentTransferProgress;
                            }

                        }

                    }
                    // Runs for every dictation that reaches this point without an exception,
                    // whether it was transferred or found already synchronized.
                    localCacheHelper.FinalizeCachedOperations(relevantCacheItems.ToArray());


                }
            }
            catch (Exception ex)
            {
                // Any failure ends the whole loop, so later dictations are not processed. The
                // failure is wrapped in SynchronizeFromClientException with the failing
                // dictation's changes, or rethrown unchanged if no dictation had been taken yet.
                if (currentDictationCacheItemChanges != null)
                    throw new SynchronizeFromClientException(currentDictationCacheItemChanges, ex);
                else
                    throw;
            }
        }

        /// <summary>
        /// Uploads one dictation by id. Returns true once its cached operations are finalized and
        /// it is removed from the upload queue, or false when UploadDictation reports failure.
        /// </summary>
        public virtual bool SynchronizeDictationFromUploadQueue(Guid dictationId, IWebDriveViewBase webDriveView)
        {
            Trace.LogEnter(nameof(SynchronizationHelper), nameof(SynchronizeDictationFromUploadQueue),
                "{0}", dictationId);
            var localCacheHelper = ObjectFactory.GetInstance<LocalCacheHelper>();
            // This lookup runs before the try, so an exception from it is not wrapped.
            var cacheItems = localCacheHelper.GetCacheItemsOfDictation(dictationId);
            try
            {
                var dictationWebfolderId = localCacheHelper.GetWebfolderIdForDictation(cacheItems);
                var localPath = ObjectFactory.GetInstance<WebDriveUtility>()
                    .GetLocalPathForWebfolderId(webDriveView.SubscriptionId, dictationWebfolderId);

                Action<string, int> fileTransferController_TextAndPercentTransferProgress = (fileName, progress) =>
                {
                    webDriveView.UpdateProgressText(string.Format(WebDriveResources.UploadingFile, fileName));
                    webDriveView.UpdateProgressPercent(progress);
                };

                var relevantCacheItems = cacheItems.Where(pendingCacheItem => pendingCacheItem.Operation.HasValue)
                    .Select(pendingCacheItem => pendingCacheItem.CacheItemInfoWithHash);


                // When the server already matches, no upload happens and the method goes straight
                // to finalizing and queue removal.
                if (!CheckIfDictationAlreadySynchronized(cacheItems, relevantCacheItems.ToArray(), dictationWebfolderId,
                    webDriveView))
                {
                    var fileTransferController = ObjectFactory.GetInstance<FileTransferController>();
                    try
                    {
                        fileTransferController.TextAndPercentTransferProgress +=
                            fileTransferController_TextAndPercentTransferProgress;


                        // Called before UploadDictation, so it has already run even if the upload
                        // fails or throws.
                        localCacheHelper.SetBeginUploadStartedOfDictation(relevantCacheItems.ToArray());
                        // The last argument is true here, while SynchronizeFromClient passes
                        // false.
                        var uploadSuccessful = fileTransferController.UploadDictation(dictationId, dictationWebfolderId,
                            localPath, cacheItems,
                            webDriveView, true);

                        // On failure the method returns before finalizing or removing the
                        // dictation from the upload queue, and the finally still detaches the
                        // handler.
                        if (!uploadSuccessful) return false;
                    }
                    finally
                    {
                        fileTransferController.TextAndPercentTransferProgress -=
                            fileTransferController_TextAndPercentTransferProgress;
                    }
                    
                }

                localCacheHelper.FinalizeCachedOperations(relevantCacheItems.ToArray());
                // Removal comes after finalizing, so it is skipped when FinalizeCachedOperations
                // throws.
                localCacheHelper.RemoveDictationFromUploadQueue(dictationId);

                return true;

            }
            catch (Exception ex)
            {
                // Wraps the failure with this dictation's cache items, or rethrows it unchanged
                // when the lookup returned null.
                if (cacheItems != null)
                    throw new SynchronizeFromClientException(cacheItems, ex);
                else
                    throw;
            }
        }

        /// <summary>
        /// True only when every pending item has an upload start recorded and the server reports
        /// empty download and delete lists for the relevant items. A null result or null lists count
        /// as not synchronized. If any item never started uploading, the server is not asked.
        /// </summary>
        public virtual bool CheckIfDictationAlreadySynchronized(CacheItemChangeInfo[] pendingDictation, CacheItemInfoWithHash[] relevantCacheItems, Guid dictationWebfolderId, IWebDriveViewBase webDriveViewBase)
        {
            // All returns true for an empty array, so a dictation with no pending items goes
            // straight to the server check.
            if (pendingDictation.All(p => p.BeginUploadStarted != null))
            {
                // Only relevantCacheItems are sent to the server, while the BeginUploadStarted
                // test above covers every pending item.
                var dictationChanges = ObjectFactory.GetInstance<FileTransferController>().GetChangesForDictation(dictationWebfolderId, relevantCacheItems, webDriveViewBase);
                if (dictationChanges != null && dictationChanges.FilesToDownload != null && dictationChanges.FilesToDownload.Length == 0 && dictationChanges.FilesToDelete != null && dictationChanges.FilesToDelete.Length == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
