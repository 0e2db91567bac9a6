using Zentevik.GALNENIA.SpeechExec.Common.SystemSettings;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.Core.Threading;
using Zentevik.GALNENIA.SpeechExec.Trace;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using SpExec.Common.Environment;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpExec.WebDrive.Client.Advert
{
	/// <summary>
	/// Downloads the advert descriptor, caches the images for the current app type per placement,
	/// and hands them out in rotation.
	/// </summary>
	public class Advertiser
	{
		/// <summary>
		/// The timeout for a single advert image. If exceeded, 
		/// a new random one is chosen and shown.
		/// </summary>
		public const int AdvertImageSwitchIntervalSeconds = 5;

		/// <summary>
		/// Name of the registry value that can override the SAS 
		/// URL to download the Ads.
		/// </summary>
		const string AdvertXmlUrlOverrideRegistryValueKey = "AdDownloadURL";

		/// <summary>
		/// Default URL of the advert descriptor xml file. 
		/// It is overridden and copied to "AdvertXmlUrl" in the constructor if the 
		/// registry key AdvertXmlUrlOverrideRegistryValueKey exists.
		/// </summary>
		internal const string AdvertXmlUrlDefault = "http://ads.example/seads/SEAds.seadxml";

		/// <summary>
		/// The local name the advert xml to be saved.
		/// </summary>
		const string AdvertXmlFileName = "SEAds.seadxml";

		/// <summary>
		/// The extension for all advert image local files in cache.
		/// </summary>
		const string AdvertImageFileExtension = ".cache";

		/// <summary>
		/// Timeout of the downloader for advert xml. If the 
		/// timeout elapsed, the downloader will try to download 
		/// the xml again.
		/// </summary>
		const int AdvertXmlDownloadTimeoutSeconds = 20;

		const string DefaultAdUrl_NewUserWizard = "http://www.discover.example/discover";
		const string DefaultAdUrl_SpeechLiveSettings = "http://www.discover.example/discover";
		const string DefaultAdUrl_ChangeSpeechLiveUser = "http://www.discover.example/discover";

		private static Lazy<Advertiser> _instance = new Lazy<Advertiser>(() =>
		{
			return new Advertiser();
		});

		/// <summary>
		/// An instance registered in ObjectFactory takes precedence; otherwise one lazily created
		/// shared instance is used.
		/// </summary>
		public static Advertiser I
		{
			get
			{
				if (ObjectFactory.ContainsInstance<Advertiser>())
				{
					return ObjectFactory.GetInstance<Advertiser>();
				}

				return _instance.Value;
			}
		}

		#region "Private data members"

		private readonly string LocalStorage = null;
		private readonly string LocalAdvertXmlFilePath = null;
		private readonly string AdvertXmlUrl;
		private readonly SEAdAppType CurrentAppType;
		private readonly string CurrentAppVersion;

		private ManualResetEvent processingFinished;

		//<summary>
		//Key: Placement type
		//Value: array of available adverts
		//<summary> 
		private ConcurrentDictionary<SEADPlacementType, SEAdItem[]> adverts;

		//<summary>
		//Key: Placement type
		//Value: current advert index
		//<summary>
		private Dictionary<SEADPlacementType, int> currentAdIndexes;

		#endregion

		#region "Constructor"

		internal Advertiser()
		{
			Trace.LogEnter(nameof(Advertiser), nameof(Advertiser));

			// The app type selects both the ads taken from the descriptor and the local cache
			// folder.
			switch (ApplicationInfo.I.Level)
			{
				case ApplicationLevel.Professional:
				{
					CurrentAppType = ApplicationInfo.I.Role == Role.Author
						? SEAdAppType.ProfAuthor
						: SEAdAppType.ProfTyping;
					break;
				}
				case ApplicationLevel.Consumer:
				{
					CurrentAppType = ApplicationInfo.I.Role == Role.Author
						? SEAdAppType.ConsumerAuthor
						: SEAdAppType.ConsumerDictation;
					break;
				}
				default:
				{
					CurrentAppType = SEAdAppType.Other;
					break;
				}
			}

			CurrentAppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

			string localAppDataPath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
				@"Zentevik Speech\SpeechExec");

			// There is one cache per app type, e.g. ...\Zentevik Speech\SpeechExec\ProfAuthor\Ads,
			// so cleanup for one app type only touches its own images.
			LocalStorage = Path.Combine(localAppDataPath, CurrentAppType.ToString(), "Ads");

			LocalAdvertXmlFilePath = Path.Combine(LocalStorage, AdvertXmlFileName);
			// The registry value wins; null from a missing or unreadable value falls back to the
			// default.
			AdvertXmlUrl = GetAdvertXmlUrlFromRegistry() ?? AdvertXmlUrlDefault;

			// Written while images download and read by GetCurrentAdImage. Each placement's array
			// is replaced as a whole and never changed in place.
			adverts = new ConcurrentDictionary<SEADPlacementType, SEAdItem[]>();
			currentAdIndexes = new Dictionary<SEADPlacementType, int>();

			processingFinished = new ManualResetEvent(false);
		}

		#endregion

		#region "Public virtual methods"

		public string Language { get; private set; }

		//Language must be specified, and 'en' will be used in
		//case there is no advert available for the system language.
		public void StartDownload(string language)
		{
			Trace.LogEnter(nameof(Advertiser), nameof(StartDownload), "{0}", language);

			// Must be set before the download starts, because CompareAdvertXmls filters ads by it.
			Language = language;

			var azureXmlDownloader = new AzureXmlDownloader(AdvertXmlUrl, AdvertXmlDownloadTimeoutSeconds, ".seadxml");
			azureXmlDownloader.StartDownload(ProcessAdvertXml,
											 ex =>
											 {
												 Trace.Log("Error occurred while downloading advertisement xml from: " + AdvertXmlUrl + " " + ex.Message);
												 Trace.LogDebug("Error occurred while downloading advertisement xml from: ", ex);
											 },
											 ex =>
											 {
												 Trace.LogError("Error occured while processing advertisement xml from: " + AdvertXmlUrl, ex);
											 });
		}

		/// <summary>
		/// Gets the current ad image.
		/// Note this method moves the "placement" ad index cursor to the next item in the list.
		/// </summary>
		/// <returns>
		/// Returns the next image of the placement, starting over with the first one after the last.
		/// Returns null if no images are ready for the placement.
		/// </returns>
		public virtual AdImage GetCurrentAdImage(SEADPlacementType placement)
		{
			Trace.LogEnter(nameof(Advertiser), nameof(GetCurrentAdImage), "{0}", placement);

			SEAdItem[] localAds;

			if (adverts.TryGetValue(placement, out localAds))
			{
				int currentAdIndex;

				if (!currentAdIndexes.TryGetValue(placement, out currentAdIndex)) // Not present yet
				{
					// -1 makes the first call return index 0.
					currentAdIndex = -1;
				}

				// With three ads, successive calls return 0, 1, 2, then 0 again; the stored 0
				// makes the next call return 1. The array may grow between calls while images are
				// still downloading.
				if (localAds.Length > currentAdIndex + 1)
				{
					currentAdIndexes[placement] = ++currentAdIndex;
					return new AdImage(GetAdItemLocalPath(localAds[currentAdIndex]), localAds[currentAdIndex].OpenAdUrl);
				}
				else
				{
					// reset to the first ad
					currentAdIndexes[placement] = 0;

					// An empty placement yields null and leaves the cursor at 0.
					if (localAds.Length == 0)
					{
						return null;
					}

					return new AdImage(GetAdItemLocalPath(localAds[0]), localAds[0].OpenAdUrl); // Show the localAds[0] again
				}
			}

			return null; // no image is downloaded yet
		}

		public virtual void OpenAdUrl(AdImage adImage, SEADPlacementType placement)
		{
			Trace.LogEnter(nameof(Advertiser), nameof(OpenAdUrl), "placement = {0}", placement);

			string url = null;
			Uri adUri;

			// Only a web page is opened; any other link of the ad opens the placement's default page
			if (adImage != null && Uri.TryCreate(adImage.Url, UriKind.Absolute, out adUri)
				&& (adUri.Scheme == Uri.UriSchemeHttp || adUri.Scheme == Uri.UriSchemeHttps))
			{
				url = adImage.Url;
			}
			else
			{
				url = GetDefaultAdUrl(placement);
			}
			// Placements without a default page open nothing.
			if (url != null)
			{
				ObjectFactory.GetInstance<ProcessHelper>().Start(url);
			}
		}

		public virtual string GetDefaultAdUrl(SEADPlacementType placement)
		{
			Trace.LogEnter(nameof(Advertiser), nameof(GetDefaultAdUrl), "{0}", placement);

			switch (placement)
			{
				case SEADPlacementType.NewUserWizard:
					return DefaultAdUrl_NewUserWizard;
				case SEADPlacementType.SpeechLiveSettings:
					return DefaultAdUrl_SpeechLiveSettings;
				case SEADPlacementType.SpeechLiveChangeUser:
					return DefaultAdUrl_ChangeSpeechLiveUser;
				default:
					return null;
			}
		}

		#endregion

		#region "Internal virtual methods"

		/// <summary>
		/// The task result is the path of the freshly downloaded descriptor file. The old local
		/// list is read before it is overwritten, because the comparison needs it to find stale
		/// images.
		/// </summary>
		internal string ProcessAdvertXml(Task<string> downloadTask)
		{
			Trace.LogEnter(nameof(Advertiser), nameof(ProcessAdvertXml), "{0}", downloadTask.Result);
			try
			{
				var localAdList = ObjectFactory.GetInstance<SEAdList>();
				// A missing or unreadable local file leaves the list empty, so every new ad is
				// downloaded.
				localAdList.DeserializeFromFile(LocalAdvertXmlFilePath);
				var newAdList = ObjectFactory.GetInstance<SEAdList>();
				newAdList.DeserializeFromFile(downloadTask.Result);
				CompareAdvertXmls(localAdList, newAdList);
				// Saved only after the comparison, so the next run's old list matches the images
				// now in the cache.
				newAdList.SerializeToFile(LocalAdvertXmlFilePath);

				return downloadTask.Result;
			}
			finally
			{
				// The downloaded descriptor file is removed whether processing succeeds or throws.
				ObjectFactory.GetInstance<IOOperation>().DeleteFile(downloadTask.Result, false);
			}
		}

		internal virtual void CompareAdvertXmls(SEAdList localAdList, SEAdList newAdList)
		{
			Trace.LogEnter(nameof(Advertiser), nameof(CompareAdvertXmls));

			// Select all item of the current app (app role and version)
			Dictionary<SEADPlacementType, SEAdItem[]> localAds = localAdList.GetAdItems(CurrentAppType, CurrentAppVersion, this.Language);
			Dictionary<SEADPlacementType, SEAdItem[]> newAds = newAdList.GetAdItems(CurrentAppType, CurrentAppVersion, this.Language);

			// Keyed by ad id, so an id listed under several placements is scheduled for deletion
			// only once.
			Dictionary<string, string> adsToDelete = new Dictionary<string, string>();

			foreach (SEAdItem[] items in localAds.Values)
			{
				foreach (SEAdItem item in items)
				{
					string localAdItemPath = this.GetAdItemLocalPath(item);
					if (localAdItemPath == null)
					{
						continue;
					}
					adsToDelete[item.Id] = localAdItemPath; // Initially we put in every ad as to be deleted.
				}
			}

			IOOperation ioOperation = ObjectFactory.GetInstance<IOOperation>();

			if (newAds.Count > 0)
			{
				// The new descriptor's MaxImageSize limits each image, and zero means no limit.
				// One downloader serves all items in turn because Download blocks.
				using (var downloader = ObjectFactory.GetInstance<AdvertDownloader>(false, newAdList.MaxImageSize))
				{
					foreach (KeyValuePair<SEADPlacementType, SEAdItem[]> pair in newAds)
					{
						// The placement's array is republished after each ready image, so images
						// can be shown as soon as they are available.
						List<SEAdItem> downloadedAds = new List<SEAdItem>();

						foreach (SEAdItem item in pair.Value)
						{
							bool download = true;
							string localAdItemPath = this.GetAdItemLocalPath(item);

							if (localAdItemPath == null)
							{
								Trace.Log("Advertisement item id does not resolve to a path inside the local cache: " + item.Id);
								continue;
							}

							// An image is reused only if its id was in the old list and its file
							// still exists. Removing the id also keeps its file from being deleted
							// below.
							if (adsToDelete.Remove(item.Id) && ioOperation.FileExists(localAdItemPath))
							{
								download = false; // Ad image exists in local cache, there is no need to download it again

								// add the other ad items to downlaoded items, so we can immediately show it
								downloadedAds.Add(item);
								this.adverts[pair.Key] = downloadedAds.ToArray();
							}

							// Failed downloads are left out of the placement; the downloader has
							// already removed their partial file.
							if (download && downloader.Download(item, localAdItemPath))
							{
								downloadedAds.Add(item);
								this.adverts[pair.Key] = downloadedAds.ToArray();
							}
						}
					}
				}
			}

			// Now delete all files that was not removed or downloaded
			foreach (string toBeDeletedAd in adsToDelete.Values)
			{
				ioOperation.DeleteFile(toBeDeletedAd, false);
			}
		}

		#endregion

		#region "Private methods"

		/// <summary>
		/// Ids come from the downloaded descriptor, so the normalized path must stay inside the
		/// cache folder. Null means the caller skips the item.
		/// </summary>
		private string GetAdItemLocalPath(SEAdItem adItem)
		{
			Trace.LogEnter(nameof(Advertiser), nameof(GetAdItemLocalPath), "{0}", adItem.ContentDownloadUrl);

			string basePath = Path.GetFullPath(LocalStorage);
			string fullPath = Path.GetFullPath(Path.Combine(basePath, adItem.Id + AdvertImageFileExtension));
			// The trailing separator stops a sibling such as ...\Ads2\x.cache from passing as
			// inside ...\Ads.
			string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
				? basePath
				: basePath + Path.DirectorySeparatorChar;

			if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}

			return fullPath;
		}
		#endregion

		#region "Protected methods"

		protected virtual string GetAdvertXmlUrlFromRegistry()
		{
			Trace.LogEnter(nameof(Advertiser), nameof(GetAdvertXmlUrlFromRegistry));

			try
			{
				// Read from HKEY_LOCAL_MACHINE; a value that is not a string yields null.
				return CommonRegistrySettings.CommonInstance.GetRegValue(Microsoft.Win32.Registry.LocalMachine, AdvertXmlUrlOverrideRegistryValueKey) as string;
			}
			catch
			{
				// We may not be able to access Local Machine registry keys, 
				// the key is possibly missing or we do not have permission to 
				// access it -> In these case we simply use the default URL.
			}
			return null;
		}

		#endregion
	}
}
