/*
 * Carries an array of dictation file paths, replaceable after construction, plus the inherited
 * progress and abort state.
 */
namespace SpExec.WebDrive.Client.ThreadParams
{
    public class EncryptDecryptThreadParam : WebDriveThreadParamBase
    {
        #region Properties

        public string[] DictationFilePaths { get; set; }

        #endregion

        public EncryptDecryptThreadParam(string[] dictationFilePaths)
        {
            this.DictationFilePaths = dictationFilePaths;
        }
    }
}
