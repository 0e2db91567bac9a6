using System;
using System.Linq;
using System.Xml.Serialization;
using Zentevik.GALNENIA.SpeechExec.Core;

namespace SpExec.WebDrive.Client.Advert
{
	/// <summary>
	/// The kind of application an advert is shown in.
	/// </summary>
	public enum SEAdAppType
	{
		ProfAuthor,
		ProfTyping,
		ConsumerAuthor,
		ConsumerDictation,
		Other
	}

	/// <summary>
	/// The place in the application where an advert is shown.
	/// </summary>
	public enum SEADPlacementType
	{
		NewUserWizard,
		SpeechLiveSettings,
		SpeechLiveChangeUser
	}

	/// <summary>
	/// The adverts of one placement for one application type and version ("*" fits every version).
	/// </summary>
	public class SEAd
	{
		[XmlAttribute]
		public SEAdAppType AppType { get; set; }

		[XmlAttribute]
		public string AppVersion { get; set; }

		[XmlAttribute]
		public SEADPlacementType PlacementType { get; set; }

		[XmlElement("SEAdItem")]
		public SEAdItem[] Items { get; set; }

		/// <summary>
		/// Returns the items in the language, or null when there are none.
		/// </summary>
		public SEAdItem[] FilterItemsByLanguage(string language)
		{
			Trace.LogEnter(nameof(SEAd), nameof(FilterItemsByLanguage), "{0}", language);

			SEAdItem[] items = (Items ?? new SEAdItem[0]).Where(x => string.Equals(x.Language, language, StringComparison.OrdinalIgnoreCase)).ToArray();
			return items.Length > 0 ? items : null;
		}
	}

	/// <summary>
	/// One advert image and the page it opens.
	/// </summary>
	public class SEAdItem
	{
		[XmlAttribute]
		public string Id { get; set; }

		[XmlAttribute]
		public string Language { get; set; }

		[XmlAttribute]
		public string ContentDownloadUrl { get; set; }

		[XmlAttribute]
		public string OpenAdUrl { get; set; }
	}

	/// <summary>
	/// A downloaded advert image and the URL it opens.
	/// </summary>
	public class AdImage
	{
		public AdImage(string imagePath, string url)
		{
			ImagePath = imagePath;
			Url = url;
		}

		public string ImagePath { get; private set; }

		public string Url { get; private set; }
	}
}
