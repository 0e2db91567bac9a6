namespace SpExec.WebDrive.Client.ViewModels.SingleDictationOperations
{
    /// <summary>
    /// What is done with a dictation's document.
    /// </summary>
    public enum DocumentOperationType
    {
        Synchronize,
        Attach,
        Detach
    }

    /// <summary>
    /// Whether a dictation is opened for recording or for transcription.
    /// </summary>
    public enum RecordOrTranscribeDictationType
    {
        Record,
        Transcribe
    }

    /// <summary>
    /// Checks out a single dictation.
    /// </summary>
    public class CheckOutDictationVM
    {
    }
}
