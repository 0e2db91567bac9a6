/*
 * Tests the edit-dictation flow against the in-memory server from the shared base. A dictation is
 * written into the webfolder, recorded in the local cache and uploaded; then a view model collects
 * the selected paths, checks them out and checks them in. The helpers run in that order, so each
 * test starts from a dictation the server already holds. Assertions read three things: the XML
 * state on disk, the server's copy, and what the recording view received. Together they cover
 * logon decisions, upload-queue filtering, a conflicting server change, read-only opening and
 * offline editing.
 */
using System.IO;
using System.Linq;
using System.ServiceModel;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Exceptions;
using SpExec.WebDrive.Client.Helpers;
using SpExec.WebDrive.Client.ViewModels.MultipleDictationOperations;
using SpExec.WebDrive.Client.WebDriveServer;
using SpExec.WebDrive.LocalCache.Model;
using SpExec.WebDrive.LocalCache.Repositories;
using Xunit;

namespace SpExec.WebDrive.Client.Tests
{
    public class EditDictationTests : WebDriveTestBase
    {
        /// <summary>
        /// Returns the XML path of a dictation whose files are written locally, recorded in the
        /// cache and pushed to the server by one client synchronization. The state string goes into
        /// the XML as given, so a test can start from a state other than Finished.
        /// </summary>
        private string UploadedDictation(string name, string state = "Finished")
        {
            string xmlPath = WriteDictation(name, state: state);
            RecordDictation(xmlPath);
            new SynchronizationHelper().SynchronizeFromClient(View);
            return xmlPath;
        }

        /// <summary>
        /// Builds the view model for the paths and fails the test at once if collecting them
        /// returns false, so callers get a view model ready for CheckOut.
        /// </summary>
        private EditDictationPropertiesVM CollectedViewModel(params string[] paths)
        {
            var viewModel = new EditDictationPropertiesVM(View);
            Assert.True(viewModel.CollectWebDrivenDictationsNotInUploadQueue(paths));
            return viewModel;
        }

        /// <summary>
        /// Reads the state through a new DictationProperty for the path, so each assertion sees
        /// what the last check-out or check-in left in the file.
        /// </summary>
        private static enDictationState LocalState(string xmlPath)
        {
            return new DictationProperty(xmlPath).State;
        }

        [Fact]
        public void TryLoginToWebDriveIfNeeded_LogsOnOnlyForSpeechExecListPaths()
        {
            // The base view model decides per call whether a logon is needed, from the kind of
            // paths it is given.
            var viewModel = new MultipleDictationOperationVMBase(View);
            string localPath = Path.Combine(Path.GetTempPath(), "local.xml");

            // A path outside the webfolder needs no logon: the call succeeds and the view gets no
            // progress text.
            Assert.True(viewModel.TryLoginToWebDriveIfNeeded(new[] { localPath }));
            Assert.Empty(View.ProgressTexts);

            // Once a webfolder dictation is in the selection, the logon runs against the
            // registered server and the connection stays online.
            Assert.True(viewModel.TryLoginToWebDriveIfNeeded(new[] { localPath, WriteDictation("d1") }));
            Assert.False(new ConnectionManager().IsOffline);

            // Registering null as the service makes the server unreachable. With connection errors
            // ignored, the call returns false, switches to offline mode and hands no exception to
            // the view.
            ObjectFactory.RegisterInstance<IWebDriveService>(null);
            Assert.False(viewModel.TryLoginToWebDriveIfNeeded(new[] { WriteDictation("d1") }, ErrorHandlingType.DoNotShowErrorsAndIgnoreConnectionErrors));
            Assert.True(new ConnectionManager().IsOffline);
            Assert.Empty(View.Exceptions);

            // With default error handling, the same offline situation returns true but reports
            // exactly one OfflineModeException.
            Assert.True(viewModel.TryLoginToWebDriveIfNeeded(new[] { WriteDictation("d1") }));
            Assert.IsType<OfflineModeException>(Assert.Single(View.Exceptions));
        }

        [Fact]
        public void CollectWebDrivenDictationsNotInUploadQueue_SortsTheSelection()
        {
            // Both dictations reach the server first. Then only the d1 records of this test's
            // webfolder are marked Delete and put in the upload queue, so d1 counts as queued and
            // d2 does not.
            string queuedPath = UploadedDictation("d1");
            string freePath = UploadedDictation("d2");
            new LocalCacheRepository().UpdateCacheItems(cacheItems =>
            {
                foreach (CacheItemChangeInfo cacheItem in cacheItems.Where(c => c.CacheItemInfoWithHash.Name.StartsWith("d1.") && c.CacheItemInfoWithHash.WebfolderId == WebfolderId))
                {
                    cacheItem.Operation = LocalCacheOperation.Delete;
                    cacheItem.IsInUploadQueue = true;
                }
            });

            // The queued dictation is listed separately as only existing locally, and only d2
            // counts as collectable.
            EditDictationPropertiesVM viewModel = CollectedViewModel(queuedPath, freePath);
            Assert.Equal(new[] { queuedPath }, viewModel.WebDriveDictationInUploadQueueAndOnlyExistsLocally);
            Assert.Equal(1, viewModel.NumberOfWebDrivenDictationsNotInUploadQueue);

            // Collecting d2 together with a path outside the webfolder returns false and resets
            // the count to zero; CheckOut then has nothing to work on and returns false.
            Assert.False(viewModel.CollectWebDrivenDictationsNotInUploadQueue(new[] { freePath, Path.Combine(Path.GetTempPath(), "local.xml") }));
            Assert.Equal(0, viewModel.NumberOfWebDrivenDictationsNotInUploadQueue);
            Assert.False(viewModel.CheckOut(false));
        }

