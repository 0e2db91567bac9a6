using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.Core.Extensions;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Trace;

namespace SpExec.WebDrive.Client.Advert
{
	/// <summary>
	/// XML-serialized advert descriptor, holding ads per app type, version and placement.
	/// </summary>
	public class SEAdList
	{
		public SEAdList()
		{
			Trace.LogEnter(nameof(SEAdList), nameof(SEAdList));

			// Starts empty, so GetAdItems and SerializeToFile work when no file could be read.
			Items = new SEAd[] { };
		}

		[XmlElement("SEAd")]
		public SEAd[] Items { get; set; }

		/// <summary>
		/// Per-image download limit in bytes. It is not written to the local copy, so a list read
		/// back from that copy has zero here.
		/// </summary>
		[XmlAttribute]
		public int MaxImageSize { get; set; }

		/// <summary>
		/// Retrieves all specified Ad items.
		/// </summary>
		/// <param name="appType">Current item app type.</param>
		/// <param name="version">Current item app version; ads for any app version are used for placements without a version match.</param>
		/// <param name="language">Language to retrieve for all ad item; 'en' is used if there is none for it.</param>
		/// <returns>Returns the requested ad items.</returns>
		internal virtual Dictionary<SEADPlacementType, SEAdItem[]> GetAdItems(SEAdAppType appType, string version, string language)
		{
			Trace.LogEnter(nameof(SEAdList), nameof(GetAdItems), "appType = {0}, version = {1}, language = {2}", appType, version, language);

			var result = new Dictionary<SEADPlacementType, SEAdItem[]>();

			if (Items != null)
			{
				// Filter by app role and version
				foreach (var filteredAd in Items.Where(x => x.AppType == appType && x.AppVersion == version))
				{
					// The requested language is tried first, then English. A later ad for the same
					// placement replaces an earlier one.
					SEAdItem[] filteredItems = filteredAd.FilterItemsByLanguage(language) ?? filteredAd.FilterItemsByLanguage("en");
					if (filteredItems != null)
					{
						result[filteredAd.PlacementType] = filteredItems;
					}
				}

				// Ads for any version ("*") are used only for placements that have no exact
				// version match.
				foreach (SEADPlacementType placement in Enum.GetValues(typeof(SEADPlacementType)))
				{
					if (!result.ContainsKey(placement))
					{
						// Find ad placement of the app role which fits all versions
						foreach (var filteredAd in Items.Where(x => x.AppType == appType && string.Equals(x.AppVersion, "*") && x.PlacementType == placement))
						{
							// An ad in the requested language ends the search. An English match is
							// kept, but a later ad can still replace it.
							SEAdItem[] filteredItems = filteredAd.FilterItemsByLanguage(language);
							if (filteredItems != null)
							{
								result[filteredAd.PlacementType] = filteredItems;
								break;
							}
							filteredItems = filteredAd.FilterItemsByLanguage("en");
							if (filteredItems != null)
							{
								result[filteredAd.PlacementType] = filteredItems;
							}
						}
					}
				}
			}

			return result;
		}

		public virtual void SerializeToFile(string filePath)
		{
			try
			{
				// FileMode.Create truncates an existing file.
				using (var stream = ObjectFactory.GetInstance<IOOperation>().OpenFile(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					var ns = new XmlSerializerNamespaces();
					ns.Add(string.Empty, string.Empty);

					var overrides = new XmlAttributeOverrides();
					overrides.Add(typeof(SEAdList),
									//exclude "MaxImageSize" property from the saved file
									this.GetPropertyName(x => x.MaxImageSize)
									, new XmlAttributes { XmlIgnore = true });

					new XmlSerializer(typeof(SEAdList), overrides).Serialize(stream, this, ns);
				}
			}
			catch (Exception ex)
			{
				Trace.LogError("Could not save advertisement descriptor xml file to local path: " + filePath, ex);
			}
		}

		/// <summary>
		/// Errors are swallowed; a missing or unreadable file leaves Items and MaxImageSize
		/// unchanged.
		/// </summary>
		public virtual void DeserializeFromFile(string filePath)
		{
			try
			{
				IOOperation ioOper = ObjectFactory.GetInstance<IOOperation>();
				if (ioOper.FileExists(filePath))
				{
					using (var stream = ioOper.OpenFile(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						var deserialized = (SEAdList)new XmlSerializer(typeof(SEAdList)).Deserialize(stream);
						Items = deserialized.Items;
						MaxImageSize = deserialized.MaxImageSize;
					}
				}
			}
			catch
			{
				// We don't care about errors.
			}
		}
	}
}
