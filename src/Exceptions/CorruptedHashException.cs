/*
 * Localized exception that passes a plain message and a localized message unchanged to
 * SpeechExecLocalizedException.
 */
using Zentevik.GALNENIA.SpeechExec.Core.Exceptions;

namespace SpExec.WebDrive.Client.Exceptions
{
    public class CorruptedHashException : SpeechExecLocalizedException
    {
        public CorruptedHashException(string message, string localizedMessage) : base(message, localizedMessage)
        { }
    }
}
