using System.Collections.Generic;
using DSS.FolderLib;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// A notice to the library's caller that items or folders changed; raised through
    /// FileOperation.SyncNotified with this object as sender.
    /// </summary>
    public class SyncNotify
    {
        /// <summary>What changed</summary>
        public enum NoticeKind
        {
            ChangedItem,
            ChangedFolder,
            DeleteFolder,
            AddFolder,
        }

        public NoticeKind Notice { get; private set; }

        /// <summary>Folders concerned (null for item and add notices)</summary>
        public List<FolderReference> Folders { get; private set; }

        /// <summary>Items of a folder changed</summary>
        public void ChangedItemNotice()
        {
            this.Send(NoticeKind.ChangedItem, null);
        }

        /// <summary>These folders changed</summary>
        public void ChangedFolderNotice(List<FolderReference> folders)
        {
            this.Send(NoticeKind.ChangedFolder, folders);
        }

        /// <summary>These folders were deleted</summary>
        public void DeleteFolderNotice(List<FolderReference> folders)
        {
            this.Send(NoticeKind.DeleteFolder, folders);
        }

        /// <summary>Folders were added</summary>
        public void AddFolderNotice()
        {
            this.Send(NoticeKind.AddFolder, null);
        }

        private void Send(NoticeKind notice, List<FolderReference> folders)
        {
            this.Notice = notice;
            this.Folders = folders;
            FileOperation operation = FileOperation.Instance;
            if (operation != null)
            {
                operation.OnSyncNotify(this);
            }
        }
    }
}
