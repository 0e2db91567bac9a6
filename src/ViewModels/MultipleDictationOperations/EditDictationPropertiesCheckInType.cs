namespace SpExec.WebDrive.Client.ViewModels.MultipleDictationOperations
{
    /// <summary>
    /// Whether a check-in keeps the changes made to the dictations or reverts them.
    /// </summary>
    public enum EditDictationPropertiesCheckInType
    {
        CheckInChanges,
        RevertChanges
    }
}
