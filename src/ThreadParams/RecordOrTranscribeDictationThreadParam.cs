/*
 * Describes one record-or-transcribe request on a dictation. The operation kind is fixed at
 * construction, a second file spec is optional, and two flags stay writable for later code to set.
 */
using SpExec.WebDrive.Client.ViewModels.SingleDictationOperations;

namespace SpExec.WebDrive.Client.ThreadParams
{
    public class RecordOrTranscribeDictationThreadParam : SingleDictationOperationThreadParam
    {
        #region Properties

        public RecordOrTranscribeDictationType OperationType { get; private set; }

        public string NewDictationFileSpec { get; private set; }

        public bool SimplePlayerRequested { get; set; }

        public bool IsCheckOutStopped { get; set; }

        #endregion

        /// <summary>
        /// Leaves NewDictationFileSpec null; use the other constructor when a second file spec is
        /// needed.
        /// </summary>
        public RecordOrTranscribeDictationThreadParam(string dictationFileSpec, RecordOrTranscribeDictationType operationType) : base(dictationFileSpec)
        {
            OperationType = operationType;
        }

        public RecordOrTranscribeDictationThreadParam(string dictationFileSpec, string newDictationFileSpec, RecordOrTranscribeDictationType operationType) : base(dictationFileSpec)
        {
            OperationType = operationType;
            NewDictationFileSpec = newDictationFileSpec;
        }
    }
}
