/*
 * Base for operations on a single dictation: it stores that dictation's file spec and, optionally,
 * a progress callback through the inherited ProgressForm property.
 */
using Zentevik.GALNENIA.SpeechExec.Common.Interfaces;
using System.Windows.Forms;

namespace SpExec.WebDrive.Client.ThreadParams
{
    public class SingleDictationOperationThreadParam : WebDriveThreadParamBase
    {
        #region Properties

        public string DictationFileSpec { get; set; }

        #endregion

        public SingleDictationOperationThreadParam(string dictationFileSpec)
        {
            this.DictationFileSpec = dictationFileSpec;
        }

        /// <summary>
        /// Lets callers attach the progress callback at construction instead of setting
        /// ProgressForm later.
        /// </summary>
        public SingleDictationOperationThreadParam(IProgressCallback progressForm, string dictationFileSpec)
        {
            this.ProgressForm = progressForm;
            this.DictationFileSpec = dictationFileSpec;
        }
    }
}
