/*
 * Carries the local folder paths to refresh and two flags that are fixed at construction.
 */
namespace SpExec.WebDrive.Client.ThreadParams
{
    public class RefreshFolderThreadParam : WebDriveThreadParamBase
    {
        #region Properties

        public string[] LocalFolderPaths { get; private set; }

        public bool ShowError { get; private set; }

        public bool StartedByUserInUI { get; private set; }
        #endregion

        /// <summary>
        /// Chains to the full constructor with both flags false, so callers that pass only paths
        /// get neither flag.
        /// </summary>
        public RefreshFolderThreadParam(string[] localFolderPaths) : this(localFolderPaths, false, false)
        {
        }

        public RefreshFolderThreadParam(string[] localFolderPaths, bool showError, bool startedByUserInUI)
        {
            LocalFolderPaths = localFolderPaths;
            ShowError = showError;
            StartedByUserInUI = startedByUserInUI;
        }
    }
}
