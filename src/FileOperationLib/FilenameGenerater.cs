using System.IO;

namespace DSS.FileOperationLib
{
    /// <summary>Names for files that would clash with an existing one.</summary>
    internal static class FilenameGenerater
    {
        /// <summary>
        /// The first "name(n).ext" (n = 1, 2, ...) beside source for which neither the file nor its
        /// management file exists.
        /// </summary>
        internal static void GetSequentialName(out string dest, string source)
        {
            string dir = Path.GetDirectoryName(source);
            string name = Path.GetFileNameWithoutExtension(source);
            string ext = Path.GetExtension(source);
            int n = 1;
            do
            {
                dest = Path2.Combine(dir, string.Format("{0}({1}){2}", name, n++, ext));
            }
            while (File.Exists(dest) || File.Exists(DictationXMLLib.DictationXML.GetManagementFileName(dest)));
        }
    }
}
