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

namespace SpExec.WebDrive.Client
{
    /// <summary>
    /// The file types of a dictation that are synchronized.
    /// </summary>
    [Flags]
    public enum GetWebDriveFileTypes
    {
        Xml = 1,
        Audio = 2,
        Document = 4
    }

    public static class GetWebDriveFileTypesExtensions
    {
        public static bool IsAudioNeeded(this GetWebDriveFileTypes fileTypes)
        {
            return (fileTypes & GetWebDriveFileTypes.Audio) != 0;
        }

        public static bool IsDocumentNeeded(this GetWebDriveFileTypes fileTypes)
        {
            return (fileTypes & GetWebDriveFileTypes.Document) != 0;
        }
    }

    /// <summary>
    /// Maps the local copies of the webfolders to the SpeechExec List, and reads and sets the
    /// states of their dictations.
    /// </summary>
    public class WebDriveUtility
    {
        #region Data members

        /// <summary>
        /// The folder that holds the local copies of the webfolders and the local cache.
        /// </summary>
        internal static readonly string WebDriveRootPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            @"Zentevik Speech\SpeechExec", "WebDrive");

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the folder of the local copy of the webfolder.
        /// </summary>
        public virtual string GetLocalPathForWebfolderId(int subscriptionId, Guid webfolderId)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(GetLocalPathForWebfolderId), "{0}, {1}", subscriptionId, webfolderId);

            return Path.Combine(WebDriveRootPath, subscriptionId.ToString(), webfolderId.ToString());
        }

        /// <summary>
        /// Returns the cache item of a file or folder inside a local webfolder.
        /// </summary>
        /// <exception cref="WebDriveFolderNotFoundException">The path lies outside of every local webfolder.</exception>
        public virtual CacheItemInfoWithoutId ConstructDictationCacheItem(string dictationFilePath, IWebDriveViewBase webDriveViewBase)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(ConstructDictationCacheItem), "{0}", dictationFilePath);

            CacheItemInfoWithoutId cacheItem = ParseWebDrivePath(dictationFilePath);
            if (cacheItem == null)
            {
                throw new WebDriveFolderNotFoundException("The path lies outside of the local webfolders: " + dictationFilePath);
            }
            return cacheItem;
        }

        /// <summary>
        /// Downloads the files of the dictation that are missing or changed on the server.
        /// </summary>
        /// <returns>The dictation's path, or "" when the dictation is gone from the server.</returns>
        public virtual string ObtainMissingDictationFiles(string dictationFilePath, IWebDriveViewBase webDriveViewBase, bool showProgress, GetWebDriveFileTypes fileTypes)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(ObtainMissingDictationFiles), "{0}, {1}", dictationFilePath, fileTypes);

            CacheItemInfoWithoutId dictationCacheItem = ConstructDictationCacheItem(dictationFilePath, webDriveViewBase);
            string localPath = GetLocalPathForWebfolderId(dictationCacheItem.SubscriptionId, dictationCacheItem.WebfolderId);
            IOOperation ioOperation = ObjectFactory.GetInstance<IOOperation>();
            CacheItemInfo[] cacheItemsOnDisk = ObjectFactory.GetInstance<ILocalCacheRepository, LocalCacheRepository>().GetCacheItemsOfDictation(dictationCacheItem)
                .Select(c => c.CacheItemInfoWithHash)
                .Where(c => ioOperation.FileExists(Path.Combine(localPath, c.Hierarchy, c.Name)))
                .ToArray();
            if (cacheItemsOnDisk.Length == 0)
            {
                return dictationFilePath;
            }

            if (showProgress)
            {
                webDriveViewBase.UpdateProgressText(Resources.SynchronizingDictationFromServer);
            }
            ObjectFactory.GetInstance<SynchronizationHelper>().SynchronizeDictationFromServer(cacheItemsOnDisk, webDriveViewBase, fileTypes);

            return ioOperation.FileExists(dictationFilePath) ? dictationFilePath : string.Empty;
        }

        /// <summary>
        /// True when the server's answer contradicts itself: a file to download has no hash, or a
        /// file is both to download and to delete.
        /// </summary>
        public virtual bool IsDictationCorrupt(WebDriveFileInfoWithDictationId[] filesToDownload, WebDriveFileInfoWithHash[] filesToDelete)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(IsDictationCorrupt));

            return (filesToDownload ?? new WebDriveFileInfoWithDictationId[0]).Any(fileToDownload => fileToDownload.Hash == null
                || (filesToDelete ?? new WebDriveFileInfoWithHash[0]).Any(fileToDelete =>
                    string.Equals(fileToDelete.Hierarchy ?? string.Empty, fileToDownload.Hierarchy ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(fileToDelete.Name, fileToDownload.Name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// True when the path lies inside a local webfolder.
        /// </summary>
        public virtual bool IsWebDrivePath(string path)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(IsWebDrivePath), "{0}", path);

            return ParseWebDrivePath(path) != null;
        }

        /// <summary>
        /// True when any of the paths lies inside a local webfolder.
        /// </summary>
        public virtual bool IsAnyWebDrivePath(string[] paths)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(IsAnyWebDrivePath));

            return paths != null && paths.Any(IsWebDrivePath);
        }

        /// <summary>
        /// True when the dictation is being edited.
        /// </summary>
        public virtual bool IsInprogressState(enDictationState dictationState)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(IsInprogressState), "{0}", dictationState);

            return dictationState == enDictationState.InProgress;
        }

        /// <summary>
        /// Sets the dictation in progress and saves its .xml file.
        /// </summary>
        public virtual void SetStateToInProgress(DictationProperty dictationProperty)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(SetStateToInProgress), "{0}", dictationProperty.FilePath);

            dictationProperty.State = enDictationState.InProgress;
            dictationProperty.Save();
        }

        /// <summary>
        /// Gives the dictation back the state it had before it was set in progress, and saves its
        /// .xml file.
        /// </summary>
        public virtual void ClearInProgressState(DictationProperty dictationProperty, enDictationState dictationState)
        {
            Trace.LogEnter(nameof(WebDriveUtility), nameof(ClearInProgressState), "{0}, {1}", dictationProperty.FilePath, dictationState);

            dictationProperty.State = dictationState;
            dictationProperty.Save();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns the cache item of a path inside a local webfolder, or null for any other path.
        /// </summary>
        private CacheItemInfoWithoutId ParseWebDrivePath(string path)
        {
            string rootPrefix = WebDriveRootPath + Path.DirectorySeparatorChar;
            string fullPath = string.IsNullOrEmpty(path) ? string.Empty : Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            if (!fullPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string[] parts = fullPath.Substring(rootPrefix.Length).Split(Path.DirectorySeparatorChar);
            int subscriptionId;
            Guid webfolderId;
            if (parts.Length < 2 || !int.TryParse(parts[0], out subscriptionId) || !Guid.TryParse(parts[1], out webfolderId))
            {
                return null;
            }

            string name = parts.Length > 2 ? parts[parts.Length - 1] : string.Empty;
            string hierarchy = parts.Length > 3 ? Path.Combine(parts.Skip(2).Take(parts.Length - 3).ToArray()) : string.Empty;
            return new CacheItemInfoWithoutId(name, hierarchy, webfolderId, subscriptionId);
        }

        #endregion
    }
}
