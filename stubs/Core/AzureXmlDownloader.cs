// Stand-in for the maker's framework: the background downloader of descriptor xml files.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Zentevik.GALNENIA.SpeechExec.Core.Threading
{
    /// <summary>
    /// Downloads a file in the background into a new temporary file, trying once more after a
    /// time-out, and hands its path on for processing.
    /// </summary>
    public class AzureXmlDownloader
    {
        private readonly string _url;
        private readonly int _timeoutSeconds;
        private readonly string _fileExtension;

        public AzureXmlDownloader(string url, int timeoutSeconds, string fileExtension)
        {
            Trace.LogEnter(nameof(AzureXmlDownloader), nameof(AzureXmlDownloader), "{0}", url);

            _url = url;
            _timeoutSeconds = timeoutSeconds;
            _fileExtension = fileExtension;
        }

        /// <summary>
        /// Starts the download. A failed download goes to downloadFailed; else process runs on the
        /// downloaded file's path, and its exception goes to processingFailed.
        /// </summary>
        public void StartDownload(Func<Task<string>, string> process, Action<Exception> downloadFailed, Action<Exception> processingFailed)
        {
            Trace.LogEnter(nameof(AzureXmlDownloader), nameof(StartDownload));

            Task.Run(() => Download()).ContinueWith(downloadTask =>
            {
                if (downloadTask.IsFaulted)
                {
                    downloadFailed(downloadTask.Exception.GetBaseException());
                    return;
                }
                try
                {
                    process(downloadTask);
                }
                catch (Exception ex)
                {
                    processingFailed(ex);
                }
            });
        }

        private string Download()
        {
            string filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + _fileExtension);
            for (int attempt = 0; attempt < 2; attempt++)
            {
                using (var webClient = new WebClient())
                {
                    Task download = webClient.DownloadFileTaskAsync(new Uri(_url), filePath);
                    if (download.Wait(TimeSpan.FromSeconds(_timeoutSeconds)))
                    {
                        return filePath;
                    }
                    webClient.CancelAsync();
                }
            }
            File.Delete(filePath);
            throw new TimeoutException("The download timed out twice: " + _url);
        }
    }
}
