using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.Exceptions;
using SpExec.WebDrive.Client.WebDriveServer;

namespace SpExec.WebDrive.Client.Controllers
{
    /// <summary>
    /// How a failed connection to the SpeechExec List server is reported.
    /// </summary>
    public enum ErrorHandlingType
    {
        ShowOnlyConnectionErrors,
        DoNotShowErrorsAndIgnoreConnectionErrors
    }

    /// <summary>
    /// The connection to the SpeechExec List server: whether the program works offline, and the
    /// server connection that the host registered in ObjectFactory.
    /// </summary>
    public class ConnectionManager
    {
        #region Private data members

        private static volatile bool _isOffline;

        #endregion

        #region Public properties and methods

        /// <summary>
        /// True when the last log-on failed; shared by all instances.
        /// </summary>
        public bool IsOffline
        {
            get { return _isOffline; }
            set { _isOffline = value; }
        }

        /// <summary>
        /// Returns the server connection that the host registered.
        /// </summary>
        /// <exception cref="OfflineModeException">No server connection is registered.</exception>
        public virtual IWebDriveService GetWebDriveService()
        {
            Trace.LogEnter(nameof(ConnectionManager), nameof(GetWebDriveService));

            if (!ObjectFactory.ContainsInstance<IWebDriveService>())
            {
                throw new OfflineModeException();
            }
            return ObjectFactory.GetInstance<IWebDriveService>();
        }

        #endregion
    }
}
