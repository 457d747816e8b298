/*
 * Runs a background download of dictation files from a device's folders into PC folders, with
 * progress display, cancel/abort handling and follow-up steps. ThreadFunc drives the sequence:
 * GetDownloadDicataionItem (or SelectDictation for automatic downloads) builds one list of device
 * items per source folder, RemoveNoNeedFileFromList filters each list, and
 * DownloadDictationItemArray copies the items through DownloadDictationItemArrayHelper, which
 * chooses a direct copy or a temp-file-then-FileCopyAutoConvert path. Downloaded items, source
 * files to delete, failures and auto-send targets collect in instance lists that are cleared at
 * the start of each run and read by the later steps. After copying, the thread may delete
 * originals, runs folder auto-send, tells the device the download ended, moves items onward and
 * reports a result code. Progress lives in shared fields written with Interlocked by the copy
 * callbacks and pushed to the display by UpdateProgressNotify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using DSS.CFAWrapperLib;
using DSS.CommonConstantLib;
using DSS.CommonGUILib;
using DSS.DataOperationLib;
using DSS.DeviceInformationLib;
using DSS.DeviceOperation;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib;
using DSS.FileOperationLib.CommandParams;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;
using DSS.GUIResourceLib;
using DSS.ImageConvertLib;
using DSS.PlayerLib;
using DSS.WorkflowLib;
using Minoza.FilenameRestriction;
using Minoza.JobnumInfo;
using Minoza.MultiLanguageDictionary;
using OptionManagement;

namespace DSS.FileOperationLib.CommandProc {
    /// <summary>非同期ダウンロードコマンド</summary>
    internal sealed class DownloadDictationCommand : CommandBase {
        /// <summary>クラス名</summary>
        private const string className = "DownloadDictationCommand";

        /// <summary>キャンセル/中止以外</summary>
        private const uint NOTHING_DONE = 0x00;
        /// <summary>abort()が呼ばれた</summary>
        private const uint ABORT_DONE = 0x01;
        /// <summary>cancel()が呼ばれた</summary>
        private const uint CANCEL_DONE = 0x02;

        /// <summary>progressBarの上限</summary>
        private long progresMax;
        /// <summary>progressBarの進捗状況</summary>
        private long progresCurrent;

        /// <summary>
        /// Destination folder name shown with the progress; during the original-deletion phase the
        /// same field is reused to show the name of the file being deleted.
        /// </summary>
        private string toFolder = string.Empty;
        private string fileName = string.Empty;
        /// <summary>
        /// Bytes still to copy for the current file, updated by the copy callbacks; -1 is the value
        /// passed before any copy has started.
        /// </summary>
        private long remainSize = -1;

        /// <summary>エラーリスト</summary>
        private List<ERROR_WORKITEM> errorItems = new List<ERROR_WORKITEM>();
        /// <summary>全ダウンロードアイテムの編集後アイテム</summary>
        private List<DictationLib.WorkItemProperties> targetItemArray = new List<DictationLib.WorkItemProperties>();
        /// <summary>削除対象アイテム</summary>
        private List<DictationLib.WorkItemProperties> deleteItemList = new List<DictationLib.WorkItemProperties>();
        /// <summary>自動送信位置</summary>
        private List<AutoSendParam> _autoSendList = new List<AutoSendParam>();

        /// <summary>コンストラクタ</summary>
        /// <param name="started">処理開始時刻</param>
        internal DownloadDictationCommand(DateTime started)
            : base(AsyncCommand.DownloadFromDevice, started, new TimeSpan(0, 0, 0, 1, 0))
        {
            // This overload fixes the command type to DownloadFromDevice, so
            // GetDownloadDicataionItem takes the manual path unless an explicit list is supplied.
            Logging.Debug(className, "Constructor", Logging.Args(started));
        }

        /// <summary>コンストラクタ</summary>
        /// <param name="started">処理開始時刻</param>
        /// <param name="command">コマンド種別</param>
        internal DownloadDictationCommand(DateTime started, AsyncCommand command)
            : base(command, started, new TimeSpan(0, 0, 0, 1, 0))
        {
            // Lets the caller pick the command type; passing AutoDownloadFromDevice makes
            // GetDownloadDicataionItem gather items through SelectDictation instead of the manual
            // per-folder scan.
            Logging.Debug(className, "Constructor", Logging.Args(started, command));
        }
        /// <summary>処理の進み具合の通知（common.ProgressBarをリセットします）</summary>
        public sealed override void UpdateProgressNotify() {
            // Both fields are read with Interlocked because copy callbacks and the delete loop
            // update them. During copying progresCurrent holds a percentage against a max of 100;
            // during deletion it counts deleted items against the list size.
            long tmpProgress = 0;

            //共有リソースの取得
            long tmpMax = Interlocked.Read(ref this.progresMax);
            long tmpCurrent = Interlocked.Read(ref this.progresCurrent);

            //進行％の算出
            if (0 < tmpMax) {
                // Guarding on a positive max keeps the result at 0 before a max is set. Example:
                // max 4 and current 1 in the delete phase give 1 / 4 * 100 = 25; max 100 and
                // current 37 during a copy give 37.
                tmpProgress = (long)((double)tmpCurrent / (double)tmpMax * 100);
            }

            //進み具合を通知
            this.SetProgress((int)tmpProgress, toFolder, fileName, remainSize);
        }

        /// <summary>
        /// UpdateProgressNotifyを再度実行します
        /// </summary>
        private void ReUpdateProgressNotify(string _toFolder, string _fileName, long _remainSize, long _progresCurrent)
        {
            // Called once per item before its copy starts: it records the destination name, file
            // name and size for the display and resets the progress to 0, then pushes that to
            // SetProgress so the bar starts fresh for each file.
            this.toFolder = _toFolder;
            this.fileName = _fileName;
            this.remainSize = _remainSize;
            this.progresCurrent = _progresCurrent;

            // The short sleep that follows gives the file-copy thread a chance to run, as the
            // existing comment says; removing it changes only timing, not results.
            this.UpdateProgressNotify();

            //ファイルコピーのスレッドが動けるように少しWaitをかけます
            Thread.Sleep(50);
        }

        /// <summary>
        /// 停止終了フラグの取得
        /// </summary>
        /// <param name="endflg">中止・キャンセルフラグ</param>
        /// <returns>中止・キャンセルフラグ</returns>
        private uint GetEndFlg(ref uint endflg)
        {
            // Builds the stop flag cumulatively: an abort ORs in ABORT_DONE, keeping whatever bits
            // endflg already held.
            if (this.IsAborted())
            {
                //停止
                endflg = endflg | ABORT_DONE;
            }
            // A cancel replaces the whole value with CANCEL_DONE, so when both abort and cancel
            // are set the result is CANCEL_DONE alone. ThreadFunc relies on this: the final steps
            // are skipped only when the ABORT_DONE bit survives, so a cancel still runs auto-send
            // and the completion notice.
            if (this.IsCanceled())
            {
                //キャンセル
                endflg = CANCEL_DONE;
            }
            // Returns the same value written into endflg, so callers can test the return directly
            // and keep the flag for later checks.
            return endflg;
        }

        /// <summary>別スレッドにより実行される処理</summary>
        /// <param name="param">パラメータ</param>
        public sealed override void ThreadFunc(object param) {
            // Names the worker thread only if it has no name yet, since a thread's name can be set
            // just once.
            if (Thread.CurrentThread.Name == null) {
                Thread.CurrentThread.Name = className;
            }

            Logging.Info(className, "ThreadFunc", Logging.Args(param));

            // The parameter must be a DownloadDictationParam with both folder lists present;
            // otherwise the progress is closed and AfterProcess runs without any completion
            // notification being sent.
            DownloadDictationParam downloadParam = param as DownloadDictationParam;
            uint endFlg = 0;
            if (downloadParam == null || downloadParam.SourceFolderList == null || downloadParam.DestFolderList == null) {
                Logging.Warn(className, "ThreadFunc", ((ResultCode)ResultCode.FILE_OPE_INTERNAL_ERROR).ToString());
                this.EndProgress();
                this.AfterProcess(this);
                return;
            }

            // All per-run collections are emptied before STEP1 because SelectDictation, called
            // during STEP1, already adds entries to deleteItemList; clearing later would drop
            // them.
            this.errorItems.Clear();
            _autoSendList.Clear();

            this.targetItemArray.Clear();
            this.deleteItemList.Clear();

            // Set when the deletion confirmation ends the progress display early, so STEP4 does
            // not end it a second time.
            bool doneProgress = false;
            try {
                //最初にキャンセルボタン有効（Process.Beginnningで実行済みかも知れないが...）
                this.SetProgress(0, string.Empty, string.Empty, -1);
                // Marquee style shows indefinite activity while items are being gathered; it
                // switches to Blocks once there is a known amount of work.
                if (this.showProgress != null) {
                    this.showProgress.Style = ProgressBarStyle.Marquee;
                }


                Logging.Debug(className, "ThreadFunc", "----- STEP1 ----- (ダウンロード対象を取得)");
                ArrayList dictationInFolderList = new ArrayList();
                // dictationInFolderList receives one List<DictationReference> per source folder,
                // in SourceFolderList order, so index i below lines up with SourceFolderList[i]
                // and DestFolderList[i].
                int dictationItems = this.GetDownloadDicataionItem(downloadParam, ref dictationInFolderList);
                // With zero items STEP2 and STEP3 are skipped, but control still reaches the
                // auto-send and completion steps after the try block.
                if (dictationItems == 0) {
                    Logging.Debug(className, "ThreadFunc", "ダウンロードするアイテムがありません");
                    // ダウンロードするアイテムがなくても、フォルダーの自動送信があれば実施する。
                }
                else {
                    if (this.showProgress != null) {
                        this.showProgress.Style = ProgressBarStyle.Blocks;
                    }
                    // Copy progress is a percentage, so the max is fixed at 100 for the whole
                    // download phase.
                    Interlocked.Exchange(ref this.progresMax, 100);
                    Logging.Debug(className, "ThreadFunc", "----- STEP2 ----- (フォルダごとにファイルをダウンロード)");
                    // Folders are processed in order and the loop stops at the first abort or
                    // cancel, leaving later folders untouched.
                    for (int i = 0; i < downloadParam.SourceFolderList.Count; i++) {
                        if (this.GetEndFlg(ref endFlg) != NOTHING_DONE) {
                            Logging.Warn(className, "ThreadFunc", string.Format("ダウンロードを中止します(A) : {0}", endFlg));
                            break;
                        }
                        List<DictationReference> dictationInFolder = (List<DictationReference>)dictationInFolderList[i];

                        // Drops items whose header cannot be read or has an unknown format, and,
                        // when the device restricts downloads to completed files, items that are
                        // not complete and idle.
                        this.RemoveNoNeedFileFromList(ref dictationInFolder);
                        if (dictationInFolder == null) {
                            Logging.Debug(className, "ThreadFunc", string.Format("{0} 対象外のファイルを除いた結果、 ダウンロードアイテムは 0件(null) になりました", downloadParam.SourceFolderList[i].FolderType));
                        }
                        else {
                            Logging.Debug(className, "ThreadFunc", string.Format("{0} 対象外のファイルを除いた結果、 ダウンロードアイテムは {1}件 になりました", downloadParam.SourceFolderList[i].FolderType, dictationInFolder.Count));
                        }

                        if (0 < dictationInFolder.Count) {
                            // The returned flag replaces endFlg, so a stop inside one folder's
                            // copy loop ends the outer loop as well.
                            endFlg = this.DownloadDictationItemArray(downloadParam, i, dictationInFolder);
                            if (endFlg != NOTHING_DONE) {
                                Logging.Warn(className, "ThreadFunc", string.Format("ダウンロードを中止します(B) : {0}", endFlg));
                                break;
                            }
                        }
                    }

                    // Deleting originals happens only when nothing was stopped; an aborted or
                    // canceled run leaves every device file in place.
                    if (endFlg == 0) {
                        Logging.Debug(className, "ThreadFunc", "----- STEP3 ----- (オリジナルファイルを削除)");
                        // deleteItemList holds items that were copied, or found already present,
                        // and that qualify for removal from the device under the move, delete and
                        // locked-file settings.
                        if (downloadParam.OriginalDelete && 0 < this.deleteItemList.Count) {
                            Logging.Debug(className, "ThreadFunc", "オリジナルファイルを削除する必要があります");

                            DialogResult confirmResult = DialogResult.Yes;
                            // The confirmation is modal, so the progress window is closed first
                            // and doneProgress remembers that it has been ended.
                            if (downloadParam.OriginalDeleteConfirm) {
                                doneProgress = true;
                                this.EndProgress();
                                confirmResult = MessageBoxOfTopMost.ShowMessageBox(
                                    Glossary.GetString(1422),
                                    Glossary.GetString(1298),
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question
                                );
                            }
                            if (confirmResult == DialogResult.Yes) {
                                Logging.Debug(className, "ThreadFunc", "オリジナルファイルを削除します");

                                // Deletion gets its own progress window of the delete command
                                // type, with the max set to the number of files, so the bar
                                // advances one step per deleted file.
                                this.EndProgress();
                                this.showProgress = new ShowProgress(AsyncCommand.DeleteDictation);
                                Interlocked.Exchange(ref this.progresCurrent, 0);
                                Interlocked.Exchange(ref this.progresMax, this.deleteItemList.Count);
                                this.SetProgress(0, string.Empty, string.Empty, -1);
                                this.RestartProgress();

                                // Each file is deleted independently: a failure is logged and the
                                // loop moves on, and the counter is incremented either way so the
                                // bar still reaches its end.
                                foreach (DictationLib.WorkItemProperties workItem in this.deleteItemList) {
                                    if (this.IsAborted() || this.IsCanceled()) {
                                        Logging.Warn(className, "ThreadFunc", "削除処理を中止します");
                                        break;
                                    }
                                    // toFolder is reused here to show the file name being deleted.
                                    toFolder = workItem.FileName;
                                    this.UpdateProgressNotify();
                                    try {
                                        // Closes the file in every player first so an open handle
                                        // does not block the delete.
                                        Player.CloseDictationWithAllPlayer(workItem.FilePath);

                                        // In VPN mode the file lives on the remote client's device
                                        // and is handled through the client-side file API;
                                        // otherwise the local file system is used. In both cases a
                                        // read-only attribute is cleared before deleting.
                                        if (RemoteSession.IsVpnMode) {
                                            if ((DSS.CFAWrapperLib.ClientDeviceFile.GetAttributes(workItem.FilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                                                DSS.CFAWrapperLib.ClientDeviceFile.SetAttributes(workItem.FilePath, FileAttributes.Normal);
                                            }
                                            ClientDeviceFile.Delete(workItem.FilePath);
                                        }
                                        else {
                                            if ((File.GetAttributes(workItem.FilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                                                File.SetAttributes(workItem.FilePath, FileAttributes.Normal);
                                            }
                                            File.Delete(workItem.FilePath);
                                        }
                                        // After the file is gone the matching PC-side folder cache
                                        // entry is removed under the folder's work-item lock; the
                                        // ContainsKey check avoids deleting an entry that is not
                                        // cached.
                                        Folder folder = FileOperation.Instance.Processor.GetFolder(workItem.FolderPath);
                                        if (folder == null || folder.WorkItems == null) {
                                            continue;
                                        }

                                        lock (folder.workItemSync) {
                                            //キャッシュの存在チェック
                                            if (folder.WorkItems.ContainsKey(workItem.FilePath)) {
                                                folder.DeleteItem(workItem, Folder.EventType.Innner);
                                            }
                                        }
                                    }
                                    catch (Exception e) {
                                        Logging.Error(className, "ThreadFunc", "削除処理中に失敗", e);
                                    }

                                    Interlocked.Increment(ref this.progresCurrent);
                                }
                                this.EndProgress();
                            }
                        }
                        else {
                            Logging.Debug(className, "ThreadFunc", "オリジナルファイルを削除する必要はありません");
                        }
                    }

                    Logging.Debug(className, "ThreadFunc", "----- DL処理終了 -----");

                    // Logs a stop that happened during STEP3 or later; endFlg is updated here so
                    // the abort test below sees it.
                    if (GetEndFlg(ref endFlg) != NOTHING_DONE) {
                        Logging.Warn(className, "ThreadFunc", string.Format("処理を中止します : {0}", endFlg));
                    }
                }
            }
            catch (Exception ex) {
                Logging.Error(className, "ThreadFunc", string.Empty, ex);
            }

            // The tail runs unless the ABORT_DONE bit is set, so it runs for normal completion,
            // for a cancel, and when there was nothing to download.
            if ((endFlg & ABORT_DONE) == NOTHING_DONE) {  // ファイルアイテムが存在しない時でも以下の処理を実行する
                //自動送信
                Logging.Debug(className, "ThreadFunc", "----- STEP4 ----- (自動送信)");
                // _autoSendList is filled per destination folder in
                // DownloadDictationItemArrayHelper; it may be empty, and the call is made anyway.
                FileOperation.Instance.Processor.FolderAutoSend((object)this._autoSendList);
                if (!doneProgress) {
                    this.EndProgress();
                }

                //DL終了通知
                Logging.Debug(className, "ThreadFunc", "----- STEP5 ----- (ダウンロード終了通知)");
                // The device is told about the end only when at least one item was downloaded in
                // this run.
                if (this.targetItemArray.Count > 0) {
                    bool notifyEnd = false;
                    if (RemoteSession.IsVpnMode) {
                        // Only the first source folder is used to locate the device. In VPN mode
                        // the full path is passed and matched against volume names by substring;
                        // otherwise the first two characters, for example "E:" from "E:\DSS_FLDA",
                        // are matched exactly.
                        notifyEnd = this.DownloadEndToDevice(downloadParam.SourceFolderList[0].TargetPath.PathIs);
                    }
                    else {
                        notifyEnd = this.DownloadEndToDevice(downloadParam.SourceFolderList[0].TargetPath.PathIs.Substring(0, 2));
                    }
                    if (notifyEnd) {
                        this.UpdateDisplay(downloadParam);
                    }

                    //機器操作完了画面を表示する
                    ShowDownloadFinished frmFinished = new ShowDownloadFinished();
                    // The finished window gets the drive of the first source folder.
                    frmFinished.DeviceDrive = Path2.GetDrivePath(downloadParam.SourceFolderList[0].TargetPath.PathIs);
                    frmFinished.Show();
                }

                //ダウンロード後、DL不要データをFinishedへ移動
                Logging.Debug(className, "ThreadFunc", "----- STEP6 ----- (Finishedフォルダへ移動)");
                // Invalid entries are removed from targetItemArray before the status-based move,
                // so only usable items are handed on.
                FileOperationUtilities.RemoveInvalidItem(ref this.targetItemArray);
                if (0 < this.targetItemArray.Count) {
                    FileOperation.Instance.Processor.MoveDictationArrayOnStatusChanged2(this.targetItemArray, true);
                }

                //変更通知
                Logging.Debug(className, "ThreadFunc", "----- STEP7 ----- (変更通知)");
                // Sent whether or not anything was downloaded, so listeners refresh their views
                // after every non-aborted run.
                FileOperation.Instance.Processor.NotifyAllWorkItems();

                // With errors, AfterProcess runs before the error notification and the method
                // returns, so AfterProcess is not run a second time at the end.
                if (this.errorItems != null && 0 < this.errorItems.Count) {
                    Logging.Debug(className, "ThreadFunc", "----- AfterProcess(A) -----");
                    this.AfterProcess(this);
                    FileOperation.Instance.Processor.NotifyAsyncCommandCompleted(this.CommandType, ResultCode.FILE_OPE_DOWNLOAD_DICTATION_ERROR, this.errorItems);
                    return;
                }
                // Success is reported with the (empty) error list; AfterProcess for this branch
                // follows below.
                FileOperation.Instance.Processor.NotifyAsyncCommandCompleted(this.CommandType, ResultCode.SUCCESS, this.errorItems);
            }

            Logging.Debug(className, "ThreadFunc", "----- AfterProcess(B) -----");
            // Reached after a success notification, and also when the run was aborted, in which
            // case no completion notification is sent at all.
            this.AfterProcess(this);

            Logging.Debug(className, "ThreadFunc", "----- 終了 -----");
        }

        /// <summary>
        /// ダウンロードしたファイルをデバイスに返して表示の更新無し。 ファイル作成し参照したとき表示が更新される。
        /// </summary>
        /// <param name="downloadParam">DL情報</param>
        private void UpdateDisplay(DownloadDictationParam downloadParam) {
            // Any failure here is swallowed: the read only exists to make the device refresh its
            // display, and the download result does not depend on it.
            try {
                // Stops at the first file that can be opened: four bytes are read from it and the
                // method returns. A folder with no files moves the search on to the next source
                // folder.
                foreach (FolderReference folderRef in downloadParam.SourceFolderList) {
                    if (RemoteSession.IsVpnMode) {
                        string[] filelist = ClientDeviceDirectory.GetFiles(folderRef.TargetPath.PathIs);

                        // In VPN mode a file that fails to open is skipped and the next one is
                        // tried.
                        foreach (string path in filelist) {
                            IntPtr handle;
                            if (ClientDeviceFile.OpenFile(path, out handle, FileAcess_VPN.Read)) {
                                byte[] buff = new byte[24];
                                UInt32 readsize;

                                ClientDeviceFile.ReadFile(handle, ref buff, 4, out readsize);

                                ClientDeviceFile.CloseFile(handle);
                                return;
                            }
                        }
                    } else {
                        // The share mode ReadWrite lets the file be opened even when another
                        // handle already has it open for writing.
                        string[] filelist = Directory.GetFiles(folderRef.TargetPath.PathIs);
                        foreach (string path in filelist) {
                            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                            if (fs != null) {
                                byte[] buff = new byte[24];

                                fs.Read(buff, 0, 4);

                                fs.Close();
                                fs.Dispose();

                                return;
                            }
                        }
                    }

                }
            }
            catch {
                //何もしない
            }
        }

        /// <summary>
        /// ダウンロード対象となるディクテーションファイルを取得します。
        /// </summary>
        /// <param name="downloadParam">DL情報</param>
        /// <param name="dictationInFolderList">リファレンスリスト</param>
        /// <returns>ダウンロード対象となるファイルの総数</returns>
        private int GetDownloadDicataionItem(DownloadDictationParam downloadParam, ref ArrayList dictationInFolderList) {
            // Returns the total number of items across all folders and fills dictationInFolderList
            // with one list per source folder; a cancel during preparation forces the total to 0
            // so ThreadFunc does not index into a partial list.
            int dictationItems = 0;

            // An explicit DictationList from the caller takes priority over scanning the device.
            if (downloadParam.DictationList == null) {
                // Automatic downloads use SelectDictation, which also filters out files already
                // present and may ask the user which items to take.
                if (this.CommandType == AsyncCommand.AutoDownloadFromDevice) {
                    Logging.Debug(className, "GetDownloadDicataionItem", "----- 自動ダウンロードの対象アイテムを取得します -----");

                    dictationItems = this.SelectDictation(downloadParam, out dictationInFolderList);

                    Logging.Debug(className, "GetDownloadDicataionItem", string.Format("自動ダウンロードの対象アイテムを取得しました({0}件)。", dictationItems));
                }
                else {
                    Logging.Debug(className, "GetDownloadDicataionItem", "----- 通常ダウンロードの対象アイテムを取得します -----");
                    // Manual path: each source folder is paired by index with DestFolderList, or
                    // with SpecificFolder when one is given, and is scanned only if that
                    // destination is enabled.
                    for (int i = 0; i < downloadParam.SourceFolderList.Count; ++i) {
                        Logging.Debug(className, "GetDownloadDicataionItem", "----- 出力先フォルダのEnabledを確認 -----");
                        bool enableDestFolder = false;
                        bool enableSpecificFolder = false;

                        // With no SpecificFolder, a missing DestFolderList entry for index i
                        // counts as disabled, so a source folder without a matching destination
                        // yields no items.
                        if (downloadParam.SpecificFolder == null) {
                            Logging.Debug(className, "GetDownloadDicataionItem", "通常の出力先が有効か判定します");
                            if (i < downloadParam.DestFolderList.Count && downloadParam.DestFolderList[i].Enabled != null
                                && downloadParam.DestFolderList[i].Enabled.Enabled == true) {
                                enableDestFolder = true;
                            }
                            Logging.Debug(className, "GetDownloadDicataionItem", string.Format("通常のDL先( {0} ) は {1}", 
                                (i < downloadParam.DestFolderList.Count) ? (object)downloadParam.DestFolderList[i].FolderType : "-", enableDestFolder));
                        }
                        else {
                            Logging.Debug(className, "GetDownloadDicataionItem", "AdvancedDownloadの指定先が有効か判定します");
                            if (downloadParam.SpecificFolder.Enabled != null 
                                && downloadParam.SpecificFolder.Enabled.Enabled == true) {
                                enableSpecificFolder = true;
                            }
                            Logging.Debug(className, "GetDownloadDicataionItem", string.Format("AdvancedDownloadの指定先( {0} ) は {1} です",
                                downloadParam.SpecificFolder.FolderType, enableSpecificFolder));
                        }

                        Logging.Debug(className, "GetDownloadDicataionItem", "----- ダウンロード対象のアイテムを取得します -----");

                        List<DictationReference> dictationList = null;
                        // A null result from the device scan is replaced by an empty list, so
                        // every enabled folder contributes a list and a count.
                        if (enableSpecificFolder || enableDestFolder) {
                            FileOperationProcessor.GetDeviceFolderItemsList(downloadParam.SourceFolderList[i], out dictationList, false);
                            if (dictationList == null) {
                                dictationList = new List<DictationReference>();
                            }
                            dictationInFolderList.Add(dictationList);
                            dictationItems += dictationList.Count;
                            Logging.Debug(className, "GetDownloadDicataionItem", string.Format("デバイスフォルダ( {0} ) から {1}件 のDictationを取得しました", downloadParam.SourceFolderList[i].FolderType, dictationList.Count));
                        }
                        else {
                            // 無効なので、ダミーのDictationRefarenceをアイテムとして作成しておく。
                            dictationInFolderList.Add(new List<DictationReference>());
                            // Disabled folders still add an empty list so the indexes of later
                            // folders stay aligned with SourceFolderList.
                            Logging.Debug(className, "GetDownloadDicataionItem", string.Format("デバイスフォルダ( {0} ) からは ダウンロードアイテムを取得しません", downloadParam.SourceFolderList[i].FolderType));
                        }

                        // IsPrepareCancel also resets the displayed progress to 0, which keeps the
                        // window active during a long scan.
                        if (this.IsPrepareCancel()) {
                            Logging.Warn(className, "GetDownloadDicataionItem", "ダウンロード準備処理がキャンセルされました。");
                            break;
                        }
                    }
                }
            }
            else {
                // The supplied list is stored as the only entry, at index 0, which pairs it with
                // the first source and destination folder.
                dictationInFolderList.Add(downloadParam.DictationList);
                dictationItems = downloadParam.DictationList.Count;
                Logging.Debug(className, "GetDownloadDicataionItem", string.Format("downloadParam.DictationList({0}件)をダウンロードアイテムとします。", dictationItems));
            }

            // Checked again after either branch, so a cancel that happened during SelectDictation
            // or the manual scan yields 0 items.
            if (this.IsPrepareCancel()) {
                dictationItems = 0;
                Logging.Debug(className, "GetDownloadDicataionItem", "ダウンロード準備処理がキャンセルされました。ダウンロードアイテムを0件とします。");
            }

            return dictationItems;
        }

        /// <summary>
        /// ファイルコピーのそのものの実装。
        /// </summary>
        /// <returns>中止・キャンセルフラグ</returns>
        private uint DownloadDictationItemArray(
            DownloadDictationParam downloadParam,
            int folderIndex,
            List<DictationLib.DictationReference> dictationList
        ) {
            //現在のフォルダの保持変数
            FolderReference currentFolderRef = null;
            // currentFolder and currentBackupFolder hold the folders whose watching is suspended;
            // they carry over between items so the previous folder's watch can be resumed when the
            // destination changes.
            Folder currentFolder = null;
            FolderReference currentBackupFolderRef = null;
            Folder currentBackupFolder = null;
            uint endFlg = NOTHING_DONE;

            // Creates the temporary download folder used by DownloadDictationItemWithConvert; a
            // failure is only logged and each item is still attempted.
            string downloadToTempPath = Path2.Combine(Path.GetTempPath(), @"Minoza\Download");
            try {

                Directory.CreateDirectory(downloadToTempPath);

            }
            catch (Exception e) {
                Logging.Error(className, "DownloadDictationItemArray", string.Empty, e);
            }

            // The backup folder reference is looked up once; it is used only for destinations
            // whose AutoBackup setting is enabled.
            FileOperation.Instance.GetFolder(out currentBackupFolderRef, DSS.FolderLib.FolderType.Backup);

            // Stops before the next item once an abort or cancel is seen; the returned flag tells
            // ThreadFunc to stop too.
            foreach (DictationReference _dictationCache in dictationList) {
                if (this.GetEndFlg(ref endFlg) != NOTHING_DONE) {
                    break;
                }
                // Each item is handled as a new DictationReference built from the listed one, and
                // the job data editor and the copy helper receive that new object.
                DictationReference dictationCache = new DictationReference(_dictationCache);
                // With JobDataEdit on, the lightweight job-data dialog is shown for the item
                // before its destination is resolved, so edited values such as the author ID can
                // affect the destination choice.
                if (downloadParam.JobDataEdit == true) {
                    DictationLib.WorkItemProperties edtItem = dictationCache as DictationLib.WorkItemProperties;
                    this.JobDataEdit(edtItem, EditJobDataCommonDialog.StyleType.LIGHT_WEIGHT, Path2.GetDrivePath(edtItem.FilePath), string.Empty, false);
                }

                // The lock is re-entrant, so GetDestFolder taking PCFolderRootSync again on this
                // thread does not block. Holding it across the copy keeps other users of the PC
                // folder tree waiting until the item is done.
                lock (FileOperation.Instance.Processor.PCFolderRootSync) {
                    Folder destFolder = null;
                    // The destination is chosen per item because author rules can send different
                    // authors' files to different folders.
                    this.GetDestFolder(downloadParam, folderIndex, dictationCache.AuthorID, out destFolder, out currentFolderRef);
                    // Switching destination resumes watching on the previous folder and backup
                    // folder before suspending the new ones, so at most one destination and one
                    // backup folder are suspended at a time.
                    if (destFolder != null) {
                        if (currentFolder != null) {
                            currentFolder.ResumeWatch();
                        }
                        if (currentBackupFolder  != null) {
                            currentBackupFolder.ResumeWatch();
                        }
                        currentFolder = destFolder;

                        currentFolder.SuspendWatch();

                        currentBackupFolder = null;

                        // A backup folder is suspended only when a backup folder exists and the
                        // destination's AutoBackup is enabled; otherwise currentBackupFolder stays
                        // null, which also tells the helper to skip backup.
                        if (currentBackupFolderRef != null &&
                            currentFolderRef.AutoBackup != null &&
                            currentFolderRef.AutoBackup.Enabled) {

                            currentBackupFolder = FileOperation.Instance.Processor.GetFolderFromPath(currentBackupFolderRef.IDString);
                            currentBackupFolder.SuspendWatch();
                        }
                    }

                    // An item with no usable destination is skipped and logged; no error entry is
                    // recorded for it.
                    if (currentFolder == null || currentFolder.WorkItems == null) {
                        Logging.Error(className, "ThreadFunc", "Get dest folder:");
                        continue;
                    }
                    // An inaccessible destination skips the item after resuming the watches
                    // suspended above.
                    if (this.CheckFolderAccess(currentFolder.TargetPath) == false) {
                        currentFolder.ResumeWatch();
                        if (currentBackupFolder != null) {
                            currentBackupFolder.ResumeWatch();
                        }
                        continue;
                    }

                    if (dictationCache != null) {
                        this.DownloadDictationItemArrayHelper(currentFolderRef, currentFolder, currentBackupFolderRef, currentBackupFolder, downloadParam, dictationCache);
                    }

                    // Watching is resumed after every item, so folders are only suspended while
                    // one item is being written.
                    if (currentFolder != null) {
                        currentFolder.ResumeWatch();
                    }
                    if (currentBackupFolder != null) {
                        currentBackupFolder.ResumeWatch();
                    }
                }
            }
            return endFlg;
        }

        /// <summary>
        /// 名前が重なる時は、ダイアログを表示し、ユーザーに選択させる。
        /// </summary>
        private bool IsProcess(ref string destPath, out bool sameFile, DictationLib.WorkItemProperties workItem, DownloadDictationParam downloadParam, FileCopyAutoConvert autoCopy)
        {
            // Returns true to go ahead with the copy. When the destination already holds the same
            // file, sameFile is set and the result is illegalFile, so a same file flagged as
            // illegal is still downloaded while a valid one is skipped.
            sameFile = false;
            bool illegalFile = false;
            if (this.IsSameFile(workItem, destPath, out illegalFile))
            {
                sameFile = true;

                return illegalFile;
            }

            // The password check runs before the output path is read again, since it can change
            // the path that FileCopyAutoConvert reports.
            autoCopy.CheckEncryptPassword();

            destPath = autoCopy.OutputPath;

            // A name clash is resolved by AutoRename when the download settings ask for it;
            // otherwise the user chooses rename, overwrite or neither.
            if (File.Exists(destPath))
            {
                if (downloadParam.AutoRename == true)
                {
                    autoCopy.AutoRename = true;
                }
                else
                {
                    //名前が重なる場合はここに進む。
                    PromptFileRenameOverwite dialog = new PromptFileRenameOverwite(Path.GetFileName(destPath));
                    // The progress window is closed while the modal prompt is up and restarted
                    // afterwards.
                    this.EndProgress();
                    ProgressWindow.ShowForm(dialog);
                    this.RestartProgress();
                    if (dialog.SelectedAction == PromptFileRenameOverwite.SelectAction.RENAME)
                    {
                        autoCopy.AutoRename = true;
                    }
                    else if (dialog.SelectedAction == PromptFileRenameOverwite.SelectAction.OVERWRITE)
                    {
                        autoCopy.AutoRename = false;
                    }
                    else
                    {
                        // Any choice other than rename or overwrite skips this item; sameFile is
                        // false here, so the helper neither copies nor queues the source for
                        // deletion.
                        return false;
                    }
                }

                // Re-read because turning AutoRename on changes the output path to a new, unused
                // name.
                destPath = autoCopy.OutputPath;
            }

            return true;
        }

        /// <summary>
        /// Downloads one item and records the outcome: success adds the new PC item to
        /// targetItemArray, registers it in the destination cache, runs optional backup and
        /// conversion, queues auto-send and possibly source deletion; failures other than cancel go
        /// to errorItems. A skipped item leaves ret at SUCCESS with nothing recorded.
        /// </summary>
        private ResultCode DownloadDictationItemArrayHelper(
            FolderReference destFolderRef, 
            Folder destFolder, 
            FolderReference backupFolderRef, 
            Folder backupFolder, 
            DownloadDictationParam downloadParam,
            DictationReference dictation)
        {
            WorkItemProperties workItem = dictation as WorkItemProperties;

            // Resets the display to this file: destination name, file name, full size remaining
            // and 0 percent.
            this.ReUpdateProgressNotify(destFolderRef.TargetName.NameIs, workItem.FileName, workItem.FileSize, 0);

            // FileCopyAutoConvert computes the output path from the destination's settings and the
            // rename format; AutoRename starts false so the first path reflects the plain name.
            FileCopyAutoConvert autoCopy = new FileCopyAutoConvert(destFolderRef, workItem);
            autoCopy.displayEncryptDialog += new FileCopyAutoConvert.DisplayEnprypDialogEventHandler(FileCopyAutoConvert_DisplayEncryptDialog);
            autoCopy.RenameFormat = downloadParam.RenameFormat;
			autoCopy.RenameFormatSeparator = downloadParam.RenameFormatSeparator;
            autoCopy.AutoRename = false;
            
            string destPath = autoCopy.OutputPath;

            ResultCode ret = ResultCode.SUCCESS;
            WorkItemProperties overwriteItem = null;

            bool sameFile = false;
            if(this.IsProcess(ref destPath, out sameFile, workItem, downloadParam, autoCopy))
            {
                string strEncryptPassword = autoCopy.EncryptPassword;

                WorkItemProperties tempItem = null;
                // The direct copy is used only when no encryption password is set and no
                // conversion format is configured; otherwise the file goes through a temp copy and
                // FileCopyAutoConvert.
                if (autoCopy.EncryptPassword == null
                    && autoCopy.ConvertFormat == OptionManagement.AudioFormat.NONE)
                {
            
                    //ワークフロー設定無し　あるいは、暗号化しない　かつ　変換無し
                    ret = this.DownloadDictationItemWithoutConvert(destFolderRef, destFolder, destPath, backupFolderRef, backupFolder, autoCopy, workItem, out tempItem, out overwriteItem);
                }
                else
                {
                
                    //ワークフロー設定有り　あるいは、暗号化の指定有り　または　変換有り
                    ret = this.DownloadDictationItemWithConvert(downloadParam, destFolderRef, destFolder, destPath, backupFolderRef, backupFolder, autoCopy, workItem, out tempItem, out overwriteItem, strEncryptPassword);
                }

                if (ret == ResultCode.SUCCESS)
                {

                    this.targetItemArray.Add(tempItem);

                    // Job data edited before the copy is written onto the downloaded item, and the
                    // item may be renamed according to the custom rename format.
                    if (downloadParam.JobDataEdit == true) {
                        this.CopyJobData(tempItem, workItem, EditJobDataCommonDialog.StyleType.LIGHT_WEIGHT, Path2.GetDrivePath(workItem.FilePath));
                        this.CustomRenameItem(ref tempItem, workItem, downloadParam.AutoRename, downloadParam.RenameFormat,downloadParam.RenameFormatSeparator);
                    }

                    // A non-null backupFolder means backup was enabled for this destination in
                    // DownloadDictationItemArray.
                    if (backupFolder != null) {
                        this.BackupItem(destFolder, tempItem, null, false, null, new FileCopyAutoConvert.ProgressCallback(this.FileCopyProgress));
                    }

                    // The overwritten item's cache entry is removed before the new one is added,
                    // since the new item is registered under its new name and would otherwise
                    // leave a stale entry.
                    lock (destFolder.workItemSync) {
                        if (overwriteItem != null) {
                            //変換後の名前で新規登録されるので、削除する必要があるのは新規登録されるアイテム。
                            destFolder.DeleteItem(overwriteItem, Folder.EventType.Innner);
                        }
                        destFolder.AddItem(tempItem, Folder.EventType.Innner);
                    }

                    // Auto-conversion and auto-send registration are skipped once a stop has been
                    // requested.
                    if (!this.IsAborted() && !this.IsCanceled())
                    {
                        WorkItemProperties autoSendItem = tempItem;
                        // Conversion runs only when enabled with a real target format; if it
                        // yields no item the unconverted one is sent instead.
                        if (destFolderRef.AutoConversion != null
                            && destFolderRef.AutoConversion.Enabled
                            && destFolderRef.AutoConversion.Format != AudioFormat.NONE
                            )
                        {
                            WorkItemProperties autoConvertSuccessItem;
                            this.ConvertItem(out autoConvertSuccessItem, destFolder, tempItem, strEncryptPassword, downloadParam.AutoRename, destFolderRef.AutoConversion.OriginalDeletion, new FileCopyAutoConvert.ProgressCallback(this.FileCopyProgress));
                            autoSendItem = autoConvertSuccessItem ?? tempItem;
                        }
                        bool exist = false;
                        // Items are grouped per destination path: the file joins an existing
                        // AutoSendParam for that folder or starts a new one, so each folder gets
                        // one auto-send entry.
                        foreach (AutoSendParam param in this._autoSendList) {
                            if (param.Folder.TargetPath.PathIs == destFolderRef.TargetPath.PathIs) {
                                param.FileList.Add(autoSendItem.FilePath);
                                exist = true;
                                break;
                            }
                        }
                        if (!exist) {
                            AutoSendParam param = new AutoSendParam();
                            param.Folder = destFolderRef;
                            param.FileList.Add(autoSendItem.FilePath);
                            _autoSendList.Add(param);
                        }
                    }

                    // The source is queued for deletion on a move or when OriginalDelete is set,
                    // except a locked file when DeleteLockedFile is false. Example: move, locked,
                    // DeleteLockedFile false gives no deletion; copy, unlocked, OriginalDelete
                    // true gives deletion.
                    bool deleteSourceFile = false;
                    if (downloadParam.Effect == CopyEffect.EFFECT_MOVE || downloadParam.OriginalDelete)
                    {
                        deleteSourceFile = true;
                    }

                    if (deleteSourceFile == true)
                    {
                        if (workItem.IsLocked == true && downloadParam.DeleteLockedFile == false)
                        {
                            deleteSourceFile = false;
                        }
                    }

                    // Only queued here; the actual deletion happens in ThreadFunc STEP3 after all
                    // folders are processed.
                    if (deleteSourceFile == true)
                    {
                        this.deleteItemList.Add(workItem);
                    }

                }
                else if (ret != ResultCode.FILE_OPE_FILE_OPERATION_CANCEL)
                {

                    // A user cancel is not an error; every other failure code is stored with its
                    // item for the final error notification.
                    if (this.errorItems == null)
                    {
                        this.errorItems = new List<ERROR_WORKITEM>();
                    }

                    ERROR_WORKITEM temp;
                    temp.code = ret;
                    temp.item = workItem;

                    this.errorItems.Add(temp);
                }

                // Logs the result code of the attempted download.
                Logging.FailedError(ret, className, "ThreadFunc", ((ResultCode)ret).ToString());
            }   // ↑のisprocessにかかった場合は、ダウンロード処理に進まず終了する。キャンセルもする。
            else if (sameFile == true)
            {
                // The file already exists at the destination, so nothing is copied, but the source
                // still follows the same move, delete and locked-file rules.
                bool deleteSourceFile = false;
                if (downloadParam.Effect == CopyEffect.EFFECT_MOVE || downloadParam.OriginalDelete)
                {
                    deleteSourceFile = true;
                }

                if (deleteSourceFile == true)
                {
                    if (workItem.IsLocked == true && downloadParam.DeleteLockedFile == false)
                    {
                        deleteSourceFile = false;
                    }
                }

                //存在するので処理はスキップする。
                if (deleteSourceFile == true)
                {
                    this.deleteItemList.Add(workItem);
                }
            }

            // SUCCESS is returned both for a downloaded item and for a skipped one.
            return ret;
        }

        /// <summary>
        /// Copies the device file straight to destPath, then builds the PC item's properties and
        /// saves its management data. An existing cached item at destPath has its file set deleted
        /// before the copy and is handed back as overwriteItem so the caller can drop its cache
        /// entry.
        /// </summary>
        private ResultCode DownloadDictationItemWithoutConvert(
            FolderReference destFolderRef, 
            Folder destFolder, 
            string destPath, 
            FolderReference backupFolderRef, 
            Folder backupFolder, 
            FileCopyAutoConvert autoCopy, 
            WorkItemProperties workItem,
            out WorkItemProperties newItem,
            out WorkItemProperties overwriteItem
        ) {
            // The device-side path is rebuilt from the item's folder path and file name and is
            // also recorded in the job history.
            string deviceFilePath = Path2.Combine(workItem.FolderPath, workItem.FileName);
            newItem = null;
            overwriteItem = null;
            ResultCode ret = ResultCode.FILE_OPE_FILE_OPERATION_UNKNOWN_ERROR;
            // Write permission to destPath is checked first; without it the method returns an
            // authority error before touching any file, and the authority object is disposed in
            // the finally block.
            FileAccessAuthority authorityDest = FileAccessAuthority.GetAuthority(destPath);
            if (authorityDest.IsAuthority == false) {
                return ResultCode.FILE_OPE_FILE_OPERATION_AUTHORITY_ERROR;
            }
            try {
                try {
                    //上書き想定アイテムの情報
                    overwriteItem = FileOperationProcessor.GetWorkItemPropertiesFromCache(destFolder, destPath);
                    if (overwriteItem != null) {
                        FileOperationUtilities.DeleteItemFileSet(overwriteItem);
                    }

                    // The copy callbacks update progress and return a stop signal when aborted or
                    // canceled.
                    if (RemoteSession.IsVpnMode)
                        ret = FileCopyWithProgress.Download_DeviceVPN(destPath, deviceFilePath, new ClientFileAccesserWrapper.PROGRESSNOTIFYFUNC(this.DownloadProgress_VPN));
                    else
                        ret = FileCopyWithProgress.Copy(destPath, deviceFilePath, new FileCopyWithProgress.CopyCallback(this.DownloadProgress));

                    if (ret == ResultCode.SUCCESS) {
                        // Properties are read from the newly written file.
                        FileOperationProcessor.MakeNewDictationProperty(new FileInfo(destPath), out newItem, false, true, false, DSSLicenseIDCheck.None);

                        // For formats other than MP3, WMA and WAV the created and completed dates
                        // are taken from the device item and override what was read from the file.
                        if (workItem.FileFormat != DssFileFormat.MP3 && workItem.FileFormat != DssFileFormat.WMA && workItem.FileFormat != DssFileFormat.WAV) {
                            newItem.CreatedDate = workItem.CreatedDate;
                            newItem.CompletedDate = workItem.CompletedDate;
                        }

                        // The downloaded item gets a new job number before it is copied into the
                        // voice folder and logged.
                        FileOperationUtilities.SetNewJobNumber(newItem, true, true);

                        FileOperation.Instance.Processor.CopyVoiceFolderItem(null, newItem, true);

                        FileOperation.Instance.Processor.OperationLog.ItemDownloaded(workItem, destFolder);
                        // A rename is logged only when the base names differ ignoring case:
                        // "DICT0001.DS2" to "dict0001.DS2" is not a rename, while "DICT0001" to
                        // "DICT0001_1" is.
                        if (Path.GetFileNameWithoutExtension(workItem.FileName).ToLower() != Path.GetFileNameWithoutExtension(newItem.FileName).ToLower()) {
                            FileOperation.Instance.Processor.OperationLog.ItemRenamed(workItem, newItem.FileName);
                        }

                        //【Ver3.00 00541】ダウンロードしたら、ジョブ履歴に「# (デバイス上のファイル名) からダウンロード」
                        EditJobHistory jobData = new EditJobHistory();
                        // A device-transfer history entry is appended, carrying the device file
                        // path as its additional value.
                        jobData.Category = EditJobHistory.HistoryKind.Setting;
                        jobData.Kind = EditJobHistory.JobKind.JobKind_DeviceTransfer;
                        jobData.EditDate = DateTime.Now;
                        jobData.Editor = new UserInfo(Environment.MachineName, Environment.UserName);
                        jobData.AdditionalValue = deviceFilePath;
                        if (newItem.EditHistory == null) {
                            newItem.EditHistory = new Queue<EditJobHistory>();
                        }
                        newItem.EditHistory.Enqueue(jobData);

                        // The updated properties, including the history, are saved with the XML
                        // locked; the finally block releases the lock even if saving throws.
                        DictationXMLLib.DictationXML editfile = new DictationXMLLib.DictationXML(destPath, newItem.ObjectKind);
                        editfile.Lock();
                        try {
                            editfile.SaveAll(newItem);
                        }
                        finally {
                            editfile.Unlock();
                        }
                    }
                }
                catch (Exception e) {
                    // Any exception during the copy or property work is logged and turned into the
                    // unknown-error code instead of propagating.
                    Logging.Error(className, "DownloadDictationItemWithoutConvert", string.Empty, e);
                    ret = ResultCode.FILE_OPE_FILE_OPERATION_UNKNOWN_ERROR;
                }
            }
            finally {
                authorityDest.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Downloads the device file into the temp folder, builds an item from it, and has a new
        /// FileCopyAutoConvert place it at the destination (encrypting when a password is set,
        /// under the name from destPath). The history and dates are then written into the resulting
        /// item's management XML; the temp copy is removed unless backup is on.
        /// </summary>
        private ResultCode DownloadDictationItemWithConvert(
            DownloadDictationParam downloadParam, 
            FolderReference destFolderRef, 
            Folder destFolder, 
            string destPath, 
            FolderReference backupFolderRef,
            Folder backupFolder, 
            FileCopyAutoConvert autoCopy, 
            WorkItemProperties workItem,
            out WorkItemProperties newItem,
            out WorkItemProperties overwriteItem, 
            string strEcryptPassword
        ) {
            newItem = null;
            overwriteItem = null;
            string deviceFilePath = Path2.Combine(workItem.FolderPath, workItem.FileName);
            string downloadToTempPath = Path2.Combine(Path.GetTempPath(), @"Minoza\Download");
            // The temp file keeps the device file's name, so a later download of a file with the
            // same name reuses the same temp path.
            string downloadPathTemp = Path2.Combine(downloadToTempPath, Path.GetFileName(deviceFilePath));
            ResultCode ret = ResultCode.FILE_OPE_FILE_OPERATION_UNKNOWN_ERROR;

            // Same callbacks as the direct copy, so progress and stop handling match.
            if (RemoteSession.IsVpnMode)
                ret = FileCopyWithProgress.Download_DeviceVPN(downloadPathTemp, deviceFilePath, new ClientFileAccesserWrapper.PROGRESSNOTIFYFUNC(this.DownloadProgress_VPN));
            else
                ret = FileCopyWithProgress.Copy(downloadPathTemp, deviceFilePath, new FileCopyWithProgress.CopyCallback(this.DownloadProgress));

            if (ret == ResultCode.SUCCESS) {
                WorkItemProperties item = null;
                List<string> ignoreFolder = new List<string>();
                // The source file's extension in upper case is passed as the ignore list when
                // building the temp item.
                ignoreFolder.Add(Path.GetExtension(workItem.FileName).ToUpper());
                FileOperationProcessor.MakeNewWorkItemPropertyFromOriginalFile(downloadPathTemp, destFolder.TargetType, ignoreFolder, false, out item);
                // A new converter wraps the temp item; the one passed in was built on the device
                // item and is replaced here.
                autoCopy = new FileCopyAutoConvert(destFolderRef, item);

                autoCopy.UpdateProgress = new FileCopyAutoConvert.ProgressCallback(this.FileCopyProgress);
                autoCopy.AutoRename = downloadParam.AutoRename;
                autoCopy.EncryptPassword = strEcryptPassword;
                // Format conversion is set to NONE here, so this step only moves, renames or
                // encrypts; configured conversion runs afterwards in the helper's auto-conversion
                // step.
                autoCopy.ConvertFormat = OptionManagement.AudioFormat.NONE;
                // The chosen output name, including any rename decided in IsProcess, is applied
                // through NewName.
                autoCopy.NewName = Path.GetFileName(destPath);

                // The flag tells Execute whether backup is active for this destination.
                ret = autoCopy.Execute(backupFolder != null, out newItem, out overwriteItem);
                if (ret == ResultCode.SUCCESS) {

                    FileOperation.Instance.Processor.OperationLog.ItemDownloaded(workItem, destFolder);
                    FileCopyAutoConvert.EncryptType _type;
                    string _user;
                    // Encryption is logged only when the new item is encrypted and the converter
                    // reports an encryption type; a manual type also logs the user who set it.
                    if (newItem.IsEncrypted && autoCopy.IsEncrypted(out _type, out _user)) {
                        WorkItemProperties tempCache = new WorkItemProperties(WorkItemKind.Dictation);
                        tempCache.FileName = autoCopy.EncryptedFileName;
                        FileOperation.Instance.Processor.OperationLog.ItemEncrypted(tempCache);
                        if (_type == FileCopyAutoConvert.EncryptType.Manual) {
                            FileOperation.Instance.Processor.OperationLog.ManualEncrypted(newItem.FileName, _user);
                        }
                    }
                    // The rename check compares base names ignoring case, as in the direct copy,
                    // but logs the rename under the converter's encrypted file name.
                    if (Path.GetFileNameWithoutExtension(workItem.FileName).ToLower() != Path.GetFileNameWithoutExtension(newItem.FileName).ToLower()) {
                        WorkItemProperties tempCache = new WorkItemProperties(WorkItemKind.Dictation);
                        tempCache.FileName = autoCopy.EncryptedFileName;
                        FileOperation.Instance.Processor.OperationLog.ItemRenamed(tempCache, newItem.FileName);
                    }

                    if (workItem.FileFormat != DssFileFormat.MP3 && workItem.FileFormat != DssFileFormat.WMA && workItem.FileFormat != DssFileFormat.WAV) {
                        newItem.CreatedDate = workItem.CreatedDate;
                        newItem.CompletedDate = workItem.CompletedDate;
                    }

                    //【Ver3.00 00541】ダウンロードしたら、ジョブ履歴に「# (デバイス上のファイル名) からダウンロード」
                    EditJobHistory jobData = new EditJobHistory();
                    jobData.Category = EditJobHistory.HistoryKind.Setting;
                    jobData.Kind = EditJobHistory.JobKind.JobKind_DeviceTransfer;
                    jobData.EditDate = DateTime.Now;
                    jobData.Editor = new UserInfo(Environment.MachineName, Environment.UserName);
                    jobData.AdditionalValue = deviceFilePath;
                    if (newItem.EditHistory == null) {
                        newItem.EditHistory = new Queue<EditJobHistory>();
                    }
                    newItem.EditHistory.Enqueue(jobData);

                    // With backup on, the temp item is kept and given the new item's job number;
                    // otherwise its files are deleted.
                    if (backupFolder != null) {
                        FileOperationUtilities.UpdateJobNumber(item, newItem.JobNumber, true, true);
                    }
                    else {
                        FileOperationUtilities.DeleteItemFileSet(item);
                    }
                    // The management XML is updated only if it loads, and the lock is released in
                    // the finally block.
                    DictationXMLLib.DictationXML xml = new DictationXMLLib.DictationXML(newItem.FilePath, newItem.ObjectKind);
                    xml.Lock();
                    try {
                        if (xml.LoadFromManageFile() == true) {
                            xml.CreatedDate = newItem.CreatedDate;
                            xml.CompletedDate = newItem.CompletedDate;
                            xml.EditHistory = newItem.EditHistory;
                            xml.ValidateDictationXML("DownloadDictationItemWithConvert");
                            xml.Save(newItem);
                        }
                    }
                    finally {
                        xml.Unlock();
                    }
                }
                else {
                    // A failed conversion removes the temp file set; a failed temp download leaves
                    // this block and returns its code.
                    FileOperationUtilities.DeleteItemFileSet(item);
                }
            }

            return ret;
        }

        /// <summary>
        /// 指定したドライブがダウンロードに対応したファイルだけ表示とする場合
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        private DownloadSetting GetDownloadSupportInfo(string strPath) {

            //今ダウンロードしようとしているアイテムが指定したドライブからならば　strPath = downloadParam.TargetPath.PathIs とするとき
            //ドライブ番号を算出（ドライブ文字配列番号）
            Device dev = FileOperation.Instance.Processor.GetDeviceFromDrive(Path2.GetDrivePath(strPath));

            // The device's storage section is locked for the duration of the reads and released at
            // the end of the using block.
            using (AutoCriticalSection acs = new AutoCriticalSection(dev, DeviceObjectKind.StorageDevice)) {
                // validが無効だった場合は、入れ替わっているし、本件処理対象外だと判断し、処理終了する。
                if (acs.IsEnable() == false) {
                    // An unavailable section means the device has changed, so no restriction is
                    // applied and ALL is returned.
                    return DownloadSetting.ALL;
                }

                //解放有効

                //ダウンロード設定 取得
                if (dev.storageDev.odiDev == null || dev.storageDev.odiDev.systemInfo == null || dev.storageDev.odiDev.systemInfo.system3Info == null) {
                    // Missing device information is also treated as no restriction.
                    return DownloadSetting.ALL;
                }

                DictationSetting setting = null;
                dev.storageDev.odiDev.systemInfo.system3Info.GetDictationSetting(ref setting);

                // A missing setting or the unsupported flag means every file may be downloaded;
                // otherwise the device's own setting is returned.
                if (setting == null || (int)setting.downloadFileSetting == (int)OdmsFlag.ODMS_NONSUPPORTED) {
                    return DownloadSetting.ALL;   // すべてのファイルをダウンロードできる
                }

                return setting.downloadFileSetting;

            }
        }

        /// <summary>
        /// Filters a list in place. The first item's path decides which device, and so which
        /// download setting, applies to the whole list. Items with no readable header or an unknown
        /// format are removed; when the device allows only completed files, items whose status is
        /// not complete or whose process state is not idle are removed as well.
        /// </summary>
        private void RemoveNoNeedFileFromList(ref List<DictationReference> dictationList)
        {
            if(dictationList == null || dictationList.Count == 0)
            {
                return;
            }

            //0を返す場合はそのまま終了
            //1を返す場合は、編集完了済み（虹リングなし）だけ表示し、残りは除去する。
            bool enableAutoDl = false;
            if (DownloadSetting.COMPLETED == this.GetDownloadSupportInfo(Path2.Combine(dictationList[0].FolderPath, dictationList[0].FileName)))
            {
                enableAutoDl = true;
            }

            List<DictationReference> removelist = new List<DictationReference>();
            if (removelist == null)
            {
                return;
            }

            bool isRemote = true;
            bool isRemoteVpn = isRemote && RemoteSession.IsVpnMode;
            foreach (DictationReference dictation in dictationList)
            {
                // Reading each header goes through the VPN client API in VPN mode, so filtering a
                // long list costs one header read per file.
                DssHeaderControl header = DssHeaderControl.GetHeaderControl(dictation.FilePath, isRemoteVpn);

                if(header == null || header.FileFormat == DssFileFormat.UNKWOWN)
                {
                    removelist.Add(dictation);
                }
                else if (enableAutoDl == true)
                {
                    if (header.StatusWord != DssStatusWord.COMPLETE || header.ProcessWord != DssProcessWord.IDLE)
                    {
                        removelist.Add(dictation);
                    }
                }
            }

            // Removal is done after the loop because the list cannot be changed while it is being
            // enumerated.
            if (removelist.Count != 0)
            {
                foreach (DictationReference dictation in removelist)
                {
                    dictationList.Remove(dictation);
                }
            }
        }

        /// <summary>
        /// 引数の情報から適切な出力先フォルダを取得する
        /// </summary>
        /// <param name="param">引数パラメータ</param>
        /// <param name="folderIndex">いままで使用しているインデックス</param>
        /// <param name="folder">変更後のフォルダ</param>
        /// <param name="folderRef">変更後のフォルダ参照</param>
        /// <returns>結果コード</returns>
        private ResultCode GetDestFolder(
            DownloadDictationParam param, 
            int folderIndex, 
            string authorId, 
            out Folder folder, 
            out FolderReference folderRef
        )
        {
            // Both outputs start null and are reset to null on failure, so a caller sees either
            // both set or neither.
            folder = null;
            folderRef = null;

            if (param == null)
            {
                Logging.Error(className, "GetDestFolder", ((ResultCode)ResultCode.FILE_OPE_PARAMETER_ERROR).ToString());
                return ResultCode.FILE_OPE_PARAMETER_ERROR;
            }

            if (folderIndex < 0)
            {
                Logging.Error(className, "GetDestFolder", ((ResultCode)ResultCode.FILE_OPE_INTERNAL_ERROR).ToString());
                return ResultCode.FILE_OPE_INTERNAL_ERROR;
            }

            // ある瞬間切り出せばいいだけのフォルダ情報の取得をとても速く記述できるので、読み込むフォルダ配列の前にロックする。
            lock (FileOperation.Instance.Processor.PCFolderRootSync)
            {
                // Priority: an explicit SpecificFolder first, then the first rule whose author
                // matches ignoring case (for example rule "abc" matches author "ABC"), then
                // DestFolderList at folderIndex.
                if (param.SpecificFolder != null)
                {
                    folderRef = param.SpecificFolder;
                    folder = FileOperation.Instance.Processor.GetFolderFromPath(folderRef.IDString);
                }
                else if (param.RuleList != null)
                {
                    foreach (CfgWfRule rule in param.RuleList)
                    {
                        if (rule.strAuthor != null 
                            && authorId != null 
                            && rule.strAuthor.ToUpper() == authorId.ToUpper())
                        {
                            // A matching rule whose folder cannot be resolved stops the rule
                            // search; the index-based fallback below then applies.
                            FileOperation.Instance.Processor.GetPCFolderReferenceFromSelectFolder(out folderRef, rule.strFolder);
                            if (folderRef == null)
                            {
                                break;
                            }

                            folder = FileOperation.Instance.Processor.GetFolderFromPath(folderRef.IDString);
                            break;
                        }
                    }
                }

                // The fallback is taken whenever no Folder was found so far, including when
                // SpecificFolder or a rule gave a reference whose folder could not be loaded; the
                // fallback then replaces that reference.
                if (folder == null && param.DestFolderList.Count > folderIndex)
                {
                    if (folder == null || folder.TargetPath.ToUpper() != param.DestFolderList[folderIndex].TargetPath.PathIs.ToUpper())
                    {
                        folderRef = param.DestFolderList[folderIndex];
                        folder = FileOperation.Instance.Processor.GetFolderFromPath(folderRef.IDString);
                    }
                }
            }

            // Success needs both the folder and its reference; an index beyond DestFolderList with
            // nothing found earlier ends here as the unknown-error code.
            if (folder != null && folderRef != null)
            {
                return ResultCode.SUCCESS;
            }
            else
            {
                folder = null;
                folderRef = null;
                return ResultCode.FILE_OPE_FILE_OPERATION_UNKNOWN_ERROR;
            }
        }

        private bool IsSameFile(WorkItemProperties workItem, string destPath, out bool illegalFile)
        {
            FolderReference destRef = null;
            // The destination folder is found from the path itself, and its reference is passed
            // along only when one is found, so the comparison also works for paths outside known
            // folders.
            Folder tempFolder = FileOperation.Instance.Processor.GetFolderAutoJudge(null, destPath);

            if (tempFolder != null)
            {
                FileOperation.Instance.Processor.GetPCFolderReference(out destRef, tempFolder, false);
            }

            // illegalFile comes back from the processor's comparison and is used by callers to
            // decide whether an identical file should still be downloaded.
            return FileOperation.Instance.Processor.IsSameFile(workItem.FilePath, destPath, destRef, out illegalFile);
        }

        /// <summary>
        /// 機器にダウンロード終了を通知します。
        /// </summary>
        /// <param name="drive">機器のドライブ名</param>
        /// <returns>成功した際はtrue、失敗した場合はfalse</returns>
        private bool DownloadEndToDevice(string drive)
        {
            // Returns true after signalling the first device whose volume matches; it returns
            // false if no device matches or an exception is thrown.
            Device[] deviceList = null;
            try
            {
                // Without a controller the device list is empty, so the loop does nothing and
                // false is returned.
                DeviceController controller = DeviceController.GetInstance();
                if (controller != null)
                {
                    controller.GetDeviceList(ref deviceList);
                }
                else
                {
                    deviceList = new Device[0];
                }

                for (int i = 0; i < deviceList.Length; ++i)
                {
                    // Each device's storage section is locked while its volumes are read; a device
                    // whose section is not usable is skipped.
                    using (AutoCriticalSection acs = new AutoCriticalSection(deviceList[i].storageDev))
                    {
                        if (acs.IsEnable() == false)
                        {
                            continue;
                        }
                        //解放有効

                        //有効なボリューム名を取得
                        string[] volumeNameArray = null;
                        deviceList[i].storageDev.GetVolumeName(ref volumeNameArray);

                        // VPN mode matches when the passed path contains a volume name, ignoring
                        // case; local mode needs the drive string, for example "E:", to equal a
                        // volume name in the list exactly after upper-casing.
                        if (RemoteSession.IsVpnMode)
                        {
                            bool find_volumeName = false;
                            for (int k = 0; k < volumeNameArray.GetLength(0); k++)
                            {
                                find_volumeName = drive.ToUpper().Contains(volumeNameArray[k].ToUpper());
                                if (find_volumeName == true)
                                {
                                    break;
                                }
                            }

                            if (find_volumeName == false)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            //ドライブ番号を算出（ドライブ文字配列番号）
                            int deviceNum = Array.IndexOf<string>(volumeNameArray, drive.ToUpper());
                            if (deviceNum < 0)
                            {
                                continue;
                            }
                        }
                        //ダウンロード終了通知実行
                        deviceList[i].storageDev.SetDownloadProgress(0x64);

                        // Only the first matching device is notified.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Error(className, "DownloadEndToDevice", string.Empty, e);
            }
            return false;
        }

        /// <summary>
        /// Builds the automatic-download selection. Items from enabled folders with AutoDownload on
        /// are filtered, and those already at their destination are dropped (queued for deletion if
        /// OriginalDelete allows). The rest are sorted by name within each folder, optionally
        /// confirmed by the user, and split back into one list per source folder using the
        /// per-folder counts.
        /// </summary>
        private int SelectDictation(DownloadDictationParam param, out ArrayList dictationInFolder)
        {
            dictationInFolder = new ArrayList();
            List<DictationSelect> totalList = new List<DictationSelect>();

            // Holds how many entries each source folder contributed to totalList, in folder order;
            // it is what lets the flat list be split back per folder after sorting.
            List<int> itemCountInFolder = new List<int>();

            for (int i = 0; i < param.SourceFolderList.Count; i++)
            {
                int folderItems = 0;
                // Source folders without a matching destination stop the scan, so
                // itemCountInFolder can be shorter than SourceFolderList.
                if (i >= param.DestFolderList.Count)
                {
                    break;
                }

                if (param.DestFolderList[i].Enabled != null 
                    && param.DestFolderList[i].Enabled.Enabled == true 
                    && param.DestFolderList[i].AutoDownload != null 
                    && param.DestFolderList[i].AutoDownload.Enabled == true)
                {
                    List<DictationReference> dictationList = new List<DictationReference>();
                    FileOperationProcessor.GetDeviceFolderItemsList(param.SourceFolderList[i], out dictationList, false);
                    if (dictationList == null)
                    {
                        Logging.Debug(className, "SelectDictation", string.Format("デバイスフォルダ( {0} ) から 0件(null) のDictationを取得しました", param.SourceFolderList[i].FolderType));
                    }
                    else
                    {
                        Logging.Debug(className, "SelectDictation", string.Format("デバイスフォルダ( {0} ) から {1}件 のDictationを取得しました", param.SourceFolderList[i].FolderType, dictationList.Count));
                    }

                    // The same header and setting filter as the manual path, applied before the
                    // same-file check.
                    this.RemoveNoNeedFileFromList(ref dictationList);
                    if (dictationList == null)
                    {
                        Logging.Debug(className, "SelectDictation", string.Format("対象外のファイルを除いた結果、 デバイスフォルダ( {0} ) のダウンロードアイテムは 0件(null) になりました", param.SourceFolderList[i].FolderType));
                    }
                    else
                    {
                        Logging.Debug(className, "SelectDictation", string.Format("対象外のファイルを除いた結果、 デバイスフォルダ( {0} ) のダウンロードアイテムは {1}件 になりました", param.SourceFolderList[i].FolderType, dictationList.Count));
                    }

                    if (dictationList != null)
                    {
                        foreach (DictationReference dictation in dictationList)
                        {
                            FolderReference destFolderRef = null;
                            ResultCode ret = ResultCode.FILE_OPE_FILE_OPERATION_UNKNOWN_ERROR;
                            Folder destFolder = null;

                            // The destination is resolved per author, exactly as during the copy,
                            // so the same-file check compares against the path the file would
                            // really get.
                            ret = this.GetDestFolder(param, i, dictation.AuthorID, out destFolder, out destFolderRef);
                            if (ret == ResultCode.SUCCESS)
                            {

                                FileCopyAutoConvert autoCopy = new FileCopyAutoConvert(destFolderRef, dictation);
                                autoCopy.RenameFormat = param.RenameFormat;
								autoCopy.RenameFormatSeparator = param.RenameFormatSeparator;
                                bool illegalFile = false;

                                // An item is kept when no identical file exists or when the
                                // identical file is flagged illegal; a valid identical file is
                                // left out of the download.
                                bool sameFile = this.IsSameFile(dictation, autoCopy.OutputPath, out illegalFile);
                                if (sameFile == false || illegalFile == true)
                                {
                                    totalList.Add(new DictationSelect(param.SourceFolderList[i], dictation));
                                    ++folderItems;
                                }
                                else if (sameFile == true && illegalFile == false && param.OriginalDelete == true)
                                {
                                    // A file left out because it already exists is still removed
                                    // from the device when OriginalDelete is set and it is
                                    // unlocked or locked files may be deleted. ThreadFunc clears
                                    // deleteItemList before calling this, so these entries reach
                                    // STEP3.
                                    if (dictation.IsLocked == false || (dictation.IsLocked == true && param.DeleteLockedFile == true))
                                    {
                                        this.deleteItemList.Add(dictation);
                                    }
                                }
                            }

                            // A cancel stops scanning this folder's items, but the partial count
                            // is still recorded below.
                            if (this.IsPrepareCancel())
                            {
                                Logging.Warn(className, "SelectDictation", "キャンセルされました(A)");
                                break;
                            }
                        }
                    }
                }
                else
                {
                    Logging.Debug(className, "SelectDictation", string.Format("{0} は、Enabled属性あるいはAutoDownload属性が無効です", param.DestFolderList[i].FolderType));
                }

                Logging.Debug(className, "SelectDictation", string.Format("同一ファイルを除いた結果、 デバイスフォルダ( {0} ) のダウンロードアイテムは {1}件 になりました", param.SourceFolderList[i].FolderType, folderItems));
                // Recorded even for disabled folders (as 0) so the counts stay in source-folder
                // order.
                itemCountInFolder.Add(folderItems);

                if (this.IsPrepareCancel())
                {
                    Logging.Warn(className, "SelectDictation", "キャンセルされました(B)");
                    break;
                }
            }

            // Returning 0 leaves dictationInFolder empty, and ThreadFunc then skips the copy and
            // delete steps.
            if (totalList.Count == 0)
            {
                Logging.Debug(className, "SelectDictation", "ダウンロード対象のアイテムはありません");
                return 0;
            }

            // Sorting only reorders entries within a folder's run, so each folder's entries stay
            // contiguous and the counts in itemCountInFolder still fit.
            this.SortDictationSelect(totalList);

            if (this.IsPrepareCancel())
            {
                Logging.Warn(className, "SelectDictation", "キャンセルされました(C)");
                return 0;
            }

            int dictationItem = 0;
            bool confirm = false;

            // With the selection dialog off every entry keeps its Select value; when the dialog is
            // shown, unchecked entries are dropped and Cancel downloads nothing.
            if (param.SelectDictationWithAutoDownload)
            {
                confirm = this.ShowDownloadSelection(totalList);
            }
            else
            {
                confirm = true;
            }

            if (confirm)
            {
                int idxTotalList = 0;

                // Splits totalList back per folder: with counts [2, 1] folder 0 takes entries 0-1
                // and folder 1 takes entry 2, keeping only selected ones. Folders beyond the
                // recorded counts get empty lists, so indexes match SourceFolderList.
                for (int i = 0; i < param.SourceFolderList.Count; ++i)
                {
                    List<DictationReference> dictationList = new List<DictationReference>();

                    // The i bound guards folders with no recorded count, which end up with an
                    // empty list.
                    for (int j = 0; i < itemCountInFolder.Count && j < itemCountInFolder[i]; ++j)
                    {
                        if (totalList[idxTotalList].Select)
                        {
                            dictationList.Add(totalList[idxTotalList].Dictation);
                            dictationItem++;
                        }

                        ++idxTotalList;
                    }

                    dictationInFolder.Add(dictationList);
                }
            }

            return dictationItem;
        }

        /// <summary>
        /// An exchange sort by file name, ignoring case, that compares an entry only with the
        /// entries after it up to the first one of a different folder type. Example: [A "b", A "a",
        /// B "c"] becomes [A "a", A "b", B "c"]; the B entry is never compared with the A entries.
        /// </summary>
        private void SortDictationSelect(List<DictationSelect> selection)
        {
            if (selection == null)
            {
                Logging.Error(className, "SortDictationSelect", ((ResultCode)ResultCode.FILE_OPE_PARAMETER_ERROR).ToString());
            }

            for (int i = 0; i < selection.Count - 1; ++i)
            {
                for (int j = i + 1; j < selection.Count; ++j)
                {
                    if (selection[i].Folder.FolderType != selection[j].Folder.FolderType)
                    {
                        break;
                    }

                    if (string.Compare(selection[i].Dictation.FileName, selection[j].Dictation.FileName, true) > 0)
                    {
                        DictationSelect temp = selection[i];
                        selection[i] = selection[j];
                        selection[j] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the selection dialog with every entry checked and copies the user's check marks
        /// back into the entries. Returns true only when the dialog is closed with OK; an empty
        /// list returns false without showing anything.
        /// </summary>
        private bool ShowDownloadSelection(List<DictationSelect> items)
        {
            if (items == null || items.Count == 0)
            {
                return false;
            }

            // itemList and dictationList are filled in step, skipping null entries, so position i
            // in the dialog corresponds to dictationList[i].
            List<ItemSelect> itemList = new List<ItemSelect>();
            List<DictationSelect> dictationList = new List<DictationSelect>();
            bool confirm = false;

            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i] != null)
                {
                    ItemSelect item = new ItemSelect();
                    item.FolderType = items[i].Folder.FolderType;
                    item.FileName = items[i].Dictation.FileName;
                    item.RecordingTime = items[i].Dictation.RecordingTime;
                    item.Select = true;

                    itemList.Add(item);
                    dictationList.Add(items[i]);
                }
            }

            // The dialog is placed at the progress window's start position and kept topmost.
            if (itemList.Count > 0)
            {
                DownloadSelectionDialog selection = new DownloadSelectionDialog();
                selection.StartPosition = FormStartPosition.Manual;
                selection.Location = ShowProgress.GetStartPosition(selection.Size);

                selection.TopMost = true;
                selection.Items = itemList;
                selection.ShowInTaskbar = true;

                // The progress window is closed while the dialog is open; it is restarted only
                // after OK.
                this.EndProgress();

                if (selection.ShowDialog() == DialogResult.OK)
                {
                    // Check states are copied back by position, relying on the dialog listing
                    // items in the order given.
                    for (int i = 0; i < selection.ListViewItems.Count; ++i)
                    {
                        dictationList[i].Select = ((ListViewItem)selection.ListViewItems[i]).Checked;
                    }

                    confirm = true;

                    this.RestartProgress();
                }

                // The dialog is disposed whichever way it was closed.
                selection.Dispose();
            }

            return confirm;
        }

        /// <summary>
        /// 停止やキャンセルのチェック
        /// </summary>
        /// <returns>
        /// 停止・キャンセル : true
        /// 停止でもキャンセルでもない : false
        /// </returns>
        private bool IsPrepareCancel()
        {
            // Each call also pushes 0 percent to the display, so it doubles as a keep-alive for
            // the progress window during preparation.
            this.SetProgress(0, string.Empty, string.Empty, -1);
            return this.IsAborted() || this.IsCanceled();
        }
        /// <summary>
        /// 進捗通知と終了判定
        /// </summary>
        /// <param name="copySize">コピー済バイト数</param>
        /// <param name="totalSize">総バイト数</param>
        /// <returns>停止・キャンセル : true</returns>
        private bool DownloadProgress(long copySize, long totalSize)
        {
            // Called during the direct copy. Example: 300 of 1200 bytes copied gives 300 * 100 /
            // 1200 = 25 percent and 900 bytes remaining. The display is updated only when the
            // whole-percent value changes, which limits refreshes to about one per percent.
            long current = Interlocked.Read(ref this.progresCurrent);
            long progress = (copySize * 100) / totalSize;
            if (current != progress)
            {
                Interlocked.Exchange(ref this.remainSize, totalSize - copySize);
                Interlocked.Exchange(ref this.progresCurrent, progress);

                this.UpdateProgressNotify();
            }

            // Returning true asks the copy routine to stop, which the helper then treats as a
            // cancel result.
            if (this.IsAborted() || this.IsCanceled())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// VPN version of DownloadProgress; note that the total size comes first and the copied
        /// size second, the reverse of the local callback. It returns 1 to ask the copy to stop and
        /// 0 to continue.
        /// </summary>
        private uint DownloadProgress_VPN(ulong totalSize, ulong copySize, UInt32 userParam)
        {
            long current = Interlocked.Read(ref this.progresCurrent);
            // Computed in unsigned arithmetic and then cast; for example 512 of 2048 bytes gives
            // 25.
            long progress = (long)((copySize * 100) / totalSize);

            if (current != progress)
            {
                Interlocked.Exchange(ref this.remainSize, (long)(totalSize - copySize));
                Interlocked.Exchange(ref this.progresCurrent, progress);

                this.UpdateProgressNotify();
            }

            bool cancel = false;
            if (this.IsAborted() || this.IsCanceled())
            {
                cancel = true;
            }

            return (uint)(!cancel ? 0 : 1);

        }

        /// <summary>
        /// 進捗
        /// </summary>
        private bool FileCopyProgress(int progress)
        {
            // Used by FileCopyAutoConvert, backup and conversion, which report a percentage
            // directly, so no byte count or remaining size is updated here.
            long current = Interlocked.Read(ref this.progresCurrent);
            if (current != progress)
            {
                Interlocked.Exchange(ref this.progresCurrent, progress);

                this.UpdateProgressNotify();
            }

            if (this.IsAborted() || this.IsCanceled())
            {
                return true;
            }

            return false;
        }
    }
}
