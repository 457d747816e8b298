using System.Collections.Generic;
using DSS.FolderLib;

namespace DSS.FileOperationLib.CommandParams
{
    /// <summary>Files to send automatically from one folder after a download.</summary>
    internal class AutoSendParam
    {
        internal FolderReference Folder { get; set; }

        internal List<string> FileList { get; } = new List<string>();
    }
}
