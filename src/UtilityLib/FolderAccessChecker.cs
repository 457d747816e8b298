using System;
using System.Collections.Generic;
using System.IO;

namespace DSS.UtilityLib
{
    /// <summary>
    /// Tells whether files can be written to a folder. One instance is shared; it remembers the
    /// folders already found writable until it is released.
    /// </summary>
    public sealed class FolderAccessChecker
    {
        private static readonly object instanceSync = new object();
        private static FolderAccessChecker instance;

        private readonly HashSet<string> writableFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private FolderAccessChecker()
        {
        }

        /// <summary>The shared instance, made on first use.</summary>
        public static FolderAccessChecker GetInstance()
        {
            lock (instanceSync)
            {
                if (instance == null)
                {
                    instance = new FolderAccessChecker();
                }
                return instance;
            }
        }

        /// <summary>Drops the shared instance and what it remembered.</summary>
        public static void ReleaseInstance()
        {
            lock (instanceSync)
            {
                instance = null;
            }
        }

        /// <summary>True when the folder exists and a file can be created and deleted in it.</summary>
        public bool CanWrite(string folderPath)
        {
            lock (this.writableFolders)
            {
                if (this.writableFolders.Contains(folderPath))
                {
                    return true;
                }
            }
            if (!Directory.Exists(folderPath))
            {
                return false;
            }
            string probe = Path.Combine(folderPath, Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                using (File.Create(probe, 1, FileOptions.DeleteOnClose))
                {
                }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
            lock (this.writableFolders)
            {
                this.writableFolders.Add(folderPath);
            }
            return true;
        }
    }
}
