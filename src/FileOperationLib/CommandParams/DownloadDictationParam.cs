/*
 * Carries the settings of one dictation download from source folders to destination folders: the
 * dictations to copy, the copy effect, and switches for renaming, editing job data, deleting
 * originals or locked files, and auto download selection.
 */
using System.Collections;
using System.Collections.Generic;
using DSS.DictationLib;
using DSS.FolderLib;

namespace DSS.FileOperationLib.CommandParams
{
    /// <summary>Parameter of DownloadDictationCommand.</summary>
    internal class DownloadDictationParam
    {
        internal List<FolderReference> SourceFolderList { get; set; }

        internal List<FolderReference> DestFolderList { get; set; }

        internal List<DictationReference> DictationList { get; set; }

        internal CopyEffect Effect { get; set; }

        internal bool AutoRename { get; set; }

        internal FolderReference SpecificFolder { get; set; }

        /// <summary>
        /// An untyped ArrayList, so the types of its elements are not checked when it is set.
        /// </summary>
        internal ArrayList RuleList { get; set; }

        internal bool JobDataEdit { get; set; }

        internal bool OriginalDelete { get; set; }

        internal bool OriginalDeleteConfirm { get; set; }

        internal bool DeleteLockedFile { get; set; }

        internal ArrayList RenameFormat { get; set; }

        internal uint RenameFormatSeparator { get; set; }

        internal bool SelectDictationWithAutoDownload { get; set; }
    }
}
