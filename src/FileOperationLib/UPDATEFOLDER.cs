using OptionManagement;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// One queued folder-setting change (see OptionManagerDataChange).
    /// </summary>
    internal struct UPDATEFOLDER
    {
        public OptionManagerEventArgs.ChangeOperation Operation;
        public CfgFdFolder FolderBefore;
        public CfgFdFolder FolderAfter;
    }
}
