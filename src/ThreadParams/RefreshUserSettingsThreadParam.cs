/*
 * Holds optional local folder paths and a loosely typed settings object that can be assigned after
 * construction.
 */
namespace SpExec.WebDrive.Client.ThreadParams
{
    public class RefreshUserSettingsThreadParam : WebDriveThreadParamBase
    {
        #region Properties

        public string[] LocalFolderPaths { get; private set; }

        public object NewAppSettings { get; set; }
        #endregion

        /// <summary>
        /// Leaves LocalFolderPaths null, so readers must handle the no-paths case.
        /// </summary>
        public RefreshUserSettingsThreadParam()
        {
            LocalFolderPaths = null;
        }

        public RefreshUserSettingsThreadParam(string[] localFolderPaths)
        {
            LocalFolderPaths = localFolderPaths;
        }
    }
}
