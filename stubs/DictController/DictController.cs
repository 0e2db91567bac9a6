// Stand-in for the maker's framework: the dictation states and properties, the user roles and the
// state rules of the dictation controller.
using System;
using System.IO;
using System.Xml.Linq;

namespace Zentevik.GALNENIA.SpeechExec.DictController
{
    public enum enDictationState
    {
        Finished,
        InProgress,
        Pre_EditingSigning,
        SentForTranscriptionService,
        SentForSpeechLiveSR,
        Archived
    }

    /// <summary>
    /// The properties of a dictation, read from and saved to its .xml file.
    /// </summary>
    public class DictationProperty
    {
        public DictationProperty(string filePath)
        {
            FilePath = filePath;
            State = (enDictationState)Enum.Parse(typeof(enDictationState), Load().Root.Element("State").Value);
        }

        public string FilePath { get; private set; }

        public enDictationState State { get; set; }

        /// <summary>
        /// Writes the properties into the dictation's .xml file.
        /// </summary>
        public void Save()
        {
            XDocument document = Load();
            document.Root.SetElementValue("State", State.ToString());
            using (var stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write))
            {
                document.Save(stream);
            }
        }

        private XDocument Load()
        {
            using (var stream = File.OpenRead(FilePath))
            {
                return XDocument.Load(stream);
            }
        }
    }
}

namespace Zentevik.GALNENIA.SpeechExec.Shared
{
    public enum enWorklistUserRoleEnum
    {
        Author,
        Secretary
    }
}

namespace Zentevik.GALNENIA.SpeechExec.Shared.Utility
{
    using Zentevik.GALNENIA.SpeechExec.DictController;

    public static class Utilities
    {
        /// <summary>
        /// True when the dictation was sent to the transcription service.
        /// </summary>
        public static bool IsDictationSentForTS(enDictationState state)
        {
            return state == enDictationState.SentForTranscriptionService;
        }

        /// <summary>
        /// True when the dictation was sent for SpeechLive speech recognition.
        /// </summary>
        public static bool IsDictationSentForSpeechLiveSR(enDictationState state)
        {
            return state == enDictationState.SentForSpeechLiveSR;
        }
    }
}

namespace Zentevik.GALNENIA.SpeechExec.Internal
{
}
