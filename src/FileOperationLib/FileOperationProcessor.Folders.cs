using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DSS.DictationLib;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;
using OptionManagement;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Folder-setting changes (applied by FolderUpdateNotify), folder encryption and auto refresh
    /// of the processor.
    /// </summary>
    internal partial class FileOperationProcessor
    {
        #region Folder kinds

        /// <summary>Whether the folder of this design id (CfgFdFolder.uiType) is virtual</summary>
        private bool IsVirtualFolder(uint optionFolderType)
        {
            return this.IsVirtualFolder(this.folderDesignFacade.GetInnerFolderType(optionFolderType));
        }

        /// <summary>Whether the settings give the folder's path (a subfolder's follows its parent's)</summary>
        internal bool IsPathChangeableFolder(FolderType type)
        {
            return type != FolderType.SubFolder;
        }

        /// <summary>Whether two settings of a folder differ in anything</summary>
        private bool IsDiffFolderConfig(CfgFdFolder pre, CfgFdFolder post)
        {
            return pre.uiType != post.uiType || pre.uiParent != post.uiParent || pre.strPath != post.strPath || pre.strName != post.strName
                || pre.uiEnabled != post.uiEnabled || pre.uiEncryption != post.uiEncryption || pre.strPassword != post.strPassword
                || pre.uiAutoBackup != post.uiAutoBackup || pre.uiAutoDownload != post.uiAutoDownload || pre.uiAutoConversion != post.uiAutoConversion
                || pre.uiConversionFormat != post.uiConversionFormat || pre.uiConversionDeleteOriginal != post.uiConversionDeleteOriginal;
        }

        /// <summary>Full path of a folder path of the settings</summary>
        private string PathFromOption(string optionPath)
        {
            return this.folderDesignFacade.PathFromOption(optionPath);
        }

        #endregion

        #region Folder references

        /// <summary>Reference of the folder of a setting</summary>
        private ResultCode CreateFolderReference(out FolderReference folder, CfgFdFolder option)
        {
            folder = new FolderReference(this.PathFromOption(option.strPath), this.folderDesignFacade.GetInnerFolderType(option.uiType));
            return ResultCode.SUCCESS;
        }

        /// <summary>Reference of the folder of the design at path; fails for a path the design does not know</summary>
        private ResultCode CreateFolderReference(out FolderReference folder, string path)
        {
            return ReferenceOf(this.folderDesignFacade.GetFolder(path), out folder);
        }

        /// <summary>Reference of the folder of the design with this design id; fails for an unknown id</summary>
        private ResultCode CreateFolderReference(out FolderReference folder, uint designId)
        {
            return ReferenceOf(this.folderDesignFacade.GetFolder(designId), out folder);
        }

        private static ResultCode ReferenceOf(FolderManageInfo info, out FolderReference folder)
        {
            folder = info != null ? new FolderReference(info.FolderPath, info.InnerType) : null;
            return info != null ? ResultCode.SUCCESS : ResultCode.ArgumentError;
        }

        /// <summary>Adds the reference of the folder of this design id (with its subfolders) to list</summary>
        private void MyGetRemoveList(uint optionFolderType, ref List<FolderReference> list)
        {
            FolderReference folder;
            if (this.CreateFolderReference(out folder, optionFolderType) == ResultCode.SUCCESS)
            {
                list.Add(folder);
            }
        }

        #endregion

        #region Folder changes

        /// <summary>Takes a folder whose setting was removed out of the tree; its directory and files stay</summary>
        private ResultCode RemoveFolder(FolderReference folder, bool flag, out CommandSpecification spec)
        {
            spec = new CommandSpecification(true, AsyncCommand.Unknown);
            this.RemoveTreeFolder(this.GetFolder(folder.IDString));
            return ResultCode.SUCCESS;
        }

        /// <summary>Takes the folder out of the tree and deletes its directory (with recursive, its contents too)</summary>
        private ResultCode DeleteFolder(FolderReference folder, bool recursive, out CommandSpecification spec)
        {
            spec = new CommandSpecification(true, AsyncCommand.Unknown);
            this.RemoveTreeFolder(this.GetFolder(folder.IDString));
            if (Directory.Exists(folder.IDString))
            {
                Directory.Delete(folder.IDString, recursive);
            }
            return ResultCode.SUCCESS;
        }

        /// <summary>
        /// Gives the folder the name folder.TargetName holds. A subfolder's name is its directory's,
        /// so its directory is renamed and its tree folder built anew; the name of a folder of the
        /// settings is a setting of its own, and its directory stays as it is.
        /// </summary>
        private ResultCode RenameFolder(FolderReference folder, bool flag, out CommandSpecification spec)
        {
            spec = new CommandSpecification(true, AsyncCommand.Unknown);
            if (folder.FolderType != FolderType.SubFolder)
            {
                return ResultCode.SUCCESS;
            }
            string newPath = Path.Combine(Path.GetDirectoryName(folder.IDString), folder.TargetName.NameIs);
            uint designId = this.folderDesignFacade.FindFolderType(folder.IDString);
            Directory.Move(folder.IDString, newPath);
            this.RemoveTreeFolder(this.GetFolder(folder.IDString));
            this.folderDesignFacade.ChangeFolderPath(designId, newPath, false, true);
            this.RebuildTreeFolder(this.folderDesignFacade.GetFolder(newPath));
            return ResultCode.SUCCESS;
        }

        /// <summary>Adds the folder of the design at path (a custom folder of the settings) under parent</summary>
        private ResultCode AddFolder(FolderReference parent, string path, bool flag, out CommandSpecification spec)
        {
            spec = new CommandSpecification(true, AsyncCommand.Unknown);
            return this.MakeFolder(parent, path);
        }

        /// <summary>Makes the subfolder name (at path) under parent</summary>
        private ResultCode NewFolder(FolderReference parent, string name, string path, bool flag, out CommandSpecification spec)
        {
            spec = new CommandSpecification(true, AsyncCommand.Unknown);
            return this.MakeFolder(parent, path);
        }

        /// <summary>
        /// Makes the directory at path, registers the subfolders and, when the folder is enabled,
        /// builds its tree folder under parent's. Fails when the design has no folder at path or
        /// parent is not in the tree.
        /// </summary>
        private ResultCode MakeFolder(FolderReference parent, string path)
        {
            Directory.CreateDirectory(path);
            this.folderDesignFacade.RegisterAllSubFolders();
            FolderManageInfo info = this.folderDesignFacade.GetFolder(path);
            Folder parentFolder = parent != null ? this.GetFolder(parent.IDString) : null;
            if (info == null || (parent != null && parentFolder == null))
            {
                return ResultCode.ArgumentError;
            }
            if (info.Option == null || info.Option.uiEnabled != 0)
            {
                this.BuildTreeFolder(info, parentFolder);
            }
            return ResultCode.SUCCESS;
        }

        /// <summary>
        /// Moves folders whose path changed in the settings: with fileMove the files of the old
        /// directory and its subfolders go to the new one; the tree folders are built anew at the
        /// new paths.
        /// </summary>
        private void ChangeFolderPathWithProgressForOption(UPDATEFOLDER[] updates, bool fileMove, out CommandSpecification spec)
        {
            spec = new CommandSpecification(true, AsyncCommand.Unknown);
            foreach (UPDATEFOLDER update in updates)
            {
                string oldPath = this.PathFromOption(update.FolderBefore.strPath);
                string newPath = this.PathFromOption(update.FolderAfter.strPath);
                try
                {
                    Directory.CreateDirectory(newPath);
                    if (fileMove && Directory.Exists(oldPath))
                    {
                        foreach (string file in Directory.GetFiles(oldPath))
                        {
                            File.Move(file, Path.Combine(newPath, Path.GetFileName(file)));
                        }
                        // Directories that are folders of the settings themselves keep their place.
                        foreach (string dir in Directory.GetDirectories(oldPath).Where(d => this.folderDesignFacade.GetFolder(d) == null))
                        {
                            Directory.Move(dir, Path.Combine(newPath, Path.GetFileName(dir)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Error(CLASSNAME, "ChangeFolderPathWithProgressForOption", oldPath + " -> " + newPath, ex);
                }
                this.RemoveTreeFolder(this.GetFolder(oldPath));
            }
            this.folderDesignFacade.RegisterAllSubFolders();
            foreach (UPDATEFOLDER update in updates)
            {
                this.RebuildTreeFolder(this.folderDesignFacade.GetFolder(this.PathFromOption(update.FolderAfter.strPath)));
            }
        }

        /// <summary>Document folders take the document extensions afresh and load their items again</summary>
        private void UpdateSupportDocumentExt()
        {
            ArrayList extensions;
            GetSupportExtensions(FoldersTargetFile.Document, out extensions);
            foreach (Folder folder in this.TreeFolders().Where(f => f.TargetType == FoldersTargetFile.Document))
            {
                folder.Initialize(extensions);
                LoadAllWorkItems(folder, folder.Parent, folder.TargetType, extensions);
            }
        }

        /// <summary>
        /// The folders the library accesses follow the changed design: tree folders that are gone
        /// or disabled are dropped (and told of, as removed folders are), enabled folders missing
        /// from the tree are built with their items, and what was found writable is checked again.
        /// </summary>
        private void UpdateAccessCheckFolder()
        {
            List<FolderReference> dropped = new List<FolderReference>();
            foreach (Folder folder in this.TreeFolders())
            {
                FolderManageInfo info = this.folderDesignFacade.GetFolder(folder.TargetPath);
                if (info == null || (info.Option != null && info.Option.uiEnabled == 0))
                {
                    this.RemoveTreeFolder(folder);
                    dropped.Add(new FolderReference(folder.TargetPath, folder.MyFolderType));
                }
            }
            if (dropped.Count > 0)
            {
                new SyncNotify().DeleteFolderNotice(dropped);
            }
            // Parents come first, so a folder built here brings the folders below it along.
            foreach (FolderManageInfo info in this.folderDesignFacade.Folders.Where(f => this.GetFolder(f.FolderPath) == null))
            {
                this.RebuildTreeFolder(info);
            }
            DSS.UtilityLib.FolderAccessChecker.ReleaseInstance();
        }

        /// <summary>Dictations in the directory at path (from their management files, else from the files)</summary>
        private void GetDictationOfTranscriptionTray(string path, out List<DictationReference> list)
        {
            list = new List<DictationReference>();
            if (!Directory.Exists(path))
            {
                return;
            }
            ArrayList extensions;
            GetSupportExtensions(FoldersTargetFile.Dictation, out extensions);
            foreach (string file in Directory.GetFiles(path).Where(f => extensions.Contains(Path.GetExtension(f).ToUpper())))
            {
                WorkItemProperties item;
                MakeNewWorkItemPropertyFromManageInfo(file, FoldersTargetFile.Dictation, out item);
                if (item == null)
                {
                    MakeNewWorkItemPropertyFromOriginalFile(file, FoldersTargetFile.Dictation, null, false, out item);
                }
                if (item != null)
                {
                    list.Add(new DictationReference(item));
                }
            }
        }

        /// <summary>Tells the caller that these dictations came into (Add) or left (Delete) the transcription tray</summary>
        private void NotifyTranscriptionTray(List<DictationReference> list, NotifyType type)
        {
            Logging.Info(CLASSNAME, "NotifyTranscriptionTray", Logging.Args(type, list));
            new SyncNotify().ChangedItemNotice();
        }

        /// <summary>With the next applied setting change, the files of a folder whose path changed move along</summary>
        internal void SetFileMove(bool move)
        {
            this.isFileMove = move;
        }

        #endregion

        #region Tree folders

        /// <summary>
        /// Drops the tree folder of a folder of the design (with the folders below it) and, when
        /// it is enabled and its parent is in the tree, builds it anew. Returns the new folder.
        /// </summary>
        private Folder RebuildTreeFolder(FolderManageInfo info)
        {
            if (info == null)
            {
                return null;
            }
            FolderManageInfo parentInfo = this.folderDesignFacade.GetFolder(info.ParentId);
            Folder parent = parentInfo != null ? this.GetFolder(parentInfo.FolderPath) : null;
            this.RemoveTreeFolder(this.GetFolder(info.FolderPath));
            if ((info.Option != null && info.Option.uiEnabled == 0) || (parentInfo != null && parent == null))
            {
                return null;
            }
            return this.BuildTreeFolder(info, parent);
        }

        /// <summary>Builds the tree folder of a folder of the design under parent, with its enabled folders below, and loads their items</summary>
        private Folder BuildTreeFolder(FolderManageInfo info, Folder parent)
        {
            ArrayList extensions;
            GetSupportExtensions(info.TargetFile, out extensions);
            Folder folder;
            lock (this.PCFolderRootSync)
            {
                MakePCFolderObject(info.FolderPath, info.TargetFile, info.InnerType, parent, extensions, true, out folder);
                if (folder != null && parent == null)
                {
                    this.myPCFolderRoot.Add(folder);
                }
            }
            if (folder == null)
            {
                return null;
            }
            LoadAllWorkItems(folder, parent, folder.TargetType, extensions);
            foreach (FolderManageInfo child in this.folderDesignFacade.GetChildren(info.DesignId))
            {
                if (child.Option == null || child.Option.uiEnabled != 0)
                {
                    this.BuildTreeFolder(child, folder);
                }
            }
            return folder;
        }

        private void RemoveTreeFolder(Folder folder)
        {
            if (folder == null)
            {
                return;
            }
            lock (this.PCFolderRootSync)
            {
                if (folder.Parent != null)
                {
                    folder.Parent.SubFolders.Remove(folder);
                }
                else
                {
                    this.myPCFolderRoot.Remove(folder);
                }
            }
        }

        /// <summary>Every folder of the tree</summary>
        private List<Folder> TreeFolders()
        {
            List<Folder> all = new List<Folder>();
            lock (this.PCFolderRootSync)
            {
                CollectFolders(this.myPCFolderRoot, all);
            }
            return all;
        }

        private static void CollectFolders(List<Folder> folders, List<Folder> all)
        {
            foreach (Folder folder in folders)
            {
                all.Add(folder);
                CollectFolders(folder.SubFolders, all);
            }
        }

        #endregion

        #region Encryption and auto refresh

        /// <summary>Encrypts the items of the folder of this setting and of its subfolders (see CallEncryptItemInFolder)</summary>
        private bool EncryptItemInFolder(CfgFdFolder folder)
        {
            FolderReference reference;
            return this.CreateFolderReference(out reference, folder) == ResultCode.SUCCESS && this.CallEncryptItemInFolder(reference);
        }

        /// <summary>Auto refresh: after the first wait, refreshes the folders every RefreshInterval (an AutoRefreshTimerParam)</summary>
        private void AutoRefreshTimerThread(object param)
        {
            AutoRefreshTimerParam timer = (AutoRefreshTimerParam)param;
            Thread.Sleep(timer.FirstWaitSeconds);
            while (true)
            {
                this.RefreshFolders();
                Thread.Sleep(timer.RefreshInterval);
            }
        }

        /// <summary>Refreshes the folders once after param (int) seconds</summary>
        private void OnceRefreshTimerThread(object param)
        {
            Thread.Sleep(TimeSpan.FromSeconds((int)param));
            this.RefreshFolders();
        }

        /// <summary>
        /// Reads the items of every watched folder of the tree again: items whose files appeared
        /// are added, those whose files are gone removed. The folders that changed are told to the
        /// caller in one SyncNotify.
        /// </summary>
        private void RefreshFolders()
        {
            List<FolderReference> changed = new List<FolderReference>();
            foreach (Folder folder in this.TreeFolders().Where(f => f.IsWatching))
            {
                Folder fresh;
                MakePCFolderObject(folder.TargetPath, folder.TargetType, folder.MyFolderType, null, folder.Extentions, true, out fresh);
                if (fresh == null || LoadAllWorkItems(fresh, folder.Parent, fresh.TargetType, fresh.Extentions) != ResultCode.Succeed)
                {
                    continue;
                }
                bool itemsChanged = false;
                lock (folder.workItemSync)
                {
                    foreach (string key in folder.WorkItems.Keys.Where(k => !fresh.WorkItems.ContainsKey(k)).ToList())
                    {
                        folder.WorkItems.Remove(key);
                        itemsChanged = true;
                    }
                    foreach (KeyValuePair<string, WorkItemProperties> item in fresh.WorkItems.Where(i => !folder.WorkItems.ContainsKey(i.Key)))
                    {
                        folder.WorkItems.Add(item.Key, item.Value);
                        itemsChanged = true;
                    }
                }
                if (itemsChanged)
                {
                    changed.Add(new FolderReference(folder.TargetPath, folder.MyFolderType));
                }
            }
            if (changed.Count > 0)
            {
                new SyncNotify().ChangedFolderNotice(changed);
            }
        }

        #endregion
    }
}
