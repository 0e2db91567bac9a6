// Stand-in for the maker's framework: its settings, constants, logging helper and progress interface.
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace Zentevik.GALNENIA.SpeechExec.Common.SystemSettings
{
    /// <summary>
    /// Reads the product's settings from the registry.
    /// </summary>
    public class CommonRegistrySettings
    {
        private const string ProductKey = @"SOFTWARE\Zentevik Speech\SpeechExec";

        public static CommonRegistrySettings CommonInstance { get; } = new CommonRegistrySettings();

        /// <summary>
        /// Returns the value under the product's key in the hive, or null.
        /// </summary>
        public virtual object GetRegValue(RegistryKey hive, string valueName)
        {
            using (RegistryKey productKey = hive.OpenSubKey(ProductKey))
            {
                return productKey?.GetValue(valueName);
            }
        }
    }
}

namespace Zentevik.GALNENIA.SpeechExec.Common.Interfaces
{
    /// <summary>
    /// A window that shows the progress of an operation.
    /// </summary>
    public interface IProgressCallback
    {
    }
}

namespace Zentevik.GALNENIA.SpeechExec.Common.Constants
{
    public static class ExtensionConstants
    {
        private static readonly string[] MediaExtensions = { ".dss", ".ds2", ".wav", ".mp3", ".wma", ".m4a", ".ogg" };

        /// <summary>
        /// True when the file has the extension of a dictation audio file.
        /// </summary>
        public static bool fileHasMediaExtension(string fileName)
        {
            return MediaExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }
    }
}

namespace Zentevik.GALNENIA.SpeechExec.Common.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// Logs the entry into the calling method.
        /// </summary>
        public static void LogEnter([CallerMemberName] string methodName = "")
        {
            Core.Trace.Log("Enter " + methodName);
        }
    }
}
