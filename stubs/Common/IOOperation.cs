// Stand-in for the maker's framework: its file system operations.
using System.IO;

namespace Zentevik.GALNENIA.SpeechExec.Common.Utility
{
    /// <summary>
    /// File system operations of the program.
    /// </summary>
    public class IOOperation
    {
        public virtual void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Deletes a file; with throwOnError false a failure is only traced.
        /// </summary>
        public virtual void DeleteFile(string path, bool throwOnError)
        {
            try
            {
                File.Delete(path);
            }
            catch (System.Exception ex)
            {
                if (throwOnError)
                {
                    throw;
                }
                Core.Trace.LogError(ex);
            }
        }

        public virtual bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public virtual Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }

        public virtual bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// True when a file can be created in the directory.
        /// </summary>
        public virtual bool IsDirectoryWritable(string path)
        {
            try
            {
                string probePath = Path.Combine(path, Path.GetRandomFileName());
                File.WriteAllBytes(probePath, new byte[0]);
                File.Delete(probePath);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public virtual string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        public virtual string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }

        /// <summary>
        /// Copies the whole tree below sourcePath into targetPath; searchPattern selects the files,
        /// null all of them.
        /// </summary>
        public virtual void CopyDirectoryContent(string sourcePath, string targetPath, string searchPattern)
        {
            Directory.CreateDirectory(targetPath);
            foreach (string filePath in Directory.GetFiles(sourcePath, searchPattern ?? "*"))
            {
                File.Copy(filePath, Path.Combine(targetPath, Path.GetFileName(filePath)), true);
            }
            foreach (string directoryPath in Directory.GetDirectories(sourcePath))
            {
                CopyDirectoryContent(directoryPath, Path.Combine(targetPath, Path.GetFileName(directoryPath)), searchPattern);
            }
        }
    }

    /// <summary>
    /// Starts processes and opens URLs.
    /// </summary>
    public class ProcessHelper
    {
        public virtual void Start(string fileName)
        {
            System.Diagnostics.Process.Start(fileName);
        }
    }
}
