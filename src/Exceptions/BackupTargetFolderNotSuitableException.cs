/*
 * Exception derived from SpeechExecBaseException with the parameterless, message and
 * message-plus-inner constructors, each passing straight to the base. It also carries a settable
 * BackupTargetFolderError value.
 */
using System;
using Zentevik.GALNENIA.SpeechExec.Core.Exceptions;

namespace SpExec.WebDrive.Client.Exceptions
{
    public class BackupTargetFolderNotSuitableException : SpeechExecBaseException
    {
        /// <summary>
        /// No constructor sets this, so whoever throws the exception must assign it after
        /// construction.
        /// </summary>
        public BackupTargetFolderError BackupTargetFolderError { get; set; }

        public BackupTargetFolderNotSuitableException()
            : base()
        {
        }

        
        public BackupTargetFolderNotSuitableException(string message)
            : base(message)
        {
        }

        public BackupTargetFolderNotSuitableException(string message,
            Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
