/*
 * Shared fixture for the WebDrive tests. Each test class instance gets a recording view with a
 * random subscription id, a fresh in-memory WebDriveService registered in ObjectFactory, and its
 * own webfolder directory; Dispose unregisters the service and deletes the directory. Helpers
 * write dictation files, record them in the local cache, act as a second client on the server and
 * read stored content back. ObjectFactory registrations are global, so the assembly attribute
 * turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpExec.WebDrive.Client;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Helpers;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.WebDriveServer;
using SpExec.WebDrive.LocalCache.Model;
using SpExec.WebDrive.WebRole.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpExec.WebDrive.Client.Tests
{
    /// <summary>
    /// The host's window as the tests see it: records what the library reports.
    /// </summary>
    internal class TestView : IEditDictationPropertiesView, IRefreshFolderView
    {
        /// <summary>
        /// Set once by the base class. Every server call, and the local webfolder path, is keyed by
        /// it.
        /// </summary>
        public int SubscriptionId { get; set; }
        public bool ExcludeBackgroundProcessedItems { get { return false; } }
        public bool IsSRQueueRunning { get { return false; } }
        /// <summary>
        /// These lists keep every progress text, exception and error dialog in arrival order for
        /// the assertions.
        /// </summary>
        public List<string> ProgressTexts = new List<string>();
        public List<Exception> Exceptions = new List<Exception>();
        public List<string> ErrorDialogs = new List<string>();
        /// <summary>
        /// Counts calls, so tests can tell how often the read-only switch happens for a whole
        /// selection.
        /// </summary>
        public int ReadOnlyCalls;
        /// <summary>
        /// Filled by the code under test with the paths it opens.
        /// </summary>
        public string[] OpenedDictations { get; set; }

        public void UpdateProgressText(string text) { ProgressTexts.Add(text); }
        public void UpdateProgressPercent(int percent) { }
        public void InterruptBackgroundSynchronizationAndWaitForExitIfRunning() { }
        public void HandleExceptions(Exception exception) { Exceptions.Add(exception); }
        public void ShowErrorDialog(string message) { ErrorDialogs.Add(message); }
        /// <summary>
        /// Searches subfolders too, so XML files at any depth of the folder are returned.
        /// </summary>
        public string[] GetXmlFilesInFolder(string folderPath) { return Directory.GetFiles(folderPath, "*.xml", SearchOption.AllDirectories); }
        public DictationProperty GetDictationPropertyObjectWithoutCaching(string path) { return new DictationProperty(path); }
        public void SetDictationPropertiesReadOnly() { ReadOnlyCalls++; }
    }

    /// <summary>
    /// A subscription of its own with one webfolder, and the in-memory server registered as the host does.
    /// </summary>
    public abstract class WebDriveTestBase : IDisposable
    {
        /// <summary>
        /// Next(1000, int.MaxValue) yields a value from 1000 up to int.MaxValue minus one, giving
        /// each test its own subscription.
        /// </summary>
        private static readonly Random SubscriptionIds = new Random();
        internal readonly TestView View = new TestView { SubscriptionId = SubscriptionIds.Next(1000, int.MaxValue) };
        /// <summary>
        /// A new server for each test instance, so server-side files never carry over between
        /// tests.
        /// </summary>
        protected readonly WebDriveService Server = new WebDriveService();
        /// <summary>
        /// A fresh id for each test; together with the subscription id it also decides the local
        /// folder.
        /// </summary>
        protected readonly Guid WebfolderId = Guid.NewGuid();
        protected readonly string WebfolderPath;

        protected WebDriveTestBase()
        {
            // Registered before anything else so code under test that looks up the service finds
            // this instance. Tests that register null here make the server unreachable.
            ObjectFactory.RegisterInstance<IWebDriveService>(Server);
            WebfolderPath = new WebDriveUtility().GetLocalPathForWebfolderId(View.SubscriptionId, WebfolderId);
            Directory.CreateDirectory(WebfolderPath);
        }

        public virtual void Dispose()
        {
            // Unregisters the service so no later test reaches this server, then deletes the
            // webfolder with everything the test wrote into it.
            ObjectFactory.RegisterInstance<IWebDriveService>(null);
            Directory.Delete(WebfolderPath, true);
        }

        /// <summary>
        /// Writes name.xml with the state, and name.dss with the audio content.
        /// </summary>
        protected string WriteDictation(string name, string audio = "audio", string state = "Finished")
        {
            File.WriteAllText(Path.Combine(WebfolderPath, name + ".dss"), audio);
            string xmlPath = Path.Combine(WebfolderPath, name + ".xml");
            File.WriteAllText(xmlPath, "<Dictation><State>" + state + "</State></Dictation>");
            return xmlPath;
        }

        /// <summary>
        /// Records the dictation's files in the local cache, as the host does after writing them.
        /// </summary>
        protected CacheItemInfoWithHash[] RecordDictation(string xmlPath)
        {
            // The dictation id used throughout the tests comes from these records.
            CacheItemInfoWithHash[] cacheItems = new MainController().CreateCacheItemsOfDictation(new DictationProperty(xmlPath), View);
            new LocalCacheHelper().UpdateDictationInLocalCache(cacheItems.GetDictationId(), cacheItems);
            return cacheItems;
        }

        /// <summary>
        /// Another client stores a file of the dictation on the server; null content deletes it.
        /// </summary>
        protected void UploadFromOtherClient(Guid dictationId, string name, string content)
        {
            // Looks up the hash the server holds for this file, or null if it has none. That hash
            // becomes OriginalFile, so the upload names the server version it replaces.
            byte[] serverHash = Server.GetChanges(View.SubscriptionId, WebfolderId, dictationId, new WebDriveFileInfoWithHash[0])
                .FilesToDownload.Where(f => f.Name == name).Select(f => f.Hash).FirstOrDefault();
            // With null content, CurrentFile and the byte array are both null, which is how a
            // deletion is sent.
            Server.UploadFile(View.SubscriptionId, WebfolderId, dictationId, new WebDriveFileClientStatusForUpload
            {
                OriginalFile = serverHash == null ? null : new WebDriveFileInfoWithHash { Hierarchy = "", Name = name, Hash = serverHash },
                CurrentFile = content == null ? null : new WebDriveFileInfoWithHash { Hierarchy = "", Name = name }
            }, content == null ? null : System.Text.Encoding.UTF8.GetBytes(content));
        }

        protected string ServerContent(string name)
        {
            // Decodes the stored bytes as UTF-8, the same encoding UploadFromOtherClient uses.
            return System.Text.Encoding.UTF8.GetString(Server.DownloadFile(View.SubscriptionId, WebfolderId, new WebDriveFileInfoBase { Hierarchy = "", Name = name }));
        }
    }
}
