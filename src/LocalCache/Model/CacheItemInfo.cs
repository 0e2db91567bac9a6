using System;
using System.Linq;

namespace SpExec.WebDrive.LocalCache.Model
{
    /// <summary>
    /// The pending local change of a cached file.
    /// </summary>
    public enum LocalCacheOperation
    {
        AddOrUpdate,
        Delete
    }

    /// <summary>
    /// Whether a dictation waits in the upload queue, and how.
    /// </summary>
    public enum CacheItemStateInUploadQueue
    {
        NotInUploadQueue,
        InUploadQueue,
        Deleted
    }

    /// <summary>
    /// Identifies a cached file: its name, its folder relative to the webfolder ("" at the top), the
    /// webfolder and the subscription.
    /// </summary>
    public class CacheItemInfoWithoutId
    {
        public CacheItemInfoWithoutId()
        {
        }

        public CacheItemInfoWithoutId(string name, string hierarchy, Guid webfolderId, int subscriptionId)
        {
            Name = name;
            Hierarchy = hierarchy;
            WebfolderId = webfolderId;
            SubscriptionId = subscriptionId;
        }

        public string Name { get; set; }

        public string Hierarchy { get; set; }

        public Guid WebfolderId { get; set; }

        public int SubscriptionId { get; set; }

        /// <summary>
        /// True when both stand for the same file.
        /// </summary>
        public bool IsSameFile(CacheItemInfoWithoutId other)
        {
            return SubscriptionId == other.SubscriptionId && WebfolderId == other.WebfolderId
                && string.Equals(Hierarchy ?? string.Empty, other.Hierarchy ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// A cached file with the id of the dictation it belongs to.
    /// </summary>
    public class CacheItemInfo : CacheItemInfoWithoutId
    {
        public CacheItemInfo()
        {
        }

        public CacheItemInfo(Guid dictationId, string name, string hierarchy, Guid webfolderId, int subscriptionId)
            : base(name, hierarchy, webfolderId, subscriptionId)
        {
            DictationId = dictationId;
        }

        public Guid DictationId { get; set; }
    }

    /// <summary>
    /// A cached file with the MD5 hash of its content.
    /// </summary>
    public class CacheItemInfoWithHash : CacheItemInfo
    {
        public CacheItemInfoWithHash()
        {
        }

        public CacheItemInfoWithHash(Guid dictationId, string name, string hierarchy, Guid webfolderId, int subscriptionId, byte[] hash)
            : base(dictationId, name, hierarchy, webfolderId, subscriptionId)
        {
            Hash = hash;
        }

        public byte[] Hash { get; set; }
    }

    /// <summary>
    /// The local cache's record of a file: the file, its pending operation and its upload state.
    /// </summary>
    public class CacheItemChangeInfo
    {
        public CacheItemInfoWithHash CacheItemInfoWithHash { get; set; }

        /// <summary>
        /// The pending operation; null when nothing is pending.
        /// </summary>
        public LocalCacheOperation? Operation { get; set; }

        /// <summary>
        /// When the upload of the pending operation started; null when it did not.
        /// </summary>
        public DateTime? BeginUploadStarted { get; set; }

        /// <summary>
        /// The hash of the file that the server last had; null when it was never uploaded.
        /// </summary>
        public byte[] ServerHash { get; set; }

        public bool IsNewlyArrived { get; set; }

        public bool IsInUploadQueue { get; set; }
    }

    public static class CacheItemInfoExtensions
    {
        /// <summary>
        /// Returns the id of the dictation that the cache items belong to.
        /// </summary>
        public static Guid GetDictationId(this CacheItemInfo[] cacheItems)
        {
            return cacheItems.First().DictationId;
        }
    }
}
