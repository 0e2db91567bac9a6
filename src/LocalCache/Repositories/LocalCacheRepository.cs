/*
 * Keeps every cache record as one XML-serialized list in LocalCache.xml under the WebDrive root.
 * Each call reloads the whole file inside a lock shared by all instances, so callers always get
 * fresh objects, never a shared in-memory list. UpdateCacheItems is the only writer: it loads the
 * list, lets the caller's delegate change it, and writes the whole list back. The query methods
 * filter what GetCacheItems returns, and a missing file reads as an empty cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client;
using SpExec.WebDrive.LocalCache.Interfaces;
using SpExec.WebDrive.LocalCache.Model;

namespace SpExec.WebDrive.LocalCache.Repositories
{
    /// <summary>
    /// Keeps the records of the local cache in one XML file beside the webfolders. Every call reads
    /// the file, so that all instances agree.
    /// </summary>
    public class LocalCacheRepository : ILocalCacheRepository
    {
        #region Private data members

        /// <summary>
        /// The lock is static, so every instance in the process waits on the same object; otherwise
        /// two updates could each load the old list and the later write would drop the earlier
        /// one's changes.
        /// </summary>
        private static readonly object _fileLock = new object();
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(List<CacheItemChangeInfo>));
        private readonly string _cacheFilePath = Path.Combine(WebDriveUtility.WebDriveRootPath, "LocalCache.xml");

        #endregion

        #region Public methods

        /// <inheritdoc/>
        public virtual CacheItemChangeInfo[] GetCacheItems()
        {
            Trace.LogEnter(nameof(LocalCacheRepository), nameof(GetCacheItems));

            lock (_fileLock)
            {
                // Each call deserializes new objects, so changing a returned record does not
                // change the file; only UpdateCacheItems persists.
                return Load().ToArray();
            }
        }

        /// <inheritdoc/>
        public virtual void UpdateCacheItems(Action<List<CacheItemChangeInfo>> update)
        {
            Trace.LogEnter(nameof(LocalCacheRepository), nameof(UpdateCacheItems));

            lock (_fileLock)
            {
                List<CacheItemChangeInfo> cacheItems = Load();
                // The delegate runs inside the lock; if it throws, nothing is written. Because the
                // lock is re-entrant, repository reads made from the delegate do not block, but
                // they see the file as it was before this update.
                update(cacheItems);
                IOOperation ioOperation = ObjectFactory.GetInstance<IOOperation>();
                // Load copes with a missing file, but writing needs the folder, so it is created
                // before the first save.
                ioOperation.CreateDirectory(Path.GetDirectoryName(_cacheFilePath));
                // FileMode.Create truncates the old content, and FileShare.None keeps other
                // readers out while the list is written.
                using (var stream = ioOperation.OpenFile(_cacheFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    _serializer.Serialize(stream, cacheItems);
                }
            }
        }

        /// <inheritdoc/>
        public virtual CacheItemChangeInfo[] GetCacheItemsOfDictation(CacheItemInfoWithoutId cacheItem)
        {
            Trace.LogEnter(nameof(LocalCacheRepository), nameof(GetCacheItemsOfDictation), "{0}", cacheItem.Name);

            CacheItemChangeInfo[] cacheItems = GetCacheItems();
            // The first record that names the same file decides the dictation; names and
            // hierarchies match case-insensitively, and a null hierarchy equals "".
            CacheItemChangeInfo fileCacheItem = cacheItems.FirstOrDefault(c => c.CacheItemInfoWithHash.IsSameFile(cacheItem));
            if (fileCacheItem == null)
            {
                return new CacheItemChangeInfo[0];
            }
            // All records with that dictation id are returned, whatever their subscription or
            // webfolder.
            return cacheItems.Where(c => c.CacheItemInfoWithHash.DictationId == fileCacheItem.CacheItemInfoWithHash.DictationId).ToArray();
        }

        /// <summary>
        /// Returns, for each dictation of the subscription that has a pending operation and is not in
        /// the upload queue, all its records. No record marks a dictation processed in the background
        /// or by speech recognition, so the two flags leave none out.
        /// </summary>
        public virtual List<CacheItemChangeInfo[]> GetPendingDictationCacheItemsNotInUploadQueue(int subscriptionId, bool excludeBackgroundProcessedItems, bool isSRQueueRunning)
        {
            Trace.LogEnter(nameof(LocalCacheRepository), nameof(GetPendingDictationCacheItemsNotInUploadQueue), "{0}", subscriptionId);

            // A dictation whose records are {no operation, Delete}, neither in the queue, is
            // returned with both records; one queued record leaves the whole dictation out.
            return GetCacheItems()
                .Where(c => c.CacheItemInfoWithHash.SubscriptionId == subscriptionId)
                .GroupBy(c => c.CacheItemInfoWithHash.DictationId)
                .Where(dictation => dictation.Any(c => c.Operation.HasValue) && !dictation.Any(c => c.IsInUploadQueue))
                .Select(dictation => dictation.ToArray())
                .ToList();
        }

        /// <inheritdoc/>
        public virtual bool GetCacheItemNewlyArrivedValue(CacheItemInfoWithoutId cacheItem)
        {
            Trace.LogEnter(nameof(LocalCacheRepository), nameof(GetCacheItemNewlyArrivedValue), "{0}", cacheItem.Name);

            return GetCacheItems().Any(c => c.CacheItemInfoWithHash.IsSameFile(cacheItem) && c.IsNewlyArrived);
        }

        #endregion

        #region Private methods

        private List<CacheItemChangeInfo> Load()
        {
            IOOperation ioOperation = ObjectFactory.GetInstance<IOOperation>();
            // A missing file is an empty cache, so the first update creates the file.
            if (!ioOperation.FileExists(_cacheFilePath))
            {
                return new List<CacheItemChangeInfo>();
            }
            using (var stream = ioOperation.OpenFile(_cacheFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (List<CacheItemChangeInfo>)_serializer.Deserialize(stream);
            }
        }

        #endregion
    }
}
