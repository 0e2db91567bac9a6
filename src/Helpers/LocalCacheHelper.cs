/*
 * Tracks each webfolder file as a cache record holding its identity and hash, a pending Operation,
 * the hash last known on the server, and upload-queue and arrival flags.
 * UpdateDictationInLocalCache marks changed files AddOrUpdate, SetBeginUploadStartedOfDictation
 * stamps the upload start, and FinalizeCachedOperations clears the operation once the server has
 * the file. Downloads record the fetched hash as both the local and the server hash, so an
 * unchanged file does not look changed later. Every write goes through the repository's
 * UpdateCacheItems callback over the full record list; files are matched with IsSameFile and
 * hashes by MD5 byte comparison.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using Zentevik.GALNENIA.SpeechExec.Common.Constants;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.LocalCache.Interfaces;
using SpExec.WebDrive.LocalCache.Model;
using SpExec.WebDrive.LocalCache.Repositories;

namespace SpExec.WebDrive.Client.Helpers
{
    /// <summary>
    /// Keeps the local cache's records in step with the files of the local webfolders.
    /// </summary>
    public class LocalCacheHelper
    {
        #region Public methods

        /// <summary>
        /// Returns the webfolder id of the dictation's cache items.
        /// </summary>
        public virtual Guid GetWebfolderIdForDictation(CacheItemInfo[] dictationCacheItems)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(GetWebfolderIdForDictation));

            // First throws InvalidOperationException on an empty array, and only the first
            // record's webfolder is read.
            return dictationCacheItems.First().WebfolderId;
        }

        /// <summary>
        /// Returns the webfolder id of the dictation's records.
        /// </summary>
        public virtual Guid GetWebfolderIdForDictation(CacheItemChangeInfo[] dictationCacheItems)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(GetWebfolderIdForDictation));

            // Projects the records to their file infos so the other overload does the work.
            return GetWebfolderIdForDictation(dictationCacheItems.Select(c => c.CacheItemInfoWithHash).ToArray());
        }

        /// <summary>
        /// Returns the dictation id of the records, or null when there are none.
        /// </summary>
        public virtual Guid? GetDictationIdForDictation(CacheItemChangeInfo[] dictationCacheItems)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(GetDictationIdForDictation));

            // FileTransferController.DeleteDictation takes .Value of this result, so an empty
            // array there throws.
            return dictationCacheItems == null || dictationCacheItems.Length == 0 ? (Guid?)null : dictationCacheItems[0].CacheItemInfoWithHash.DictationId;
        }

        /// <summary>
        /// Deletes the local file and its record. With onlyIfLocalFileHasNoOperation a file with a
        /// pending operation stays.
        /// </summary>
        public virtual void DeleteFileWithCacheRegistration(Guid? dictationId, CacheItemInfoWithoutId cacheItem, string filePath, IWebDriveViewBase webDriveViewBase, bool onlyIfLocalFileHasNoOperation)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(DeleteFileWithCacheRegistration), "{0}", filePath);

            // Set inside the repository callback and read after it, so the file is deleted only
            // once the record decision is made.
            bool keepFile = false;
            Repository.UpdateCacheItems(cacheItems =>
            {
                // A null dictationId matches the file under any dictation.
                CacheItemChangeInfo cacheItemChange = cacheItems.FirstOrDefault(c => c.CacheItemInfoWithHash.IsSameFile(cacheItem)
                    && (dictationId == null || c.CacheItemInfoWithHash.DictationId == dictationId));
                // With onlyIfLocalFileHasNoOperation set and an AddOrUpdate pending, keepFile is
                // true and both record and file stay; with no record at all the file is still
                // deleted.
                keepFile = onlyIfLocalFileHasNoOperation && cacheItemChange != null && cacheItemChange.Operation.HasValue;
                if (cacheItemChange != null && !keepFile)
                {
                    cacheItems.Remove(cacheItemChange);
                }
            });
            if (!keepFile)
            {
                ObjectFactory.GetInstance<IOOperation>().DeleteFile(filePath, true);
            }
        }

        /// <summary>
        /// Downloads the file into the folder and records its hash, unless the local file has a
        /// pending operation. A file new to the cache is marked newly arrived.
        /// </summary>
        public virtual void DownloadFileWithCacheRegistrationIfLocalFileHasNoOperation(CacheItemInfo cacheItemInfo, string folderPath, IWebDriveViewBase webDriveViewBase, FileTransferController fileTransferController)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(DownloadFileWithCacheRegistrationIfLocalFileHasNoOperation), "{0}", cacheItemInfo.Name);

            // A pending local change is not overwritten by the server's copy; nothing is
            // downloaded or recorded then.
            if (Repository.GetCacheItems().Any(c => c.CacheItemInfoWithHash.IsSameFile(cacheItemInfo) && c.Operation.HasValue))
            {
                return;
            }

            // The hash is taken from the file as written to disk, not from the server's data.
            byte[] hash = ComputeFileHash(fileTransferController.DownloadFile(cacheItemInfo, folderPath, webDriveViewBase));
            Repository.UpdateCacheItems(cacheItems =>
            {
                CacheItemChangeInfo cacheItemChange = cacheItems.FirstOrDefault(c => c.CacheItemInfoWithHash.IsSameFile(cacheItemInfo));
                if (cacheItemChange == null)
                {
                    // Only records created here get IsNewlyArrived; an existing record keeps its
                    // flag.
                    cacheItemChange = new CacheItemChangeInfo { IsNewlyArrived = true };
                    cacheItems.Add(cacheItemChange);
                }
                // Setting the same hash as local and server hash means a later
                // UpdateDictationInLocalCache with the unchanged file skips it, and
                // IsNewlyCreatedDictation turns false.
                cacheItemChange.CacheItemInfoWithHash = new CacheItemInfoWithHash(cacheItemInfo.DictationId, cacheItemInfo.Name, cacheItemInfo.Hierarchy,
                    cacheItemInfo.WebfolderId, cacheItemInfo.SubscriptionId, hash);
                cacheItemChange.ServerHash = hash;
            });
        }

        /// <summary>
        /// Records that the upload of the files started now.
        /// </summary>
        public virtual void SetBeginUploadStartedOfDictation(CacheItemInfoWithHash[] cacheItems)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(SetBeginUploadStartedOfDictation));

            // Local time, stamped on every record matching the given files.
            UpdateCacheItemsOfFiles(cacheItems, (allCacheItems, cacheItemChange) => cacheItemChange.BeginUploadStarted = DateTime.Now);
        }

        /// <summary>
        /// Records that the server has the files' operations: nothing is pending, Delete records go,
        /// and the server's hash is now the file's.
        /// </summary>
        public virtual void FinalizeCachedOperations(CacheItemInfoWithHash[] cacheItems)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(FinalizeCachedOperations));

            // Delete records leave the list entirely; UpdateCacheItemsOfFiles iterates a copy, so
            // removing during the loop is allowed.
            UpdateCacheItemsOfFiles(cacheItems, (allCacheItems, cacheItemChange) =>
            {
                if (cacheItemChange.Operation == LocalCacheOperation.Delete)
                {
                    allCacheItems.Remove(cacheItemChange);
                    return;
                }
                cacheItemChange.Operation = null;
                cacheItemChange.BeginUploadStarted = null;
                // The next upload of this file sends this hash as the version it replaces.
                cacheItemChange.ServerHash = cacheItemChange.CacheItemInfoWithHash.Hash;
            });
        }

        /// <summary>
        /// Returns the records of the dictation.
        /// </summary>
        public virtual CacheItemChangeInfo[] GetCacheItemsOfDictation(Guid dictationId)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(GetCacheItemsOfDictation), "{0}", dictationId);

            return Repository.GetCacheItems().Where(c => c.CacheItemInfoWithHash.DictationId == dictationId).ToArray();
        }

        /// <summary>
        /// Takes the dictation out of the upload queue.
        /// </summary>
        public virtual void RemoveDictationFromUploadQueue(Guid dictationId)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(RemoveDictationFromUploadQueue), "{0}", dictationId);

            Repository.UpdateCacheItems(cacheItems =>
            {
                foreach (CacheItemChangeInfo cacheItemChange in cacheItems.Where(c => c.CacheItemInfoWithHash.DictationId == dictationId))
                {
                    // Only the queue flag changes; a pending Operation stays.
                    cacheItemChange.IsInUploadQueue = false;
                }
            });
        }

        /// <summary>
        /// Tells whether the dictation waits in the upload queue, and whether it waits to be deleted.
        /// </summary>
        public virtual CacheItemStateInUploadQueue GetCacheItemStateInUploadQueue(string dictationFilePath, IWebDriveViewBase webDriveViewBase)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(GetCacheItemStateInUploadQueue), "{0}", dictationFilePath);

            CacheItemChangeInfo[] dictationCacheItems = Repository.GetCacheItemsOfDictation(
                ObjectFactory.GetInstance<WebDriveUtility>().ConstructDictationCacheItem(dictationFilePath, webDriveViewBase));
            // No records at all also gives NotInUploadQueue.
            if (!dictationCacheItems.Any(c => c.IsInUploadQueue))
            {
                return CacheItemStateInUploadQueue.NotInUploadQueue;
            }
            // Deleted needs every record to be Delete: an XML marked Delete beside an audio marked
            // AddOrUpdate gives InUploadQueue.
            return dictationCacheItems.All(c => c.Operation == LocalCacheOperation.Delete)
                ? CacheItemStateInUploadQueue.Deleted
                : CacheItemStateInUploadQueue.InUploadQueue;
        }

        /// <summary>
        /// True when no file of the dictation was ever uploaded.
        /// </summary>
        public virtual bool IsNewlyCreatedDictation(CacheItemInfoWithHash[] cacheItems)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(IsNewlyCreatedDictation));

            // All is true on an empty set, so a dictation with no records counts as newly created.
            return GetCacheItemsOfDictation(cacheItems.GetDictationId()).All(c => c.ServerHash == null);
        }

        /// <summary>
        /// Records the files' hashes under the dictation and marks the new or changed files pending.
        /// </summary>
        public virtual void UpdateDictationInLocalCache(Guid dictationId, CacheItemInfoWithHash[] cacheItems)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(UpdateDictationInLocalCache), "{0}", dictationId);

            Repository.UpdateCacheItems(allCacheItems =>
            {
                foreach (CacheItemInfoWithHash cacheItem in cacheItems)
                {
                    // Matching ignores the dictation id; a match is rewritten under the given
                    // dictationId below.
                    CacheItemChangeInfo cacheItemChange = allCacheItems.FirstOrDefault(c => c.CacheItemInfoWithHash.IsSameFile(cacheItem));
                    if (cacheItemChange == null)
                    {
                        cacheItemChange = new CacheItemChangeInfo();
                        allCacheItems.Add(cacheItemChange);
                    }
                    else if (IsSameHash(cacheItemChange.CacheItemInfoWithHash.Hash, cacheItem.Hash))
                    {
                        // Same content leaves the record, its operation and its dictation id as
                        // they were; a null hash on either side never counts as the same.
                        continue;
                    }
                    cacheItemChange.CacheItemInfoWithHash = new CacheItemInfoWithHash(dictationId, cacheItem.Name, cacheItem.Hierarchy,
                        cacheItem.WebfolderId, cacheItem.SubscriptionId, cacheItem.Hash);
                    // Set even when a Delete was pending, so a file written back after deletion is
                    // uploaded again.
                    cacheItemChange.Operation = LocalCacheOperation.AddOrUpdate;
                }
            });
        }

        /// <summary>
        /// True when the dictation's audio file is on disk and matches its record.
        /// </summary>
        public virtual bool IsAudioFileProperlyDownloaded(string dictationFilePath, IWebDriveViewBase webDriveViewBase)
        {
            Trace.LogEnter(nameof(LocalCacheHelper), nameof(IsAudioFileProperlyDownloaded), "{0}", dictationFilePath);

            // Only the first record with a media extension is checked when a dictation has
            // several.
            CacheItemInfoWithHash audioCacheItem = Repository.GetCacheItemsOfDictation(
                    ObjectFactory.GetInstance<WebDriveUtility>().ConstructDictationCacheItem(dictationFilePath, webDriveViewBase))
                .Select(c => c.CacheItemInfoWithHash)
                .FirstOrDefault(c => ExtensionConstants.fileHasMediaExtension(c.Name));
            if (audioCacheItem == null)
            {
                return false;
            }

            // The audio is looked for beside the dictation file, not under the record's Hierarchy.
            string audioFilePath = Path.Combine(Path.GetDirectoryName(dictationFilePath), audioCacheItem.Name);
            // Checking existence first keeps ComputeFileHash from opening a missing file.
            return ObjectFactory.GetInstance<IOOperation>().FileExists(audioFilePath) && IsSameHash(ComputeFileHash(audioFilePath), audioCacheItem.Hash);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Returns the MD5 hash of the file's content.
        /// </summary>
        internal byte[] ComputeFileHash(string filePath)
        {
            // MD5 reads the stream to its end and yields 16 bytes.
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                return md5.ComputeHash(stream);
            }
        }

        #endregion

        #region Private methods

        private ILocalCacheRepository Repository
        {
            // Resolved on every access, so each call uses whatever repository ObjectFactory holds
            // at that time.
            get { return ObjectFactory.GetInstance<ILocalCacheRepository, LocalCacheRepository>(); }
        }

        private static bool IsSameHash(byte[] hash, byte[] otherHash)
        {
            // Two null hashes compare as different, so a record without a hash is always treated
            // as changed.
            return hash != null && otherHash != null && hash.SequenceEqual(otherHash);
        }

        private void UpdateCacheItemsOfFiles(CacheItemInfoWithoutId[] files, Action<List<CacheItemChangeInfo>, CacheItemChangeInfo> update)
        {
            Repository.UpdateCacheItems(cacheItems =>
            {
                // ToList snapshots the matches so update may remove records from cacheItems; an
                // empty files array changes nothing.
                foreach (CacheItemChangeInfo cacheItemChange in cacheItems.Where(c => files.Any(f => c.CacheItemInfoWithHash.IsSameFile(f))).ToList())
                {
                    update(cacheItems, cacheItemChange);
                }
            });
        }

        #endregion
    }
}
