/*
 * Exception derived from SpeechExecBaseException that adds no members. Its parameterless, message
 * and message-plus-inner constructors pass straight to the base.
 */
using System;
using Zentevik.GALNENIA.SpeechExec.Core.Exceptions;

namespace SpExec.WebDrive.Client.Exceptions
{
    public class WebDriveFolderNotFoundException : SpeechExecBaseException
    {
        public WebDriveFolderNotFoundException()
            : base()
        {
        }


        public WebDriveFolderNotFoundException(string message)
            : base(message)
        {
        }

        public WebDriveFolderNotFoundException(string message,
            Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
