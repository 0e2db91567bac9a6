/*
 * Tests the advertiser end to end on local files. Each test writes a descriptor and its images
 * into a temporary source folder and points the AdDownloadURL registry value at the descriptor's
 * file URI. It then starts a download for "de" and waits until the local SEAds.seadxml changes. A
 * recording ProcessHelper registered in ObjectFactory captures every URL that would be opened.
 * Dispose removes both registrations, the registry value and the source folder, so no test
 * inherits another's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.Advert;
using Xunit;

namespace SpExec.WebDrive.Client.Tests
{
    public class AdvertTests : IDisposable
    {
        private const string ProductKey = @"SOFTWARE\Zentevik Speech\SpeechExec";
        /// <summary>
        /// A fresh folder for each test instance, because xUnit creates a new instance for every
        /// test.
        /// </summary>
        private readonly string _sourcePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// DoNotVerify returns the path even when the folder does not exist yet; cached images are
        /// expected here as "&lt;id&gt;.cache".
        /// </summary>
        private readonly string _adsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            @"Zentevik Speech\SpeechExec", "ProfAuthor", "Ads");
        private readonly RecordingProcessHelper _processHelper = new RecordingProcessHelper();

        /// <summary>
        /// Start only records the file name, so OpenAdUrl can be checked without launching
        /// anything.
        /// </summary>
        private class RecordingProcessHelper : ProcessHelper
        {
            public List<string> Started = new List<string>();

            public override void Start(string fileName)
            {
                Started.Add(fileName);
            }
        }

        public AdvertTests()
        {
            // Removes the cached images and the local descriptor from earlier runs. While the
            // descriptor is missing, File.GetLastWriteTimeUtc returns a fixed default time rather
            // than throwing, so the wait loop in Download still sees the change when the file
            // appears.
            if (Directory.Exists(_adsPath))
            {
                Directory.Delete(_adsPath, true);
            }
            Directory.CreateDirectory(_sourcePath);
            ObjectFactory.RegisterInstance<ProcessHelper>(_processHelper);
        }

        public void Dispose()
        {
            ObjectFactory.RegisterInstance<ProcessHelper>(null);
            ObjectFactory.RegisterInstance<Advertiser>(null);
            // CreateSubKey opens the key or creates it, and DeleteValue with false does not throw
            // when the value is already gone.
            Registry.LocalMachine.CreateSubKey(ProductKey).DeleteValue("AdDownloadURL", false);
            Directory.Delete(_sourcePath, true);
        }

        /// <summary>
        /// Writes a descriptor with the items (placement, id, language, image size) and returns its URL.
        /// </summary>
        private string WriteDescriptor(int maxImageSize, params Tuple<SEADPlacementType, string, string, int>[] items)
        {
            // Items are grouped by placement, one SEAd element per placement with one SEAdItem per
            // item. For example, two NewUserWizard items and one SpeechLiveSettings item give two
            // SEAd elements.
            string ads = string.Concat(items.GroupBy(i => i.Item1).Select(placement =>
                "<SEAd AppType=\"ProfAuthor\" AppVersion=\"*\" PlacementType=\"" + placement.Key + "\">" + string.Concat(placement.Select(item =>
                    "<SEAdItem Id=\"" + item.Item2 + "\" Language=\"" + item.Item3 + "\" ContentDownloadUrl=\"" + WriteImage(item.Item2, item.Item4)
                    + "\" OpenAdUrl=\"http://ads.example/" + item.Item2 + "\" />")) + "</SEAd>"));
            string descriptorPath = Path.Combine(_sourcePath, Guid.NewGuid() + ".seadxml");
            // The tests expect 0 to set no size limit, since images of 5 or more bytes are kept
            // under it.
            File.WriteAllText(descriptorPath, "<SEAdList MaxImageSize=\"" + maxImageSize + "\">" + ads + "</SEAdList>");
            return new Uri(descriptorPath).AbsoluteUri;
        }

        private string WriteImage(string id, int size)
        {
            string imagePath = Path.Combine(_sourcePath, id + ".png");
            // Pads the id with dots to the given length, so the file size is known and the id can
            // be recovered with TrimEnd('.'). "kept" at 5 becomes "kept." (5 bytes); an id longer
            // than size stays unpadded, so "wizard-de-2" is 11 bytes.
            File.WriteAllText(imagePath, id.PadRight(size, '.'));
            return new Uri(imagePath).AbsoluteUri;
        }

        private static Tuple<SEADPlacementType, string, string, int> Item(SEADPlacementType placement, string id, string language, int size = 5)
        {
            return Tuple.Create(placement, id, language, size);
        }

        /// <summary>
        /// Points the registry at the descriptor, starts the download as the host does and waits until
        /// the descriptor is processed.
        /// </summary>
        private Advertiser Download(string descriptorUrl)
        {
            Registry.LocalMachine.CreateSubKey(ProductKey).SetValue("AdDownloadURL", descriptorUrl);
            ObjectFactory.RegisterInstance(new Advertiser());
            string localDescriptorPath = Path.Combine(_adsPath, "SEAds.seadxml");
            DateTime lastWrite = File.GetLastWriteTimeUtc(localDescriptorPath);

            Advertiser.I.StartDownload("de");

            // Polls every 100 ms for at most 200 rounds, about 20 seconds. A time-out does not
            // fail here; a missed download shows up in the assertions instead.
            for (int i = 0; i < 200 && File.GetLastWriteTimeUtc(localDescriptorPath) == lastWrite; i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(300);
            return Advertiser.I;
        }

        [Fact]
        public void StartDownload_KeepsImagesOfTheLanguageAndRotatesThem()
        {
            Advertiser advertiser = Download(WriteDescriptor(0,
                Item(SEADPlacementType.NewUserWizard, "wizard-de-1", "de"), Item(SEADPlacementType.NewUserWizard, "wizard-de-2", "de"),
                Item(SEADPlacementType.NewUserWizard, "wizard-en-1", "en"), Item(SEADPlacementType.SpeechLiveSettings, "settings-en-1", "en")));

            // Three calls on one placement are expected to cycle through the two German items in
            // descriptor order and wrap back to the first.
            AdImage[] images = Enumerable.Range(0, 3).Select(i => advertiser.GetCurrentAdImage(SEADPlacementType.NewUserWizard)).ToArray();
            Assert.Equal(new[] { "wizard-de-1.cache", "wizard-de-2.cache", "wizard-de-1.cache" }, images.Select(i => Path.GetFileName(i.ImagePath)));
            Assert.Equal("wizard-de-2", File.ReadAllText(images[1].ImagePath).TrimEnd('.'));
            // The English wizard item is not cached because the wizard placement has German items.
            Assert.False(File.Exists(Path.Combine(_adsPath, "wizard-en-1.cache")));
            // SpeechLiveSettings has only an English item, yet the test expects it to be served
            // for "de".
            Assert.Equal("http://ads.example/settings-en-1", advertiser.GetCurrentAdImage(SEADPlacementType.SpeechLiveSettings).Url);
            // A placement with no items at all yields null.
            Assert.Null(advertiser.GetCurrentAdImage(SEADPlacementType.SpeechLiveChangeUser));

            // The first call records the image's own URL. The null image and the image whose URL
            // is "notepad.exe" are both expected to open the same default page instead.
            advertiser.OpenAdUrl(images[0], SEADPlacementType.NewUserWizard);
            advertiser.OpenAdUrl(null, SEADPlacementType.SpeechLiveChangeUser);
            advertiser.OpenAdUrl(new AdImage(images[0].ImagePath, "notepad.exe"), SEADPlacementType.NewUserWizard);
            Assert.Equal(new[] { "http://ads.example/wizard-de-1", "http://www.discover.example/discover", "http://www.discover.example/discover" }, _processHelper.Started);
        }

        [Fact]
        public void StartDownload_DeletesDroppedImagesAndSkipsOversizedOnes()
        {
            // The first download caches "old" so the next one can show that it is deleted.
            Download(WriteDescriptor(0, Item(SEADPlacementType.NewUserWizard, "old", "de"), Item(SEADPlacementType.NewUserWizard, "kept", "de")));
            Assert.True(File.Exists(Path.Combine(_adsPath, "old.cache")));

            // With MaxImageSize 10, "kept" (5 bytes) is cached and "large" (100 bytes) is skipped;
            // "old" is no longer listed.
            Advertiser advertiser = Download(WriteDescriptor(10, Item(SEADPlacementType.NewUserWizard, "kept", "de"), Item(SEADPlacementType.NewUserWizard, "large", "de", 100)));

            Assert.False(File.Exists(Path.Combine(_adsPath, "old.cache")));
            Assert.False(File.Exists(Path.Combine(_adsPath, "large.cache")));
            // Two calls both return "kept", so a single remaining image simply repeats.
            Assert.Equal("kept.cache", Path.GetFileName(advertiser.GetCurrentAdImage(SEADPlacementType.NewUserWizard).ImagePath));
            Assert.Equal("kept.cache", Path.GetFileName(advertiser.GetCurrentAdImage(SEADPlacementType.NewUserWizard).ImagePath));
        }
    }
}
