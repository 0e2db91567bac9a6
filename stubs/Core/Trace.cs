// Stand-in for the maker's framework: the program's trace log, written to System.Diagnostics.Trace.
using System;

namespace Zentevik.GALNENIA.SpeechExec.Core
{
    /// <summary>
    /// Writes one line a call to System.Diagnostics.Trace.
    /// </summary>
    public static class Trace
    {
        /// <summary>
        /// Logs the entry into a method, with its arguments formatted by format.
        /// </summary>
        public static void LogEnter(string className, string methodName, string format = null, params object[] args)
        {
            Log("Enter " + className + "." + methodName + (format == null ? string.Empty : " " + string.Format(format, args)));
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        public static void Log(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        /// <summary>
        /// Logs a debug message with its exception.
        /// </summary>
        public static void LogDebug(string message, Exception exception)
        {
            Log("Debug: " + message + " " + exception);
        }

        /// <summary>
        /// Logs an error message with its exception.
        /// </summary>
        public static void LogError(string message, Exception exception)
        {
            Log("Error: " + message + " " + exception);
        }

        /// <summary>
        /// Logs an exception as an error.
        /// </summary>
        public static void LogError(Exception exception)
        {
            Log("Error: " + exception);
        }
    }
}

namespace Zentevik.GALNENIA.SpeechExec.Trace
{
}
