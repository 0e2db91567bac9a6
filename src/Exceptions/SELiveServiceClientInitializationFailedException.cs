/*
 * Localized exception that also records the subscription id and client version given at
 * construction. Both have private setters, so only the constructor sets them. Message, localized
 * message and inner exception go to the base.
 */
using System;
using Zentevik.GALNENIA.SpeechExec.Core.Exceptions;

namespace SpExec.WebDrive.Client.Exceptions
{
    public class SELiveServiceClientInitializationFailedException : SpeechExecLocalizedException
    {
        public SELiveServiceClientInitializationFailedException(int subscriptionId, string clientVersion, string message, string localizedMessage, Exception innerException)
            : base(message, localizedMessage, innerException)
        {
            SubscriptionId = subscriptionId;
            ClientVersion = clientVersion;
        }

        public int SubscriptionId { get; private set; }

        public string ClientVersion { get; private set; }
    }
}