        [Fact]
        public void CheckOutAndCheckIn_Online_LockAndRestoreTheDictationOnTheServer()
        {
            string xmlPath = UploadedDictation("d1");
            EditDictationPropertiesVM viewModel = CollectedViewModel(xmlPath);

            // Check-out with false writes InProgress into both the local XML and the server copy,
            // and asks the view to open the dictation.
            Assert.True(viewModel.CheckOut(false));
            Assert.Equal(enDictationState.InProgress, LocalState(xmlPath));
            Assert.Contains("InProgress", ServerContent("d1.xml"));
            Assert.Equal(new[] { xmlPath }, View.OpenedDictations);

            // CheckInChanges writes Finished back on both sides and reports its own progress text,
            // with no exception.
            viewModel.CheckIn(EditDictationPropertiesCheckInType.CheckInChanges);
            Assert.Equal(enDictationState.Finished, LocalState(xmlPath));
            Assert.Contains("Finished", ServerContent("d1.xml"));
            Assert.Contains("Applying changes on dictation...", View.ProgressTexts);
            Assert.Empty(View.Exceptions);

            // A revert after the check-in is still accepted and reports a different progress text.
            viewModel.CheckIn(EditDictationPropertiesCheckInType.RevertChanges);
            Assert.Contains("Reverting dictation to initial state...", View.ProgressTexts);
        }

        [Fact]
        public void CheckOut_Online_DictationChangedOnServerKeepsInProgressAndReportsIt()
        {
            string xmlPath = UploadedDictation("d1");
            // The dictation id is derived from the local records. Another client stores an
            // Archived XML under that id, so the server copy no longer matches what this client
            // uploaded.
            UploadFromOtherClient(new MainController().CreateCacheItemsOfDictation(new DictationProperty(xmlPath), View).GetDictationId(), "d1.xml", "<Dictation><State>Archived</State></Dictation>");

            // Check-out returns false, yet the local XML has already turned InProgress. The view
            // receives one SynchronizeFromClientException that wraps the server's
            // DictationChangedOnServerFault.
            Assert.False(CollectedViewModel(xmlPath).CheckOut(false));

            Assert.Equal(enDictationState.InProgress, LocalState(xmlPath));
            var exception = Assert.IsType<SynchronizeFromClientException>(Assert.Single(View.Exceptions));
            Assert.IsType<FaultException<DictationChangedOnServerFault>>(exception.InnerException);
        }

        [Fact]
        public void CheckOut_Online_OpensSuspendedAndInProgressDictationsReadOnly()
        {
            string suspendedPath = UploadedDictation("d1");
            string inProgressPath = UploadedDictation("d2", "InProgress");
            // With the subscription suspended and d2 already InProgress, check-out still returns
            // true. The view is switched to read-only exactly once for the two dictations, both
            // are opened, and d1 keeps Finished.
            Server.SuspendedSubscriptions.Add(View.SubscriptionId);

            Assert.True(CollectedViewModel(suspendedPath, inProgressPath).CheckOut(false));

            Assert.Equal(1, View.ReadOnlyCalls);
            Assert.Equal(new[] { suspendedPath, inProgressPath }, View.OpenedDictations);
            Assert.Equal(enDictationState.Finished, LocalState(suspendedPath));
            Assert.Empty(View.Exceptions);
        }

        [Fact]
        public void CheckOutAndCheckIn_Offline_EditOnlyDictationsNeverUploaded()
        {
            // d1 has reached the server while d2 is only recorded locally; registering null
            // afterwards makes the view model work offline.
            string uploadedPath = UploadedDictation("d1");
            string newPath = WriteDictation("d2");
            RecordDictation(newPath);
            ObjectFactory.RegisterInstance<IWebDriveService>(null);
            EditDictationPropertiesVM viewModel = CollectedViewModel(uploadedPath, newPath);

            // Offline, only the never-uploaded d2 becomes InProgress. d1 stays Finished, and the
            // view goes read-only once.
            Assert.True(viewModel.CheckOut(false));
            Assert.Equal(1, View.ReadOnlyCalls);
            Assert.Equal(enDictationState.Finished, LocalState(uploadedPath));
            Assert.Equal(enDictationState.InProgress, LocalState(newPath));
            // The cache entry for d2.xml must carry the hash of the file as it is after check-out
            // rewrote its state, so the cache is updated along with the file.
            var localCacheHelper = new LocalCacheHelper();
            CacheItemInfoWithHash[] newCacheItems = new MainController().CreateCacheItemsOfDictation(new DictationProperty(newPath), View);
            Assert.Contains(localCacheHelper.GetCacheItemsOfDictation(newCacheItems.GetDictationId()),
                c => c.CacheItemInfoWithHash.Name == "d2.xml" && c.CacheItemInfoWithHash.Hash.SequenceEqual(newCacheItems.First(n => n.Name == "d2.xml").Hash));

            // Check-in restores Finished and leaves every record of d2 marked AddOrUpdate, and the
            // dictation still counts as newly created.
            viewModel.CheckIn(EditDictationPropertiesCheckInType.CheckInChanges);
            Assert.Equal(enDictationState.Finished, LocalState(newPath));
            Assert.All(localCacheHelper.GetCacheItemsOfDictation(newCacheItems.GetDictationId()), c => Assert.Equal(LocalCacheOperation.AddOrUpdate, c.Operation));
            Assert.True(localCacheHelper.IsNewlyCreatedDictation(newCacheItems));
        }
    }
}
