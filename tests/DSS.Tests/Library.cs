/*
 * These helpers require FileOperation.Instance to be started already: Ref looks up the reference
 * of a folder type, and List fetches every dictation of that folder.
 */
using System.Collections.Generic;
using DSS.DictationLib;
using DSS.FileOperationLib;
using DSS.FolderLib;

namespace DSS.Tests
{
    /// <summary>What the tests ask of the started library.</summary>
    internal static class Library
    {
        internal static FolderReference Ref(FolderType type)
        {
            FolderReference folder;
            FileOperation.Instance.GetFolder(out folder, type);
            return folder;
        }

        internal static List<DictationReference> List(FolderType type)
        {
            List<DictationReference> list;
            FileOperation.Instance.GetAllDictations(Ref(type), null, out list);
            return list;
        }
    }
}
