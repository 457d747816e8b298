using DSS.FolderLib;

namespace DSS.CommonGUILib
{
    /// <summary>One row of the download selection dialog.</summary>
    public sealed class ItemSelect
    {
        /// <summary>Recorder folder the item is in.</summary>
        public FolderType FolderType { get; set; }

        /// <summary>File name of the item.</summary>
        public string FileName { get; set; }

        /// <summary>Recording time in milliseconds.</summary>
        public int RecordingTime { get; set; }

        /// <summary>Whether the row starts checked.</summary>
        public bool Select { get; set; }
    }
}
