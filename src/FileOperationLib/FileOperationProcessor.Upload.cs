using DSS.FolderLib;

namespace DSS.FileOperationLib
{
    /// <summary>Members of FileOperationProcessor for the upload to a recorder.</summary>
    internal partial class FileOperationProcessor
    {
        /// <summary>True for the trays: they only group the folders under them.</summary>
        private bool IsVirtualFolder(FolderType type)
        {
            return type == FolderType.DictationTray || type == FolderType.DocumentTray;
        }
    }
}
