/*
 * Common base that gives the parameter classes a settable progress callback and an IsAborted flag,
 * both unset at first.
 */
using Zentevik.GALNENIA.SpeechExec.Common.Interfaces;
using System.Windows.Forms;

namespace SpExec.WebDrive.Client.ThreadParams
{
    public class WebDriveThreadParamBase
    {
        #region Properties

        public IProgressCallback ProgressForm { get; set; }

        public bool IsAborted { get; set; }
        #endregion
    }
}
