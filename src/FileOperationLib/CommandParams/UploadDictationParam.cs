/*
 * Holds one upload's source and destination folder, the dictations and file names to copy, the
 * copy effect and the auto rename switch; its setters add no checks.
 */
using System.Collections.Generic;
using DSS.DictationLib;
using DSS.FolderLib;

namespace DSS.FileOperationLib.CommandParams
{
    /// <summary>Parameter of UploadDictationCommand.</summary>
    internal class UploadDictationParam
    {
        internal FolderReference SourceFolder { get; set; }

        internal FolderReference DestFolder { get; set; }

        internal List<DictationReference> DictationList { get; set; }

        internal List<string> FileList { get; set; }

        internal CopyEffect Effect { get; set; }

        internal bool AutoRename { get; set; }
    }
}
