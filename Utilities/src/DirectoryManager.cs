/*
 * Manages a scratch tree under the machine temp folder, plus paths beside the executing assembly.
 * The constructor wipes and recreates the root and its log folder, so every new instance deletes
 * what earlier instances left there, including temp folders they handed out. GetTempDir then hands
 * out fresh, uniquely named subfolders of that root. The path properties are computed once and
 * cached.
 */
using System;
using System.IO;
using System.Reflection;

namespace Utilities
{
    public class DirectoryManager
    {
        private string fileDir;
        private string logDir;
        private string rootDir;
        private string assemblyDir;

        public DirectoryManager()
        {
            // Reads the machine-scoped variable, not the per-user one, so every user shares the
            // same root; where it is not set, the user's temp folder is used.
            rootDir = Path.Combine(System.Environment.GetEnvironmentVariable("temp", EnvironmentVariableTarget.Machine) ?? Path.GetTempPath(), "PelroNex");

            // Deletion errors are swallowed, so a locked file leaves part of the old tree in place
            // and construction still succeeds.
            ClearDirectory(rootDir);
            CreateDirectory(rootDir);
            // LogDir is built from rootDir, so it must be read only after rootDir is assigned
            // above.
            CreateDirectory(this.LogDir);
        }

        public string FileDir
        {
            get
            {
                if (string.IsNullOrEmpty(fileDir))
                {
                    fileDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data");
                }
                return fileDir;
            }
        }

        public string AssemblyDir
        {
            get
            {
                if (string.IsNullOrEmpty(assemblyDir))
                {
                    assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                return assemblyDir;
            }
        }

        public string LogDir
        {
            get
            {
                if (string.IsNullOrEmpty(logDir))
                {
                    logDir = Path.Combine(rootDir, "logfile");
                }

                return logDir;
            }
        }

        public static void ClearDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                try
                {
                    DeleteDirectory(path);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Draws GUID names until one does not exist yet, then creates it, so each call returns a
        /// new empty folder.
        /// </summary>
        public string GetTempDir()
        {
            string dirPath = string.Empty;
            do
            {
                dirPath = Path.Combine(rootDir, Guid.NewGuid().ToString());
            }
            while (Directory.Exists(dirPath));
            this.CreateDirectory(dirPath);
            return dirPath;
        }

        public void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Works depth-first: files are set to normal so read-only ones can be deleted, subfolders
        /// are emptied recursively, and only then is the now-empty folder removed non-recursively.
        /// </summary>
        private static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, false);
        }
    }
}
