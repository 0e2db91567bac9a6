using System;
using System.IO;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.Helpers;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.WebDriveServer;
using SpExec.WebDrive.LocalCache.Model;

namespace SpExec.WebDrive.Client.Controllers
{
    /// <summary>
    /// Transfers the files of the dictations between the local webfolders and the SpeechExec List
    /// server, and reports the progress of each file.
    /// </summary>
    public class FileTransferController
    {
        #region Events

        /// <summary>
        /// Raised with the file name and the percent done of each transferred file.
        /// </summary>
        public event Action<string, int> TextAndPercentTransferProgress;

        /// <summary>
        /// Raised with the file name of each file deleted on the server.
        /// </summary>
        public event Action<string> TextTransferProgress;

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the files of the dictation that the client lacks or holds in another version, and
        /// the given files that the server does not hold.
        /// </summary>
        public virtual GetChangesResult GetChangesForDictation(Guid webfolderId, CacheItemInfo[] dictationCacheItems, IWebDriveViewBase webDriveViewBase)
        {
            Trace.LogEnter(nameof(FileTransferController), nameof(GetChangesForDictation), "{0}", webfolderId);

            return GetWebDriveService().GetChanges(webDriveViewBase.SubscriptionId, webfolderId, dictationCacheItems.GetDictationId(), ToServerFiles(dictationCacheItems));
        }

        /// <summary>
        /// Returns the files of the webfolder that the client lacks or holds in another version, and
        /// the given files that the server does not hold.
        /// </summary>
        public virtual GetChangesResult GetChanges(Guid webfolderId, CacheItemInfo[] cacheItems, IWebDriveViewBase webDriveViewBase)
        {
            Trace.LogEnter(nameof(FileTransferController), nameof(GetChanges), "{0}", webfolderId);

            return GetWebDriveService().GetChanges(webDriveViewBase.SubscriptionId, webfolderId, null, ToServerFiles(cacheItems));
        }

        /// <summary>
        /// Downloads the file into the folder.
        /// </summary>
        /// <returns>The path of the downloaded file.</returns>
        public virtual string DownloadFile(CacheItemInfo cacheItemInfo, string folderPath, IWebDriveViewBase webDriveViewBase)
        {
            Trace.LogEnter(nameof(FileTransferController), nameof(DownloadFile), "{0}", cacheItemInfo.Name);

            TextAndPercentTransferProgress?.Invoke(cacheItemInfo.Name, 0);
            byte[] content = GetWebDriveService().DownloadFile(webDriveViewBase.SubscriptionId, cacheItemInfo.WebfolderId,
                new WebDriveFileInfoBase { Hierarchy = cacheItemInfo.Hierarchy, Name = cacheItemInfo.Name });
            ObjectFactory.GetInstance<IOOperation>().CreateDirectory(folderPath);
            string filePath = Path.Combine(folderPath, cacheItemInfo.Name);
            File.WriteAllBytes(filePath, content);
            TextAndPercentTransferProgress?.Invoke(cacheItemInfo.Name, 100);
            return filePath;
        }

        /// <summary>
        /// Uploads the dictation's files that have a pending operation, telling the server which
        /// version each replaces; Delete records remove the file on the server.
        /// </summary>
        /// <returns>True when done; false when the upload failed and returnFalseOnFailure is set.</returns>
        public virtual bool UploadDictation(Guid dictationId, Guid webfolderId, string localPath, CacheItemChangeInfo[] dictationCacheItems, IWebDriveViewBase webDriveViewBase, bool returnFalseOnFailure)
        {
            Trace.LogEnter(nameof(FileTransferController), nameof(UploadDictation), "{0}", dictationId);

            try
            {
                IWebDriveService webDriveService = GetWebDriveService();
                foreach (CacheItemChangeInfo cacheItemChange in dictationCacheItems.Where(c => c.Operation.HasValue))
                {
                    CacheItemInfoWithHash cacheItem = cacheItemChange.CacheItemInfoWithHash;
                    bool isDelete = cacheItemChange.Operation == LocalCacheOperation.Delete;
                    var fileStatus = new WebDriveFileClientStatusForUpload
                    {
                        OriginalFile = cacheItemChange.ServerHash == null ? null : new WebDriveFileInfoWithHash { Hierarchy = cacheItem.Hierarchy, Name = cacheItem.Name, Hash = cacheItemChange.ServerHash },
                        CurrentFile = isDelete ? null : new WebDriveFileInfoWithHash { Hierarchy = cacheItem.Hierarchy, Name = cacheItem.Name, Hash = cacheItem.Hash }
                    };

                    TextAndPercentTransferProgress?.Invoke(cacheItem.Name, 0);
                    webDriveService.UploadFile(webDriveViewBase.SubscriptionId, webfolderId, dictationId, fileStatus,
                        isDelete ? null : File.ReadAllBytes(Path.Combine(localPath, cacheItem.Hierarchy, cacheItem.Name)));
                    TextAndPercentTransferProgress?.Invoke(cacheItem.Name, 100);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (!returnFalseOnFailure)
                {
                    throw;
                }
                Trace.LogError("Uploading the dictation failed: " + dictationId, ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the dictation of the records on the server.
        /// </summary>
        public virtual void DeleteDictation(Guid webfolderId, CacheItemChangeInfo[] dictationCacheItems)
        {
            Trace.LogEnter(nameof(FileTransferController), nameof(DeleteDictation), "{0}", webfolderId);

            foreach (CacheItemChangeInfo cacheItemChange in dictationCacheItems)
            {
                TextTransferProgress?.Invoke(cacheItemChange.CacheItemInfoWithHash.Name);
            }
            GetWebDriveService().DeleteDictation(dictationCacheItems[0].CacheItemInfoWithHash.SubscriptionId, webfolderId,
                ObjectFactory.GetInstance<LocalCacheHelper>().GetDictationIdForDictation(dictationCacheItems).Value);
        }

        #endregion

        #region Private methods

        private IWebDriveService GetWebDriveService()
        {
            return ObjectFactory.GetInstance<ConnectionManager>().GetWebDriveService();
        }

        private static WebDriveFileInfoWithHash[] ToServerFiles(CacheItemInfo[] cacheItems)
        {
            return cacheItems.Select(c => new WebDriveFileInfoWithHash { Hierarchy = c.Hierarchy, Name = c.Name, Hash = (c as CacheItemInfoWithHash)?.Hash }).ToArray();
        }

        #endregion
    }
}
