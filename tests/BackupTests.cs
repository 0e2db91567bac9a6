/*
 * Tests the web drive folder backup on the shared webfolder fixture of WebDriveTestBase.
 * Validation is driven through every BackupTargetFolderError; a FailingIOOperation registered in
 * ObjectFactory forces the not-writable and unknown cases. The backup itself is run on files
 * uploaded by another client and on a target that does not exist.
 */
using System;
using System.IO;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using SpExec.WebDrive.Client.BackupWebDriveFolder;
using SpExec.WebDrive.Client.Exceptions;
using Xunit;

namespace SpExec.WebDrive.Client.Tests
{
    public class BackupTests : WebDriveTestBase
    {
        private readonly string _targetPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        private class FailingIOOperation : IOOperation
        {
            /// <summary>
            /// While false, every folder reports as not writable; while true, the check throws,
            /// which the test expects to map to Unknown.
            /// </summary>
            public bool Throw;

            public override bool IsDirectoryWritable(string path)
            {
                if (Throw)
                {
                    throw new IOException("The disk is gone.");
                }
                return false;
            }
        }

        public override void Dispose()
        {
            // Removes the failing IOOperation so later tests get the default one again.
            ObjectFactory.RegisterInstance<IOOperation>(null);
            if (Directory.Exists(_targetPath))
            {
                Directory.Delete(_targetPath, true);
            }
            base.Dispose();
        }

        private BackupTargetFolderError ValidationError(string targetPath)
        {
            // Assert.Throws fails unless exactly this exception type is thrown, and returns it so
            // its error code can be compared.
            return Assert.Throws<BackupTargetFolderNotSuitableException>(() => new WebDriveFolderBackupCreator(View).ValidateBackupTargetFolder(targetPath)).BackupTargetFolderError;
        }

        [Fact]
        public void ValidateBackupTargetFolder_RaisesEachError()
        {
            // The order matters: the target does not exist yet, and the webfolder is checked empty
            // and then holding a dictation. Once it holds one, it is expected to report not-empty
            // rather than back storage.
            Assert.Equal(BackupTargetFolderError.FolderDoesNotExists, ValidationError(_targetPath));
            Assert.Equal(BackupTargetFolderError.FolderIsWebDriveBackStorage, ValidationError(WebfolderPath));
            WriteDictation("d1");
            Assert.Equal(BackupTargetFolderError.FolderIsNotEmpty, ValidationError(WebfolderPath));

            // The target must exist before the writability check is reached.
            Directory.CreateDirectory(_targetPath);
            var ioOperation = new FailingIOOperation();
            ObjectFactory.RegisterInstance<IOOperation>(ioOperation);
            Assert.Equal(BackupTargetFolderError.FolderIsNotWriteable, ValidationError(_targetPath));
            ioOperation.Throw = true;
            Assert.Equal(BackupTargetFolderError.Unknown, ValidationError(_targetPath));
        }

        [Fact]
        public void CreateWebDriveFolderBackup_RefreshesObtainsAndCopiesTheFolder()
        {
            // Three files share d1's dictation id, and d2 has its own id. Four files are uploaded,
            // yet two backed-up dictations are expected, so the count is per dictation.
            Guid dictationId = Guid.NewGuid();
            UploadFromOtherClient(dictationId, "d1.xml", "<Dictation><State>Finished</State></Dictation>");
            UploadFromOtherClient(dictationId, "d1.dss", "audio");
            UploadFromOtherClient(dictationId, "d1.doc", "document");
            UploadFromOtherClient(Guid.NewGuid(), "d2.xml", "<Dictation><State>Finished</State></Dictation>");
            Directory.CreateDirectory(_targetPath);

            BackupWebDriveFolderResult result = new WebDriveFolderBackupCreator(View).CreateWebDriveFolderBackup(WebfolderPath, _targetPath);

            Assert.True(result.Succeeded);
            Assert.Equal(2, result.BackedUpDictations);
            Assert.Equal("audio", File.ReadAllText(Path.Combine(_targetPath, "d1.dss")));
            Assert.Equal("document", File.ReadAllText(Path.Combine(_targetPath, "d1.doc")));
            Assert.True(File.Exists(Path.Combine(_targetPath, "d2.xml")));
        }

        [Fact]
        public void CreateWebDriveFolderBackup_FailsAfterErrorDialogForUnsuitableTarget()
        {
            // The target folder is never created here, so the backup is expected to fail after one
            // error dialog with the not-exists message.
            BackupWebDriveFolderResult result = new WebDriveFolderBackupCreator(View).CreateWebDriveFolderBackup(WebfolderPath, _targetPath);

            Assert.False(result.Succeeded);
            Assert.Equal(new[] { "The target folder doesn't exist. Please try again." }, View.ErrorDialogs);
        }
    }
}
