/*
 * Runs one dictation through the client from start to finish. It registers a server connection,
 * writes an XML file and an audio file into a new local webfolder, records both in the local cache
 * and synchronises them from the client. It then deletes the audio and fetches the missing files
 * back, and finally backs the webfolder up. Each step relies on the one before: the cache records
 * need the files on disk, and the synchronisation needs the pending records. The exit code is 0
 * only when the backup succeeds.
 */
using System;
using System.IO;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpExec.WebDrive.Client;
using SpExec.WebDrive.Client.BackupWebDriveFolder;
using SpExec.WebDrive.Client.Controllers;
using SpExec.WebDrive.Client.Helpers;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.WebDriveServer;
using SpExec.WebDrive.LocalCache.Model;
using SpExec.WebDrive.WebRole.Service;

namespace SyncExample
{
    /// <summary>
    /// The host's window, printing to the console.
    /// </summary>
    internal class ConsoleView : IRefreshFolderView
    {
        /// <summary>
        /// Every server call and the local webfolder path use this fixed subscription id.
        /// </summary>
        public int SubscriptionId { get { return 1; } }
        public bool ExcludeBackgroundProcessedItems { get { return false; } }
        public bool IsSRQueueRunning { get { return false; } }
        public void UpdateProgressText(string text) { Console.WriteLine("  progress: " + text); }
        /// <summary>
        /// Percent updates are dropped; only progress text is printed.
        /// </summary>
        public void UpdateProgressPercent(int percent) { }
        public void InterruptBackgroundSynchronizationAndWaitForExitIfRunning() { }
        public void HandleExceptions(Exception exception) { Console.WriteLine("  error: " + exception.Message); }
        public void ShowErrorDialog(string message) { Console.WriteLine("  error dialog: " + message); }
        /// <summary>
        /// Subfolders are searched too, so XML files at any depth under the folder are returned.
        /// </summary>
        public string[] GetXmlFilesInFolder(string folderPath) { return Directory.GetFiles(folderPath, "*.xml", SearchOption.AllDirectories); }
    }

    /// <summary>
    /// Synchronises one dictation with the SpeechExec List server stand-in and backs its webfolder up,
    /// as a host program does. Usage: SyncExample.exe [empty backup folder]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // This must come before any server call: ConnectionManager.GetWebDriveService throws
            // OfflineModeException when no IWebDriveService is registered.
            ObjectFactory.RegisterInstance<IWebDriveService>(new WebDriveService());
            var view = new ConsoleView();
            // A new Guid as webfolder id gives each run its own empty folder.
            string webfolderPath = new WebDriveUtility().GetLocalPathForWebfolderId(view.SubscriptionId, Guid.NewGuid());
            Directory.CreateDirectory(webfolderPath);

            // Both files share the base name "dictation", which is how CreateCacheItemsOfDictation
            // gathers them: it takes every file in the XML's folder whose name without extension
            // matches, ignoring case.
            string xmlPath = Path.Combine(webfolderPath, "dictation.xml");
            string audioPath = Path.Combine(webfolderPath, "dictation.dss");
            File.WriteAllText(xmlPath, "<Dictation><State>Finished</State></Dictation>");
            File.WriteAllText(audioPath, "audio");
            Console.WriteLine("Wrote " + xmlPath);

            // The cache does not hold this dictation yet, so the items get a new dictation id,
            // each with the MD5 hash of its file.
            CacheItemInfoWithHash[] cacheItems = new MainController().CreateCacheItemsOfDictation(new DictationProperty(xmlPath), view);
            // Both files are new to the cache, so both records get the AddOrUpdate operation and
            // the synchronisation has something to upload.
            new LocalCacheHelper().UpdateDictationInLocalCache(cacheItems.GetDictationId(), cacheItems);
            new SynchronizationHelper().SynchronizeFromClient(view);
            // FinalizeCachedOperations clears Operation once an upload succeeds, so 0 here means
            // both files reached the server.
            Console.WriteLine("Synchronised from the client: files still pending = "
                + new LocalCacheHelper().GetCacheItemsOfDictation(cacheItems.GetDictationId()).Count(c => c.Operation.HasValue));

            // Removing the audio gives ObtainMissingDictationFiles a file to bring back from the
            // server.
            File.Delete(audioPath);
            string obtainedPath = new WebDriveUtility().ObtainMissingDictationFiles(xmlPath, view, true,
                GetWebDriveFileTypes.Xml | GetWebDriveFileTypes.Audio | GetWebDriveFileTypes.Document);
            Console.WriteLine("Obtained missing files of " + obtainedPath + ": audio is back = " + File.Exists(audioPath));

            // A folder under the temp path named by a new Guid starts out empty, as the backup
            // needs; a given folder should be empty too.
            string backupPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(backupPath);
            BackupWebDriveFolderResult result = new WebDriveFolderBackupCreator(view).CreateWebDriveFolderBackup(webfolderPath, backupPath);
            Console.WriteLine("Backup into " + backupPath + ": succeeded = " + result.Succeeded + ", dictations = " + result.BackedUpDictations);

            return result.Succeeded ? 0 : 1;
        }
    }
}
