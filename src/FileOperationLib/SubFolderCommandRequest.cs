using System;
using System.Collections.Generic;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Subfolders to add, remove and rename with the next folder-setting update.
    /// </summary>
    internal class SubFolderCommandRequest
    {
        public List<string> AddFolders { get; private set; }
        public List<string> RemoveFolders { get; private set; }
        public List<RenameInfo> RenameFolders { get; private set; }

        /// <summary>
        /// One subfolder rename.
        /// </summary>
        internal class RenameInfo
        {
            public string OldPath { get; set; }
            public string NewPath { get; set; }

            /// <summary>
            /// Orders by old path (ignoring case), so a parent sorts before its children.
            /// </summary>
            public int Compare(RenameInfo x, RenameInfo y)
            {
                return string.Compare(x.OldPath, y.OldPath, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
