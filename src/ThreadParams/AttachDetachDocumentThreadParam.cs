/*
 * Holds one dictation path plus an optional document path, password and operation type. Only the
 * operation type can still be changed after construction.
 */
using SpExec.WebDrive.Client.ViewModels.SingleDictationOperations;
using System;

namespace SpExec.WebDrive.Client.ThreadParams
{
    public class AttachDetachDocumentThreadParam : SingleDictationOperationThreadParam
    {
        #region Properties

        public String DocumentFilePath { get; private set; }

        public String Password { get; private set; }

        public DocumentOperationType OperationType { get; set; }

        #endregion

        /// <summary>
        /// Only the dictation path is given here, so the document path and password stay null and
        /// the operation defaults to Synchronize.
        /// </summary>
        public AttachDetachDocumentThreadParam(String dictationFileSpec) : base(dictationFileSpec)
        {
            OperationType = DocumentOperationType.Synchronize;
        }

        public AttachDetachDocumentThreadParam(String dictationFileSpec, String documentFilePath, String password, DocumentOperationType operationType) : base(dictationFileSpec)
        {
            this.DocumentFilePath = documentFilePath;
            this.Password = password;
            this.OperationType = operationType;
        }
    }
}
