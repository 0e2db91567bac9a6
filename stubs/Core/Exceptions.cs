// Stand-in for the maker's framework: the base exceptions of the program.
using System;

namespace Zentevik.GALNENIA.SpeechExec.Core.Exceptions
{
    /// <summary>
    /// Base of the program's exceptions.
    /// </summary>
    public class SpeechExecBaseException : Exception
    {
        public SpeechExecBaseException()
        {
        }

        public SpeechExecBaseException(string message) : base(message)
        {
        }

        public SpeechExecBaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// An exception that keeps a localized message for display beside the technical one.
    /// </summary>
    public class SpeechExecLocalizedException : SpeechExecBaseException
    {
        public SpeechExecLocalizedException(string message, string localizedMessage) : base(message)
        {
            LocalizedMessage = localizedMessage;
        }

        public SpeechExecLocalizedException(string message, string localizedMessage, Exception innerException) : base(message, innerException)
        {
            LocalizedMessage = localizedMessage;
        }

        /// <summary>
        /// The message shown to the user.
        /// </summary>
        public string LocalizedMessage { get; private set; }
    }
}
