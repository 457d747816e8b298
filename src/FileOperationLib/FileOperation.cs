using System;
using System.Collections.Generic;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.FolderLib;
using OptionManagement;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// The library's start for its callers. Start builds the folder tree from the settings and
    /// loads the items; every entry point of the processor takes one lock, so their work never
    /// overlaps (the folder and item queries use the tree's own locks, as commands call them too).
    /// Terminate ends the library.
    /// </summary>
    public class FileOperation
    {
        private static readonly object startSync = new object();

        /// <summary>Lock taken by every entry point (exclusive control of the processor)</summary>
        private readonly object sync = new object();

        private FileOperation()
        {
        }

        /// <summary>The started library; null before Start and after Terminate</summary>
        public static FileOperation Instance { get; private set; }

        internal FileOperationProcessor Processor { get; private set; }

        /// <summary>An asynchronous command (download, upload, decrypt ...) ended with this result</summary>
        public event Action<AsyncCommand, ResultCode, List<CommandProc.ERROR_WORKITEM>> AsyncCommandCompleted;

        /// <summary>Items or folders changed; the sender is the SyncNotify telling what</summary>
        public event EventHandler SyncNotified;

        /// <summary>
        /// Starts the library on the settings of optionManager (see OptionManager(settingsFolder))
        /// for the module moduleType: builds the folder tree and loads each folder's items.
        /// </summary>
        public static FileOperation Start(OptionManager optionManager, ModuleType moduleType)
        {
            lock (startSync)
            {
                FileOperation operation = new FileOperation();
                Instance = operation;
                lock (operation.sync)
                {
                    UtilityLib.AppEnvironment.SetComponentType(moduleType == ModuleType.TranscriptionModule ? UtilityLib.ComponentType.TranscriptionModule : UtilityLib.ComponentType.DictationModule);
                    operation.Processor = new FileOperationProcessor(optionManager, moduleType);
                    operation.Processor.LoadPCFolderTree();
                    operation.Processor.UpdateAutoRefreshTimer(false, 10);
                }
                return operation;
            }
        }

        /// <summary>
        /// Ends the library: stops its threads and running commands, writes the folder cache and
        /// records the end in the operation log.
        /// </summary>
        public void Terminate()
        {
            lock (this.sync)
            {
                this.Processor.Terminate();
            }
            lock (startSync)
            {
                if (Instance == this)
                {
                    Instance = null;
                }
            }
        }

        #region Folders and items

        /// <summary>Reference of the folder of this type; null when the tree has none</summary>
        public void GetFolder(out FolderReference folder, FolderType type)
        {
            Folder found = this.Processor.GetFolderFromType(type);
            folder = found != null ? new FolderReference(found.TargetPath, found.MyFolderType) : null;
        }

        /// <summary>
        /// Dictations of the folder, or of a folder of an attached recorder as its files and their
        /// headers give them (filter: none is applied, pass null)
        /// </summary>
        public void GetAllDictations(FolderReference folder, object filter, out List<DictationReference> list)
        {
            if (folder != null && this.Processor.IsDeviceFolder(folder.TargetPath.PathIs))
            {
                FileOperationProcessor.GetDeviceFolderItemsList(folder, out list, false);
                return;
            }
            list = new List<DictationReference>();
            foreach (WorkItemProperties item in this.GetItems(folder, WorkItemKind.Dictation))
            {
                list.Add(new DictationReference(item));
            }
        }

        /// <summary>Documents of the folder (filter: none is applied, pass null)</summary>
        public void GetAllDocuments(FolderReference folder, object filter, out List<DocumentReference> list)
        {
            list = new List<DocumentReference>();
            foreach (WorkItemProperties item in this.GetItems(folder, WorkItemKind.Document))
            {
                list.Add(new DocumentReference(item));
            }
        }

        private List<WorkItemProperties> GetItems(FolderReference folder, WorkItemKind kind)
        {
            List<WorkItemProperties> items = new List<WorkItemProperties>();
            Folder found = folder != null ? this.Processor.GetFolder(folder.IDString) : null;
            if (found == null)
            {
                return items;
            }
            lock (found.workItemSync)
            {
                foreach (WorkItemProperties item in found.WorkItems.Values)
                {
                    if (item.ObjectKind == kind)
                    {
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Forgets the instruction comment of a dictation (a WorkItemProperties): in its management
        /// file and in its folder's items.
        /// </summary>
        public void RemoveAssociateInstructionComment(object dictation)
        {
            WorkItemProperties item = dictation as WorkItemProperties;
            if (item == null)
            {
                return;
            }
            lock (this.sync)
            {
                FileOperationUtilities.UpdateManageFile(item, xml => xml.InstructionCommentName = string.Empty);
                item.InstructionCommentName = string.Empty;
                Folder folder = this.Processor.GetFolder(item.FolderPath);
                if (folder != null)
                {
                    lock (folder.workItemSync)
                    {
                        WorkItemProperties cached;
                        if (folder.WorkItems.TryGetValue(item.GetHashKey(), out cached))
                        {
                            cached.InstructionCommentName = string.Empty;
                        }
                    }
                }
            }
            new SyncNotify().ChangedItemNotice();
        }

        #endregion

        #region Entry points of the processor

        public ResultCode DownloadItems(AsyncCommand command, List<FolderReference> srcFolderList, List<FolderReference> destFolderList, List<DictationReference> dictationList, CopyEffect effect, bool disableAdvancedDownload, DateTime started, out CommandSpecification commandSpec)
        {
            lock (this.sync)
            {
                return this.Processor.DownloadItems(command, srcFolderList, destFolderList, dictationList, effect, disableAdvancedDownload, started, out commandSpec);
            }
        }

        public ResultCode UploadItems(FolderReference srcFolder, List<DictationReference> dictationList, List<string> fileList, FolderReference destFolder, CopyEffect effect, DateTime started, out CommandSpecification commandSpec)
        {
            lock (this.sync)
            {
                return this.Processor.UploadItems(srcFolder, dictationList, fileList, destFolder, effect, started, out commandSpec);
            }
        }

        public ResultCode RestoreItems(FolderReference parentFolder, List<DictationReference> dictationList, DateTime started, out CommandSpecification commandSpec)
        {
            lock (this.sync)
            {
                return this.Processor.RestoreItems(parentFolder, dictationList, started, out commandSpec);
            }
        }

        public ResultCode DecryptItems(AsyncCommand command, FolderReference targetFolder, List<DictationReference> dictationList, List<DocumentReference> documentList, DateTime started, out CommandSpecification commandSpec)
        {
            lock (this.sync)
            {
                return this.Processor.DecryptItems(command, targetFolder, dictationList, documentList, started, out commandSpec);
            }
        }

        public ResultCode GetSendItems(SendReceiveMethod method, out List<SendItem> sendItems)
        {
            lock (this.sync)
            {
                return this.Processor.GetSendItems(method, out sendItems);
            }
        }

        /// <summary>Applies the folder-setting changes made since the last call</summary>
        public ResultCode ApplyOptionSetting()
        {
            lock (this.sync)
            {
                return this.Processor.ApplyOptionSetting();
            }
        }

        /// <summary>Whether the next ApplyOptionSetting moves the files of a folder whose path changed to its new path</summary>
        public void SetFileMove(bool move)
        {
            lock (this.sync)
            {
                this.Processor.SetFileMove(move);
            }
        }

        /// <summary>(Re)starts the auto refresh at the interval of the general settings</summary>
        public void UpdateAutoRefreshTimer(bool once, int waitSeconds)
        {
            lock (this.sync)
            {
                this.Processor.UpdateAutoRefreshTimer(once, waitSeconds);
            }
        }

        /// <summary>Adds the document extensions the document tray takes to the receive settings</summary>
        public ResultCode AdjustOptionSetting_DM_ReceiveExtention()
        {
            lock (this.sync)
            {
                return this.Processor.AdjustOptionSetting_DM_ReceiveExtention();
            }
        }

        #endregion

        #region Notices

        internal void OnAsyncCommandCompleted(AsyncCommand command, ResultCode result, List<CommandProc.ERROR_WORKITEM> errorItems)
        {
            Action<AsyncCommand, ResultCode, List<CommandProc.ERROR_WORKITEM>> handler = this.AsyncCommandCompleted;
            if (handler != null)
            {
                handler(command, result, errorItems);
            }
        }

        internal void OnSyncNotify(SyncNotify notice)
        {
            EventHandler handler = this.SyncNotified;
            if (handler != null)
            {
                handler(notice, EventArgs.Empty);
            }
        }

        #endregion
    }
}
