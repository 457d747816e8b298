using System;
using System.Collections.Generic;
using System.IO;
using DSS.CFAWrapperLib;
using DSS.DeviceOperation;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib.CommandParams;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Members of the processor that the download from a recorder uses: folders and references,
    /// the recorder's folders and items, same-file detection, and the steps after a download.
    /// </summary>
    internal partial class FileOperationProcessor
    {
        #region Folders and references

        /// <summary>Folder of the tree at path (its ID string); null when the tree has none.</summary>
        internal Folder GetFolderFromPath(string path)
        {
            return this.GetFolder(path);
        }

        /// <summary>Folder of the tree that holds the file at path; null when none does.</summary>
        /// <param name="hint">not used (callers pass null)</param>
        internal Folder GetFolderAutoJudge(object hint, string path)
        {
            return string.IsNullOrEmpty(path) ? null : this.GetFolder(Path.GetDirectoryName(path));
        }

        /// <summary>Reference of a folder of the tree; null when source is not in the tree.</summary>
        /// <param name="withSubFolders">false leaves the reference's SubFolders empty</param>
        internal void GetPCFolderReference(out FolderReference folder, Folder source, bool withSubFolders)
        {
            folder = null;
            if (source == null || this.GetFolder(source.TargetPath) == null)
            {
                return;
            }
            folder = new FolderReference(source.TargetPath, source.MyFolderType);
            if (!withSubFolders)
            {
                folder.SubFolders.Clear();
            }
        }

        /// <summary>Reference of the first folder of the tree of this type; null when none.</summary>
        private void GetPCFolderReference(out FolderReference folder, FolderType type, bool withSubFolders)
        {
            this.GetPCFolderReference(out folder, this.GetFolderFromType(type), withSubFolders);
        }

        /// <summary>Reference of the folder of the tree with this design id; null when none.</summary>
        private void GetPCFolderReference(out FolderReference folder, uint designId, bool withSubFolders)
        {
            FolderManageInfo info = this.folderDesignFacade.GetFolder(designId);
            this.GetPCFolderReference(out folder, info != null ? this.GetFolder(info.FolderPath) : null, withSubFolders);
        }

        /// <summary>
        /// Reference of the folder of the tree that a folder path of the settings names (as
        /// CfgFdFolder.strPath: relative to the data folder, or absolute); null when none.
        /// </summary>
        internal void GetPCFolderReferenceFromSelectFolder(out FolderReference folder, string selectFolder)
        {
            folder = null;
            if (!string.IsNullOrEmpty(selectFolder))
            {
                this.GetPCFolderReference(out folder, this.GetFolder(this.folderDesignFacade.PathFromOption(selectFolder)), true);
            }
        }

        #endregion

        #region Recorder

        /// <summary>The attached recorder whose volume is drive; null when none.</summary>
        internal Device GetDeviceFromDrive(string drive)
        {
            Device[] devices = null;
            DeviceController.GetInstance().GetDeviceList(ref devices);
            foreach (Device device in devices ?? new Device[0])
            {
                string[] volumes = null;
                device.storageDev.GetVolumeName(ref volumes);
                if (volumes != null && drive != null && Array.IndexOf(volumes, drive.ToUpper()) >= 0)
                {
                    return device;
                }
            }
            return null;
        }

        /// <summary>
        /// The dictation files of a recorder's folder (dictation extensions, instruction comments
        /// left out) with the data of their headers. Nothing is written on the recorder unless
        /// makeManageFile. An unreadable folder gives an empty list.
        /// </summary>
        internal static void GetDeviceFolderItemsList(FolderReference folder, out List<DictationReference> list, bool makeManageFile)
        {
            list = new List<DictationReference>();
            string[] files;
            try
            {
                files = RemoteSession.IsVpnMode ? ClientDeviceDirectory.GetFiles(folder.TargetPath.PathIs) : Directory.GetFiles(folder.TargetPath.PathIs);
            }
            catch (Exception ex)
            {
                Logging.Error(CLASSNAME, "GetDeviceFolderItemsList", folder.TargetPath.PathIs, ex);
                return;
            }
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            List<string> extensions = new List<string>(DictationExtensions);
            foreach (string path in files)
            {
                WorkItemProperties item;
                if (!MakeNewWorkItemPropertyFromOriginalFile(path, FoldersTargetFile.Dictation, extensions, makeManageFile, out item))
                {
                    continue;
                }
                list.Add(new DictationReference(item));
            }
        }

        #endregion

        #region Same file

        /// <summary>
        /// Whether destPath already holds the recording of srcPath: the same recording length and
        /// creation time (to the second), taken for destPath from its item (the cache of destRef's
        /// folder, else its management file) or, without one, from its header and file time.
        /// illegalFile: destPath exists but is no readable dictation (nor has an item); that counts
        /// as the same file, and the caller decides whether to write it again.
        /// </summary>
        internal bool IsSameFile(string srcPath, string destPath, FolderReference destRef, out bool illegalFile)
        {
            illegalFile = false;
            if (string.IsNullOrEmpty(destPath) || !File.Exists(destPath))
            {
                return false;
            }

            WorkItemProperties dest = null;
            Folder folder = destRef != null ? this.GetFolder(destRef.IDString) : null;
            if (folder != null)
            {
                lock (folder.workItemSync)
                {
                    folder.WorkItems.TryGetValue(destPath, out dest);
                }
            }
            if (dest == null && !new DictationXML(destPath).LoadFromManageFile(out dest))
            {
                dest = null;
            }
            int destLength;
            DateTime destCreated;
            if (dest != null)
            {
                destLength = dest.RecordingTime;
                destCreated = dest.CreatedDate;
            }
            else
            {
                using (DssHeaderControl header = DssHeaderControl.GetHeaderControl(destPath, false))
                {
                    if (header == null)
                    {
                        illegalFile = true;
                        return true;
                    }
                    destLength = header.RecTimeLength;
                }
                destCreated = File.GetLastWriteTime(destPath);
            }

            using (DssHeaderControl header = DssHeaderControl.GetHeaderControl(srcPath, RemoteSession.IsVpnMode))
            {
                return header != null
                    && header.RecTimeLength == destLength
                    && Math.Abs((File.GetLastWriteTime(srcPath) - destCreated).TotalSeconds) < 1;
            }
        }

        #endregion

        #region After a download

        /// <summary>
        /// Sends the downloaded files of the folders that send their items (the dictation e-mail
        /// and FTP folders): each file without a send reservation is reserved for sending by the
        /// folder's method, in its management file and its folder's cache, so GetSendItems lists it.
        /// </summary>
        /// <param name="autoSendList">List of AutoSendParam</param>
        internal void FolderAutoSend(object autoSendList)
        {
            List<AutoSendParam> list = autoSendList as List<AutoSendParam>;
            if (list == null)
            {
                return;
            }
            foreach (AutoSendParam param in list)
            {
                Folder folder = param.Folder != null ? this.GetFolder(param.Folder.IDString) : null;
                if (folder == null || (folder.MyFolderType != FolderType.DictationEmail && folder.MyFolderType != FolderType.DictationFTP))
                {
                    continue;
                }
                foreach (string path in param.FileList)
                {
                    WorkItemProperties item;
                    lock (folder.workItemSync)
                    {
                        folder.WorkItems.TryGetValue(path, out item);
                    }
                    if (item == null || item.SendReservationInfo != null)
                    {
                        continue;
                    }
                    item.SendReservationInfo = folder.MyFolderType == FolderType.DictationEmail
                        ? new Delivery(new EMailData(), null, DateTime.Now, folder.TargetPath)
                        : new Delivery(null, new FTPData(), DateTime.Now, folder.TargetPath);
                    WriteManageFile(item, true);
                    Logging.Info(CLASSNAME, "FolderAutoSend", path);
                }
            }
        }

        /// <summary>
        /// Moves the items whose work is completed (DictationStatus.Completed) from their folder
        /// into the Finished folder, renaming on a name clash, and updates both caches; with notify
        /// the caller is told when an item moved.
        /// </summary>
        internal void MoveDictationArrayOnStatusChanged2(List<WorkItemProperties> items, bool notify)
        {
            Folder finished = this.GetFolderFromType(FolderType.Finished);
            if (items == null || finished == null)
            {
                return;
            }
            bool moved = false;
            foreach (WorkItemProperties item in items)
            {
                Folder folder = this.GetFolder(item.FolderPath);
                if (item.DictationStatus != DSS.DictationLib.DictationStatus.Completed || folder == null || folder == finished)
                {
                    continue;
                }
                string dest = Path2.Combine(finished.TargetPath, item.FileName);
                if (File.Exists(dest))
                {
                    FilenameGenerater.GetSequentialName(out dest, dest);
                }
                WorkItemProperties source = new WorkItemProperties(item);
                if (FileOperationUtilities.CopyItemFileSet(source, finished.TargetPath, Path.GetFileName(dest), null, true) != ResultCode.NORMAL)
                {
                    continue;
                }
                folder.DeleteItem(source, Folder.EventType.Innner);
                item.FolderPath = finished.TargetPath;
                item.FileName = Path.GetFileName(dest);
                if (!string.IsNullOrEmpty(item.InstructionCommentName))
                {
                    item.InstructionCommentName = Path.GetFileName(FileOperationUtilities.GetInstructionCommentFileName(dest));
                }
                item.LastMovedDate = DateTime.Now;
                finished.AddItem(item, Folder.EventType.Innner);
                moved = true;
            }
            if (moved && notify)
            {
                this.NotifyAllWorkItems();
            }
        }

        /// <summary>Tells the caller that the items of the folders changed.</summary>
        internal void NotifyAllWorkItems()
        {
            new SyncNotify().ChangedItemNotice();
        }

        #endregion
    }
}
