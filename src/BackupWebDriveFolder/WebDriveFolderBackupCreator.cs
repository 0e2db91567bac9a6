/*
 * Backs up a local WebDrive folder into an empty target folder in four steps: validate the target,
 * refresh the local folder, fetch any missing dictation files, then copy the folder content to the
 * target. Every step reports progress and errors through the same view passed to the constructor.
 * When a step fails, it shows its own error dialog and rethrows. CreateWebDriveFolderBackup
 * catches that exception and turns it into a failed result, so later steps never run after a
 * failure.
 */
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.Core.Extensions;
using SpExec.WebDrive.Client.Exceptions;
using SpExec.WebDrive.Client.Interfaces;
using SpExec.WebDrive.Client.Properties;
using SpExec.WebDrive.Client.ViewModels;
using System;
using System.IO;
using System.Linq;
using Zentevik.GALNENIA.SpeechExec.Trace;

namespace SpExec.WebDrive.Client.BackupWebDriveFolder
{
	public class WebDriveFolderBackupCreator
	{
		#region "Private data members"

		private IRefreshFolderView _BackupWebDriveFolderView;
		/// <summary>
		/// Obtained once, when the instance is created, and shared by validation and copying.
		/// </summary>
		private IOOperation _IOOperation = ObjectFactory.GetInstance<IOOperation>(true);

		#endregion

		#region "Constructor"
		
		public WebDriveFolderBackupCreator(IRefreshFolderView refreshFolderView)
		{
			Trace.LogEnter(nameof(WebDriveFolderBackupCreator), nameof(WebDriveFolderBackupCreator));

			_BackupWebDriveFolderView = refreshFolderView;
		}

		#endregion

		#region "Private methods"

