using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.Trace;
using System.IO;

namespace SpExec.WebDrive.Client.Advert
{
	/// <summary>
	/// The AdvertDownloader class can download advert image files.
	/// </summary>
	internal class AdvertDownloader : IDisposable
	{
		#region "Private data members"

		//The local file path of the downloaded file.
		private string localAdItemCache;
		/// <summary>
		/// Max size of the downloaded file or zero if unlimited
		/// </summary>
		private int maxDownloadSize;

		private WebClient webClient;
		/// <summary>
		/// Auto-reset, so each Download call waits for exactly one completion signal, and the next
		/// call starts unsignalled again.
		/// </summary>
		private AutoResetEvent downloadFinished;
		private bool downloadSucceeded;

		#endregion

		#region "Constructor"

		/// <summary>
		/// Zero or a negative size disables the limit, because the handlers only check it when it
		/// is above zero.
		/// </summary>
		public AdvertDownloader(int maxDownloadSize)
		{
			Trace.LogEnter(nameof(AdvertDownloader), nameof(AdvertDownloader), "maxDownloadSize = {0}", maxDownloadSize);

			this.maxDownloadSize = maxDownloadSize;
			downloadFinished = new AutoResetEvent(false);
			InitializeWebClient();
		}

		#endregion

		#region "Protected virtual methods"

		/// <summary>
		/// Initialize the WebClient for item downloads.
		/// </summary>
		protected virtual void InitializeWebClient()
		{
			Trace.LogEnter(nameof(AdvertDownloader), nameof(InitializeWebClient));

			webClient = new WebClient();
			webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
			webClient.DownloadFileCompleted += webClient_DownloadFileCompleted;
		}

		#endregion

		#region "Public virtual methods"

		/// <summary>
		/// This methods must be called before the instance creator enters out of scope. 
		/// </summary>
		public virtual void Dispose()
		{
			Trace.LogEnter(nameof(AdvertDownloader), nameof(Dispose));

			// The handlers are detached before disposing, so no late event touches the disposed
			// wait handle.
			webClient.DownloadProgressChanged -= webClient_DownloadProgressChanged;
			webClient.DownloadFileCompleted -= webClient_DownloadFileCompleted;

			webClient.Dispose();
			downloadFinished.Dispose();
		}

		/// <summary>
		/// Download the specified item. Blocks until download is finished.
		/// </summary>
		/// <returns>True if the download succeeded, false if any kind of error occurred.</returns>
		public virtual bool Download(SEAdItem adItem, string localAdItemCache)
		{
			Trace.LogEnter(nameof(AdvertDownloader), nameof(Download), "adItem.ContentDownloadUrl = {0}, localAdItemCache = {1}", adItem.ContentDownloadUrl, localAdItemCache);

			// Kept in a field because the completion handler needs the path to check the file size
			// and to delete a failed file.
			this.localAdItemCache = localAdItemCache;

			// WebClient does not create missing folders, so the target directory must exist before
			// the download starts.
			ObjectFactory.GetInstance<IOOperation>().CreateDirectory(Path.GetDirectoryName(localAdItemCache));
			webClient.DownloadFileAsync(new Uri(adItem.ContentDownloadUrl), localAdItemCache);

			downloadFinished.WaitOne(); // wait here until the download has completed

			return downloadSucceeded;
		}
		#endregion

		#region "Private methods and events"

		private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			//Cancel the download if the size exceeds the allowed limit
			if (maxDownloadSize > 0)
			{
				// TotalBytesToReceive is -1 when the server sends no length, so the received count
				// is checked as well. With a limit of 100000, the download is cancelled once
				// 100001 bytes have arrived.
				if (e.TotalBytesToReceive > maxDownloadSize || e.BytesReceived > maxDownloadSize)
				{
					webClient.CancelAsync();
				}
			}
		}

		private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			//A download may finish before the cancel for an oversized file takes effect
			downloadSucceeded = (e.Error == null && !e.Cancelled
				&& (maxDownloadSize <= 0 || new FileInfo(localAdItemCache).Length <= maxDownloadSize));

			if (!downloadSucceeded)
			{
				//The file might contain partially downloaded, 
				//undefined content, so make sure it's deleted.
				ObjectFactory.GetInstance<IOOperation>().DeleteFile(localAdItemCache, false);
			}
			// Signalled last, so the waiting Download reads the final result and any failed file
			// is already gone.
			downloadFinished.Set();
		}

		#endregion Private Methods
	}
}
