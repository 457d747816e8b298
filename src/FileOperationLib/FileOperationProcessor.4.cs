using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DSS.DeviceOperation;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib.CommandProc;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;
using OptionManagement;
using LicenseIDCheck = DSS.CommonConstantLib.DSSLicenseIDCheck;
using FacadeLicenseIDCheck = FileOperationComponentFacade.Constants.DSSLicenseIDCheck;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Start, state, folder tree and item loading of the processor.
    /// </summary>
    internal partial class FileOperationProcessor
    {
        #region Constants

        internal const string CLASSNAME = "FileOperationProcessor";

        /// <summary>Head of the temporary files an office program keeps beside an open document</summary>
        internal const string OFFICE_TEMP_FILE_HEAD = "~$";

        private const string INFO_METHOD_START = "Start";
        private const string INFO_METHOD_END = "End";

        private const string msgWorking = "A command of the same kind is already running.";
        private const string msgVirtualFolder = "A virtual folder cannot be the destination.";
        private const string msgAsyncCommandStartError = "The asynchronous command could not be started.";

        /// <summary>Folder (in the settings folder) holding the offline copies of network folders</summary>
        private const string OFFLINE_FOLDER_NAME = "Offline";

        /// <summary>Delay of the folder-update notification after a folder-setting change (ms)</summary>
        private const double FOLDER_UPDATE_NOTIFY_INTERVAL = 1000;

        /// <summary>Extensions of the dictation files the folders list</summary>
        private static readonly string[] DictationExtensions = { ".DSS", ".DS2", ".WAV", ".WMA", ".MP3" };

        /// <summary>Extensions of the document files the document folders list</summary>
        private static readonly string[] DocumentExtensions = { ".DOC", ".DOCX", ".RTF", ".TXT", ".PDF" };

        #endregion

        #region Fields

        /// <summary>Training mode: no folder object is made (see MakePCFolderObject)</summary>
        internal static bool isTrainingMode;

        /// <summary>Lock of the PC folder tree</summary>
        internal readonly object PCFolderRootSync = new object();

        /// <summary>Lock of workingCommand</summary>
        internal readonly object workingCommandSync = new object();

        /// <summary>Running asynchronous commands (command object, kind); a command leaves it in CommandBase.AfterProcess</summary>
        internal readonly Dictionary<object, AsyncCommand> workingCommand = new Dictionary<object, AsyncCommand>();

        /// <summary>Top folders of the PC folder tree (their subfolders hang below them)</summary>
        private List<Folder> myPCFolderRoot;

        private Thread folderWatchingNoticeThread;
        private Thread autoRefreshThread;
        private OperationLog opearionLog;
        private readonly EmailFtpLogger logEmailFTP = new EmailFtpLogger();
        private IOptionManager myOptionmanager;
        private System.Timers.Timer folderUpdateNotifyTimer;
        /// <summary>Context of the thread that made the processor (the main thread), where the folder update timer notifies; without one, the timer's thread</summary>
        private readonly SynchronizationContext mainThreadContext = SynchronizationContext.Current ?? new SynchronizationContext();
        private List<UPDATEFOLDER> folderUpdateList = new List<UPDATEFOLDER>();
        private bool isR4Compatible;
        internal SubFolderCommandRequest subFolderRequest;
        private FolderDesignFacade folderDesignFacade;
        private bool isFileMove;

        #endregion

        #region Properties

        /// <summary>Log of the operations on items</summary>
        internal OperationLog OperationLog
        {
            get { return this.opearionLog; }
        }

        internal OptionManager MyOptionmanager { get; private set; }

        internal ModuleType MyModuleType { get; private set; }

        /// <summary>Compatible with the former version's folders (general setting uiDssClassic)</summary>
        internal bool IsR4Compatible
        {
            get { return this.isR4Compatible; }
        }

        #endregion

        #region Start and end

        /// <summary>
        /// Makes the processor on the settings of optionManager. The folder tree is built by
        /// LoadPCFolderTree once FileOperation.Instance holds this processor.
        /// </summary>
        internal FileOperationProcessor(OptionManager optionManager, ModuleType moduleType)
        {
            this.MyOptionmanager = optionManager;
            this.myOptionmanager = optionManager;
            this.MyModuleType = moduleType;
            this.opearionLog = new OperationLog(optionManager);

            CfgWfGeneral general = null;
            this.myOptionmanager.GetCfgWfGeneral(ref general);
            this.isR4Compatible = general != null && general.uiDssClassic == 1;

            this.folderDesignFacade = new FolderDesignFacade(optionManager);
            this.folderDesignFacade.IsR4Compatible = this.isR4Compatible;

            this.folderUpdateNotifyTimer = new System.Timers.Timer(FOLDER_UPDATE_NOTIFY_INTERVAL);
            this.folderUpdateNotifyTimer.AutoReset = false;
            this.folderUpdateNotifyTimer.Elapsed += this.FolderUpdateNotifyTimer_Elapsed;
            this.myOptionmanager.DataChange += this.OptionManagerDataChange;
        }

        /// <summary>
        /// Builds the PC folder tree from the folder design (enabled folders and their subfolders)
        /// and loads the items of each folder.
        /// </summary>
        internal ResultCode LoadPCFolderTree()
        {
            List<Folder> loaded = new List<Folder>();
            Dictionary<uint, Folder> byDesignId = new Dictionary<uint, Folder>();
            lock (this.PCFolderRootSync)
            {
                this.myPCFolderRoot = new List<Folder>();
                // Folders come parents first; a folder whose parent was left out is left out too.
                foreach (FolderManageInfo info in this.folderDesignFacade.Folders)
                {
                    Folder parent;
                    if (!byDesignId.TryGetValue(info.ParentId, out parent) && this.folderDesignFacade.GetFolder(info.ParentId) != null)
                    {
                        continue;
                    }
                    if (info.Option != null && info.Option.uiEnabled == 0)
                    {
                        continue;
                    }
                    ArrayList extensions;
                    GetSupportExtensions(info.TargetFile, out extensions);
                    Folder folder;
                    MakePCFolderObject(info.FolderPath, info.TargetFile, info.InnerType, parent, extensions, true, out folder);
                    if (folder == null)
                    {
                        continue;
                    }
                    if (parent == null)
                    {
                        this.myPCFolderRoot.Add(folder);
                    }
                    byDesignId[info.DesignId] = folder;
                    loaded.Add(folder);
                }
            }

            foreach (Folder folder in loaded)
            {
                LoadAllWorkItems(folder, folder.Parent, folder.TargetType, folder.Extentions);
            }
            return ResultCode.Succeed;
        }

        /// <summary>
        /// Stops the automatic processing of folder-setting changes and purges the changes still queued.
        /// </summary>
        private void StopAutoCleanAndPurge()
        {
            this.folderUpdateNotifyTimer.Enabled = false;
            lock (this.folderUpdateList)
            {
                this.folderUpdateList.Clear();
            }
            this.subFolderRequest = null;
        }

        /// <summary>
        /// Ends the monitoring of the settings: no change event reaches this processor any more.
        /// </summary>
        private void TerminateMonitor()
        {
            this.myOptionmanager.DataChange -= this.OptionManagerDataChange;
            this.folderUpdateNotifyTimer.Dispose();
        }

        #endregion

        #region Commands

        /// <summary>Whether a command of this kind is running</summary>
        internal bool IsWorking(AsyncCommand command)
        {
            lock (this.workingCommandSync)
            {
                return this.workingCommand.ContainsValue(command);
            }
        }

        /// <summary>
        /// Called by a command when its work ends: the caller is told through
        /// FileOperation.AsyncCommandCompleted.
        /// </summary>
        internal void NotifyAsyncCommandCompleted(AsyncCommand command, ResultCode result, List<ERROR_WORKITEM> errorItems)
        {
            Logging.Info(CLASSNAME, "NotifyAsyncCommandCompleted", Logging.Args(command, result, errorItems != null ? errorItems.Count : 0));
            FileOperation operation = FileOperation.Instance;
            if (operation != null)
            {
                operation.OnAsyncCommandCompleted(command, result, errorItems);
            }
        }

        #endregion

        #region Folders

        /// <summary>Folder of the tree whose path (or ID string, which is the path) is idOrPath</summary>
        internal Folder GetFolder(string idOrPath)
        {
            if (string.IsNullOrEmpty(idOrPath))
            {
                return null;
            }
            string path = FolderDesignFacade.FolderPathPlastic(idOrPath);
            lock (this.PCFolderRootSync)
            {
                return FindFolder(this.myPCFolderRoot, f => string.Equals(f.TargetPath, path, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>First folder of the tree of this type</summary>
        internal Folder GetFolderFromType(FolderType type)
        {
            lock (this.PCFolderRootSync)
            {
                return FindFolder(this.myPCFolderRoot, f => f.MyFolderType == type);
            }
        }

        private static Folder FindFolder(List<Folder> folders, Predicate<Folder> match)
        {
            if (folders == null)
            {
                return null;
            }
            foreach (Folder folder in folders)
            {
                if (match(folder))
                {
                    return folder;
                }
                Folder found = FindFolder(folder.SubFolders, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Local folder that keeps the copy of a network folder while it is unreachable; empty for
        /// a local folder (it has no offline copy).
        /// </summary>
        internal string CreateOfflinePath(string path)
        {
            if (!Folder.IsNetworkFolder(path))
            {
                return string.Empty;
            }
            char[] separators = { '\\', '/', ':' };
            string name = string.Join("_", path.Split(separators, StringSplitOptions.RemoveEmptyEntries));
            return Path.Combine(Path.Combine(this.MyOptionmanager.SettingsFolder, OFFLINE_FOLDER_NAME), name);
        }

        /// <summary>
        /// Whether the folder keeps the former version's voice-folder files: a dictation folder on
        /// the PC while the compatibility setting is on.
        /// </summary>
        private bool IsR4CompatibleFolder(Folder folder)
        {
            return this.IsR4Compatible && folder.TargetType == FoldersTargetFile.Dictation && !IsDeviceFolder(folder.TargetPath);
        }

        /// <summary>Whether path is on an attached recorder (its drive is one of a recorder's volumes)</summary>
        internal bool IsDeviceFolder(string path)
        {
            string drive = Path2.GetDrivePath(path).ToUpper();
            DeviceController controller = DeviceController.GetInstance();
            if (string.IsNullOrEmpty(drive) || controller == null)
            {
                return false;
            }
            Device[] devices = null;
            controller.GetDeviceList(ref devices);
            if (devices == null)
            {
                return false;
            }
            foreach (Device device in devices)
            {
                string[] volumes = null;
                device.storageDev.GetVolumeName(ref volumes);
                if (volumes != null && Array.IndexOf(volumes, drive) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Extensions (upper case, with the dot) of the files of this kind</summary>
        private static void GetSupportExtensions(FoldersTargetFile target, out ArrayList exts)
        {
            exts = new ArrayList(target == FoldersTargetFile.Document ? DocumentExtensions : DictationExtensions);
        }

        #endregion

        #region Item properties

        /// <summary>Item of a dictation from its management file (rebuilt from the file when that cannot be read)</summary>
        private void MakeNewDictationPropertyFromManageInfo(FileInfo file, bool isR4, bool lockManageFile, out DictationWorkItemProperties prop)
        {
            prop = LoadManageFile(file.FullName, WorkItemKind.Dictation);
            if (prop == null)
            {
                Logging.Warn(CLASSNAME, "MakeNewDictationPropertyFromManageInfo", "Management file not readable, rebuilt: " + file.FullName);
                MakeNewDictationProperty(file, out prop, isR4, true, lockManageFile);
            }
        }

        /// <summary>Item of a document from its management file (rebuilt from the file when that cannot be read)</summary>
        private void MakeNewDocumentPropertyFromManageInfo(FileInfo file, out DictationWorkItemProperties prop)
        {
            prop = LoadManageFile(file.FullName, WorkItemKind.Document);
            if (prop == null)
            {
                Logging.Warn(CLASSNAME, "MakeNewDocumentPropertyFromManageInfo", "Management file not readable, rebuilt: " + file.FullName);
                MakeNewDocumentProperty(file, out prop, true);
            }
        }

        /// <summary>
        /// New item of a dictation from the file and its header; with writing, its management file
        /// is written (under its lock when lockManageFile).
        /// </summary>
        private static void MakeNewDictationProperty(FileInfo file, out DictationWorkItemProperties prop, bool isR4, bool writing, bool lockManageFile)
        {
            prop = MakeDictationProperty(file, writing, lockManageFile, false);
        }

        /// <summary>
        /// New item of a dictation from the file and its header. Unless licenseIDCheck is None, a
        /// dictation whose header names a licence ID is refused (prop is null): no licence key is
        /// kept here, so none can pass.
        /// </summary>
        internal static void MakeNewDictationProperty(FileInfo file, out WorkItemProperties prop, bool isR4, bool writing, bool lockManageFile, LicenseIDCheck licenseIDCheck)
        {
            prop = MakeDictationProperty(file, writing, lockManageFile, licenseIDCheck != LicenseIDCheck.None);
        }

        /// <summary>New item of a document from the file; with writing, its management file is written</summary>
        private static void MakeNewDocumentProperty(FileInfo file, out DictationWorkItemProperties prop, bool writing)
        {
            prop = NewProperty(file, WorkItemKind.Document);
            if (writing)
            {
                WriteManageFile(prop, true);
            }
        }

        /// <summary>
        /// New item from an original file (no management file yet). False when the file's extension
        /// is not among exts or no item could be made.
        /// </summary>
        internal static bool MakeNewWorkItemPropertyFromOriginalFile(string path, FoldersTargetFile target, List<string> exts, bool writing, out WorkItemProperties item)
        {
            return MakeNewWorkItemPropertyFromOriginalFile(path, target, exts, writing, out item, false, FacadeLicenseIDCheck.None);
        }

        /// <summary>
        /// New item from an original file. Unless licenseIDCheck is None, a dictation whose header
        /// names a licence ID is refused.
        /// </summary>
        private static bool MakeNewWorkItemPropertyFromOriginalFile(string path, FoldersTargetFile target, List<string> exts, bool writing, out WorkItemProperties item, bool isR4, FacadeLicenseIDCheck licenseIDCheck)
        {
            item = null;
            FileInfo file = new FileInfo(path);
            if (!file.Exists || (exts != null && !exts.Contains(file.Extension.ToUpper())))
            {
                return false;
            }
            if (target == FoldersTargetFile.Document)
            {
                DictationWorkItemProperties document;
                MakeNewDocumentProperty(file, out document, writing);
                item = document;
            }
            else
            {
                item = MakeDictationProperty(file, writing, true, licenseIDCheck != FacadeLicenseIDCheck.None);
            }
            return item != null;
        }

        /// <summary>Item from the management file of path; null when that cannot be read</summary>
        internal static void MakeNewWorkItemPropertyFromManageInfo(string path, FoldersTargetFile target, out WorkItemProperties item)
        {
            item = LoadManageFile(path, target == FoldersTargetFile.Document ? WorkItemKind.Document : WorkItemKind.Dictation);
        }

        /// <summary>Item read from the management file of path, placed at path; null when not readable</summary>
        private static DictationWorkItemProperties LoadManageFile(string path, WorkItemKind kind)
        {
            WorkItemProperties loaded;
            DictationXML xml = new DictationXML(path, kind);
            if (!xml.LoadFromManageFile(out loaded) || loaded == null || loaded.ObjectKind != kind)
            {
                return null;
            }
            DictationWorkItemProperties prop = new DictationWorkItemProperties(loaded);
            // The recorded place may be stale (the file was copied or renamed by hand).
            prop.FolderPath = Path.GetDirectoryName(path);
            prop.FileName = Path.GetFileName(path);
            return prop;
        }

        private static DictationWorkItemProperties MakeDictationProperty(FileInfo file, bool writing, bool lockManageFile, bool checkLicenseID)
        {
            if (IsInstructionCommentFile(file))
            {
                return null;
            }
            if (checkLicenseID)
            {
                // The licence ID of a dictation is checked against the licence keys of this
                // installation; none is kept here, so no dictation passes the check.
                Logging.Warn(CLASSNAME, "MakeNewDictationProperty", "Licence ID check failed: " + file.FullName);
                return null;
            }
            DictationWorkItemProperties prop = NewProperty(file, WorkItemKind.Dictation);
            prop.IsEncrypted = DssCryptMulti.IsEncrypted(file.FullName, false);
            prop.FileFormat = FormatFromExtension(file.Extension);
            using (DssHeaderControl header = DssHeaderControl.GetHeaderControl(file.FullName, false))
            {
                if (header != null)
                {
                    prop.FileFormat = header.FileFormat;
                    prop.RecordingTime = header.RecTimeLength;
                    prop.AuthorID = header.AuthorID;
                }
            }
            string comment = FileOperationUtilities.GetInstructionCommentFileName(file.FullName);
            prop.InstructionCommentName = File.Exists(comment) ? Path.GetFileName(comment) : string.Empty;
            if (writing)
            {
                WriteManageFile(prop, lockManageFile);
            }
            return prop;
        }

        private static DictationWorkItemProperties NewProperty(FileInfo file, WorkItemKind kind)
        {
            DictationWorkItemProperties prop = new DictationWorkItemProperties(kind);
            prop.FolderPath = file.DirectoryName;
            prop.FileName = file.Name;
            prop.FileSize = file.Length;
            prop.GUID = Guid.NewGuid();
            prop.CreatedDate = file.LastWriteTime;
            prop.LastMovedDate = DateTime.Now;
            prop.IsLocked = file.IsReadOnly;
            if (Folder.IsNetworkFolder(file.DirectoryName))
            {
                prop.Location = LocationStatus.On_Network;
            }
            return prop;
        }

        private static void WriteManageFile(WorkItemProperties prop, bool lockManageFile)
        {
            DictationXML xml = new DictationXML(prop.FilePath, prop.ObjectKind);
            if (lockManageFile)
            {
                xml.Lock();
            }
            try
            {
                if (!xml.SaveAll(prop))
                {
                    Logging.Error(CLASSNAME, "WriteManageFile", "Management file not written: " + prop.FilePath);
                }
            }
            finally
            {
                if (lockManageFile)
                {
                    xml.Unlock();
                }
            }
        }

        /// <summary>
        /// Whether file is the instruction comment of a dictation beside it (then it is no item of
        /// its own, whatever order the folder lists its files in).
        /// </summary>
        private static bool IsInstructionCommentFile(FileInfo file)
        {
            string probe = FileOperationUtilities.GetInstructionCommentFileName(Path.Combine(file.DirectoryName, "x" + file.Extension));
            string suffix = Path.GetFileNameWithoutExtension(probe).Substring(1);
            string name = Path.GetFileNameWithoutExtension(file.Name);
            if (suffix.Length == 0 || name.Length <= suffix.Length || !name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string main = Path.Combine(file.DirectoryName, name.Substring(0, name.Length - suffix.Length) + file.Extension);
            return File.Exists(main) && string.Equals(FileOperationUtilities.GetInstructionCommentFileName(main), file.FullName, StringComparison.OrdinalIgnoreCase);
        }

        private static DssFileFormat FormatFromExtension(string extension)
        {
            switch (extension.ToUpper())
            {
                case ".DSS":
                    return DssFileFormat.DSS;
                case ".DS2":
                    return DssFileFormat.DS2;
                case ".WAV":
                    return DssFileFormat.WAV;
                case ".WMA":
                    return DssFileFormat.WMA;
                case ".MP3":
                    return DssFileFormat.MP3;
                default:
                    return DssFileFormat.Unknown;
            }
        }

        #endregion

        #region Former version's voice folders

        /// <summary>
        /// Takes into a dictation what the former version's voice-folder files record about it (job
        /// number, playback position); with saveManageFile a change is written to its management file.
        /// </summary>
        private void MargeVoiceFolderToDictation(DictationWorkItemProperties prop, bool saveManageFile, DSS.FolderXMLLib.VoiceFolderItem[] items)
        {
            DSS.FolderXMLLib.VoiceFolderItem voiceItem = Array.Find(items, i => string.Equals(i.FileName, prop.FileName, StringComparison.OrdinalIgnoreCase));
            if (voiceItem == null || (voiceItem.JobNumber == prop.JobNumber && voiceItem.PlaybackPosition == prop.PlaybackPosition))
            {
                return;
            }
            if (voiceItem.JobNumber != 0)
            {
                prop.JobNumber = voiceItem.JobNumber;
            }
            prop.PlaybackPosition = voiceItem.PlaybackPosition;
            if (saveManageFile)
            {
                FileOperationUtilities.UpdateManageFile(prop, xml =>
                {
                    xml.JobNumber = prop.JobNumber;
                    xml.PlaybackPosition = prop.PlaybackPosition;
                });
            }
        }

        /// <summary>
        /// Brings the former version's voice-folder files of the folder in line with its items:
        /// entries of files that are gone are dropped, the others take the item's job number and
        /// playback position, and a dictation listed in neither file is added to VoiceFolder.xml.
        /// </summary>
        private void AdjustVoiceFolderItems(Folder folder)
        {
            Dictionary<string, WorkItemProperties> dictations = new Dictionary<string, WorkItemProperties>(StringComparer.OrdinalIgnoreCase);
            lock (folder.workItemSync)
            {
                foreach (WorkItemProperties item in folder.WorkItems.Values)
                {
                    if (item.ObjectKind == WorkItemKind.Dictation && string.Equals(item.FolderPath, folder.TargetPath, StringComparison.OrdinalIgnoreCase))
                    {
                        dictations[item.FileName] = item;
                    }
                }
            }
            DSS.FolderXMLLib.VoiceFolderXml[] files = { new DSS.FolderXMLLib.VoiceFolderXml(folder.TargetPath), new DSS.FolderXMLLib.VoiceEFolderXml(folder.TargetPath) };
            try
            {
                foreach (DSS.FolderXMLLib.VoiceFolderXml file in files)
                {
                    bool changed = 0 < file.Items.RemoveAll(i => i.FileName == null || !dictations.ContainsKey(i.FileName));
                    foreach (DSS.FolderXMLLib.VoiceFolderItem voiceItem in file.Items)
                    {
                        WorkItemProperties item = dictations[voiceItem.FileName];
                        changed |= voiceItem.JobNumber != item.JobNumber || voiceItem.PlaybackPosition != item.PlaybackPosition;
                        voiceItem.JobNumber = item.JobNumber;
                        voiceItem.PlaybackPosition = item.PlaybackPosition;
                    }
                    if (file == files[0])
                    {
                        foreach (WorkItemProperties item in dictations.Values)
                        {
                            if (!files[1].Items.Exists(i => string.Equals(i.FileName, item.FileName, StringComparison.OrdinalIgnoreCase)) &&
                                !file.Items.Exists(i => string.Equals(i.FileName, item.FileName, StringComparison.OrdinalIgnoreCase)))
                            {
                                DSS.FolderXMLLib.VoiceFolderItem added = new DSS.FolderXMLLib.VoiceFolderItem();
                                added.FileName = item.FileName;
                                added.JobNumber = item.JobNumber;
                                added.PlaybackPosition = item.PlaybackPosition;
                                file.Items.Add(added);
                                changed = true;
                            }
                        }
                    }
                    if (changed)
                    {
                        file.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error(CLASSNAME, "AdjustVoiceFolderItems", folder.TargetPath, ex);
            }
        }

        /// <summary>
        /// Checks the dictations of the folder for overdue ones: an urgent dictation still not
        /// completed a day after it was made. Each is recorded in the file operation log.
        /// </summary>
        private void CheckOverdueDictation(Folder folder)
        {
            DateTime limit = DateTime.Now.AddDays(-1);
            lock (folder.workItemSync)
            {
                foreach (WorkItemProperties item in folder.WorkItems.Values)
                {
                    if (item.ObjectKind == WorkItemKind.Dictation && item.PriorityStatus == DssPriorityStatus.Urgently &&
                        item.DictationStatus != DSS.DictationLib.DictationStatus.Completed && item.CreatedDate < limit)
                    {
                        Logging.Info(CLASSNAME, "CheckOverdueDictation", "Overdue: " + item.FilePath);
                    }
                }
            }
        }

        #endregion
    }
}