		/// <summary>
		/// Shows the dialog text that matches the error code. An enum value without a case throws
		/// InvalidOperationException, which replaces the original exception as it leaves Validate.
		/// </summary>
		void HandleBackupTargetFolderNotSuitableException(BackupTargetFolderNotSuitableException ex)
		{
			Trace.LogEnter(nameof(WebDriveFolderBackupCreator), nameof(HandleBackupTargetFolderNotSuitableException));

			switch (ex.BackupTargetFolderError)
			{
				case BackupTargetFolderError.FolderDoesNotExists:
					_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorTargetFolderDoesNotExist);
					break;
				case BackupTargetFolderError.FolderIsNotEmpty:
					_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorTargetFolderIsNotEmpty);
					break;
				case BackupTargetFolderError.FolderIsWebDriveBackStorage:
					_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorTargetFolderIsWebDriveBackStorage);
					break;
				case BackupTargetFolderError.FolderIsNotWriteable:
					_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorTargetFolderIsNotWriteable);
					break;
				case BackupTargetFolderError.Unknown:
					_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorUnknown);
					break;
				default:
					throw new InvalidOperationException("Invalid BackupTargetFolderError enum value!");
			}
		}

		/// <summary>
		/// The rethrow is what stops CreateWebDriveFolderBackup before any refresh or download
		/// starts on an unsuitable target.
		/// </summary>
		void Validate(string targetFolderPath)
		{
			Trace.LogEnter(nameof(WebDriveFolderBackupCreator), nameof(Validate), "targetFolderPath: {0}", targetFolderPath);

			try
			{
				_BackupWebDriveFolderView.UpdateProgressText(Resources.BackupProgressValidating);
				ValidateBackupTargetFolder(targetFolderPath);
			}
			catch (BackupTargetFolderNotSuitableException e)
			{
				HandleBackupTargetFolderNotSuitableException(e);
				throw;
			}
		}

		/// <summary>
		/// Any exception from the refresh shows a single generic refresh error before it is
		/// rethrown.
		/// </summary>
		void Refresh(string localFolderPath)
		{
			Trace.LogEnter(nameof(WebDriveFolderBackupCreator), nameof(Refresh), "localFolderPath: {0}", localFolderPath);

			try
			{
				RefreshFolderVM refreshFolderVM = new RefreshFolderVM(_BackupWebDriveFolderView);
				refreshFolderVM.Refresh(localFolderPath);
			}
			catch (Exception)
			{
				_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorRefresh);
				throw;
			}
		}

		/// <summary>
		/// Returns the number of xml files found in the folder, not the number of files actually
		/// fetched. For example, three xml files whose audio is already local still give 3. The
		/// loop stops at the first file that fails.
		/// </summary>
		int DownloadAllDictationFiles(string localFolderPath)
		{
			Trace.LogEnter(nameof(WebDriveFolderBackupCreator), nameof(DownloadAllDictationFiles), "localFolderPath: {0}", localFolderPath);

			string[] dictationFilePaths = _BackupWebDriveFolderView.GetXmlFilesInFolder(localFolderPath);

			foreach (string dictationFilePath in dictationFilePaths)
			{
				try
				{
					// Asks for the xml, audio and document parts of each dictation, so the backup
					// holds complete dictations.
					ObjectFactory.GetInstance<WebDriveUtility>(true).ObtainMissingDictationFiles(dictationFilePath, _BackupWebDriveFolderView,
						true, GetWebDriveFileTypes.Xml | GetWebDriveFileTypes.Audio | GetWebDriveFileTypes.Document);
				}
				catch (WebDriveFolderNotFoundException)
				{
					// This more specific catch must stay before the general one, or the
					// folder-not-found message would never be shown.
					_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorWebDriveFolderNotFound);
					throw;
				}
				catch (Exception)
				{
					_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorGettingDictationFiles);
					throw;
				}
			}

			return dictationFilePaths.Count();
		}

		void CopyDictations(string localFolderPath, string targetFolderPath)
		{
			Trace.LogEnter(nameof(WebDriveFolderBackupCreator), nameof(CopyDictations), "localFolderPath: {0}, targetFolderPath: {1}", localFolderPath, targetFolderPath);

			try
			{
				_BackupWebDriveFolderView.UpdateProgressText(Resources.BackupProgressCopying);
				_IOOperation.CopyDirectoryContent(localFolderPath, targetFolderPath, null);
			}
			catch (Exception)
			{
				_BackupWebDriveFolderView.ShowErrorDialog(Resources.BackupErrorCopyDictations);
				throw;
			}
		}

		#endregion

		#region "Public methods"

		/// <summary>
		/// Checks run in a fixed order: existence, writability, emptiness, then storage location.
		/// The first failed check decides the reported error, so a missing folder is never reported
		/// as not writable. Unlike Validate, this method shows no dialog, so callers can use it
		/// alone to check a folder.
		/// </summary>
		public void ValidateBackupTargetFolder(string targetFolderPath)
		{
			Trace.LogEnter(nameof(WebDriveFolderBackupCreator), nameof(ValidateBackupTargetFolder), "targetFolderPath: {0}", targetFolderPath);

			try
			{
				//Folder does not exist
				if (!_IOOperation.DirectoryExists(targetFolderPath))
				{
					throw new BackupTargetFolderNotSuitableException() { BackupTargetFolderError = BackupTargetFolderError.FolderDoesNotExists };
				}

				//Folder is not writeable
				if (!_IOOperation.IsDirectoryWritable(targetFolderPath))
				{
					throw new BackupTargetFolderNotSuitableException() { BackupTargetFolderError = BackupTargetFolderError.FolderIsNotWriteable };
				}

				//Folder is not empty
				if (_IOOperation.GetFiles(targetFolderPath, "*.*").Count() > 0 ||
					_IOOperation.GetDirectories(targetFolderPath).Count() > 0)
				{
					throw new BackupTargetFolderNotSuitableException() { BackupTargetFolderError = BackupTargetFolderError.FolderIsNotEmpty };
				}

				//selecting the WebDrive storage location for backup is not allowed
				if (targetFolderPath.StartsWith(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), @"Zentevik Speech\SpeechExec")))
				{
					throw new BackupTargetFolderNotSuitableException() { BackupTargetFolderError = BackupTargetFolderError.FolderIsWebDriveBackStorage };
				}
			}
			catch (BackupTargetFolderNotSuitableException)
			{
				// Rethrown unchanged so the catch below does not wrap it as Unknown.
				throw;
			}
			catch (Exception ex)
			{
				// Any other exception, such as an access error while listing the folder, is
				// wrapped with the Unknown error code.
				throw new BackupTargetFolderNotSuitableException("", ex) { BackupTargetFolderError = BackupTargetFolderError.Unknown };
			}
		}

		/// <summary>
		/// Never throws. It returns true with the dictation count, or false with zero after any
		/// failed step.
		/// </summary>
		public BackupWebDriveFolderResult CreateWebDriveFolderBackup(string localFolderPath, string targetFolderPath)
		{
			Trace.LogEnter(nameof(WebDriveFolderBackupCreator), nameof(CreateWebDriveFolderBackup), "localFolderPath: {0}, targetFolderPath: {1}", localFolderPath, targetFolderPath);

			try
			{
				Validate(targetFolderPath);
				Refresh(localFolderPath);
				int totalDownloaded = DownloadAllDictationFiles(localFolderPath);
				CopyDictations(localFolderPath, targetFolderPath);

				return new BackupWebDriveFolderResult(true, totalDownloaded);
			}
			catch
			{
				return new BackupWebDriveFolderResult(false, 0);
			}
		}
		#endregion
	}
}
