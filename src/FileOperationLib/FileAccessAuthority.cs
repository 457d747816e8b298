using System;
using System.Collections.Generic;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Exclusive right to write one path: only one holder at a time in this process. Dispose gives
    /// the right back.
    /// </summary>
    internal sealed class FileAccessAuthority : IDisposable
    {
        private static readonly HashSet<string> heldPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private string path;

        private FileAccessAuthority(string path, bool isAuthority)
        {
            this.path = path;
            this.IsAuthority = isAuthority;
        }

        /// <summary>True when this object holds the right to write the path.</summary>
        internal bool IsAuthority { get; private set; }

        /// <summary>Takes the right to write path, when no one else holds it.</summary>
        internal static FileAccessAuthority GetAuthority(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return new FileAccessAuthority(null, false);
            }
            lock (heldPaths)
            {
                return new FileAccessAuthority(path, heldPaths.Add(path));
            }
        }

        public void Dispose()
        {
            if (this.IsAuthority)
            {
                lock (heldPaths)
                {
                    heldPaths.Remove(this.path);
                }
                this.IsAuthority = false;
            }
        }
    }
}
