using System.Collections;

namespace DSS.FolderLib
{
    /// <summary>
    /// A folder on a recorder (its dictations are downloaded, nothing is restored into it).
    /// </summary>
    [System.Serializable]
    public class DeviceFolder : Folder
    {
        public DeviceFolder(Folder parent, string targetPath, FolderType folderType, ArrayList extentions)
            : base(parent, targetPath, FoldersTargetFile.Dictation, folderType, extentions)
        {
        }
    }
}
