using System.Collections.Generic;
using DSS.DictationLib;
using DSS.FolderLib;

namespace DSS.FileOperationLib.CommandParams
{
    /// <summary>Parameter of DecryptFileCommand: the folder and its items to decrypt or encrypt.</summary>
    internal class DecryptFileParam
    {
        internal FolderReference Folder { get; set; }

        internal List<DictationReference> DictationList { get; set; }

        internal List<DocumentReference> DocumentList { get; set; }
    }
}
