/*
 * Localized exception for a failed client-to-server synchronization. It keeps the cache item
 * changes it is given and wraps the original exception. Its message is a fixed English text plus a
 * localized resource text.
 */
using System;
using Zentevik.GALNENIA.SpeechExec.Core.Exceptions;
using SpExec.WebDrive.Client.Properties;
using SpExec.WebDrive.LocalCache.Model;

namespace SpExec.WebDrive.Client.Exceptions
{
    public class SynchronizeFromClientException : SpeechExecLocalizedException
    {
       public CacheItemChangeInfo[] DictationCacheItemChanges { get; private set; }
        /// <summary>
        /// Set to false by the constructor; callers may change it afterwards.
        /// </summary>
        public bool IsSilent { get; set; }
        public SynchronizeFromClientException(CacheItemChangeInfo[] dictationCacheItemChanges, Exception innerException) : base("An error occured during synchronization from client to SE Live server.", Resources.ErrorDefaultSynchronizeFromClient, innerException)
        {
            DictationCacheItemChanges = dictationCacheItemChanges;
            IsSilent = false;
        }
    }
}
