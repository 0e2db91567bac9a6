using System;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Helpers;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.WebDriveServer;
using SpExec.WebDrive.LocalCache.Interfaces;
using SpExec.WebDrive.LocalCache.Model;
using SpExec.WebDrive.LocalCache.Repositories;

namespace SpExec.WebDrive.Client.ViewModels
{
    /// <summary>
    /// Refreshes the local copy of a webfolder from the SpeechExec List server.
    /// </summary>
    public class RefreshFolderVM
    {
        #region Private data members

        private IRefreshFolderView _refreshFolderView;

        #endregion

        #region Constructor

        public RefreshFolderVM(IRefreshFolderView refreshFolderView)
        {
            Trace.LogEnter(nameof(RefreshFolderVM), nameof(RefreshFolderVM));

            _refreshFolderView = refreshFolderView;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Downloads the dictations' .xml files that are new or changed on the server, and deletes
        /// the local files that the server no longer holds. Files with a pending operation stay.
        /// </summary>
        public void Refresh(string localFolderPath)
        {
            Trace.LogEnter(nameof(RefreshFolderVM), nameof(Refresh), "{0}", localFolderPath);

            Guid webfolderId = ObjectFactory.GetInstance<WebDriveUtility>().ConstructDictationCacheItem(localFolderPath, _refreshFolderView).WebfolderId;
            CacheItemInfo[] cacheItems = ObjectFactory.GetInstance<ILocalCacheRepository, LocalCacheRepository>().GetCacheItems()
                .Where(c => !c.Operation.HasValue && c.CacheItemInfoWithHash.WebfolderId == webfolderId && c.CacheItemInfoWithHash.SubscriptionId == _refreshFolderView.SubscriptionId)
                .Select(c => c.CacheItemInfoWithHash)
                .ToArray();

            GetChangesResult changes = ObjectFactory.GetInstance<FileTransferController>().GetChanges(webfolderId, cacheItems, _refreshFolderView);
            ObjectFactory.GetInstance<SynchronizationHelper>().SynchronizeDictationFilesFromServer(changes.FilesToDownload, changes.FilesToDelete, webfolderId,
                _refreshFolderView, GetWebDriveFileTypes.Xml);
        }

        #endregion
    }
}
