using System;
using Zentevik.GALNENIA.SpeechExec.DictController;

namespace SpExec.WebDrive.Client.Interfaces
{
    /// <summary>
    /// The host's window that a SpeechExec List operation reports to.
    /// </summary>
    public interface IWebDriveViewBase
    {
        int SubscriptionId { get; }

        bool ExcludeBackgroundProcessedItems { get; }

        bool IsSRQueueRunning { get; }

        void UpdateProgressText(string text);

        void UpdateProgressPercent(int percent);

        void InterruptBackgroundSynchronizationAndWaitForExitIfRunning();

        void HandleExceptions(Exception exception);

        void ShowErrorDialog(string message);
    }

    /// <summary>
    /// The host's window that refreshes or backs up a local webfolder.
    /// </summary>
    public interface IRefreshFolderView : IWebDriveViewBase
    {
        /// <summary>
        /// Returns the paths of the dictations' .xml files in the folder.
        /// </summary>
        string[] GetXmlFilesInFolder(string folderPath);
    }

    /// <summary>
    /// The host's window that edits the properties of several dictations.
    /// </summary>
    public interface IEditDictationPropertiesView : IWebDriveViewBase
    {
        /// <summary>
        /// Returns the dictation's properties, read from its .xml file.
        /// </summary>
        DictationProperty GetDictationPropertyObjectWithoutCaching(string dictationFilePath);

        void SetDictationPropertiesReadOnly();

        /// <summary>
        /// The dictations opened for editing, locked by the check-out or read-only.
        /// </summary>
        string[] OpenedDictations { set; }
    }
}
