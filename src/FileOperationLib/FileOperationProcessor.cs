/*
 * Implements folder-level operations: bulk encryption of a folder tree, starting asynchronous
 * decrypt, device download and device upload commands, and restoring items from backup, recycle
 * box, e-mail and FTP folders. The asynchronous entry points share one pattern. They validate the
 * arguments, refuse while a conflicting command is recorded as working, and build a command
 * parameter object from the arguments and stored options. They then start the command and, only
 * after a successful start, register it in workingCommand under workingCommandSync. RestoreItems
 * does its work in place instead: while holding PCFolderRootSync it copies each file, suspends
 * folder watches around the copy, updates the logical tree, and finally sends one change
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
namespace DSS.FileOperationLib
{
    using DSS.FileOperationLib.Log;
    using DictationXMLLib;
    using OptionManagement;
    using FolderLib;
    using DictationLib;
    using CommonGUILib;

    /// <summary>
    /// ファイル操作の処理実装クラス
    /// (外部のアプリケーションからの呼び出しには、処理の排他制御のため
    /// FileOperationを使用する)
    /// </summary>
    internal partial class FileOperationProcessor
    {
        /// <summary>
        /// フォルダ内一括エンクリプト処理
        /// </summary>
        /// <param name="targetFolderRef">Encrypt対象</param>
        /// <returns></returns>
        private bool EncryptItemInFolder(FolderReference targetFolderRef)
        {
            //Encrypt対象のフォルダ以下にあるアイテムを暗号化する
            ResultCode result = this.IsValidFolderToEncrypt(targetFolderRef);
            // The folder is validated before it is resolved or shown to the user, so an invalid
            // target only logs and returns false, with no dialog.
            if (result != ResultCode.ProcSuccess)
            {
                Logging.Error(CLASSNAME, "EncryptItemInFolder", "Invalid folder to encrypt.");
                return false;
            }

            //folderを取得
            Folder folder;
            // Sub and custom folders are resolved by their ID string; every other folder type is
            // resolved from the type value alone.
            if (targetFolderRef.FolderType == FolderType.SubFolder || targetFolderRef.FolderType == FolderType.CustomFolder)
            {
                folder = this.GetFolder(targetFolderRef.IDString);
            }
            else
            {
                folder = this.GetFolderFromType(targetFolderRef.FolderType);
            }
            // A missing folder, or one with no work items, returns false before the confirmation
            // dialog, so empty folders met during a recursive run are passed over silently.
            if (folder == null || folder.WorkItems.Count == 0)
            {
                return false;
            }

            // The user confirms each folder separately. Answering No declines only this folder,
            // because the recursive caller goes on to the subfolders whatever this method returns.
            if (System.Windows.Forms.MessageBox.Show(
                string.Format(
                    GUIResourceLib.Glossary.GetString(GUIResourceLib.GUIID.COMPLETE_ENCRYPT_FOLDER), targetFolderRef.TargetName.NameIs),
                GUIResourceLib.Glossary.GetString(GUIResourceLib.GUIID.ENCRYPT_FOLDER), 
                System.Windows.Forms.MessageBoxButtons.YesNo, 
                System.Windows.Forms.MessageBoxIcon.Question) 
                == System.Windows.Forms.DialogResult.No)
            {
                return false;
            }

            // Only one of the two reference lists is built, matching the folder's target type. The
            // other stays null and is handed to EncryptItems as null.
            AsyncCommand command = AsyncCommand.Unknown;
            List<DictationReference> dictationRefList = null;
            List<DocumentReference> documentRefList = null;
            if (folder.TargetType == FoldersTargetFile.Dictation)
            {
                //Dictationリストの作成
                dictationRefList = new List<DictationReference>();
                foreach (KeyValuePair<string, DictationLib.WorkItemProperties> item in folder.WorkItems)
                {
                    // Each cached WorkItemProperties value becomes one reference; the dictionary
                    // keys are not used.
                    dictationRefList.Add(new DictationReference(item.Value));
                }
                command = AsyncCommand.DoEncryptDictationFile;
            }
            else if (folder.TargetType == FoldersTargetFile.Document)
            {
                //Documentリストの作成
                documentRefList = new List<DocumentReference>();
                foreach (KeyValuePair<string, DictationLib.WorkItemProperties> item in folder.WorkItems)
                {
                    documentRefList.Add(new DocumentReference(item.Value));
                }
                command = AsyncCommand.DoEncryptDocumentFile;
            }
            else
            {
                // Folders whose target type is neither dictation nor document are not encrypted.
                return false;
            }

            // The command specification produced by EncryptItems is not needed here; only its
            // result code decides the boolean.
            CommandSpecification commandSpecIgnored = null;
            // The start time is taken after the confirmation dialog has closed, not when the
            // operation was requested.
            if (this.EncryptItems(command,
                                  targetFolderRef,
                                  dictationRefList,
                                  documentRefList,
                                  DateTime.Now,
                                  out commandSpecIgnored) == ResultCode.ProcSuccess)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// フォルダ内一括エンクリプト処理呼び出し
        /// </summary>
        /// <param name="targetFolder"></param>
        /// <returns></returns>
        private bool CallEncryptItemInFolder(FolderReference targetFolder)
        {
            //nullならreturnする
            if (targetFolder == null)
            {
                // A null node ends this branch of the recursion with false.
                return false;
            }

            //Encrypt対象のフォルダ以下にあるアイテムを暗号化する
            this.EncryptItemInFolder(targetFolder);

            //再帰
            //子フォルダがないならreturn trueする
            if (targetFolder.SubFolders == null)
            {
                // The boolean from EncryptItemInFolder is not consulted, so this node reports true
                // even when its own folder was skipped, empty or declined.
                return true;
            }
            // Depth-first pre-order walk: a folder is handled before its children, taken in index
            // order. For root A with children B and C, the order is A, then B and all of B's
            // subtree, then C.
            for (int i = 0; i < targetFolder.SubFolders.Count; i++)
            {
                this.CallEncryptItemInFolder(targetFolder.SubFolders[i]);
            }

            return true;
        }



        #region  Internal Interface

        /// <summary>
        /// アイテム一括Decrypt処理
        /// </summary>
        /// <param name="targetFolder">実装部 Decrypt対象</param>
        /// <param name="dictationList"></param>
        /// <param name="documentList"></param>
        /// <param name="commandSpec"></param>
        /// <returns>処理結果</returns>
        internal ResultCode DecryptItems(AsyncCommand command, FolderReference targetFolder, List<DictationReference> dictationList, List<DocumentReference> documentList, DateTime started, out CommandSpecification commandSpec)
        {
            // commandSpec is cleared first so every early return leaves the out value null.
            commandSpec = null;
            // Either list may be null, but not both.
            if (dictationList == null && documentList == null)
            {
                Logging.Error(CLASSNAME, "DecryptItems", ResultCode.PRMInValid.ToString());
                return ResultCode.PRMInValid;
            }

            // Folder validation comes before the busy check, so an invalid folder is reported as
            // such even while a decrypt is running.
            ResultCode result = this.IsValidFolderToDecrypt(targetFolder);
            if (result != ResultCode.ProcSuccess)
            {
                Logging.Error(CLASSNAME, "DecryptItems", "Invalid folder to decrypt.");
                return result;
            }

            // Only this command value is queried here, whereas DownloadItems checks all three
            // download commands together.
            if (this.IsWorking(command))
            {
                Logging.Warn(CLASSNAME, "DecryptItems", msgWorking);
                return ResultCode.ProcServiceBusy;
            }

            Logging.Info(CLASSNAME,"DecryptItems"
                                    , Logging.Args(
                                                    command
												    , Logging.Str(targetFolder.TargetPath)
												    , dictationList
												    , documentList
                                                    , started));	


            // The specification is created before the start attempt, so if Start fails the caller
            // receives a non-null commandSpec together with ProcCriticalErrorOccurred.
            commandSpec = new CommandSpecification(false, command);

            //DCompressCommand
            CommandParams.DecryptFileParam param = new DSS.FileOperationLib.CommandParams.DecryptFileParam();
            param.Folder = targetFolder;
            param.DictationList = dictationList;
            param.DocumentList = documentList;

            // The caller's command value is passed to the command object and is also the value
            // recorded against it in workingCommand.
            CommandProc.DecryptFileCommand asyncCommand = new DSS.FileOperationLib.CommandProc.DecryptFileCommand(started, command);
            if (!asyncCommand.Start(param, true))
            {
                Logging.Error(CLASSNAME, "DecryptItems", msgAsyncCommandStartError);
                return ResultCode.ProcCriticalErrorOccurred;
            }

            // A command is registered only after Start succeeded. The lock guards the shared
            // workingCommand map against concurrent registrations.
            lock (this.workingCommandSync)
            {
                this.workingCommand.Add(asyncCommand, command);
            }
            // Success means the command was started, not that decryption has finished.
            return ResultCode.ProcSuccess;
        }

        /// <summary>
        /// アイテムダウンロード実装部
        /// </summary>
        /// <param name="SrcFolder">Download元フォルダ</param>
        /// <param name="DstFolder">Download先フォルダ</param>
        /// <param name="DictationItem">Download対象アイテム</param>
        /// <param name="Effect">処理後の動作指定（CUT/COPY）</param>
        /// <returns>処理結果</returns>
        public ResultCode DownloadItems(AsyncCommand command, List<FolderReference> srcFolderList, List<FolderReference> destFolderList, List<DictationReference> dictationList, CopyEffect effect, bool disableAdvancedDownload, DateTime started, out CommandSpecification commandSpec)
        {
            commandSpec = null;
            // Null source or destination lists are rejected. A null dictationList is allowed here,
            // except for DownloadFilesFromDevice, which is rejected just below.
            if (srcFolderList == null ||
                destFolderList == null) // dictationListがnullのときは、ユーザにDictationを選択させる
            {
                Logging.Error(CLASSNAME, "DownloadItems", ResultCode.PRMInValid.ToString());
                return ResultCode.PRMInValid;
            }
            if (command == AsyncCommand.DownloadFilesFromDevice && dictationList == null)
            {
                Logging.Error(CLASSNAME, "DownloadItems", ResultCode.PRMInValid.ToString());
                return ResultCode.PRMInValid;
            }

            // Any one of the three download commands being registered blocks a new download of any
            // kind, not only a repeat of the same command.
            if (this.IsWorking(AsyncCommand.DownloadFromDevice) || 
                this.IsWorking(AsyncCommand.DownloadFilesFromDevice) ||
                this.IsWorking(AsyncCommand.AutoDownloadFromDevice))
            {
                Logging.Warn(CLASSNAME, "DownloadItems", msgWorking);
                return ResultCode.ProcServiceBusy;
            }

            #region ログ
            // Download引数出力
            string strLog = string.Empty;
            // The arguments are collected into one string so the whole argument set appears in a
            // single debug entry, each line ending in CRLF between arrow markers.
            strLog += "\r\nArgs ---------->\r\n";
            strLog += string.Format("\t<AsyncCommand> : {0}", command) + "\r\n";
            strLog += string.Format("\t<CopyEffect> : {0}", effect) + "\r\n";
            strLog += string.Format("\t<disableAdvancedDownload> : {0}", disableAdvancedDownload) + "\r\n";
            foreach (FolderReference r in srcFolderList)
            {
                strLog += string.Format("\t<Source Folder> : FolderType : {0}, Path : {1}", r.FolderType, r.TargetPath.PathIs) + "\r\n";
            }
            foreach (FolderReference r in destFolderList)
            {
                strLog += string.Format("\t<Dest Folder> : FolderType : {0}, Path : {1}", r.FolderType, r.TargetPath.PathIs) + "\r\n";
            }
            if (dictationList == null)
            {
                strLog += "\t<Dictation> : null\r\n";
            }
            else
            {
                foreach (DictationReference d in dictationList)
                {
                    strLog += string.Format("\t<Dictation> : Name : {0}", d.FileName) + "\r\n";
                }
            }
            strLog += "Args <----------";
            Logging.Debug(CLASSNAME, "DownloadItems", strLog);
            #endregion ログ


            #region オプション
            // DL関係のオプションを取得
            CfgWfGeneral optionGeneral = null;
            // Each option object stays null if the manager supplies none. Every later use checks
            // for null, so a missing option set leaves the parameter's defaults in place.
            CfgWfDownload optionDownload = null;
            CfgWfRouting optionRouting = null;
            ((IOptionManager)this.MyOptionmanager).GetCfgWfGeneral(ref optionGeneral);
            ((IOptionManager)this.MyOptionmanager).GetCfgWfDownload(ref optionDownload);
            ((IOptionManager)this.MyOptionmanager).GetCfgWfRouting(ref optionRouting);
            #endregion オプション


            #region DownloadDictationParamのセット

            //DownloadDictationCommand
            CommandParams.DownloadDictationParam param = new DSS.FileOperationLib.CommandParams.DownloadDictationParam();
            // Arguments go into the parameter unchanged; the option handling below only adds
            // settings to it.
            param.SourceFolderList = srcFolderList;
            param.DestFolderList = destFolderList;
            param.DictationList = dictationList;
            param.Effect = effect;
            #region オプション設定

            // ログ用の文字列
            string logStr = string.Empty;

            logStr += "\r\nOptions ---------->\r\n";

            // 一般的なオプション
            if (optionGeneral != null)
            {
                // A uiResolveFilename value of 1 turns on automatic renaming; any other value,
                // such as 0 or 2, leaves it off.
                param.AutoRename = (1 == optionGeneral.uiResolveFilename ? true : false);
                logStr += string.Format("\t自動変名 : {0}", param.AutoRename) + "\r\n";
            }

            #region ダウンロード関連のオプション

            if (optionDownload != null)
            {
                // The job-data, delete and confirmation flags below treat any nonzero option value
                // as true, whereas the rename and auto-download selection settings require exactly
                // 1.
                logStr += string.Format("\tuiAdvancedDownload : {0}", optionDownload.uiAdvancedDownload) + "\r\n";
                // Advanced download applies only when the option is 1 and the caller did not
                // disable it. Then uiAdvancedDownloadValue 1 selects a configured PC folder, 2
                // selects routing rules by author ID, and any other value sets neither.
                if (1 == optionDownload.uiAdvancedDownload && !disableAdvancedDownload)
                {
                    if (1 == optionDownload.uiAdvancedDownloadValue)
                    {
                        // アプリケーション変数パス
                        FolderReference folder = null;
                        // If the configured folder cannot be resolved, SpecificFolder stays unset
                        // and no destination line is logged.
                        this.GetPCFolderReferenceFromSelectFolder(out folder, optionDownload.strAdvancedDownloadFolder);

                        // 高度なDLの指定先フォルダを指定
                        if (folder != null)
                        {
                            param.SpecificFolder = folder;
                            logStr += string.Format("\tDownlaod先 : Type : {0}, Path {1}", folder.FolderType, folder.TargetPath.PathIs) + "\r\n";
                        }
                    }
                    else if (2 == optionDownload.uiAdvancedDownloadValue)
                    {
                        // 著者IDによる振り分けの登録値を取得
                        if (optionRouting != null)
                        {
                            // Without routing options RuleList stays unset, although the log still
                            // reports routing by author ID.
                            param.RuleList = optionRouting.cntRule;
                        }
                        logStr += "\tDownlaod先 : AuthorIDによる振り分け\r\n";
                    }
                }

                // チェックアウト時に[JOB DATA]画面を表示する
                param.JobDataEdit = (0 != optionDownload.uiDisplayJobDataPromptForDataEveryTimeAFileIsDownloaded) ? true : false;
                logStr += string.Format("\tJobDataEdit : {0}", param.JobDataEdit) + "\r\n";

                //元フォルダのファイルを削除
                param.OriginalDelete = (0 != optionDownload.uiDeleteDeleteOriginal) ? true : false;
                logStr += string.Format("\tOriginalDelete : {0}", param.OriginalDelete) + "\r\n";

                //削除確認メッセージを表示する
                param.OriginalDeleteConfirm = (0 != optionDownload.uiDeleteDisplayConfirmationDialog) ? true : false;
                logStr += string.Format("\tOriginalDeleteConfirm : {0}", param.OriginalDeleteConfirm) + "\r\n";

                //ロックしたファイルを優先して削除
                param.DeleteLockedFile = (0 != optionDownload.uiDeleteDeleteLockedDSSFile) ? true : false;
                logStr += string.Format("\tDeleteLockedFile : {0}", param.DeleteLockedFile) + "\r\n";

                //ファイル名変更
                if (1 == optionDownload.uiRename)
                {
                    logStr += "\tDL時のリネーム : 有効\r\n";
                    // Format and separator are copied only when renaming is enabled; otherwise the
                    // parameter keeps its own values.
                    param.RenameFormat = optionDownload.arrRenameFormat;
                    param.RenameFormatSeparator = optionDownload.uiRenameFormatSeparator;
                }

                // AutoDownload時、Dictationの選択を行う
                param.SelectDictationWithAutoDownload = (1 == optionDownload.uiAutoDownloadOptionPromptForSelectingTheFileToDownload) ? true : false;
                logStr += string.Format("\tSelectDictationWithAutoDownload : {0}", param.SelectDictationWithAutoDownload) + "\r\n";
            }
            #endregion ダウンロード関連のオプション

            logStr += "Options <----------";
            // Options are logged once, after all settings have been applied. If optionDownload was
            // null, at most the auto-rename line appears between the markers.
            Logging.Debug(CLASSNAME, "DownloadItems", logStr);

            #endregion オプション設定

            #endregion DownloadDictationParamのセット

            // The caller's command value is passed through here too, and the same value is
            // recorded against the command object in workingCommand.
            CommandProc.DownloadDictationCommand asyncCommand = new DSS.FileOperationLib.CommandProc.DownloadDictationCommand(started, command);
            if (!asyncCommand.Start(param, true))
            {
                Logging.Error(CLASSNAME, "DownloadItems", msgAsyncCommandStartError);
                return ResultCode.ProcCriticalErrorOccurred;
            }

            // As with decrypt, registration follows a successful Start and is done under
            // workingCommandSync.
            lock (this.workingCommandSync)
            {
                this.workingCommand.Add(asyncCommand, command);
            }
            return ResultCode.ProcSuccess;
        }
        #endregion


        #region アップロード操作

        /// <summary>
        /// アイテムアップロード処理
        /// </summary>
        /// <param name="SrcFolder">Upload元フォルダ</param>
        /// <param name="dictationList">Upload対象アイテムリスト</param>
        /// <param name="DstFolder">Upload先フォルダ</param>
        /// <param name="Effect">処理後の動作指定（CUT/COPY）</param>
        /// <param name="commandSpec">(out) 出力用コマンドスペック</param>
        /// <returns></returns>
        public ResultCode UploadItems(FolderReference srcFolder, List<DictationReference> dictationList, List<string> fileList, FolderReference destFolder, CopyEffect effect, DateTime started, out CommandSpecification commandSpec)
        {
            commandSpec = null;
            // At least one of dictationList and fileList is required, plus a destination;
            // srcFolder may be null.
            if ((dictationList == null && fileList == null) || destFolder == null)
            {
                Logging.Error(CLASSNAME, "UploadItems", ResultCode.PRMInValid.ToString());
                return ResultCode.PRMInValid;
            }
            // Virtual destination folders are rejected before the busy check, and the code
            // returned for them is ProcServiceBusy.
            if (IsVirtualFolder(destFolder.FolderType))
            {
                Logging.Error(CLASSNAME, "UploadItems", msgVirtualFolder);
                return ResultCode.ProcServiceBusy;
            }

            // Both the busy check and the registration below use UploadToDevice whatever the
            // input, so only one upload is recorded at a time.
            if (this.IsWorking(AsyncCommand.UploadToDevice))
            {
                Logging.Warn(CLASSNAME, "UploadItems", msgWorking);
                return ResultCode.ProcServiceBusy;
            }

            // The info entry needs the source path, so it is written only when srcFolder is given.
            if (srcFolder != null)
            {
                Logging.Info(CLASSNAME, "UploadItems"
                                    , Logging.Args(
                                                    Logging.Str(srcFolder.TargetPath)
												    , dictationList
                                                    , fileList
												    , Logging.Str(destFolder.TargetPath)
												    , started));
            }

            //UploadDictationParam
            commandSpec = new CommandSpecification(false, AsyncCommand.UploadToDevice);
            CommandParams.UploadDictationParam param = new DSS.FileOperationLib.CommandParams.UploadDictationParam();
            param.SourceFolder = srcFolder;
            param.DestFolder = destFolder;
            param.DictationList = dictationList;
            param.FileList = fileList;
            param.Effect = effect;

			// 一般のオプションを取得
			CfgWfGeneral optionGeneral = null;
			((IOptionManager)this.MyOptionmanager).GetCfgWfGeneral(ref optionGeneral);

			// Without general options AutoRename keeps the parameter's default.
			if (null != optionGeneral)
			{
                param.AutoRename = (1 == optionGeneral.uiResolveFilename ? true : false);
			}

            // Unlike the download and decrypt commands, this command is built without a command
            // value; UploadToDevice is supplied only when registering it.
            CommandProc.UploadDictationCommand asyncCommand = new DSS.FileOperationLib.CommandProc.UploadDictationCommand(started);
            if (!asyncCommand.Start(param, true))
            {
                Logging.Error(CLASSNAME, "UploadItems", msgAsyncCommandStartError);
                return ResultCode.ProcCriticalErrorOccurred;
            }

            lock (this.workingCommandSync)
            {
                this.workingCommand.Add(asyncCommand, AsyncCommand.UploadToDevice);
            }
            // As elsewhere, success means the upload was started.
            return ResultCode.ProcSuccess;
        }
        #endregion

        #region 復元処理

        /// <summary>
        /// 復元処理
        /// </summary>
        /// <param name="parentFolder"></param>
        /// <param name="dictationRef"></param>
        /// <param name="commandSpec"></param>
        /// <returns></returns>
        public ResultCode RestoreItems(FolderReference parentFolder, List<DictationReference> dictationList, DateTime started, out CommandSpecification commandSpec)
        {
            // RestoreItems never assigns commandSpec again, so it is null on every return.
            commandSpec = null;
            if (parentFolder == null || dictationList == null)
            {
                Logging.Error(CLASSNAME, "RestoreItems", ResultCode.PRMInValid.ToString());
                return ResultCode.PRMInValid;
            }
            // Only backup, e-mail, FTP and recycle box folders can be restored from; any other
            // type returns OutOfPCTargetFolder.
            if (parentFolder.FolderType != FolderType.Backup &&
                parentFolder.FolderType != FolderType.DictationFTP && 
                parentFolder.FolderType != FolderType.DictationEmail && 
                parentFolder.FolderType != FolderType.RecycleBox)
            {
                Logging.Error(CLASSNAME, "RestoreItems", ResultCode.OutOfPCTargetFolder.ToString());
                return ResultCode.OutOfPCTargetFolder;
            }

            Logging.Info(CLASSNAME, "RestoreItems"
                                    , Logging.Args(
                                                  Logging.Str(parentFolder.TargetPath)
											      , dictationList
                                                  , started));	

            // hasAdded records whether any item was restored, which decides the change
            // notification. errorItemList gathers per-item failures to be shown together at the
            // end.
            bool hasAdded = false;
            List<CommandProc.ERROR_WORKITEM> errorItemList = new List<CommandProc.ERROR_WORKITEM>();

            //パスのあるフォルダのfolderを取得する
            //(監視の一時停止中にフォルダをremoveされている可能性があるため、ここで再度フォルダを取得する必要がある)
            lock (FileOperation.Instance.Processor.PCFolderRootSync)
            {
                // PCFolderRootSync stays held for the whole item loop, including while
                // confirmation dialogs are open.
                Folder folder = this.GetFolder(parentFolder.IDString);
                // A null work item map is treated like a missing folder. It aborts before any
                // watch is suspended, so there is nothing to resume.
                if (folder == null ||
                    folder.WorkItems == null)
                {
				    Logging.Error(CLASSNAME, "RestoreItems", "Get source folder:" + Logging.Str(parentFolder.TargetPath));
                    return ResultCode.ProcCriticalErrorOccurred;
                }

                //ロジカルツリー上のフォルダの監視を停止する
                folder.SuspendWatch();

                //復元先フォルダが重複した場合に自動変名を行うか
                bool autoRename = false;

                //復元操作はバックアップフォルダ、ごみ箱内のみ可能なので、
                //ローカルのファイルを操作するのみでよい
                //バックアップ実行時にバックアップフォルダ・ごみ箱内に余計なファイルは追加されないものとし、
                //またリストア先フォルダが[フォルダ一覧]に追加されて無くでもリストアを行う

                //ごみ箱のリストア先フォルダは重複が許されないので自動変名を行わない
                //ごみ箱以外は、自動変名はオプションの「ファイル名重複時の動作」から判断する
                //自動変名でない場合は重複ファイルについてダイアログで選択する
                if (folder.MyFolderType != FolderType.RecycleBox)
                {
                    // 復元オプションを取得
                    OptionManagement.CfgWfGeneral optionRestore = null;
                    ((IOptionManager)this.MyOptionmanager).GetCfgWfGeneral(ref optionRestore);
                    // As for download and upload, only the value 1 enables automatic renaming.
                    if (null != optionRestore)
                    {
                        autoRename = (1 == optionRestore.uiResolveFilename ? true : false);
                    }
                }

                // Each requested reference is looked up in the source folder's cache by file path,
                // not taken as is.
                foreach (DictationReference r in dictationList)
                {
                    //復元元のパスを取得
                    WorkItemProperties srcWIP = GetWorkItemPropertiesFromCache(folder, r.FilePath);

                    //復元元パスの取得に失敗していたら無視
                    if (srcWIP == null ||
                        string.IsNullOrEmpty(srcWIP.OriginalLocation))
                    {
                        // Items without a recorded original location are skipped without an error
                        // entry, unlike the destination failures below, which are added to the
                        // error list.
                        Logging.Warn(CLASSNAME, "RestoreItems", "No OriginalLocation.");
                        continue;
                    }

                    //復元先のフォルダ
                    Folder dstFolder = this.GetFolder(Path.GetDirectoryName(srcWIP.OriginalLocation));
                    // The destination is the folder for the directory part of OriginalLocation;
                    // for dir\name.ext that is the folder registered for dir.
                    if (dstFolder == null)
                    {
					    Logging.Warn(CLASSNAME, "RestoreItems", "Get dest folder :" + Path.GetDirectoryName(srcWIP.OriginalLocation));
                        AddErrorItemList(ref errorItemList, srcWIP, ResultCode.ProcRestoreDestFolderNotExist);
                        continue;
                    }

                    //復元先に指定されたのが、機器フォルダ等ならパスが正しくてもスキップ
                    if (dstFolder is DeviceFolder)
                    {
                        // Device folders are never restore targets, even when the recorded path
                        // matches one.
                        Logging.Warn(CLASSNAME, "RestoreItems", "Dest folder is Device. :" + Path.GetDirectoryName(srcWIP.OriginalLocation));
                        AddErrorItemList(ref errorItemList, srcWIP, ResultCode.ProcRestoreDestFolderNotExist);
                        continue;
                    }

                    //復元先が見つからなければ無視
                    //getDstFolderではごみ箱のパスを取得できない可能性がある
                    if (!Directory.Exists(Path.GetDirectoryName(srcWIP.OriginalLocation)))
                    {
                        // The directory must also exist on disk, since a folder can be found in
                        // the logical tree while its directory is gone.
                        Logging.Warn(CLASSNAME, "RestoreItems", "Dest folder is not exists. :" + Path.GetDirectoryName(srcWIP.OriginalLocation));
                        AddErrorItemList(ref errorItemList, srcWIP, ResultCode.ProcRestoreDestFolderNotExist);
                        continue;
                    }


                    //復元先フォルダの監視を停止する
                    dstFolder.SuspendWatch();


                    // 復元先にファイルが存在したときの処理
                    // 元ファイル名で変名したものが存在するか確認する
                    //      存在する場合：　「自動変名を行うか」と決めた条件を満たす場合はAutoRenameを行う
                    //                      満たさない場合のはMessageBoxを表示し、自動変名を行うか、その都度変名を行うか、復元しないかを
                    //                      ユーザーに選択させる
                    FileCopyAutoConvert copy = new FileCopyAutoConvert(new FolderReference(dstFolder.TargetPath, dstFolder.MyFolderType),srcWIP);
                    // The copy keeps the audio format and targets the original file name.
                    // AutoRename starts false so that OutputPath yields the unrenamed path, which
                    // is used for the clash test.
                    copy.ConvertFormat = OptionManagement.AudioFormat.None;
                    copy.AutoRename = false;
                    copy.NewName = Path.GetFileName(srcWIP.OriginalLocation);
                    string testPath = copy.OutputPath;
                    bool cancel = false;
                    // When a file already exists there: from the recycle box the user can only
                    // keep the name (Yes) or skip the item. From other sources, the autoRename
                    // option renames silently; without it, a dialog offers rename, overwrite or
                    // skip.
                    if (File.Exists(testPath))
                    {
                        if (folder.MyFolderType == FolderType.RecycleBox)
                        {
                            System.Windows.Forms.DialogResult ret =
                                System.Windows.Forms.MessageBox.Show(
                                String.Format(GUIResourceLib.Glossary.GetString(GUIResourceLib.GUIID.FILE_ALREADY_EXIST_AUTO_RENAME), Path.GetFileName(testPath))
                                ,
                                GUIResourceLib.Glossary.GetStringReplace( GUIResourceLib.GUIID.RESTORE )
                                ,
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Question);
                            // Yes keeps AutoRename false, so the copy targets the existing file
                            // name rather than a new one.
                            if (ret == System.Windows.Forms.DialogResult.Yes)
                            {
                                copy.AutoRename = false;
                            }
                            else
                            {
                                cancel = true;
                            }
                        }
                        else if (autoRename)
                        {
                            copy.AutoRename = true;
                        }
                        else
                        {
                            CommonGUILib.PromptFileRenameOverwite dlg = 
                                new PromptFileRenameOverwite(Path.GetFileName(testPath));
                            dlg.ShowDialog();

                            // Rename sets AutoRename, Overwrite keeps the original name, and any
                            // other outcome of the dialog skips the item.
                            if (dlg.SelectedAction == CommonGUILib.PromptFileRenameOverwite.SelectAction.Rename)
                            {
                                copy.AutoRename = true;
                            }
                            else if (dlg.SelectedAction == CommonGUILib.PromptFileRenameOverwite.SelectAction.Overwrite)
                            {
                                copy.AutoRename = false;
                            }
                            else
                            {
                                cancel = true;
                            }
                        }
                    }

                    //復元しない場合はロジカルツリー上のフォルダの監視を再開して次へ
                    if (cancel)
                    {
                        // Every path that leaves the iteration after SuspendWatch resumes the
                        // destination watch first: here, after a failed copy, and at the end of a
                        // successful one.
                        dstFolder.ResumeWatch();
                        continue;
                    }

                    // 更新対象のプロパティを作成する
                    // 元のプロパティから、指定の仕様に合うように追加・削除を行って返す
                    // dstWipには現在の編集情報プロパティ
                    // backupWipには元の編集情報プロパティ
                    bool sendToTop = (FolderType.RecycleBox == folder.MyFolderType || FolderType.DictationEmail == folder.MyFolderType || FolderType.DictationFTP == folder.MyFolderType) ? false : true;
                    // sendToTop is false for recycle box, e-mail and FTP sources, and the same
                    // flag later removes their source entries. Only backup sources, the one
                    // remaining allowed type, pass true.
                    WorkItemProperties dstWip = null;
                    WorkItemProperties backupWip = null;
                    // dstWip describes the restored file, and backupWip is an earlier destination
                    // entry replaced by the copy, if there was one. A failed copy skips the item
                    // without an error entry.
                    ResultCode resCode = copy.Execute(sendToTop, out dstWip, out backupWip);
                    if (resCode != ResultCode.ProcSuccess)
                    {
                        dstFolder.ResumeWatch();
                        continue;
                    }

                    // The operation log is written only after a successful copy, naming the source
                    // and destination folders.
                    FileOperation.Instance.Processor.OperationLog.ItemRestored(srcWIP, folder, dstFolder);

                    // ごみ箱のリストア
                    // dstWip(case Restore)= 現在の編集情報プロパティ
                    //      1.このアイテムの編集履歴に[編集解除]を追加する
                    //      2.カテゴリ[ごみ箱]を解除する
                    //      3.カテゴリ[状態]をNormalにする
                    if (FolderType.RecycleBox == folder.MyFolderType)
                    {
                        // 1.このアイテムの編集履歴に[編集解除]を追加する
                        EditJobHistory editHist = new EditJobHistory();
                        // The system entry records the machine and user performing the restore,
                        // with the current time.
                        editHist.Category = EditJobHistory.HistoryKind.System;
                        editHist.Kind = EditJobHistory.JobKind.Invalid;
                        editHist.EditDate = DateTime.Now;
                        editHist.Editor = new UserInfo(System.Environment.MachineName, System.Environment.UserName);
                        editHist.AdditionalValue = "";

                        // 編集履歴データがなければ初期化
                        if (null == dstWip.EditHistory)
                        {
                            // A null history is replaced by an empty queue so the entry can be
                            // appended.
                            dstWip.EditHistory = new Queue<EditJobHistory>();
                        }
                        dstWip.EditHistory.Enqueue(editHist);

                        // 2.カテゴリ[ごみ箱]を解除する
                        // 3.カテゴリ[状態]をNormalにする
                        FileOperationUtilities.ChangeDictationProcessStatus(dstWip, FolderLib.DictationProcess.None, FolderLib.DictationStatus.Normal, true, false);

                        // ManageFile‐＞WIP変更
                        DictationXMLLib.DictationXML dictationXml = new DictationXMLLib.DictationXML(testPath, dstWip.ObjectKind);
                        // The manage file stays locked from load through save; Unlock runs even
                        // when loading fails or throws.
                        dictationXml.Lock();
                        try
                        {
                            // Process, status and history reach the manage file at testPath only
                            // if it loads. A failed load leaves the file as copied and skips
                            // SetVoiceFolderItem, but the logical tree is still updated below.
                            if (dictationXml.LoadFromManageFile())
                            {
                                dictationXml.DictationProcess = dstWip.DictationProcess;
                                dictationXml.DictationStatus = dstWip.DictationStatus;
                                dictationXml.EditHistory = dstWip.EditHistory;

                                dictationXml.ValidateDictationXML("RestoreItems");
                                dictationXml.Save(dstWip);

                                // VoiceFolderItemを更新する(削除された後に復活させているので、再度追加)
                                SetVoiceFolderItem(dstWip);
                            }
                        }
                        finally
                        {
                            dictationXml.Unlock();
                        }
                    }

                    //ロジカルツリーを更新する
                    lock (dstFolder.workItemSync)
                    {
                        // The replaced entry is removed before the new one is added, under the
                        // destination's workItemSync, so the folder does not list both.
                        if (backupWip != null)
                        {
                            dstFolder.DeleteItem(backupWip, Folder.EventType.Innner);
                        }
                        dstFolder.AddItem(dstWip, Folder.EventType.Innner);
                    }

                    // 復元できたら、復元元の情報を削除
                    // 予約つきファイルの場合は、ごみ箱から削除
                    if (!sendToTop)
                    {
                        // The source folder has its own workItemSync, taken separately from the
                        // destination's lock above.
                        lock (folder.workItemSync)
                        {
                            // Every moved item (recycle box, e-mail, FTP) leaves the source list;
                            // backup copies stay where they are.
                            folder.DeleteItem(srcWIP, Folder.EventType.Innner);

                            // リンクアイテムの元データパス情報を書き換える
                            bool changedItem;
                            // Links that pointed at the moved copy are repointed to the
                            // restored path.
                            UpdateLinkedItemTargetFile(srcWIP, dstWip.FilePath, out changedItem);
                        }
                    }

                    //更新フラグを立てる
                    hasAdded = true;

                    //ロジカルツリー上のフォルダの監視を再開する
                    dstFolder.ResumeWatch();
                }

                //ロジカルツリー上のフォルダの監視を再開する
                folder.ResumeWatch();
            }   // end lock

            // A single notification is sent after the loop, and only if at least one item was
            // restored.
            if (hasAdded)
            {
                SyncNotify sn = new SyncNotify();
                sn.ChangedItemNotice();
            }


            // Collected per-item errors are passed to ShowErrorItemList after PCFolderRootSync has
            // been released.
            this.ShowErrorItemList(errorItemList, ResultCode.ProcServiceBusy);

            // ProcSuccess is returned once the source folder was found, even if every item was
            // skipped; per-item results reach the user only through the error list.
            return ResultCode.ProcSuccess;
        }   // restoreItems

        #endregion
    }
}
