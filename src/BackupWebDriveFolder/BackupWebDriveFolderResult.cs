namespace SpExec.WebDrive.Client.BackupWebDriveFolder
{
	/// <summary>
	/// The outcome of a backup of a SpeechExec List folder.
	/// </summary>
	public class BackupWebDriveFolderResult
	{
		public BackupWebDriveFolderResult(bool succeeded, int backedUpDictations)
		{
			Succeeded = succeeded;
			BackedUpDictations = backedUpDictations;
		}

		public bool Succeeded { get; private set; }

		public int BackedUpDictations { get; private set; }
	}
}
