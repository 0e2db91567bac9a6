using System;
using System.Collections.Generic;
using SpExec.WebDrive.LocalCache.Model;

namespace SpExec.WebDrive.LocalCache.Interfaces
{
    /// <summary>
    /// The records of the local cache, one a file.
    /// </summary>
    public interface ILocalCacheRepository
    {
        /// <summary>
        /// Returns every record.
        /// </summary>
        CacheItemChangeInfo[] GetCacheItems();

        /// <summary>
        /// Changes the records in one step: update gets them all and may add, change or remove.
        /// </summary>
        void UpdateCacheItems(Action<List<CacheItemChangeInfo>> update);

        /// <summary>
        /// Returns all records of the dictation that the file belongs to; empty when it is not cached.
        /// </summary>
        CacheItemChangeInfo[] GetCacheItemsOfDictation(CacheItemInfoWithoutId cacheItem);

        /// <summary>
        /// Returns, for each dictation of the subscription that has a pending operation and is not in
        /// the upload queue, all its records.
        /// </summary>
        List<CacheItemChangeInfo[]> GetPendingDictationCacheItemsNotInUploadQueue(int subscriptionId, bool excludeBackgroundProcessedItems, bool isSRQueueRunning);

        /// <summary>
        /// True when the file was newly downloaded from the server.
        /// </summary>
        bool GetCacheItemNewlyArrivedValue(CacheItemInfoWithoutId cacheItem);
    }
}
