using System.IO;

namespace DSS.FileOperationLib
{
    /// <summary>Path helpers.</summary>
    internal static class Path2
    {
        /// <summary>Joins two path parts; a null part counts as empty.</summary>
        internal static string Combine(string a, string b)
        {
            return Path.Combine(a ?? string.Empty, b ?? string.Empty);
        }

        /// <summary>The drive of a path: its first two characters ("E:").</summary>
        internal static string GetDrivePath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2)
            {
                return path ?? string.Empty;
            }
            return path.Substring(0, 2);
        }
    }
}
