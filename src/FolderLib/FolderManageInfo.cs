using OptionManagement;

namespace DSS.FolderLib
{
    /// <summary>
    /// A folder of the folder design: a folder of the settings or a subfolder found on disk.
    /// </summary>
    public class FolderManageInfo
    {
        public FolderManageInfo(uint designId, uint parentId, FolderType innerType, string folderPath, string name, CfgFdFolder option)
        {
            this.DesignId = designId;
            this.ParentId = parentId;
            this.InnerType = innerType;
            this.FolderPath = folderPath;
            this.Name = name;
            this.Option = option;
        }

        /// <summary>CfgFdFolder.uiType, or the id given to a subfolder.</summary>
        public uint DesignId { get; private set; }

        /// <summary>Design id of the parent (0: top level).</summary>
        public uint ParentId { get; private set; }

        public FolderType InnerType { get; private set; }

        /// <summary>Full path.</summary>
        public string FolderPath { get; private set; }

        public string Name { get; private set; }

        /// <summary>The folder's settings; a subfolder has those of the folder it is in.</summary>
        public CfgFdFolder Option { get; private set; }

        /// <summary>What the folder holds: documents for the document tray and its folders, dictations otherwise.</summary>
        public FoldersTargetFile TargetFile
        {
            get
            {
                return (this.InnerType == FolderType.DocumentTray || this.InnerType == FolderType.DocumentEMail || this.InnerType == FolderType.DocumentFTP)
                    ? FoldersTargetFile.Document : FoldersTargetFile.Dictation;
            }
        }
    }
}
