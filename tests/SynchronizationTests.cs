/*
 * Tests the synchronization helper between the local cache and the in-memory server. It covers
 * uploads, deletions, upload-queue retries, recovery after an interrupted upload, downloads that
 * must stay inside the webfolder, contradictory server answers and the newly-arrived check. Each
 * test records dictations through the shared base and drives one helper call. It then compares the
 * server's GetChanges answer or stored content, the cache records with their pending operation,
 * and the texts and exceptions the view collected. Service and controller instances are swapped
 * through ObjectFactory, and a test that replaces one registers it back before the steps that need
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Exceptions;
using SpExec.WebDrive.Client.Helpers;
using SpExec.WebDrive.Client.WebDriveServer;
using SpExec.WebDrive.LocalCache.Model;
using SpExec.WebDrive.LocalCache.Repositories;
using Xunit;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.Shared;
using enDictationState = Zentevik.GALNENIA.SpeechExec.DictController.enDictationState;

namespace SpExec.WebDrive.Client.Tests
{
    public class SynchronizationTests : WebDriveTestBase
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so these helpers are reused
        /// only within one test.
        /// </summary>
        private readonly SynchronizationHelper _synchronizationHelper = new SynchronizationHelper();
        private readonly LocalCacheHelper _localCacheHelper = new LocalCacheHelper();

        /// <summary>
        /// Asks the server which files a client holding exactly these records would have to
        /// download or delete; empty lists mean the server matches the cache. Every element is cast
        /// to CacheItemInfoWithHash, so passing records of another type makes the cast throw.
        /// </summary>
        private GetChangesResult ServerChanges(CacheItemInfo[] cacheItems)
        {
            return Server.GetChanges(View.SubscriptionId, WebfolderId, cacheItems.GetDictationId(),
                cacheItems.Cast<CacheItemInfoWithHash>().Select(c => new WebDriveFileInfoWithHash { Hierarchy = c.Hierarchy, Name = c.Name, Hash = c.Hash }).ToArray());
        }

        /// <summary>
        /// Overwrites the pending operation and the queue flag on every record of one dictation. A
        /// null operation means nothing is pending, which is how the other assertions read a
        /// finished synchronization.
        /// </summary>
        private void SetOperation(Guid dictationId, LocalCacheOperation? operation, bool isInUploadQueue)
        {
            new LocalCacheRepository().UpdateCacheItems(cacheItems =>
            {
                foreach (CacheItemChangeInfo cacheItem in cacheItems.Where(c => c.CacheItemInfoWithHash.DictationId == dictationId))
                {
                    cacheItem.Operation = operation;
                    cacheItem.IsInUploadQueue = isInUploadQueue;
                }
            });
        }

        [Fact]
        public void SynchronizeFromClient_UploadsNewDictationAndFinalizesIt()
        {
            // The returned records, one per file of d1, give the dictation id the later checks
            // use.
            CacheItemInfoWithHash[] cacheItems = RecordDictation(WriteDictation("d1"));

            // One client synchronization uploads d1. Afterwards the server needs nothing
            // downloaded or deleted for these records, holds the audio, and every local record has
            // its operation cleared.
            _synchronizationHelper.SynchronizeFromClient(View);

            GetChangesResult changes = ServerChanges(cacheItems);
            Assert.Empty(changes.FilesToDownload);
            Assert.Empty(changes.FilesToDelete);
            Assert.Equal("audio", ServerContent("d1.dss"));
            Assert.All(_localCacheHelper.GetCacheItemsOfDictation(cacheItems.GetDictationId()), c => Assert.Null(c.Operation));
            Assert.Contains("Uploading d1.xml...", View.ProgressTexts);
        }

        [Fact]
        public void SynchronizeFromClient_DeletesDictationWhoseRecordsAreAllDelete()
        {
            CacheItemInfoWithHash[] cacheItems = RecordDictation(WriteDictation("d1"));
            _synchronizationHelper.SynchronizeFromClient(View);
            // After the upload, marking both records Delete without queueing them makes the next
            // synchronization remove the dictation. The server then lists both files for deletion,
            // and the cache keeps no record of it.
            SetOperation(cacheItems.GetDictationId(), LocalCacheOperation.Delete, false);

            _synchronizationHelper.SynchronizeFromClient(View);

            Assert.Equal(2, ServerChanges(cacheItems).FilesToDelete.Length);
            Assert.Empty(_localCacheHelper.GetCacheItemsOfDictation(cacheItems.GetDictationId()));
            Assert.Contains("Deleting d1.xml...", View.ProgressTexts);
        }

        [Fact]
        public void SynchronizeFromClient_WrapsFailureWithTheDictationsChanges()
        {
            CacheItemInfoWithHash[] cacheItems = RecordDictation(WriteDictation("d1"));
            // A suspended subscription makes the upload fail. The helper throws a
            // SynchronizeFromClientException whose inner fault is SubscriptionSuspendedFault and
            // which carries the two pending records of this dictation.
            Server.SuspendedSubscriptions.Add(View.SubscriptionId);

            var exception = Assert.Throws<SynchronizeFromClientException>(() => _synchronizationHelper.SynchronizeFromClient(View));

            Assert.IsType<FaultException<SubscriptionSuspendedFault>>(exception.InnerException);
            Assert.Equal(2, exception.DictationCacheItemChanges.Length);
            Assert.All(exception.DictationCacheItemChanges, c => Assert.Equal(cacheItems.GetDictationId(), c.CacheItemInfoWithHash.DictationId));
        }

        [Fact]
        public void SynchronizeDictationFromUploadQueue_UploadsAndDequeues_OrStaysQueuedOnFailure()
        {
            string xmlPath = WriteDictation("d1");
            Guid dictationId = RecordDictation(xmlPath).GetDictationId();
            // Records queued as AddOrUpdate are left alone by SynchronizeFromClient. The query
            // with a null dictation id asks for the whole webfolder and shows the server still has
            // nothing to send.
            SetOperation(dictationId, LocalCacheOperation.AddOrUpdate, true);
            _synchronizationHelper.SynchronizeFromClient(View);
            Assert.Empty(Server.GetChanges(View.SubscriptionId, WebfolderId, null, new WebDriveFileInfoWithHash[0]).FilesToDownload);

            // Without a service, the queued upload returns false and the XML stays InUploadQueue
            // for a later retry.
            ObjectFactory.RegisterInstance<IWebDriveService>(null);
            Assert.False(_synchronizationHelper.SynchronizeDictationFromUploadQueue(dictationId, View));
            Assert.Equal(CacheItemStateInUploadQueue.InUploadQueue, _localCacheHelper.GetCacheItemStateInUploadQueue(xmlPath, View));

            // With the server registered again, the same call uploads the audio, takes the
            // dictation out of the queue and clears every record's operation.
            ObjectFactory.RegisterInstance<IWebDriveService>(Server);
            Assert.True(_synchronizationHelper.SynchronizeDictationFromUploadQueue(dictationId, View));
            Assert.Equal("audio", ServerContent("d1.dss"));
            Assert.Equal(CacheItemStateInUploadQueue.NotInUploadQueue, _localCacheHelper.GetCacheItemStateInUploadQueue(xmlPath, View));
            Assert.All(_localCacheHelper.GetCacheItemsOfDictation(dictationId), c => Assert.Null(c.Operation));
        }

        /// <summary>
        /// Controller double that answers every per-dictation change query with null, which the
        /// test registers through ObjectFactory.
        /// </summary>
        private class NoChangesController : FileTransferController
        {
            public override GetChangesResult GetChangesForDictation(Guid webfolderId, CacheItemInfo[] dictationCacheItems, Interfaces.IWebDriveViewBase webDriveViewBase)
            {
                return null;
            }
        }

        [Fact]
        public void CheckIfDictationAlreadySynchronized_TrueAfterInterruptedFinalizing()
        {
            CacheItemInfoWithHash[] cacheItems = RecordDictation(WriteDictation("d1"));
            Guid dictationId = cacheItems.GetDictationId();
            // A freshly recorded dictation whose upload has not begun is not yet synchronized.
            Assert.False(_synchronizationHelper.CheckIfDictationAlreadySynchronized(_localCacheHelper.GetCacheItemsOfDictation(dictationId), cacheItems, WebfolderId, View));

            // Marks the records as having an upload begun, the state left behind when an upload is
            // interrupted before it is finalized.
            _localCacheHelper.SetBeginUploadStartedOfDictation(cacheItems);
            // A server that answers no changes leaves the dictation not synchronized.
            ObjectFactory.RegisterInstance<FileTransferController>(new NoChangesController());
            // Record.Exception catches anything thrown, including a failed Assert.False. This way
            // the double is unregistered on the next line before the outcome is checked, and later
            // steps use the regular controller.
            Exception noChangesException = Record.Exception(() => Assert.False(_synchronizationHelper.CheckIfDictationAlreadySynchronized(_localCacheHelper.GetCacheItemsOfDictation(dictationId), cacheItems, WebfolderId, View)));
            ObjectFactory.RegisterInstance<FileTransferController>(null);
            Assert.Null(noChangesException);

            // Uploading through the controller without finalizing the records makes the server
            // match the cache, which now counts as already synchronized.
            new FileTransferController().UploadDictation(dictationId, WebfolderId, WebfolderPath, _localCacheHelper.GetCacheItemsOfDictation(dictationId), View, false);
            Assert.True(_synchronizationHelper.CheckIfDictationAlreadySynchronized(_localCacheHelper.GetCacheItemsOfDictation(dictationId), cacheItems, WebfolderId, View));

            // The interrupted dictation is finalized without a new upload, which the server would refuse now.
            Server.SuspendedSubscriptions.Add(View.SubscriptionId);
            _synchronizationHelper.SynchronizeFromClient(View);
            Assert.All(_localCacheHelper.GetCacheItemsOfDictation(dictationId), c => Assert.Null(c.Operation));
        }

        [Fact]
        public void SynchronizeDictationFromServer_TakesServerChangesAndKeepsPendingFiles()
        {
            string xmlPath = WriteDictation("d1");
            // d1.doc sits in the webfolder next to d1's files; the handled names later show it
            // belongs to the dictation.
            File.WriteAllText(Path.Combine(WebfolderPath, "d1.doc"), "document");
            CacheItemInfoWithHash[] cacheItems = RecordDictation(xmlPath);
            Guid dictationId = cacheItems.GetDictationId();
            _synchronizationHelper.SynchronizeFromClient(View);
            // The other client replaces the audio and the XML on the server and deletes the doc
            // there.
            UploadFromOtherClient(dictationId, "d1.dss", "new audio");
            UploadFromOtherClient(dictationId, "d1.xml", "<Dictation><State>Archived</State></Dictation>");
            UploadFromOtherClient(dictationId, "d1.doc", null);
            // Locally the XML is edited again and recorded again, so it has a pending change the
            // server has not seen.
            File.WriteAllText(xmlPath, "<Dictation><State>Pre_EditingSigning</State></Dictation>");
            RecordDictation(xmlPath);
            CacheItemInfo[] records = _localCacheHelper.GetCacheItemsOfDictation(dictationId).Select(c => (CacheItemInfo)c.CacheItemInfoWithHash).ToArray();

            // With the Xml filter, the returned names are d1.doc and d1.xml. The doc deletion is
            // applied locally, the audio keeps its old content, and the local XML keeps its own
            // unsent state instead of the server's Archived one.
            string[] handled = _synchronizationHelper.SynchronizeDictationFromServer(records, View, GetWebDriveFileTypes.Xml);

            Assert.Equal(new[] { "d1.doc", "d1.xml" }, handled.OrderBy(n => n));
            Assert.Equal("audio", File.ReadAllText(Path.Combine(WebfolderPath, "d1.dss")));
            Assert.False(File.Exists(Path.Combine(WebfolderPath, "d1.doc")));
            Assert.Contains("Pre_EditingSigning", File.ReadAllText(xmlPath));

            // Without the filter, the audio change is downloaded too and reported with its own
            // progress text.
            Assert.Contains("d1.dss", _synchronizationHelper.SynchronizeDictationFromServer(records, View));
            Assert.Equal("new audio", File.ReadAllText(Path.Combine(WebfolderPath, "d1.dss")));
            Assert.Contains("Downloading d1.dss...", View.ProgressTexts);
        }

        [Fact]
        public void SynchronizeDictationFilesFromServer_WritesNothingOutsideTheWebfolder()
        {
            // A file one directory above the webfolder must survive. One download entry reaches
            // for that directory through the hierarchy and the other through the name.
            string parentPath = Path.GetDirectoryName(WebfolderPath);
            File.WriteAllText(Path.Combine(parentPath, "evil.xml"), "keep");
            var filesToDownload = new[]
            {
                new WebDriveFileInfoWithDictationId { DictationId = Guid.NewGuid(), Hierarchy = "..", Name = "new.xml", Hash = new byte[16] },
                new WebDriveFileInfoWithDictationId { DictationId = Guid.NewGuid(), Hierarchy = "", Name = "../new.xml", Hash = new byte[16] }
            };

            // Neither entry is handled, the existing file keeps its content and no new file
            // appears there. The test deletes its own file afterwards because Dispose only removes
            // the webfolder.
            string[] handled = _synchronizationHelper.SynchronizeDictationFilesFromServer(filesToDownload,
                new[] { new WebDriveFileInfoWithHash { Hierarchy = "..", Name = "evil.xml" } }, WebfolderId, View);

            Assert.Empty(handled);
            Assert.Equal("keep", File.ReadAllText(Path.Combine(parentPath, "evil.xml")));
            Assert.False(File.Exists(Path.Combine(parentPath, "new.xml")));
            File.Delete(Path.Combine(parentPath, "evil.xml"));
        }

        [Fact]
        public void IsDictationCorrupt_WhenServerAnswerContradictsItself()
        {
            var utility = new WebDriveUtility();
            var file = new WebDriveFileInfoWithDictationId { Hierarchy = "", Name = "d1.xml", Hash = new byte[16] };

            // An empty second list is accepted; a second list holding D1.xml next to a download of
            // d1.xml is flagged, and so is a null second list.
            Assert.False(utility.IsDictationCorrupt(new[] { file }, new WebDriveFileInfoWithHash[0]));
            Assert.True(utility.IsDictationCorrupt(new[] { file }, new[] { new WebDriveFileInfoWithHash { Hierarchy = "", Name = "D1.xml" } }));
            Assert.True(utility.IsDictationCorrupt(new[] { new WebDriveFileInfoWithDictationId { Hierarchy = "", Name = "d1.dss" } }, null));
        }

        [Fact]
        public void IsNewlyArrived_ForSecretaryAndFinishedDictationFromServer()
        {
            // d2 comes from another client under a fresh dictation id with Finished state; d1 is
            // this client's own upload.
            Guid dictationId = Guid.NewGuid();
            UploadFromOtherClient(dictationId, "d2.xml", "<Dictation><State>Finished</State></Dictation>");
            string ownXmlPath = WriteDictation("d1");
            RecordDictation(ownXmlPath);
            _synchronizationHelper.SynchronizeFromClient(View);

            // Refreshing brings d2 into the local webfolder.
            new ViewModels.RefreshFolderVM(View).Refresh(WebfolderPath);

            string arrivedXmlPath = Path.Combine(WebfolderPath, "d2.xml");
            var uiHelper = new UIHelper();
            // Only a dictation delivered by the server, in Finished state, seen with the Secretary
            // role counts as newly arrived. Changing the role or the state, or using the client's
            // own dictation, gives false.
            Assert.True(uiHelper.IsNewlyArrived(arrivedXmlPath, View, enDictationState.Finished, enWorklistUserRoleEnum.Secretary));
            Assert.False(uiHelper.IsNewlyArrived(arrivedXmlPath, View, enDictationState.Finished, enWorklistUserRoleEnum.Author));
            Assert.False(uiHelper.IsNewlyArrived(arrivedXmlPath, View, enDictationState.Archived, enWorklistUserRoleEnum.Secretary));
            Assert.False(uiHelper.IsNewlyArrived(ownXmlPath, View, enDictationState.Finished, enWorklistUserRoleEnum.Secretary));
        }
    }
}
