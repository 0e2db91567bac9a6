namespace SpExec.WebDrive.Client.ThreadParams
{
    /// <summary>
    /// Both paths are fixed at construction. NumberOfBackedUpDictations is the only settable value
    /// and starts at 0.
    /// </summary>
    public class BackupWebDriveFolderThreadParam : WebDriveThreadParamBase
    {
        #region Properties

        /// <summary>
        /// Backup local WebDrive folder path
        /// </summary>
        public string LocalFolderPath { get; private set; }

        /// <summary>
        /// Path where the local WebDrive folder will be backed-up
        /// </summary>
        public string TargetFolderPath { get; private set; }

        /// <summary>
        /// Number of backed-up dictations
        /// </summary>
        public int NumberOfBackedUpDictations { get; set; }

        #endregion

        public BackupWebDriveFolderThreadParam(string localFolderPath, string targetFolderPath)
        {
            this.LocalFolderPath = localFolderPath;
            this.TargetFolderPath = targetFolderPath;
        }
    }
}
