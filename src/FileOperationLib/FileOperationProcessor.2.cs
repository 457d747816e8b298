/*
 * Shuts the processor down, restores and fills the in-memory folder tree, keeps each work item's
 * management data in line with the file on disk, and groups files reserved for email or FTP into
 * send batches. Terminate stops the background threads, monitors and working commands, then writes
 * myPCFolderRoot to a binary cache file. LoadAllWorkItems scans a folder's online directory and
 * then its offline directory, filters the files, and builds a property object for each one. For
 * non-device folders it calls CheckManageFileDiff, and it adds each new item to the folder's
 * WorkItems while holding PCFolderRootSync and the folder's workItemSync. GetSendItems reads
 * references through FileOperation.Instance and hands them to the two list builders, which append
 * to one shared list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.DictationLib;
using DSS.FileOperationLib.CommandProc;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;

namespace DSS.FileOperationLib
{
    internal partial class FileOperationProcessor
    {
        #region メソッド

        /// <summary>
        /// DLL終了時に呼び出す
        /// </summary>
        internal void Terminate()
        {
            Logging.Info(CLASSNAME, "Terminate", Logging.Args());

            // Each shutdown step has its own try/catch, so a failure such as a thread refusing to
            // abort is only logged and the later steps, including saving the cache, still run.
            try
            {
                if (folderWatchingNoticeThread != null)
                {
                    folderWatchingNoticeThread.Abort();
                }
            }
            catch(Exception ex)
            {
                Logging.Warn(CLASSNAME, "Terminate", "folderWatchingNoticeThread.Abort()", ex);
            }

            try
            {
                if (autoRefreshThread != null)
                {
                    autoRefreshThread.Abort();
                }
            }
            catch(Exception ex)
            {
                Logging.Warn(CLASSNAME, "Terminate", "autoRefreshThread.Abort()", ex);
            }

            // Auto clean and purge stop first, then monitoring, and only after that are the
            // working commands aborted and the folder tree written out.
            StopAutoCleanAndPurge();

            TerminateMonitor();

            // Commands are gathered while holding workingCommandSync but aborted after the lock is
            // released, so SafeAbort never runs under that lock. The dictionary is emptied inside
            // the lock, so no other caller can pick up a command that is about to be aborted.
            List<CommandBase> abortTarget = new List<CommandBase>();
            lock(workingCommandSync)
            {
                try
                {
                    if (workingCommand != null)
                    {
                        foreach (KeyValuePair<object, AsyncCommand> item in workingCommand)
                        {
                            // Keys that are not CommandBase are not aborted, but Clear below still
                            // removes them.
                            CommandBase commandBase = item.Key as CommandBase;
                            if (commandBase != null)
                            {
                                abortTarget.Add(commandBase);
                            }
                        }
                    }
                    workingCommand.Clear();
                }
                catch (Exception ex)
                {
                    Logging.Error(CLASSNAME, "Terminate", string.Empty, ex);
                }
            }
            try
            {
                foreach (CommandBase item in abortTarget)
                {
                    item.SafeAbort(true);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(CLASSNAME, "Terminate", string.Empty, ex);
            }

            // The whole PC folder tree is serialized to the cache path chosen for this option
            // manager and module type. FileMode.Create overwrites any earlier cache. If
            // serialization throws, the error is logged and the stream is still disposed in
            // finally.
            string cacheFilePath = FileOperationUtilities.GetBinaryCacheFilePath(MyOptionmanager, MyModuleType);
            FileStream fs = null;
            BinaryFormatter bf = null;
            try
            {
                fs = new FileStream(cacheFilePath, FileMode.Create);
                bf = new BinaryFormatter();
                bf.Serialize(fs, this.myPCFolderRoot);
            }
            catch (Exception ex)
            {
                Logging.Error(CLASSNAME, "Terminate", string.Empty, ex);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
            }
            // These two steps come last, after the cache is written: the folder access checker
            // instance is released and the operation log records the application end.
            DSS.UtilityLib.FolderAccessChecker.ReleaseInstance();
            opearionLog.ApplicationEnd();
        }
        #endregion メソッド

        #region 静的メソッド

        /// <summary>
        /// 指定したパスを元にFolderオブジェクトを生成する
        /// </summary>
        /// <param name="targetPath">パス</param>
        /// <param name="foldersTarget">フォルダ設定ファイル</param>
        /// <param name="folderType">フォルダタイプ</param>
        /// <param name="parent">親となるフォルダのオブジェクト</param>
        /// <param name="extentions">処理対象となる拡張子のリスト</param>
        /// <returns>TRUE:Folderオブジェクトの生成に成功　FALSE:処理なし</returns>
        internal static bool MakePCFolderObject(string targetPath, FoldersTargetFile foldersTarget, FolderType folderType, Folder parent, ArrayList extentions, bool autoInit, out Folder newFolder)
        {
            // In training mode no folder is built: newFolder is null, yet the method still returns
            // true. Callers must therefore check newFolder, not the return value.
            if (FileOperationProcessor.isTrainingMode == true)
            {
                // 研修モードは処理なし
                newFolder = null;
                return true;
            }
            // The path is normalized before anything else uses it, so the Folder, its offline path
            // and the online check all see the same form of the path.
            targetPath = FolderDesignFacade.FolderPathPlastic(targetPath);
            newFolder = new Folder(parent, targetPath, foldersTarget, folderType, extentions);
            // When autoInit is false, Initialize is not called here, and the folder is returned
            // without its items set up.
            if (autoInit == true)
            {
                newFolder.Initialize(extentions);
            }
            // The offline path and online status are set only when the FileOperation singleton and
            // its processor both exist; otherwise they keep whatever the Folder constructor gave
            // them.
            if (FileOperation.Instance != null && FileOperation.Instance.Processor != null)
            {
                newFolder.OfflinePath = FileOperation.Instance.Processor.CreateOfflinePath(targetPath);
                newFolder.OnlineStatus = Folder.IsOnline(targetPath);
            }
            // Whenever the method returns normally the result is true; failures show up only as
            // exceptions thrown by the Folder calls.
            return true;
        }

        /// <summary>
        /// 指定したフォルダの作業アイテムを読み込む
        /// </summary>
        /// <param name="targetFolder">作業アイテムを読み込むフォルダ</param>
        /// <param name="parentFolder">指定したフォルダの親フォルダ</param>
        /// <param name="foldersTarget">フォルダ設定ファイル</param>
        /// <param name="extentionList">処理対象となる拡張子のリスト</param>
        /// <returns>処理結果コード</returns>
        internal ResultCode LoadAllWorkItems(Folder targetFolder, Folder parentFolder, FoldersTargetFile foldersTarget, ArrayList extentionList)
        {
            // Loads both the online and the offline items and never checks for cancellation.
            return LoadAllWorkItems(targetFolder, parentFolder, foldersTarget, extentionList, LoadItemTarget.All, null);
        }

        /// <summary>
        /// 指定したフォルダの作業アイテムを読み込む
        /// </summary>
        /// <param name="targetFolder">作業アイテムを読み込むフォルダ</param>
        /// <param name="parentFolder">指定したフォルダの親フォルダ</param>
        /// <param name="foldersTarget">フォルダ設定ファイル</param>
        /// <param name="extentionList">処理対象となる拡張子のリスト</param>
        /// <param name="loadTarget">読み込み対象</param>
        /// <returns>処理結果コード</returns>
        internal ResultCode LoadAllWorkItems(Folder targetFolder, Folder parentFolder, FoldersTargetFile foldersTarget, ArrayList extentionList, LoadItemTarget loadTarget, ProcessCanceler cancelFunc)
        {
            // The folder tree must already exist before loading. Both this check and a null
            // targetFolder return ArgumentError without touching the folder.
            if (myPCFolderRoot == null)
            {
                Logging.Error(CLASSNAME, "LoadAllWorkItems", "myPCFolderRoot is null");
                return ResultCode.ArgumentError;
            }
            if (targetFolder == null)
            {
                Logging.Error(CLASSNAME, "LoadAllWorkItems", ResultCode.ArgumentError.ToString());
                return ResultCode.ArgumentError;
            }

            Logging.Debug(CLASSNAME, "LoadAllWorkItems", Logging.Args(Logging.Str(targetFolder.TargetPath), parentFolder != null ? Logging.Str(parentFolder.TargetPath) : "(null)", foldersTarget, extentionList));

            ResultCode result = ResultCode.Succeed;
            List<DSS.FolderXMLLib.VoiceFolderItem> voiceFolderItemList = new List<DSS.FolderXMLLib.VoiceFolderItem>();

            // For R4-compatible folders, the voice folder XML and its VoiceE variant are read once
            // up front. Their combined items are then merged into every dictation property built
            // below.
            bool isR4 = IsR4CompatibleFolder(targetFolder);
            if (isR4 == true)
            {
                DSS.FolderXMLLib.VoiceFolderXml voiceFolderXml = new DSS.FolderXMLLib.VoiceFolderXml(targetFolder.TargetPath);
                voiceFolderItemList.AddRange(voiceFolderXml.Items);
                voiceFolderXml = new DSS.FolderXMLLib.VoiceEFolderXml(targetFolder.TargetPath);
                voiceFolderItemList.AddRange(voiceFolderXml.Items);
            }

            // A null or empty extension list loads nothing and returns Succeed.
            if (extentionList != null && 0 < extentionList.Count)
            {
                DictationWorkItemProperties mainFileProp = null;
                // Pass 0 reads the online TargetPath and pass 1 reads OfflinePath, and loadTarget
                // decides which passes run. For example, LoadItemTarget.Offline skips pass 0 and
                // reads only the offline directory.
                for (int loadTime = 0; loadTime < 2; loadTime++)
                {
                    DirectoryInfo dir = null;
                    // The listing starts as an empty array, so a skipped or failed directory read
                    // leaves nothing to process rather than a null.
                    FileSystemInfo[] fileItem = new FileSystemInfo[] { };

                    // Cancellation is checked before each pass and before each file. Once it
                    // fires, result becomes ProcessingIsCanceled and the remaining passes do not
                    // run.
                    if (cancelFunc != null && cancelFunc() == true)
                    {
                        result = ResultCode.ProcessingIsCanceled;
                        break;
                    }
                    
                    if (loadTime == 0)
                    {
                        if(loadTarget != LoadItemTarget.All && loadTarget != LoadItemTarget.Online)
                        {
                            continue;
                        }
                        // The online directory is read only when it is reachable. A missing
                        // directory is created first, so a new folder simply yields no items. A
                        // read error is logged and leaves this pass empty.
                        if (Folder.IsOnline(targetFolder.TargetPath))
                        {
                            try
                            {
                                dir = new DirectoryInfo(targetFolder.TargetPath);
                                if (dir.Exists == false)
                                {
                                    dir.Create();
                                }
                                fileItem = dir.GetFileSystemInfos();
                            }
                            catch (Exception ex)
                            {
                                Logging.Error(CLASSNAME, "LoadAllWorkItems", string.Empty, ex);
                            }
                        }
                    }
                    else
                    {
                        // Because && binds tighter than ||, pass 1 is skipped when loadTarget
                        // excludes offline, when there is no offline path, or when that directory
                        // does not exist. Unlike the online pass, the offline directory is never
                        // created.
                        if (loadTarget != LoadItemTarget.All && loadTarget != LoadItemTarget.Offline || (string.IsNullOrEmpty(targetFolder.OfflinePath) || Directory.Exists(targetFolder.OfflinePath) == false))
                        {
                            continue;
                        }
                        try
                        {
                            dir = new DirectoryInfo(targetFolder.OfflinePath);
                            fileItem = dir.GetFileSystemInfos();
                        }
                        catch (Exception ex)
                        {
                            Logging.Error(CLASSNAME, "LoadAllWorkItems", string.Empty, ex);
                        }
                    }

                    // A non-empty listing is only possible after a successful read, which means
                    // dir has been assigned by the time IsDeviceFolder uses it.
                    if (fileItem != null && 0 < fileItem.Length)
                    {
                        // The whole scan holds PCFolderRootSync, and each add below also takes the
                        // folder's own workItemSync.
                        lock (this.PCFolderRootSync)
                        {
                            // Holds the upper-cased names of instruction comment files that belong
                            // to items already loaded in this pass. A comment file whose extension
                            // is in the list is not loaded as an item itself when it comes after
                            // its owner in the listing.
                            List<string> commentFileList = new List<string>();
                            // This flag controls how new properties are created (through
                            // !isDeviceFolder). It also decides whether the voice merge, job
                            // numbering and the management-file check run.
                            bool isDeviceFolder = IsDeviceFolder(dir.FullName);

                            foreach (FileSystemInfo item in fileItem)
                            {
                                if (cancelFunc != null && cancelFunc() == true)
                                {
                                    result = ResultCode.ProcessingIsCanceled;
                                    break;
                                }
                                try
                                {
                                    // Subdirectories in the listing are ignored; only files can
                                    // become work items.
                                    if (item is FileInfo)
                                    {
                                        bool isDictationFile = false;
                                        // The extension is upper-cased before the lookup, so
                                        // extentionList must hold upper-case extensions with the
                                        // dot, as FileInfo.Extension returns them, for example
                                        // ".DSS". In a Document folder, a file with any extension
                                        // also counts when its management file exists.
                                        if (extentionList.Contains(item.Extension.ToUpper()) && !commentFileList.Contains(item.Name.ToUpper()))
                                        {
                                            isDictationFile = true;
                                        }
                                        else if (foldersTarget == FoldersTargetFile.Document && File.Exists(DictationXML.GetManagementFileName(item.FullName)) == true)
                                        {
                                            isDictationFile = true;
                                        }
                                        // A name starting with OFFICE_TEMP_FILE_HEAD is excluded
                                        // even if it passed the checks above. The length check
                                        // keeps Substring from throwing on a one-character name.
                                        if (item.Name.Length >= 2 && item.Name.Substring(0, 2) == FileOperationProcessor.OFFICE_TEMP_FILE_HEAD)
                                        {
                                            isDictationFile = false;
                                        }

                                        // CheckManagementFileSuffix can also rule out a name that
                                        // passed the checks above.
                                        if (CheckManagementFileSuffix(item.Name) == false)
                                        {
                                            isDictationFile = false;
                                        }

                                        // A candidate that has a reservation file beside it is
                                        // skipped. This check runs last, so the extra file lookup
                                        // is made only for files that are still candidates.
                                        if (isDictationFile == true)
                                        {
                                            string resvFile = FileOperationUtilities.GetManagementResvFileName(item.FullName);
                                            isDictationFile = !File.Exists(resvFile);
                                        }

                                        if (isDictationFile == true)
                                        {
                                            // The property is reset for every file, so the
                                            // previous file's property is never added again if the
                                            // builder below leaves it null.
                                            mainFileProp = null;
                                            // When a management file exists, the property is built
                                            // from it. Otherwise it is built from the file itself,
                                            // and !isDeviceFolder is passed to the builder.
                                            if (File.Exists(DictationXML.GetManagementFileName(item.FullName)) == true)
                                            {
                                                if (foldersTarget == FoldersTargetFile.Dictation)
                                                {
                                                    MakeNewDictationPropertyFromManageInfo(item as FileInfo, isR4, false, out mainFileProp);
                                                }
                                                else
                                                {
                                                    MakeNewDocumentPropertyFromManageInfo(item as FileInfo, out mainFileProp);
                                                }
                                            }
                                            else if (foldersTarget == FoldersTargetFile.Dictation)
                                            {
                                                MakeNewDictationProperty(item as FileInfo, out mainFileProp, isR4, !isDeviceFolder, true);
                                            }
                                            else
                                            {
                                                MakeNewDocumentProperty(item as FileInfo, out mainFileProp, !isDeviceFolder);
                                            }
                                            // If the builder produced no property, the file is
                                            // skipped without a log entry.
                                            if (mainFileProp != null)
                                            {
                                                if (isDeviceFolder == false)
                                                {
                                                    if (isR4 == true)
                                                    {
                                                        MargeVoiceFolderToDictation(mainFileProp, true, voiceFolderItemList.ToArray());
                                                    }
                                                    // A job number of 0 is replaced with a new one from
                                                    // SetNewJobNumber.
                                                    if (mainFileProp.JobNumber == 0)
                                                    {
                                                        FileOperationUtilities.SetNewJobNumber(mainFileProp, true, true);
                                                    }
                                                    // The result code is ignored here;
                                                    // CheckManageFileDiff logs its own failures.
                                                    CheckManageFileDiff(mainFileProp);
                                                }
                                                lock (targetFolder.workItemSync)
                                                {
                                                    // The hash key prevents duplicates, so the first
                                                    // copy loaded wins. For example, an item found in
                                                    // the online pass is not replaced by the offline
                                                    // pass's copy of the same key.
                                                    if (!targetFolder.WorkItems.ContainsKey(mainFileProp.GetHashKey()))
                                                    {
                                                        targetFolder.WorkItems.Add(mainFileProp.GetHashKey(), mainFileProp);
                                                    }
                                                }
                                                // The comment name is recorded so that a later file
                                                // with that name is not loaded as an item of its
                                                // own.
                                                if (mainFileProp.InstructionCommentName != null && 0 < mainFileProp.InstructionCommentName.Length)
                                                {
                                                    commentFileList.Add(mainFileProp.InstructionCommentName.ToUpper());
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An error on one file is logged and the scan goes on with the
                                    // next file.
                                    Logging.Error(CLASSNAME, "LoadAllWorkItems", string.Empty, ex);
                                }
                            }
                        }

                        // AdjustVoiceFolderItems runs only after the online pass, only for R4
                        // folders, and only when that pass had a non-empty listing.
                        if (loadTime == 0)
                        {
                            if (isR4 == true)
                            {
                                AdjustVoiceFolderItems(targetFolder);
                            }
                        }

                        // On cancellation the overdue check is skipped and no further pass runs.
                        if (result == ResultCode.ProcessingIsCanceled)
                        {
                            break;
                        }
                        // This runs after every pass that had a non-empty listing, so one call can
                        // run it twice.
                        CheckOverdueDictation(targetFolder);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// ファイルの情報とリマーク情報に差異がないかをチェックし、
        /// 差異があればリマーク情報を修正する
        /// </summary>
        /// <param name="workItem">作業アイテム情報</param>
        /// <returns>判定結果(成功／失敗)</returns>
        private ResultCode CheckManageFileDiff(WorkItemProperties workItem)
        {
            // Only a null item returns ArgumentError. Every other outcome, including exceptions
            // caught below, returns Succeed, so the result does not say whether anything was
            // saved.
            if (workItem == null)
            {
                return ResultCode.ArgumentError;
            }
            try
            {
                // Becomes true when the comment name, the encryption state or the lock state
                // differs from what the item holds. Only then is the management file rewritten.
                bool isRegist = false;

                // The expected comment file name is kept only if that file exists. If the comment
                // file has been deleted, the stored name is cleared to empty.
                string commentFile = FileOperationUtilities.GetInstructionCommentFileName(workItem.FilePath);
                string commentFileName = Path.GetFileName(commentFile);
                if (!File.Exists(commentFile))
                {
                    commentFileName = string.Empty;
                }

                if (commentFileName != workItem.InstructionCommentName)
                {
                    workItem.InstructionCommentName = commentFileName;
                    isRegist = true;
                }

                // The encryption state is read from the file itself and overrides the cached
                // value.
                bool isEncypted = DSS.DssFormat.DssCryptMulti.IsEncrypted(workItem.FilePath, false);
                if (isEncypted != workItem.IsEncrypted)
                {
                    workItem.IsEncrypted = isEncypted;
                    isRegist = true;
                }
                bool isTargetXML = false;
                bool isTargetStatus = false;

                // Reads whether the header is flagged TARGET. If the header cannot be opened or
                // read, isTargetXML stays false.
                using (DssHeaderControl headerControl = DssHeaderControl.GetHeaderControl(workItem.FilePath, false))
                {
                    if (headerControl == null)
                    {
                        Logging.Error(CLASSNAME, "CheckManageFileDiff", "HeaderControl取得失敗");
                    }
                    else
                    {
                        try
                        {
                            isTargetXML = (headerControl.AttributeFlag == DSS.DssFormat.DssAttributeFlag.TARGET);
                        }
                        catch (Exception ex)
                        {
                            Logging.Error(CLASSNAME, "CheckManageFileDiff", "AttributeFlag取得失敗", ex);
                        }
                    }
                }

                // The file's read-only attribute is treated as the real lock state, and the code
                // below brings both the header flag and IsLocked in line with it.
                FileInfo fileInfo = new FileInfo(workItem.FilePath);
                if(fileInfo == null)
                {
                    Logging.Error(CLASSNAME, "CheckManageFileDiff", "FileInfo取得失敗");
                }
                else
                {
                    try
                    {
                        isTargetStatus = fileInfo.IsReadOnly;
                    }
                    catch (Exception ex)
                    {
                        Logging.Error(CLASSNAME, "CheckManageFileDiff", "IsReadOnly取得失敗", ex);
                    }
                }

                // 管理情報が登録対象である場合
                if (isTargetStatus == true && isTargetXML == false)
                {
                    // A read-only file whose header is not TARGET gets the TARGET flag. The
                    // read-only attribute is removed for the header write and put back afterwards,
                    // so the file keeps its lock state.
                    using (DssHeaderControl headerControl = DssHeaderControl.GetHeaderControl(workItem.FilePath, false))
                    {
                        if (headerControl == null)
                        {
                            Logging.Error(CLASSNAME, "CheckManageFileDiff", "HeaderControl取得失敗");
                        }
                        else
                        {
                            FileOperationUtilities.RemoveReadOnlyAttribute(workItem.FilePath);
                            try
                            {
                                headerControl.AttributeFlag = DSS.DssFormat.DssAttributeFlag.TARGET;
                            }
                            catch (Exception ex)
                            {
                                Logging.Error(CLASSNAME, "CheckManageFileDiff", "AttributeFlag設定失敗", ex);
                            }
                            FileOperationUtilities.AddReadOnlyAttribute(workItem.FilePath);
                        }
                    }
                }
                else if (isTargetStatus == false)
                {
                    // 登録対象フラグを解除する
                    if (isTargetXML == true)
                    {
                        // A writable file still flagged TARGET is set to COMPLETE. A read-only
                        // file already flagged TARGET, or a writable file that is not TARGET, is
                        // left as it is.
                        using (DssHeaderControl headerControl = DssHeaderControl.GetHeaderControl(workItem.FilePath, false))
                        {
                            if (headerControl == null)
                            {
                                Logging.Error(CLASSNAME, "CheckManageFileDiff", "HeaderControl取得失敗");
                            }
                            else
                            {
                                try
                                {
                                    headerControl.AttributeFlag = DSS.DssFormat.DssAttributeFlag.COMPLETE;
                                }
                                catch (Exception ex)
                                {
                                    Logging.Error(CLASSNAME, "CheckManageFileDiff", "AttributeFlag設定失敗", ex);
                                }
                            }
                        }
                    }
                }

                // IsLocked follows the read-only attribute. For example, a file found read-only
                // while the item says unlocked becomes locked and triggers a save.
                if (workItem.IsLocked != isTargetStatus)
                {
                    workItem.IsLocked = isTargetStatus;
                    isRegist = true;
                }

                if (isRegist == true)
                {
                    // The management XML stays locked across the load, update and save, and Unlock
                    // in finally releases it even if saving throws. If loading fails, nothing is
                    // saved, although the item's in-memory values have already changed.
                    DSS.DictationXMLLib.DictationXML dictationXmlFile = new DictationXMLLib.DictationXML(workItem.FilePath);
                    dictationXmlFile.Lock();
                    try
                    {
                        if (dictationXmlFile.LoadFromManageFile() == true)
                        {
                            dictationXmlFile.IsEncrypted = workItem.IsEncrypted;
                            dictationXmlFile.InstructionCommentName = workItem.InstructionCommentName;
                            dictationXmlFile.IsLocked = workItem.IsLocked;
                            // The XML is validated right before it is saved back together with the
                            // item.
                            dictationXmlFile.ValidateDictationXML("CheckManageFileDiff");
                            dictationXmlFile.Save(workItem);
                        }
                    }
                    finally
                    {
                        dictationXmlFile.Unlock();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error(CLASSNAME, "CheckManageFileDiff", string.Empty, ex);
            }

            return ResultCode.Succeed;
        }

        /// <summary>
        /// メール／FTP送信アイテムを生成する
        /// </summary>
        /// <param name="method">送信方法</param>
        /// <param name="sendItems">送信アイテム情報</param>
        /// <returns>処理結果コード</returns>
        internal ResultCode GetSendItems(SendReceiveMethod method, out List<SendItem> sendItems)
        {
            // Gathers the references from the email or FTP folders, then groups them by delivery
            // profile into one list.
            logEmailFTP.Info(FileOperationProcessor.CLASSNAME, "GetSendItems", INFO_METHOD_START);
            FolderReference refFolder = null;

            List<DictationReference> dictationList = new List<DictationReference>();
            List<DocumentReference> documentList = new List<DocumentReference>();
            List<SendItem> outList = new List<SendItem>();

            // Documents are collected only in the transcription module. Other modules pass null,
            // so the document builder adds nothing.
            if (this.MyModuleType == ModuleType.TranscriptionModule)
            {
                if (method == SendReceiveMethod.EMail)
                {
                    FileOperation.Instance.GetFolder(out refFolder, FolderType.DocumentEMail);
                }
                else if (method == SendReceiveMethod.FTP)
                {
                    FileOperation.Instance.GetFolder(out refFolder, FolderType.DocumentFTP);
                }
                FileOperation.Instance.GetAllDocuments(refFolder, null, out documentList);
            }
            else
            {
                documentList = null;
            }

            // refFolder is reused for the dictation folder. For a method other than EMail or FTP,
            // no dictation folder is looked up.
            if (method == SendReceiveMethod.EMail)
            {
                FileOperation.Instance.GetFolder(out refFolder, FolderType.DictationEmail);
            }
            else if(method == SendReceiveMethod.FTP)
            {
                FileOperation.Instance.GetFolder(out refFolder, FolderType.DictationFTP);
            }
            FileOperation.Instance.GetAllDictations(refFolder, null, out dictationList);

            // Dictations are added first and documents second, into the same list. A document
            // reserved to the same profile as a dictation therefore joins that dictation's
            // SendItem instead of starting a new one.
            GetDictationListForSendItems(method, dictationList, outList); 
            GetDocumentListForSendItems(method, documentList, outList);
            // Always returns Succeed; the result codes of the folder and list lookups are not
            // checked.
            sendItems = outList;
            logEmailFTP.Info(FileOperationProcessor.CLASSNAME, "GetSendItems", INFO_METHOD_END);
            return ResultCode.Succeed;
        }


        /// <summary>
        /// メール送信対象音声ファイル情報を生成する
        /// </summary>
        /// <param name="method">送信種別EMail:メール送信</param>
        /// <param name="dictationList">音声送信リスト</param>
        /// <param name="sendItemList">送信アイテム情報</param>
        /// <returns>処理結果コード</returns>
        internal ResultCode GetDictationListForSendItems(SendReceiveMethod method, List<DictationReference> dictationList, List<SendItem> sendItemList)
        {
            logEmailFTP.Info(FileOperationProcessor.CLASSNAME, "GetDictationListForSendItems", INFO_METHOD_START);
            bool isFind = false;
            // A null or empty list adds nothing, and sendItemList is left unchanged.
            if(dictationList != null && dictationList.Count > 0)
            {
                SendItem sendItem = null;
                foreach (DictationReference item in dictationList)
                {
                    // An item without reservation info is logged and skipped.
                    Delivery deliveryItem = item.SendReservationInfo;
                    if(deliveryItem == null)
                    {
                        logEmailFTP.Error(FileOperationProcessor.CLASSNAME, "GetDictationListForSendItems", "SendReservationInfo is null.");
                    }
                    else
                    {
                        // isFind is reset for each item, so one item's match does not carry over
                        // to the next.
                        isFind = false;
                        // In mail mode only items whose reservation has an EMail part are added,
                        // and items with only an FTP part are skipped. FTP mode does the reverse.
                        if (method == SendReceiveMethod.EMail)
                        {
                            if (deliveryItem.EMail != null)
                            {
                                SendItemsSet sendItemSetMail = new SendItemsSet();
                                sendItemSetMail.SendItem = item.FilePath;
                                // The management file path is derived from the dictation's own
                                // path.
                                sendItemSetMail.ManagementFile = DictationXML.GetManagementFileName(item.FilePath);
                                int indexTmp = -1;
                                // The comment path is the dictation's directory plus the recorded
                                // comment name. For example, "C:\\in\\a.dss" with comment "a.txt"
                                // gives "C:\\in\\a.txt". Without a folder, the index is -1 and
                                // the result is the name alone.
                                indexTmp = sendItemSetMail.SendItem.Length - System.IO.Path.GetFileName(sendItemSetMail.SendItem).Length - 1;
                                sendItemSetMail.InstructionComment = sendItemSetMail.SendItem.Substring(0, indexTmp + 1) + item.InstructionCommentName;
                                // A linear search looks for an existing batch with the same
                                // Profile and Guid. For example, three dictations reserved to one
                                // profile and Guid end up as one SendItem holding three sets.
                                if (sendItemList.Count > 0)
                                {
                                    for (int i = 0; i < sendItemList.Count; i++)
                                    {
                                        if (sendItemList[i].SendTargetInfo.EMail.Profile == deliveryItem.EMail.Profile &&
                                           sendItemList[i].SendTargetInfo.EMail.Guid == deliveryItem.EMail.Guid)
                                        {
                                            sendItemList[i].SendItems.Add(sendItemSetMail);
                                            isFind = true;
                                            break;
                                        }
                                    }
                                }
                                if (!isFind) //同一のプロファイルが存在しない場合は、新越して対象ファイルを格納する。
                                {
                                    // With no match, a new batch is started, and this item's
                                    // Delivery becomes the target for every later match.
                                    sendItem = new SendItem();
                                    sendItem.SendItems = new List<SendItemsSet>();
                                    sendItem.SendItems.Add(sendItemSetMail);
                                    sendItem.SendTargetInfo = deliveryItem;
                                    sendItemList.Add(sendItem);
                                }
                            }
                        }
                        else if(method == SendReceiveMethod.FTP)
                        {
                            if (deliveryItem.FTP != null)
                            {
                                // Same as the mail branch, except that batches are keyed on the
                                // FTP Profile and ProfileID.
                                SendItemsSet sendItemSetFtp = new SendItemsSet();
                                sendItemSetFtp.SendItem = item.FilePath;
                                sendItemSetFtp.ManagementFile = DictationXML.GetManagementFileName(item.FilePath);
                                int indexTmp = -1;
                                // The instruction comment path is built the same way as in the
                                // mail branch, from the dictation's directory.
                                indexTmp = sendItemSetFtp.SendItem.Length - System.IO.Path.GetFileName(sendItemSetFtp.SendItem).Length - 1;
                                sendItemSetFtp.InstructionComment = sendItemSetFtp.SendItem.Substring(0, indexTmp + 1) + item.InstructionCommentName;
                                if (sendItemList.Count > 0)
                                {
                                    for (int i = 0; i < sendItemList.Count; i++)
                                    {
                                        if (sendItemList[i].SendTargetInfo.FTP.Profile == deliveryItem.FTP.Profile &&
                                           sendItemList[i].SendTargetInfo.FTP.ProfileID == deliveryItem.FTP.ProfileID)
                                        {
                                            sendItemList[i].SendItems.Add(sendItemSetFtp);
                                            isFind = true;
                                            break;
                                        }
                                    }
                                }
                                if (!isFind) //同一のプロファイルが存在しない場合は、新越して対象ファイルを格納する。
                                {
                                    sendItem = new SendItem();
                                    sendItem.SendItems = new List<SendItemsSet>();
                                    sendItem.SendItems.Add(sendItemSetFtp);
                                    sendItem.SendTargetInfo = deliveryItem;
                                    sendItemList.Add(sendItem);
                                }
                            }
                        }
                    }
                }
            }
            logEmailFTP.Info(FileOperationProcessor.CLASSNAME, "GetDictationListForSendItems", INFO_METHOD_END);
            return ResultCode.Succeed;
        }

        /// <summary>
        /// メール／FTP送信対象文書ファイル情報を生成する
        /// </summary>
        /// <param name="method">送信種別EMail:メール送信</param>
        /// <param name="documentList">文書送信リスト</param>
        /// <param name="sendItemList">送信アイテム情報</param>
        /// <returns>処理結果コード</returns>
        internal ResultCode GetDocumentListForSendItems(SendReceiveMethod method, List<DocumentReference> documentList, List<SendItem> sendItemList)
        {
            // Builds batches the same way as the dictation builder, appending to the list that the
            // dictations have already filled.
            logEmailFTP.Info(FileOperationProcessor.CLASSNAME, "GetDocumentListForSendItems", INFO_METHOD_START);
            bool isFind = false;
            // A null list, as passed by non-transcription modules, or an empty one adds nothing.
            if (documentList != null && documentList.Count > 0)
            {
                SendItem sendItem = null;
                foreach (DocumentReference item in documentList)
                {
                    // A document without reservation info is logged and skipped.
                    Delivery deliveryItem = item.SendReservationInfo;
                    if (deliveryItem == null)
                    {
                        logEmailFTP.Error(FileOperationProcessor.CLASSNAME, "GetDocumentListForSendItems", "SendReservationInfo is null.");
                    }
                    else
                    {
                        isFind = false;
                        if (method == SendReceiveMethod.EMail)
                        {
                            if (deliveryItem.EMail != null)
                            {
                                SendItemsSet sendItemSetMail = new SendItemsSet();
                                sendItemSetMail.SendItem = item.FilePath;
                                sendItemSetMail.ManagementFile = DictationXML.GetManagementFileName(item.FilePath);
                                // Unlike the dictation builder, this keeps the comment name as
                                // stored, with no directory added. For example, "a.txt" stays
                                // "a.txt".
                                sendItemSetMail.InstructionComment = item.InstructionCommentName;
                                if (sendItemList.Count > 0)
                                {
                                    for (int i = 0; i < sendItemList.Count; i++)
                                    {
                                        // Batches are keyed on the EMail Profile and Guid, so a
                                        // document can join a batch that a dictation created
                                        // earlier.
                                        if (sendItemList[i].SendTargetInfo.EMail.Profile == deliveryItem.EMail.Profile &&
                                                        sendItemList[i].SendTargetInfo.EMail.Guid == deliveryItem.EMail.Guid)
                                        {
                                            sendItemList[i].SendItems.Add(sendItemSetMail);
                                            isFind = true;
                                            break;
                                        }
                                    }
                                }
                                if (!isFind) //同一のプロファイルが存在しない場合は、新越して対象ファイルを格納する。
                                {
                                    sendItem = new SendItem();
                                    sendItem.SendItems = new List<SendItemsSet>();
                                    sendItem.SendItems.Add(sendItemSetMail);
                                    sendItem.SendTargetInfo = deliveryItem;
                                    sendItemList.Add(sendItem);
                                }
                            }
                        }
                        else if (method == SendReceiveMethod.FTP)
                        {
                            if (deliveryItem.FTP != null)
                            {
                                SendItemsSet sendItemSetFtp = new SendItemsSet();
                                sendItemSetFtp.SendItem = item.FilePath;
                                sendItemSetFtp.ManagementFile = DictationXML.GetManagementFileName(item.FilePath);
                                // The comment name is again taken as stored, without the
                                // document's directory in front of it.
                                sendItemSetFtp.InstructionComment = item.InstructionCommentName;
                                if (sendItemList.Count > 0)
                                {
                                    for (int i = 0; i < sendItemList.Count; i++)
                                    {
                                        // FTP batches are keyed on Profile and ProfileID, as they
                                        // are for dictations.
                                        if (sendItemList[i].SendTargetInfo.FTP.Profile == deliveryItem.FTP.Profile &&
                                           sendItemList[i].SendTargetInfo.FTP.ProfileID == deliveryItem.FTP.ProfileID)
                                        {
                                            sendItemList[i].SendItems.Add(sendItemSetFtp);
                                            isFind = true;
                                            break;
                                        }
                                    }
                                }
                                if (!isFind) //同一のプロファイルが存在しない場合は、新越して対象ファイルを格納する。
                                {
                                    sendItem = new SendItem();
                                    sendItem.SendItems = new List<SendItemsSet>();
                                    sendItem.SendItems.Add(sendItemSetFtp);
                                    sendItem.SendTargetInfo = deliveryItem;
                                    sendItemList.Add(sendItem);
                                }
                            }
                        }
                    }
                }
            }
            // Always returns Succeed, whether or not any batch was added.
            logEmailFTP.Info(FileOperationProcessor.CLASSNAME, "GetDocumentListForSendItems", INFO_METHOD_END);
            return ResultCode.Succeed;
        }
        #endregion 静的メソッド
    }
}
