namespace SpExec.WebDrive.Client.Exceptions
{
    /// <summary>
    /// Why a folder cannot take a backup of a SpeechExec List folder.
    /// </summary>
    public enum BackupTargetFolderError
    {
        Unknown,
        FolderDoesNotExists,
        FolderIsNotWriteable,
        FolderIsNotEmpty,
        FolderIsWebDriveBackStorage
    }
}
