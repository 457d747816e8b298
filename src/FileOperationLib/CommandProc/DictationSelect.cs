using DSS.DictationLib;
using DSS.FolderLib;

namespace DSS.FileOperationLib.CommandProc
{
    /// <summary>A dictation offered in the download selection, and whether it was chosen.</summary>
    internal class DictationSelect
    {
        internal DictationSelect(FolderReference folder, DictationReference dictation)
        {
            this.Folder = folder;
            this.Dictation = dictation;
            this.Select = true;
        }

        internal FolderReference Folder { get; private set; }

        internal DictationReference Dictation { get; private set; }

        /// <summary>Chosen for the download: true until the selection dialog unchecks it.</summary>
        internal bool Select { get; set; }
    }
}
