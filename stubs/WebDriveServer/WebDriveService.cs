// Stand-in for the SpeechExec List server: keeps the webfolders' files in memory and answers the
// service contract as the server does. The host (or a test) registers it in ObjectFactory as the
// IWebDriveService; a suspended subscription is added to SuspendedSubscriptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using SpExec.WebDrive.Client.WebDriveServer;

namespace SpExec.WebDrive.WebRole.Service
{
    /// <summary>
    /// An in-memory SpeechExec List server.
    /// </summary>
    public class WebDriveService : IWebDriveService
    {
        private class ServerFile : WebDriveFileInfoWithDictationId
        {
            public byte[] Content { get; set; }
        }

        private readonly object _lock = new object();
        private readonly Dictionary<Tuple<int, Guid>, List<ServerFile>> _webfolders = new Dictionary<Tuple<int, Guid>, List<ServerFile>>();

        /// <summary>
        /// The subscriptions whose uploads are refused.
        /// </summary>
        public HashSet<int> SuspendedSubscriptions { get; } = new HashSet<int>();

        public UserSettingsContext LogOn(int subscriptionId)
        {
            return new UserSettingsContext();
        }

        /// <summary>
        /// Files to download: the server's files (of the dictation, or of the whole webfolder) that the
        /// client lacks or holds with another hash. Files to delete: the client's files that the
        /// server lacks.
        /// </summary>
        public GetChangesResult GetChanges(int subscriptionId, Guid webfolderId, Guid? dictationId, WebDriveFileInfoWithHash[] clientFiles)
        {
            lock (_lock)
            {
                List<ServerFile> serverFiles = GetFiles(subscriptionId, webfolderId).Where(f => dictationId == null || f.DictationId == dictationId).ToList();
                return new GetChangesResult
                {
                    FilesToDownload = serverFiles
                        .Where(serverFile => !clientFiles.Any(clientFile => IsSameFile(clientFile, serverFile) && IsSameHash(clientFile.Hash, serverFile.Hash)))
                        .Select(serverFile => new WebDriveFileInfoWithDictationId { DictationId = serverFile.DictationId, Hierarchy = serverFile.Hierarchy, Name = serverFile.Name, Hash = serverFile.Hash })
                        .ToArray(),
                    FilesToDelete = clientFiles.Where(clientFile => !serverFiles.Any(serverFile => IsSameFile(clientFile, serverFile))).ToArray()
                };
            }
        }

        /// <summary>
        /// Stores the file's new content, or deletes it when there is no current file. The version
        /// that the client replaces must be the server's, unless the server already holds the new one.
        /// </summary>
        public void UploadFile(int subscriptionId, Guid webfolderId, Guid dictationId, WebDriveFileClientStatusForUpload fileStatus, byte[] content)
        {
            lock (_lock)
            {
                if (SuspendedSubscriptions.Contains(subscriptionId))
                {
                    throw new FaultException<SubscriptionSuspendedFault>(new SubscriptionSuspendedFault(), "The subscription is suspended.");
                }

                List<ServerFile> files = GetFiles(subscriptionId, webfolderId);
                if (fileStatus.OriginalFile != null && !files.Any(f => f.DictationId == dictationId))
                {
                    throw new FaultException<MainDocumentNotFoundFault>(new MainDocumentNotFoundFault(), "The server does not hold the dictation.");
                }

                WebDriveFileInfoWithHash file = fileStatus.CurrentFile ?? fileStatus.OriginalFile;
                if (file == null)
                {
                    return;
                }
                ServerFile serverFile = files.FirstOrDefault(f => IsSameFile(f, file));
                byte[] serverHash = serverFile == null ? null : serverFile.Hash;
                byte[] newHash = content == null ? null : MD5.Create().ComputeHash(content);
                if (!IsSameHash(serverHash, fileStatus.OriginalFile == null ? null : fileStatus.OriginalFile.Hash) && !IsSameHash(serverHash, newHash))
                {
                    throw new FaultException<DictationChangedOnServerFault>(new DictationChangedOnServerFault(), "The dictation was changed on the server.");
                }

                files.Remove(serverFile);
                if (content != null)
                {
                    files.Add(new ServerFile { DictationId = dictationId, Hierarchy = file.Hierarchy ?? string.Empty, Name = file.Name, Content = content, Hash = newHash });
                }
            }
        }

        public byte[] DownloadFile(int subscriptionId, Guid webfolderId, WebDriveFileInfoBase file)
        {
            lock (_lock)
            {
                ServerFile serverFile = GetFiles(subscriptionId, webfolderId).FirstOrDefault(f => IsSameFile(f, file));
                if (serverFile == null)
                {
                    throw new FaultException("The file is not on the server: " + file.Name);
                }
                return serverFile.Content;
            }
        }

        public void DeleteDictation(int subscriptionId, Guid webfolderId, Guid dictationId)
        {
            lock (_lock)
            {
                GetFiles(subscriptionId, webfolderId).RemoveAll(f => f.DictationId == dictationId);
            }
        }

        private List<ServerFile> GetFiles(int subscriptionId, Guid webfolderId)
        {
            List<ServerFile> files;
            var key = Tuple.Create(subscriptionId, webfolderId);
            if (!_webfolders.TryGetValue(key, out files))
            {
                files = new List<ServerFile>();
                _webfolders[key] = files;
            }
            return files;
        }

        private static bool IsSameFile(WebDriveFileInfoBase file, WebDriveFileInfoBase otherFile)
        {
            return string.Equals(file.Hierarchy ?? string.Empty, otherFile.Hierarchy ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(file.Name, otherFile.Name, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSameHash(byte[] hash, byte[] otherHash)
        {
            return hash == null ? otherHash == null : otherHash != null && hash.SequenceEqual(otherHash);
        }
    }
}
