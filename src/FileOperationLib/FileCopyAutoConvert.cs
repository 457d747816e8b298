/*
 * Copies or moves one dictation or document work item, with its instruction-comment file and
 * management file, into a destination folder, optionally decrypting, converting the audio format
 * and encrypting it on the way. The constructor reads the destination folder's auto-encryption and
 * auto-conversion settings into fields, callers may then set passwords, rename options and a
 * progress delegate, and Execute runs the job. Execute builds the final output path through a
 * chain of rename steps and turns the needed steps into bit flags. It then either copies the file
 * set directly, or runs the steps one after another on copies in a temporary folder and moves the
 * result into place. The stage methods share progressMin and progressMax so each step reports into
 * its own slice of the progress range, and a cancel request from the progress delegate is kept in
 * a field. After a successful run the new item's management data is saved and the resulting
 * encryption state can be read back through IsEncrypted.
 */
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib.Log;
using DSS.FileSystemLib;
using DSS.FolderLib;
using DSS.NetInfoLib;
using DSS.PlayerLib;
using DSS.RecorderLib;
using DSS.UtilityLib;
using DSS.VPNLib;
using DSS.WebServiceLib;
using DSS.WFORMSCONTROLLib;
using DSS.WorkflowLib;
using DSS.WorkItemLib;
using OptionManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
namespace DSS.FileOperationLib
{
    /// <summary>
    /// ファイルの自動変換クラス
    /// </summary>
    internal class FileCopyAutoConvert
    {
        #region Classメンバー

        private const string className = "FileCopyAutoConvert";
        private const bool NonVPN = false;

        /// <summary>
        /// Upper limit on the length of the whole output path string and of its management-file
        /// path; Execute rejects only lengths above it, so a path of exactly 259 characters is
        /// accepted.
        /// </summary>
        private const uint MAX_PATH = 259;

        /// <summary>
        /// パスワードを解除する
        /// </summary>
        protected const uint PROCESSJOB_DECRYPT = 1;
        /// <summary>
        /// 変換をかける
        /// </summary>
        protected const uint PROCESSJOB_CONVERT = 2;
        /// <summary>
        /// パスワードをかける
        /// </summary>
        protected const uint PROCESSJOB_ENCRYPT = 4;

        /// <summary>
        /// エラー結果コード
        /// </summary>
        private const ResultCode RESULT_ERROR = unchecked((ResultCode)(-100000));
        /// <summary>
        /// Returned when no output path could be built, when source and destination are the same
        /// file, when write authority is missing, or when no work item could be created for the
        /// result.
        /// </summary>
        private const ResultCode RESULT_DEST_NOT_REGISTERED = unchecked((ResultCode)(-99990));
        /// <summary>
        /// Returned by the direct-copy path when the files already at the destination cannot be
        /// deleted.
        /// </summary>
        private const ResultCode RESULT_MOVE_FAILED = unchecked((ResultCode)(-99989));
        /// <summary>
        /// Returned when the output path or its management-file path is longer than MAX_PATH.
        /// </summary>
        private const ResultCode RESULT_FILE_NAME_ERROR = unchecked((ResultCode)(-99988));
        /// <summary>
        /// Returned when the destination directory cannot be checked or created.
        /// </summary>
        private const ResultCode RESULT_OUT_VOLUME_ERROR = unchecked((ResultCode)(-99964));

        /// <summary>
        /// 暗号化のダイアログ
        /// </summary>
         internal delegate bool DisplayEnprypDialogEventHandler(out string passward, string name);

        /// <summary>
        /// イベントハンドラー
        /// </summary>
         internal event DisplayEnprypDialogEventHandler displayEncryptDialog;

        /// <summary>
        /// 出力フォルダ
        /// </summary>
        private FolderReference destFolder;
        /// <summary>
        /// ワークアイテム
        /// </summary>
        private WorkItemProperties workItem;

        /// <summary>
        /// 復号化のパスワード
        /// </summary>
        private string decryptPassword;
        /// <summary>
        /// 暗号化のパスワード
        /// </summary>
        private string encryptPassword;
        /// <summary>
        /// Autoの暗号化のパスワード
        /// </summary>
        private string autoEncryptPassword;
        /// <summary>
        /// リネームファイル名
        /// </summary>
        private string newName;
        /// <summary>
        /// コンバートフォーマット
        /// </summary>
        private AudioFormat convertFormat;

        /// <summary>
        /// リネームフォーマット
        /// </summary>
        private ArrayList renameFormat;
        /// <summary>
        /// リネームセパレータ
        /// </summary>
        private uint renameFormatSeparator;

        /// <summary>
        /// 自動リネーム可否
        /// </summary>
        private bool autoRename = false;
        /// <summary>
        /// オフライン化オプション
        /// </summary>
        private bool enableOffline = true;
        /// <summary>
        /// プログレス量の最大値
        /// </summary>
        private int progressMax = 99;
        /// <summary>
        /// フォルダがオンラインか
        /// </summary>
        private int onlineFolder = -1;
        /// <summary>
        /// プログレス量の最小値
        /// </summary>
        private int progressMin;

        /// <summary>
        /// データを進捗を呼出
        /// </summary>
        internal delegate bool ProgressCallback(
            int progress
            );
        /// <summary>
        /// Set through UpdateProgress; it gets a percentage and returns true to ask for the
        /// operation to stop. While it is null no progress is reported and no cancel can arrive.
        /// </summary>
        private ProgressCallback callbackFunc;

        /// <summary>
        /// Set by CallUpdateProgress when the delegate returns true; nothing in this class sets it
        /// back to false, so once set every later progress call reports a cancel too.
        /// </summary>
        private bool cancel;

        /// <summary>
        /// フォルダ暗号化
        /// </summary>
        private bool bEncryptFolder;
        /// <summary>
        /// False only when the transcription module handles a dictation item whose destination is
        /// not a dictation e-mail or FTP folder; then the constructor loads no password and
        /// IsProcessEncrypt never selects encryption, even if EncryptPassword is set later.
        /// </summary>
        private bool isPermitEncryption = true;
        /// <summary>
        /// 処理後の暗号化情報クラス
        /// </summary>
        internal enum EncryptType
        {
            /// <summary>
            /// Value before SetEncryptInfo has run, that is before a successful Execute;
            /// IsEncrypted reports false for it.
            /// </summary>
            Unknown = 0,
            None = 1, // 暗号化以前に処理が落ちた場合
            /// <summary>
            /// Set when the password used differs from the folder's auto-encryption password, for
            /// example one from the dialog, the reply-encryption setting or the EncryptPassword
            /// property.
            /// </summary>
            Manual = 2,
            /// <summary>
            /// Set when the password used equals the folder's auto-encryption password.
            /// </summary>
            Auto = 3
        }

        //最終処理結果：
        private EncryptType encryptedInfo_Type;
        /// <summary>
        /// Password actually used for encryption by the last successful Execute, or null when
        /// nothing was encrypted; read back through IsEncrypted.
        /// </summary>
        private string encryptedInfo_Password;
        #endregion

        #region Constructor、Destructor

        /// <summary>
        /// FileCopyAutoConvert生成
        /// </summary>
        /// <param name="destFolder"></param>
        internal FileCopyAutoConvert(FolderReference destFolder, WorkItemProperties workItem)
        {
            // パラメーターログ出力
            Logging.Info(className, "Constructor", Logging.Args(destFolder != null ? Logging.Str(destFolder.TargetPath) : "(null)",
                                                                workItem != null ? workItem.FileName : "(null)"));
            // Either argument may be null; then no encryption or conversion setting is loaded,
            // OutputPath and the file-name properties return empty strings, and Execute fails with
            // RESULT_ERROR.
            this.destFolder = destFolder;
            this.workItem = workItem;

            if (this.destFolder != null && this.workItem != null)
            {
                isPermitEncryption = IsPermitEncryption(workItem.ObjectKind, this.destFolder.FolderType);
                if (isPermitEncryption)
                {
                    // For document e-mail and FTP destinations a reply-encryption password stored
                    // on the work item wins over the folder's auto-encryption; the folder's
                    // password applies only when no such reply password is present.
                    if (this.destFolder.FolderType == FolderType.DocumentEMail || this.destFolder.FolderType == FolderType.DocumentFTP)
                    {
                        if (workItem.ReplyEncryption != null
                        && workItem.ReplyEncryption.EncryptionType == ReplyEncryption.EncryptionPlace.PAPlace
                        && workItem.ReplyEncryption.Password != null
                        && workItem.ReplyEncryption.Password.Length > 0)
                        {
                            // The reply password is treated as a manual password: bEncryptFolder
                            // stays false, so CheckEncryptPassword does not prompt, and
                            // autoEncryptPassword stays null, so SetEncryptInfo records the result
                            // as Manual.
                            this.bEncryptFolder = false;
                            this.encryptPassword = workItem.ReplyEncryption.Password;
                        }
                        else if (this.destFolder.AutoEncryption != null &&
                        this.destFolder.AutoEncryption.Enabled &&
                        this.destFolder.Password != null &&
                        this.destFolder.Password.Enabled &&
                        this.destFolder.Password.PasswordIs != null)
                        {
                            this.bEncryptFolder = destFolder.AutoEncryption.Enabled;
                            this.autoEncryptPassword = this.destFolder.Password.PasswordIs;
                            this.encryptPassword = this.autoEncryptPassword;
                            if (this.destFolder.FolderType == FolderType.DocumentEMail || this.destFolder.FolderType == FolderType.DocumentFTP)
                            {
                                // Records on the work item that the folder's auto-encryption
                                // password applies, tagged with the folder place, so the reply
                                // encryption travels with the item.
                                workItem.ReplyEncryption = new ReplyEncryption(ReplyEncryption.EncryptionPlace.FolderPlace, this.encryptPassword);
                            }
                        }
                    }
                    else
                    {
                        // Other destinations use only the folder's own auto-encryption, and only
                        // when the setting, its password object and the password value are all
                        // present and enabled.
                        if (this.destFolder.AutoEncryption != null
                        && this.destFolder.AutoEncryption.Enabled
                        && this.destFolder.Password != null
                        && this.destFolder.Password.Enabled
                        && this.destFolder.Password.PasswordIs != null)
                        {
                            this.bEncryptFolder = destFolder.AutoEncryption.Enabled;
                            this.autoEncryptPassword = this.destFolder.Password.PasswordIs;
                            this.encryptPassword = this.autoEncryptPassword;
                            // In the transcription module, dictation e-mail and FTP folders also
                            // record the folder password on the work item as reply encryption;
                            // other modules and folder types leave the work item unchanged.
                            if (FileOperation.Instance.Processor.MyModuleType == ModuleType.TranscriptionModule)
                            {
                                if (this.destFolder.FolderType == FolderType.DictationEmail || this.destFolder.FolderType == FolderType.DictationFTP)
                                {
                                    workItem.ReplyEncryption = new ReplyEncryption(ReplyEncryption.EncryptionPlace.FolderPlace, this.encryptPassword);
                                }
                            }
                        }
                    }
                }

                // Auto-conversion is taken from the folder only when the item's file format is
                // known and a real target format is configured; otherwise convertFormat keeps its
                // current value unless the ConvertFormat property is set later.
                if (this.workItem.FileFormat != DssFileFormat.Unknown &&
                    this.destFolder.AutoConversion != null &&
                    this.destFolder.AutoConversion.Enabled &&
                    this.destFolder.AutoConversion.Format != AudioFormat.None)
                {
                    this.convertFormat = this.destFolder.AutoConversion.Format;
                }
            }
        }
        /// <summary>
        /// この移動処理が暗号化されるかされないか
        /// </summary>
        /// <returns></returns>
        private bool IsPermitEncryption(WorkItemKind workItemKind, FolderType myFolderType)
        {
            // Encryption is permitted by default and refused only for a dictation item handled by
            // the transcription module whose destination is not a dictation e-mail or FTP folder;
            // for example such a dictation going to a custom folder gives false, while a task
            // message to the same folder gives true.
            bool rtnPermition = true;
            if (FileOperation.Instance.Processor.MyModuleType == ModuleType.TranscriptionModule
                && workItemKind == WorkItemKind.Dictation)
            {
                if (myFolderType == FolderType.DictationEmail
                    || myFolderType == FolderType.DictationFTP)
                {
                    rtnPermition = true;
                }
                else
                {
                    rtnPermition = false;
                }
            }
            return rtnPermition;
        }
        #endregion

        #region プロパティ、メソッド

        /// <summary>
        /// 復号化パスワード
        /// </summary>
        internal string DecryptPassword
        {
            set { this.decryptPassword = value; }
            get { return this.decryptPassword; }
        }
        /// <summary>
        /// 暗号化パスワード
        /// </summary>
        internal string EncryptPassword
        {
            // Setting this after construction replaces any password the constructor loaded;
            // SetEncryptInfo then reports Manual unless the value equals the folder's
            // auto-encryption password.
            set { this.encryptPassword = value; }
            get { return this.encryptPassword; }
        }
        /// <summary>
        /// 変換フォーマット
        /// </summary>
        internal AudioFormat ConvertFormat
        {
            // A value other than None makes IsProcessConvert consider conversion even without
            // folder auto-conversion, and changes the extension chosen by ConvertRename and
            // EncryptRename.
            set { this.convertFormat = value; }
            get { return convertFormat; }
        }
        /// <summary>
        /// リネーム
        /// </summary>
        internal string NewName
        {
            // Only the part of this name before its extension is used; SpecifiedRename keeps the
            // extension of the file being produced.
            set { this.newName = value; }
            get { return newName; }
        }
        /// <summary>
        /// カスタム名
        /// </summary>
        internal ArrayList RenameFormat
        {
            // Read together with RenameFormatSeparator by CustomRename each time OutputPath is
            // computed.
            set { this.renameFormat = value; }
            get { return renameFormat; }
        }

        /// <summary>
        /// カスタム名用デリミタ
        /// </summary>
        internal uint RenameFormatSeparator
        {
            set { this.renameFormatSeparator = value; }
            get { return renameFormatSeparator; }
        }

        /// <summary>
        /// 既に同じファイル名が存在するかチェック
        /// </summary>
        internal bool AutoRename
        {
            // When true, FileExistRename picks a sequential name if the computed output file
            // already exists, instead of the existing file being deleted and overwritten.
            set { this.autoRename = value; }
            get { return autoRename; }
        }
        /// <summary>
        /// オフライン化オプションのセット
        /// </summary>
        internal bool EnableOffline
        {
            // Read by GetDestFolderPath: when true and the destination was found offline, its
            // offline path is used instead of the target path.
            set { this.enableOffline = value; }
            get { return enableOffline; }
        }


        /// <summary>
        /// 現出力パス
        /// </summary>
        internal string OutputPath
        {
            get
            {
                // The path is built in a fixed order: join destination folder and original file
                // name, apply the decrypt, convert and encrypt extension changes, then the
                // caller's new name, the custom format and the sequential name. Each step sees the
                // previous result, so an encrypted conversion to WMA turns a.dss into a.$wma
                // before any renaming.
                string path = "";

                if (this.destFolder != null && this.workItem != null)
                {
                    // 出力パス、変換時の任意のフォーマット反映までしない
                    // パスが不正だと文字数以外の異常がでるかもしれないという保険
                    // データ保存中のファイルが処理対象となった場合にエラーとなる
                    try
                    {
                        path = Path2.Combine(this.GetDestFolderPath(), this.workItem.FileName);
                        path = this.DecryptRename(path);
                        path = this.ConvertRename(path);
                        path = this.EncryptRename(path);
                        path = this.SpecifiedRename(path);
                    }
                    catch
                    {
                        // Any failure in the first group leaves an empty path, which Execute
                        // reports as RESULT_DEST_NOT_REGISTERED.
                        path = string.Empty;
                    }
                    // Failures in custom or sequential renaming are swallowed, so the path as far
                    // as it got is kept.
                    try
                    {
                        path = this.CustomRename(path);
                        path = this.FileExistRename(path);
                    }
                    catch
                    {
                        // NOP
                    }
                }

                // Each read recomputes the path and, with AutoRename on, checks the file system,
                // so two reads can differ if a file appears at the output path in between.
                return path;
            }
        }
        /// <summary>
        /// 復号化対象ファイルの出力ファイル名を取得する処理
        /// </summary>
        internal string DecryptedFileName
        {
            get
            {
                // Gives only the file name after the decrypt step, for example a.$dss becomes
                // a.dss when decryption applies; conversion and later renames are not applied.
                string name = "";
                if (this.destFolder != null && this.workItem != null)
                {
                    name = Path2.Combine(this.GetDestFolderPath(), this.workItem.FileName);
                    name = this.DecryptRename(name);
                    name = Path.GetFileName(name);
                }
                return name;
            }
        }
        /// <summary>
        /// 変換対象ファイルの出力ファイル名を取得する処理
        /// </summary>
        internal string ConvertedFileName
        {
            get
            {
                // File name after the decrypt and convert steps only, without encryption marker,
                // new name, custom format or numbering.
                string name = "";
                if (this.destFolder != null && this.workItem != null)
                {
                    name = Path2.Combine(this.GetDestFolderPath(), this.workItem.FileName);
                    name = this.DecryptRename(name);
                    name = this.ConvertRename(name);
                    name = Path.GetFileName(name);
                }
                return name;
            }
        }

        /// <summary>
        /// 暗号化対象ファイルの出力ファイル名を取得する処理
        /// </summary>
        internal string EncryptedFileName
        {
            get
            {
                // File name after the decrypt, convert and encrypt steps, without the caller's new
                // name, custom format or sequential numbering.
                string name = "";
                if (this.destFolder != null && this.workItem != null)
                {
                    name = Path2.Combine(this.GetDestFolderPath(), this.workItem.FileName);
                    name = this.DecryptRename(name);
                    name = this.ConvertRename(name);
                    name = this.EncryptRename(name);
                    name = Path.GetFileName(name);
                }
                return name;
            }
        }

        /// <summary>
        /// データ更新呼び出し用デリゲート
        /// </summary>
        internal ProgressCallback UpdateProgress
        {
            set { this.callbackFunc = value; }
        }
        /// <summary>
        /// ビットが立っているか判定
        /// </summary>
        /// <param name="ui"></param>
        /// <returns></returns>
        internal bool IsTrue(uint ui)
        {
            // Tests whether any bit is set, so callers pass a value already masked with one
            // PROCESSJOB flag; for example process 6 masked with PROCESSJOB_CONVERT gives 2 and so
            // true.
            if (((ulong)ui) != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 暗号化パスワードをチェック
        /// </summary>
        internal void CheckEncryptPassword()
        {
            // The dialog is raised only when folder auto-encryption is on, no password is known
            // and the item is not already encrypted. The handler writes straight into
            // encryptPassword through the out parameter and its bool result is not used. Execute
            // reads encryptPassword when it builds its flags, so this has to run before Execute
            // for a prompted password to count.
            if (isPermitEncryption && bEncryptFolder && String.IsNullOrEmpty(encryptPassword) && (workItem.IsEncrypted == false))
            {
                if (this.displayEncryptDialog != null)
                {
                    this.displayEncryptDialog(out encryptPassword, this.workItem.FileName);
                }
            }
        }
        /// <summary>
        /// 復号化が必要か判定
        /// </summary>
        /// <returns></returns>
        private bool IsProcessDecrypt()
        {
            // Decryption is chosen only for an encrypted item for which a decrypt password has
            // been supplied; the password itself is not checked here, a wrong one only fails later
            // in the decrypt or convert stage.
            bool bRet = false;
            if (workItem.IsEncrypted && !string.IsNullOrEmpty(decryptPassword))
            {
                bRet = true;
            }
            return bRet;
        }
        /// <summary>
        /// 変換が必要か判定
        /// </summary>
        /// <returns></returns>
        private bool IsProcessConvert()
        {
            bool bRet = false;
            // Conversion needs a target format and readable input: an encrypted item is converted
            // only when it will also be decrypted.
            if (this.convertFormat != AudioFormat.None)
            {
                if (!this.workItem.IsEncrypted || this.IsProcessDecrypt())
                {
                    bRet = true;
                }
            }
            return bRet;
        }
        /// <summary>
        /// 暗号化が必要か判定
        /// </summary>
        /// <returns></returns>
        private bool IsProcessEncrypt()
        {
            bool bRet = false;
            // An item that is already encrypted is encrypted again only when it will be decrypted
            // first; otherwise it passes through with its current encryption.
            if (this.isPermitEncryption && !string.IsNullOrEmpty(this.encryptPassword))
            {
                if (this.workItem.IsEncrypted == false || this.IsProcessDecrypt())
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        #region 暗号化済みチェック+取得


        /// <summary>
        /// ファイルが暗号化されているか
        /// ※ManagementFileからファイル暗号化の問い合わせではない
        /// </summary>
        /// <returns></returns>
        internal bool IsEncrypted(out EncryptType type, out string pass)
        {
            // Reports what the last successful Execute did; before that the type is Unknown and
            // the result false, and after an Execute without encryption the type is None and the
            // result also false.
            type = encryptedInfo_Type;
            pass = encryptedInfo_Password;

            bool bRet = false;

            if (type != EncryptType.Unknown && type != EncryptType.None)
            {
                bRet = true;
            }
            return bRet;
        }
        /// <summary>
        /// 暗号情報をセット
        /// </summary>
        private void SetEncryptInfo()
        {
            // Runs only after a successful Execute; it re-evaluates IsProcessEncrypt with the
            // current passwords rather than reading the flags used in that run.
            encryptedInfo_Password = null;
            encryptedInfo_Type = EncryptType.None;
            if (this.IsProcessEncrypt())
            {
                // A null autoEncryptPassword, as with a reply-encryption password, always differs
                // from the non-empty encryptPassword that IsProcessEncrypt requires, and so gives
                // Manual.
                if (autoEncryptPassword != encryptPassword)
                {
                    encryptedInfo_Type = EncryptType.Manual;
                }
                else
                {
                    encryptedInfo_Type = EncryptType.Auto;
                }
                encryptedInfo_Password = encryptPassword;
            }
        }


        #endregion

        #region ファイル操作メソッド


        /// <summary>
        /// 実処理
        /// </summary>
        /// <param name="copy"></param>
        /// <returns></returns>
        internal ResultCode Execute(bool copy,
                                    out WorkItemProperties newWorkItem,
                                    out WorkItemProperties overwriteItem,
                                    bool isEndTranscription)
        {
            // メソッド開始ログ
            Logging.Info(className, "Execute", Logging.Args(copy));

            // Out values are cleared first so every early return before the copy leaves both null.
            newWorkItem = null;
            overwriteItem = null;

            if (this.destFolder == null || this.workItem == null)
            {
                Logging.Error(className, "Execute", "no item");
                return RESULT_ERROR;
            }

            // 出力パスの取得
            string destPath = this.OutputPath;

            // 出力パスが存在するかの確認
            if (destPath == String.Empty)
            {
                // An empty output path comes from OutputPath when destination or work item is
                // missing or one of the first rename steps threw.
                return RESULT_DEST_NOT_REGISTERED;
            }
            // 出力パスの文字数を確認
                
                if (destPath.Length > MAX_PATH)
            {
                return RESULT_FILE_NAME_ERROR;
            }
            // 出力パスの管理ファイルパスの確認
            string destManagementPath = DictationXML.GetManagementFileName(destPath);
            // The management file that travels with the item must fit the same length limit as the
            // item itself.
            if (destManagementPath.Length > MAX_PATH)
            {
                return RESULT_FILE_NAME_ERROR;
            }

            // 処理ビットフラグ作成
            uint processJob = 0;
            // The three checks give a bit set: an encrypted item with a decrypt password and an
            // auto-conversion format gives DECRYPT|CONVERT = 3, and a plain item sent to an
            // auto-encrypting folder gives ENCRYPT = 4.
            if (this.IsProcessDecrypt())
            {
                processJob |= PROCESSJOB_DECRYPT;
            }
            if (this.IsProcessConvert())
            {
                processJob |= PROCESSJOB_CONVERT;
            }
            if (this.IsProcessEncrypt())
            {
                processJob |= PROCESSJOB_ENCRYPT;
            }

            // The destination directory, possibly the offline path, is created up front; any
            // failure ends the job before a file is touched.
            try
            {
                if (!System.IO.Directory.Exists(this.GetDestFolderPath()))
                {
                    System.IO.Directory.CreateDirectory(this.GetDestFolderPath());
                }
            }
            catch (Exception ex)
            {
                Logging.Error(className, "Execute", String.Empty, ex);
                return RESULT_OUT_VOLUME_ERROR;
            }
            // Reports 0 percent; the return value is not checked here, a cancel request is only
            // kept in the cancel field for later callbacks.
            this.CallUpdateProgress(0);

            // ファイル移動
            ResultCode rtn = ResultCode.NORMAL;

            // Source is the work item's current location; the instruction-comment file is taken
            // along only when it exists there, and its destination name is derived from the output
            // path.
            string srcPath = Path2.Combine(this.workItem.FolderPath, this.workItem.FileName);

            // OutputPath is computed again for the path actually written; FileCopyWithProcess
            // recomputes it once more before the final move.
            string overwritePath = this.OutputPath;
            string srcICPath = null;
            string overwriteICPath = null;
            if (!String.IsNullOrEmpty(this.workItem.InstructionCommentName))
            {
                srcICPath = Path2.Combine(this.workItem.FolderPath, this.workItem.InstructionCommentName);
                if (File.Exists(srcICPath))
                {
                    overwriteICPath = FileOperationUtilities.GetInstructionCommentFileName(overwritePath);
                }
                else
                {
                    srcICPath = null;
                }
            }


            // Snapshot of the work item before any change, handed to CopyVoiceFolderItem after
            // success together with the new item.
            WorkItemProperties copyItem = new WorkItemProperties(this.workItem);
            WorkItemProperties deleteItem = null;


            // srcFolder is looked up by the destination's ID; when found, a cached work item
            // already at the output path is fetched so it can be deleted and returned as
            // overwriteItem. Both copy routines treat a non-null srcFolder as a managed
            // destination.
            Folder srcFolder = FileOperation.Instance.Processor.GetFolder(this.destFolder.IDString);
            if (srcFolder != null)
            {
                deleteItem = FileOperationProcessor.GetWorkItemPropertiesFromCache(srcFolder, this.OutputPath);
            }
            // dstFolder is the folder the work item currently sits in; its type decides below
            // whether the new item's management data is saved again.
            Folder dstFolder = FileOperation.Instance.Processor.GetFolder(this.workItem.FolderPath);

            // 変換処理を行わない場合ファイルコピーを行う
            if (processJob == 0)
            {
                // With no flags set the file set is copied as is, using the retrying copy routine
                // when isEndTranscription is true.
                rtn = this.FileCopyWithNoProcess(overwritePath, 
                                                 srcPath, 
                                                 srcICPath, 
                                                 overwriteICPath, deleteItem, srcFolder, copy, ref newWorkItem, ref overwriteItem, isEndTranscription);
            }
            else // 変換処理を行う場合変換処理
            {
                // isEndTranscription has no effect on the processed path; it is only logged as
                // unexpected there.
                if (isEndTranscription)
                {
                    Logging.Error(className, "Execute", "FileCopyWithProcessに対し、isEndTranscriptionがtrueとなることは想定していません");
                }
                rtn = this.FileCopyWithProcess(processJob,
                                                srcPath,
                                                ref overwritePath,
                                                srcICPath,
                                                ref overwriteICPath, deleteItem, srcFolder, copy, ref newWorkItem, ref overwriteItem);
            }

            if (rtn == ResultCode.NORMAL)
            {
                // The encryption result is recorded only on success, so after a failure
                // IsEncrypted still reports the previous run or Unknown.
                SetEncryptInfo();

                // 予約情報に出力フォルダをセット

                bool isDeviceFolder = FileOperation.Instance.Processor.IsDeviceFolder(srcPath);

                // Management data is saved again only when the source folder is known, a new item
                // exists and the source path is not a device folder, and only for the listed tray,
                // sub, document, finished and lettered folder types.
                if (dstFolder != null                                   // 処理対象の移動先のフォルダ情報がある
                    && newWorkItem != null                              // 移動された先のワークアイテムもある
                    && !isDeviceFolder)                                 // ビープで落として別端末にコピーしたものでない
                {
                    if (dstFolder.MyFolderType == FolderType.CustomFolder
                        || dstFolder.MyFolderType == FolderType.Finished
                        || dstFolder.MyFolderType == FolderType.FolderA
                        || dstFolder.MyFolderType == FolderType.FolderB
                        || dstFolder.MyFolderType == FolderType.FolderC
                        || dstFolder.MyFolderType == FolderType.FolderD
                        || dstFolder.MyFolderType == FolderType.FolderE
                        || dstFolder.MyFolderType == FolderType.FolderF
                        || dstFolder.MyFolderType == FolderType.FolderG
                        || dstFolder.MyFolderType == FolderType.MyDocument
                        || dstFolder.MyFolderType == FolderType.RecordingTray
                        || dstFolder.MyFolderType == FolderType.SubFolder
                        || dstFolder.MyFolderType == FolderType.TranscriptionistTray)
                    {
                        // 他フォルダへのコピー及び、バックアップからの移動はオリジナルを移動させる
                        if (copy         // コピー　（移動の場合はオリジナルを表示し続ける）
                            || srcFolder != dstFolder) // ちがうフォルダへの移動　（フォルダ同じなら次の移動で落ちたコピー先が次のオリジナルとなる）
                        {
                            // For a copy, or a move when srcFolder and dstFolder are different
                            // objects, the new item records the source path; a move within the
                            // same folder leaves OriginalLocation as it was.
                            newWorkItem.OriginalLocation = srcPath;
                        }

                        // The management file is locked around the save and unlocked in finally,
                        // even when SaveAll throws.
                        DictationXML dstXml = new DictationXML(newWorkItem.FilePath, newWorkItem.ObjectKind);
                        dstXml.Lock();
                        try
                        {
                            dstXml.SaveAll(newWorkItem);
                        }
                        finally
                        {
                            dstXml.Unlock();
                        }
                    }
                }
                // Receives the pre-operation snapshot, the new item and whether this was a copy.
                FileOperation.Instance.Processor.CopyVoiceFolderItem(copyItem, newWorkItem, copy);
                // 100 percent is reported only on success; the stage methods cap themselves at 99.
                this.CallUpdateProgress(100);
            }
            // Called for every outcome, with the result code as its message.
            Logging.FailedError(rtn, className, "Execute", rtn.ToString());
            return rtn;
        }


        /// <summary>
        /// 実処理
        /// </summary>
        /// <param name="copy"></param>
        /// <returns></returns>
        internal ResultCode Execute(bool copy, out WorkItemProperties newWorkItem, out WorkItemProperties overwriteItem)
        {
            Logging.Info(className, "Execute", Logging.Args(copy));

            // This overload runs with isEndTranscription false, so the direct copy uses the
            // non-retrying copy routine.
            return this.Execute(copy, out newWorkItem, out overwriteItem, false);
        }


        /// <summary>
        /// ファイルコピー処理
        /// </summary>
        /// <param name="destPath"></param>
        /// <param name="orgPath"></param>
        /// <param name="copy"></param>
        /// <returns></returns>
        private ResultCode FileCopyWithNoProcess(string destPath, string orgPath, 
                                                 string orgICPath, string destICPath,
                                                 WorkItemProperties deleteItem, Folder folder, bool copy, ref WorkItemProperties newWorkItem, ref WorkItemProperties overwriteItem,
                                                 bool isEndTranscription)
        {
            //ファイル削除用リスト
            List<string> deleteFileList;
            ResultCode rtn = ResultCode.NORMAL;

            Logging.Info(className, "Execute", "Direct Copy");

            // The comparison ignores case, so copying C:\A\x.dss onto c:\a\X.DSS returns
            // RESULT_DEST_NOT_REGISTERED without touching any file.
            if (String.Compare(destPath, orgPath, true) == 0)
            {
                Logging.Info(className, "FileCopyWithNoProcess", "パスが同じなのでコピー処理しません");
                return RESULT_DEST_NOT_REGISTERED;
            }

            // 置き換えられるワークパスを用意
            string destManPath = DictationXML.GetManagementFileName(destPath);

            // すでにファイルが存在していたら消しておく必要がある
            if (deleteItem != null)
            {
                // A cached item at the destination is removed with its whole file set; if that
                // fails its code is returned and the copy is not attempted.
                rtn = FileOperationUtilities.DeleteItemFileSet(deleteItem);
                if (rtn != ResultCode.NORMAL)
                {
                    Logging.Error(className, "FileCopyWithNoProcess", "上書きされるファイルの削除に失敗①");
                    return rtn;
                }
            }
            else
            {
                // Without a cached item the destination file, its instruction comment and its
                // management file are deleted directly; File.Delete does nothing for a missing
                // file, so only errors such as denied access stop the copy.
                try
                {
                    File.Delete(destPath);
                    if (destICPath != null)
                    {
                        File.Delete(destICPath);
                    }
                    File.Delete(destManPath);
                }
                catch (Exception ex)
                {
                    Logging.Error(className, "FileCopyWithNoProcess", "上書きされるファイルの削除に失敗②", ex);
                    return RESULT_MOVE_FAILED;
                }
            }
            // The copy routines receive the progress helper and !copy, so one call serves both
            // copy and move.
            if (isEndTranscription)
            {
                rtn = FileOperationUtilities.CopyItemFileSet_Retry(this.workItem, Path.GetDirectoryName(destPath), Path.GetFileName(destPath), CallUpdateProgressHelper, !copy);
            }
            else
            {
                rtn = FileOperationUtilities.CopyItemFileSet(this.workItem, Path.GetDirectoryName(destPath), Path.GetFileName(destPath), CallUpdateProgressHelper, !copy);
            }
            if (rtn != ResultCode.NORMAL)
            {
                return rtn;
            }

            // The deleted cached item is handed back as the overwritten item; it stays null when
            // files were deleted directly.
            overwriteItem = deleteItem;

            // コピーしたファイルの管理ファイルを読み込む
            if (File.Exists(destManPath))
            {
                // When a management file came along, the new item is built from it; if that yields
                // nothing, it is rebuilt from the copied audio file, passing the file's upper-case
                // extension as the only list entry.
                FileOperationProcessor.MakeNewWorkItemPropertyFromManageInfo(destPath, (workItem.ObjectKind == WorkItemKind.Dictation) ? FoldersTargetFile.DictationFile : FoldersTargetFile.TaskMessageFile, out newWorkItem);

                if (newWorkItem == null)                        // 管理ID内のファイルパスが不正で読み込めないが、管理ファイルは存在するという状態
                {
                    deleteFileList = new List<string>();
                    deleteFileList.Add(Path.GetExtension(destPath).ToUpper());
                    FileOperationProcessor.MakeNewWorkItemPropertyFromOriginalFile(destPath,
                                                        (workItem.ObjectKind == WorkItemKind.Dictation) ? FoldersTargetFile.DictationFile : FoldersTargetFile.TaskMessageFile,
                                                        deleteFileList,
                                                        true,
                                                        out newWorkItem);
                }

                // コピーの場合は新たに管理情報を追加したものとして扱い,IDを振りなおす
                if (copy && folder != null && folder.MyFolderType != FolderType.Backup)                        // copyなので新たに発生したナンバー
                {
                    // A copy into a managed folder other than Backup counts as a new job and gets
                    // a new job number.
                    FileOperationUtilities.SetNewJobNumber(newWorkItem, true, true);
                }
            }
            else if (folder != null)        // 文書がドキュメント管理
            {
                // Managed destination without a management file: the new item is cloned from the
                // source, its location fields are rewritten, and a management file is written for
                // it.
                newWorkItem = new WorkItemProperties(workItem);

                newWorkItem.FolderPath = Path.GetDirectoryName(destPath);
                newWorkItem.FileName = Path.GetFileName(destPath);
                newWorkItem.InstructionCommentName = (destICPath != null) ? Path.GetFileName(destICPath) : "";
                if (copy)
                {
                    // A copy gets a fresh GUID, while a move keeps the source's GUID.
                    newWorkItem.GUID = Guid.NewGuid();
                }
                // Location is changed only for network folders; otherwise the cloned value stays.
                if(Folder.IsNetworkFolder(newWorkItem.FolderPath))
                {
                    newWorkItem.Location = LocationStatus.On_Network;
                }
                newWorkItem.LastMovedDate = DateTime.Now;
                // Backup folders keep the job number; other managed folders renumber, with
                // different flags than the copy case above.
                if (folder.MyFolderType != FolderType.Backup)                        // 振りなおし
                {
                    FileOperationUtilities.SetNewJobNumber(newWorkItem, false, true);
                }

                // コピーの場合はリンク情報は削除
                if (copy)
                {
                    newWorkItem.LinkFilePath = string.Empty;
                }

                // データ情報を新たに保存
                DictationXML xml = new DictationXML(newWorkItem.FilePath, newWorkItem.ObjectKind);
                xml.Lock();
                try
                {
                    xml.SaveAll(newWorkItem);
                }
                finally
                {
                    xml.Unlock();
                }
            }
            else                        //ドキュメント管理でない
            {
                // Unmanaged destination: the new item is built only from the copied file, with
                // false where the fallback above passed true.
                deleteFileList = new List<string>();
                deleteFileList.Add(Path.GetExtension(destPath).ToUpper());
                FileOperationProcessor.MakeNewWorkItemPropertyFromOriginalFile(destPath,
                                                        (workItem.ObjectKind == WorkItemKind.Dictation) ? FoldersTargetFile.DictationFile : FoldersTargetFile.TaskMessageFile,
                                                        deleteFileList,
                                                        false,
                                                        out newWorkItem);
            }


            // Flushes the destination drive after the files and management data are written.
            FileOperationUtilities.DeviceFlush(Path2.GetDrivePath(destPath));

            // A missing new item after a successful copy still counts as failure, and the copied
            // files stay in place.
            if (newWorkItem == null)
            {
                rtn = RESULT_DEST_NOT_REGISTERED;
            }
            return rtn;
        }


        /// <summary>
        /// ファイルコピー処理(プロセス付き)
        /// </summary>
        /// <param name="process"></param>
        /// <param name="destPath"></param>
        /// <param name="orgPath"></param>
        /// <param name="copy"></param>
        /// <returns></returns>
        private ResultCode FileCopyWithProcess(uint process, string orgPath, ref string destPath, 
                                               string orgICPath, ref string destICPath,
                                               WorkItemProperties deleteItem, Folder folder, bool copy, ref WorkItemProperties newWorkItem, ref WorkItemProperties overwriteItem)
        {
            ResultCode rtn = ResultCode.NORMAL;
            WorkItemProperties convertItem = null;
            // The step count starts at 1, adds one per selected flag and 2 more for copying and
            // moving, so CONVERT|ENCRYPT gives 1+2+2 = 5 steps.
            uint preparationStepCount = 1;
            int progRange = 0;
            int currentProcess = 0;

            // 処理の数を調べる
            for (int nIndex = 0; nIndex < 3; nIndex++)
            {
                if (IsTrue(process & ((uint)1 << nIndex)))
                {
                    preparationStepCount += 1;
                }
            }
            // コピー、管理ファイルコピー、場所移動、削除準備を足す
            preparationStepCount += 2;

            // Steps share 0 to 90 percent, leaving 90 to 99 for the final move; 5 steps give
            // progRange 90/4 = 22, a single flag gives 4 steps and 30. There are always at least 3
            // steps, so the divisor is at least 2.
            progRange = 90 / (int)(preparationStepCount - 1);    // 移動元の管理ファイル移動は99までは行かないので

            // 処理用のファイルパス
            string orgTempPath = this.GetTempPath(orgPath);
            // Temp paths keep only the file name, so the source and destination temp paths are
            // equal whenever the two file names are; the stages then write to renamed destination
            // paths.
            string orgICTempPath = string.IsNullOrEmpty(orgICPath) ? null : this.GetTempPath(orgICPath);
            string destTempPath = this.GetTempPath(destPath);
            string destICTempPath = string.IsNullOrEmpty(destICPath) ? null : this.GetTempPath(destICPath);
            // Only these four starting paths are cleaned in the finally block; intermediate files
            // from a stage are deleted by the stage methods or moved into place by the final step.
            string[] deleteTempPaths = new string[] { orgTempPath, orgICTempPath, destTempPath, destICTempPath };

            // Paths travel by ref: each stage writes to a renamed destination temp path and then
            // points orgTempPath at its output, so the next stage and the final move read the
            // latest result.
            try
            {
                // 作業フォルダのアクセス可否のチェック

                rtn = FileOperationUtilities.DirectoryAccessCheck(Path.GetDirectoryName(OutputPath));

                if (rtn != ResultCode.NORMAL)
                {
                    return rtn;
                }

                // オリジナルファイルを作業フォルダにコピー
                rtn = FileOperationUtilities.CopyFile(new FileInfo(orgPath), orgTempPath);
                if (rtn != ResultCode.NORMAL)
                {
                    return rtn;
                }

                // currentProcess counts finished steps and chooses each stage's progress slice;
                // both preparation copies count, even when there is no instruction comment.
                currentProcess += 1;        // 一つ実行したら進める

                // オリジナルのインストラクションコメントファイルも作業フォルダにコピー
                if (destICTempPath != null)
                {
                    rtn = FileOperationUtilities.CopyFile(new FileInfo(orgICPath), orgICTempPath);
                    if (rtn != ResultCode.NORMAL)
                    {
                        return rtn;
                    }
                }

                currentProcess += 1;       // 一つ実行したら進める

                // コンバートオプションが有効な場合は最初にコンバートかける


                if (IsTrue(process & PROCESSJOB_CONVERT))
                {
                    // コンバート処理
                    rtn = ConvertExec(currentProcess, progRange, ref destTempPath, orgPath, destICTempPath, ref orgTempPath, ref orgICTempPath, out convertItem);
                    if (rtn != ResultCode.NORMAL)
                    {
                        return rtn;
                    }

                    currentProcess += 1;

                    // 新規コンバート＋復号化なら新規プログレスバー扱い
                    if (IsTrue(process & PROCESSJOB_DECRYPT))
                    {
                        // Conversion already used the decrypt password, so the decrypt step is
                        // skipped but still counted, keeping the encrypt slice after both.
                        currentProcess += 1;
                    }
                }
                else if (IsTrue(process & PROCESSJOB_DECRYPT))             // 復号化のみ
                {
                    // Decryption runs on its own only when no conversion is selected.
                    rtn = DecryptExec(currentProcess, progRange, ref destTempPath, ref destICTempPath, ref orgTempPath, ref orgICTempPath);
                    if (rtn != ResultCode.NORMAL)
                    {
                        return rtn;
                    }

                    currentProcess += 1;
                }
                if (IsTrue(process & PROCESSJOB_ENCRYPT))
                {
                    // Encryption runs last, on the output of conversion or decryption if either
                    // ran, otherwise on the temp copy of the original.
                    rtn = EncryptExec(currentProcess, progRange, ref destTempPath, orgPath, destICTempPath, ref orgTempPath, ref orgICTempPath);
                    if (rtn != ResultCode.NORMAL)
                    {
                        return rtn;
                    }
                    currentProcess += 1;
                }


                // Moves the finished temp files, which orgTempPath and orgICTempPath now point at,
                // to the final output path recomputed inside.
                rtn = CopyWithProcessHelper(process, orgPath, ref destPath, orgICPath, destICPath, orgTempPath, orgICTempPath, folder, copy, ref newWorkItem, ref deleteItem, convertItem);
                if (rtn != ResultCode.NORMAL)
                {
                    return rtn;
                }
                // A move to a different path removes the source file set only after the result is
                // in place; a copy, or a move onto the same path, keeps it, and in that case a
                // converted result loses its link path.
                if (copy == false && orgPath.ToUpper() != destPath.ToUpper())
                {
                    //移動処理であり、かつ、移動元と移動先が異なる場合は移動元を削除
                    FileOperationUtilities.DeleteItemFileSet(this.workItem);
                }
                else if (IsTrue(process & PROCESSJOB_CONVERT))
                {
                    newWorkItem.LinkFilePath = string.Empty;
                }
                if (IsTrue(process & PROCESSJOB_ENCRYPT))
                {
                    // The new item is marked as being in an encrypted location only when the
                    // folder's own auto-encryption password was used, not for a manual or reply
                    // password.
                    if (bEncryptFolder && encryptPassword == this.autoEncryptPassword)
                    {
                        FileOperation.Instance.Processor.SetEncryptedLocation(newWorkItem, true);
                    }
                }
                else if (IsTrue(process & PROCESSJOB_DECRYPT))
                {
                    // Decryption without re-encryption marks the new item as no longer in an
                    // encrypted location.
                    FileOperation.Instance.Processor.SetEncryptedLocation(newWorkItem, false);
                }

                overwriteItem = deleteItem;

                // 書き込みが終わった非常ドライブのキャッシュをクリアする
                FileOperationUtilities.DeviceFlush(Path2.GetDrivePath(destPath));
            }
            finally
            {
                // 作業フォルダのファイルを削除する
                foreach (string tmpPath in deleteTempPaths)
                {
                    // Cleanup runs on every exit, including early returns and exceptions.
                    if (File.Exists(tmpPath))
                    {
                        FileOperationUtilities.DeleteFile(new FileInfo(tmpPath));
                    }
                }
            }

            return rtn;
        }

       

        /// <summary>
        /// ファイルコピー処理(プロセス付き)
        /// </summary>
        /// <returns></returns>
        private ResultCode CopyWithProcessHelper(
            uint process,
            string orgPath, ref string destPath,
            string orgICPath, string destICPath,
            string srcPath, string srcICPath,
            Folder folder,
            bool copy,
            ref WorkItemProperties newWorkItem,
            ref WorkItemProperties deleteItem,
            WorkItemProperties convertItem)
        {
            ResultCode rtn = ResultCode.NORMAL;

            // The final move reports into the 90 to 99 slice left free by FileCopyWithProcess.
            progressMin = 90;
            progressMax = 99;

            // 出力パスの計算
            destPath = this.OutputPath;
            // Output paths are recomputed here, so rename options and the existing-file check
            // reflect the state at the moment of the move.
            if (srcICPath != null)
            {
                destICPath = FileOperationUtilities.GetInstructionCommentFileName(destPath);
            }
            // 作業フォルダのアクセス可否のチェック
            rtn = FileOperationUtilities.DirectoryAccessCheck(Path.GetDirectoryName(destPath));
            if (rtn != ResultCode.NORMAL) return rtn;

            // 処理用のパス
            bool useCopyMode = File.Exists(DictationXML.GetManagementFileName(orgPath));            // 管理ファイルがある

            // 削除
            if (deleteItem != null)
            {
                // The cached destination item's files are deleted without checking the result, and
                // the direct-delete branch below only logs errors, so the move goes ahead either
                // way.
                FileOperationUtilities.DeleteItemFileSet(deleteItem);
            }
            else
            {   // 削除
                // すでにファイルが存在していたら消しておく必要がある
                try
                {
                    File.Delete(destPath);
                    if (destICPath != null)
                    {
                        File.Delete(destICPath);
                    }
                    File.Delete(DictationXML.GetManagementFileName(destPath));
                }
                catch (Exception ex)
                {
                    Logging.Error(className, "Execute", String.Empty, ex);
                }
            }

            // コピー
            WorkItemProperties dstWorkItem = (convertItem != null) ? new WorkItemProperties(convertItem) : new WorkItemProperties(workItem);       //先にコピー
            // The new item starts from the converter's result when conversion produced one, else
            // from the source item, and its location fields are rewritten for the output path.
            dstWorkItem.FolderPath   = Path.GetDirectoryName(destPath);
            if (Folder.IsNetworkFolder(destPath))
            {
                dstWorkItem.Location = LocationStatus.On_Network;
            }
            dstWorkItem.FileName = Path.GetFileName(destPath);
            dstWorkItem.InstructionCommentName = (destICPath != null) ? Path.GetFileName(destICPath) : "";

            // Encryption state follows the stages: encrypted if ENCRYPT ran, cleared if only
            // DECRYPT ran, otherwise copied from the base item.
            if (IsTrue(process & PROCESSJOB_ENCRYPT))
            {
                dstWorkItem.IsEncrypted = true;
            }
            else if (IsTrue(process & PROCESSJOB_DECRYPT))
            {
                dstWorkItem.IsEncrypted = false;
            }

            if (copy == true)
            {
                dstWorkItem.GUID = Guid.NewGuid();
            }
            // A missing recording time is taken from the source item, or as a last resort read
            // from the header of the temp file when the result is not encrypted; failures there
            // are ignored.
            if (dstWorkItem.RecordingTime == 0)
            {
                if (workItem.RecordingTime > 0)
                {
                    dstWorkItem.RecordingTime = workItem.RecordingTime;
                }
                else
                {
                    if (dstWorkItem.IsEncrypted == false)
                    {
                        try
                        {
                            //pa上のワークアイテムなら
                            bool isDeviceFolder = FileOperation.Instance.Processor.IsDeviceFolder(srcPath);
                            // nonvpn is true only for a device-folder source while VPN mode is on.
                            bool nonvpn = isDeviceFolder && RemoteSession.IsVpnMode;
                            DssHeaderControl dhControl = DssHeaderControl.GetHeaderControl(srcPath, nonvpn);

                            if (dhControl != null)
                            {
                                dstWorkItem.RecordingTime = dhControl.RecTimeLength;
                                dhControl.Dispose();
                            }
                        }
                        catch (Exception)
                        {
                            //とれなければ何もしない(もともと情報がない扱い)
                        }
                    }
                }
            }

            // A managed destination checks write authority per file and moves the instruction
            // comment before the audio file, so a refused comment stops the audio move.
            if (folder != null)
            {
                // コピー先が管理フォルダ
                string orgManageFile = DictationXML.GetManagementFileName(orgPath);
                string destManageFile = DictationXML.GetManagementFileName(destPath);

                // Both authority objects are disposed in finally on every exit path.
                FileAccessAuthority destAuth = FileAccessAuthority.GetAuthority(destPath);

                FileAccessAuthority destICAuth = FileAccessAuthority.GetAuthority(destICPath);
                try
                {
                    if (srcICPath != null)
                    {
                        if (destICAuth.IsAuthority)
                        {
                            rtn = FileOperationUtilities.MoveFile(new FileInfo(srcICPath), destICPath);
                        }
                        else
                        {
                            rtn = RESULT_DEST_NOT_REGISTERED;
                        }
                        if (rtn != ResultCode.NORMAL)
                        {
                            // On failure the temp comment is deleted, unless the source path is
                            // the original comment itself.
                            if (orgICPath.ToUpper() != srcICPath.ToUpper())        // メモリ書き出しのCドライブ書き出しの時はコピーされていないので不整合が出る
                            {
                                FileOperationUtilities.DeleteFile(new FileInfo(srcICPath));
                            }
                        }
                    }
                    //ファイルの移動
                    if (rtn == ResultCode.NORMAL)
                    {
                        if (destAuth.IsAuthority)
                        {
                            rtn = FileOperationUtilities.MoveFile(new FileInfo(srcPath), destPath);
                        }
                        else
                        {
                            rtn = RESULT_DEST_NOT_REGISTERED;
                        }
                        // The management file is copied for a copy and moved for a move; its
                        // result does not change rtn.
                        if (rtn == ResultCode.NORMAL && File.Exists(orgManageFile))  //管理ファイル
                        {
                            if (copy)   // コピー
                            {
                                FileOperationUtilities.CopyFile(new FileInfo(orgManageFile), destManageFile);
                            }
                            else    // move
                            {
                                FileOperationUtilities.MoveFile(new FileInfo(orgManageFile), destManageFile);
                            }
                        }
                        if (rtn != ResultCode.NORMAL)
                        {
                            // On failure the temp audio file is deleted, unless the source path is
                            // the original itself.
                            if (orgPath.ToUpper() != srcPath.ToUpper())        // メモリ書き出しのCドライブ書き出しの時はコピーされていないので不整合が出る
                            {
                                FileOperationUtilities.DeleteFile(new FileInfo(srcPath));
                            }
                        }
                    }
                    // 管理情報
                    if (rtn == ResultCode.NORMAL)
                    {
                        newWorkItem = dstWorkItem;
                        newWorkItem.LastMovedDate = DateTime.Now;
                        // A new job number is given when the source had no management file or this
                        // is a copy, except in Backup folders.
                        if (useCopyMode == false || copy == true)
                        {
                            if (folder.MyFolderType != FolderType.Backup)    // 振りなおし
                            {
                                FileOperationUtilities.SetNewJobNumber(newWorkItem, false, true);
                            }
                        }

                        // Management data for the new item is saved under lock whether or not a
                        // management file already exists.
                        DictationXML dstXml = new DictationXML(destPath, newWorkItem.ObjectKind);
                        dstXml.Lock();
                        try
                        {
                            if (File.Exists(destManageFile))
                            {
                                dstXml.SaveAll(newWorkItem);
                            }
                            else
                            {
                                dstXml.SaveAll(newWorkItem);
                            }
                        }
                        finally
                        {
                            dstXml.Unlock();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Error(className, "CopyWithProcessHelper", "to management folder", ex);
                    rtn = RESULT_ERROR;
                }
                finally
                {
                    destAuth.Dispose();
                    destICAuth.Dispose();
                }
            }
            else
            {
                // コピー先が管理フォルダではない
                string orgManageFile = DictationXML.GetManagementFileName(orgPath);
                string destManageFile = DictationXML.GetManagementFileName(destPath);

                try
                {
                    // Unmanaged destination: audio, instruction comment and management file are
                    // moved in that order, each only if the previous move succeeded, without
                    // write-authority checks.
                    rtn = FileOperationUtilities.MoveFile(new FileInfo(srcPath), destPath);
                    if (rtn == ResultCode.NORMAL)
                    {
                        if (srcICPath != null)
                        {
                            rtn = FileOperationUtilities.MoveFile(new FileInfo(srcICPath), destICPath);
                        }
                    }

                    if (rtn == ResultCode.NORMAL)
                    {
                        if (File.Exists(orgManageFile))  //管理ファイル
                        {
                            rtn = FileOperationUtilities.MoveFile(new FileInfo(orgManageFile), destManageFile);
                        }
                    }

                    if (rtn == ResultCode.NORMAL)
                    {
                        newWorkItem = dstWorkItem;
                        newWorkItem.LastMovedDate = DateTime.Now;
                        // Management data is saved only when a management file now exists at the
                        // destination.
                        if (File.Exists(destManageFile))  //管理ファイル
                        {
                            DictationXML dstXml = new DictationXML(destPath, newWorkItem.ObjectKind);
                            dstXml.Lock();
                            try
                            {
                                dstXml.SaveAll(newWorkItem);
                            }
                            finally
                            {
                                dstXml.Unlock();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.Error(className, "CopyWithProcessHelper", "to unmanaged folder", ex);
                    rtn = RESULT_ERROR;
                }
            }
            return rtn;
        }


        /// <summary>
        /// Decrypt(復号化)を行う
        /// </summary>
        /// <param name="progRange">個々の移動処理で何%分割なのか</param>
        /// <param name="destPath"></param>
        /// <param name="destICPath"></param>
        /// <param name="srcPath"></param>
        /// <param name="srcICPath"></param>
        /// <returns></returns>
        private ResultCode DecryptExec(int currentProcess, int progRange, 
                                       ref string destPath, ref string destICPath,
                                       ref string srcPath, ref string srcICPath)
        {
            ResultCode rtn = ResultCode.NORMAL;
            Logging.Info(className, "Execute", "Decrypt");

            // 移動先ファイルを変更
            destPath = this.DecryptRename(destPath);

            progressMin = Math.Min((int)(currentProcess * progRange), 99);     //個々のコンバート処理での進捗を考慮
            // With an instruction comment the slice is split: for currentProcess 2 and progRange
            // 30 the audio reports 60 to 75 and the comment 76 to 89; without a comment the audio
            // reports 60 to 89.
            progressMax = (srcICPath != null) ? Math.Min(progressMin + progRange / 2, 99) : Math.Min(progressMin + progRange - 1, 99);

            // EncDecCallback maps the library's progress into the current slice and returns 1 once
            // a cancel has been requested.
            rtn = FileOperationUtilities.ConvertHeaderResult(DssCryptMulti.DecryptFile(destPath,
                                                                                     srcPath,
                                                                                     this.decryptPassword,
                                                                                     EncDecCallback,
                                                                                     (int)0,
                                                                                     false)
                                                            );

            // The comment is decrypted only after the audio succeeded.
            if (rtn == ResultCode.NORMAL && srcICPath != null)     // 管理ファイルがあることが前提
            {
                // 復号化
                progressMin = progressMax + 1;
                progressMax = Math.Min((currentProcess + 1) * progRange - 1, 99);     //個々のコンバート処理での進捗を考慮
                destICPath = this.DecryptRename(destICPath);

                rtn = FileOperationUtilities.ConvertHeaderResult(DssCryptMulti.DecryptFile(destICPath,
                                                                                         srcICPath,
                                                                                         this.decryptPassword,
                                                                                         EncDecCallback,
                                                                                         (int)0,
                                                                                         false)
                                                                 );
            }

            // The decrypted files become the input for later stages; the encrypted temp copies
            // stay in the caller's cleanup list.
            srcPath = destPath;
            srcICPath = destICPath;

            // On failure the partial outputs are removed here, since the caller's cleanup list
            // does not hold the renamed names.
            if (rtn != ResultCode.NORMAL)   // 失敗したら作業フォルダのファイルを削除する
            {
                FileOperationUtilities.DeleteFile(new FileInfo(destPath));        // decrypt前ファイルはすでにdeletetempfilesに登録してある
                if (destICPath != null)
                {
                    FileOperationUtilities.DeleteFile(new FileInfo(destICPath));
                }
            }

            return rtn;
        }


        /// <summary>
        /// コンバート処理
        /// </summary>
        /// <param name="progRange">個々の移動処理で何%分割なのか</param>
        /// <param name="destPath"></param>
        /// <param name="destICPath"></param>
        /// <param name="srcPath"></param>
        /// <param name="srcICPath"></param>
        /// <returns></returns>
        private ResultCode ConvertExec(int currentProcess, int progRange,
                                       ref string destPath, 
                                       string orgPath, string destICPath,
                                       ref string srcPath, ref string srcICPath, out WorkItemProperties convertItem)
        {
            ResultCode rtn = ResultCode.NORMAL;
            convertItem = null;

            Logging.Info(className, "Execute", "Convert");

            // 移動先ファイルを変更
            destPath = this.ConvertRename(destPath);

            // The whole slice goes to the converter; for currentProcess 2 and progRange 22 it is
            // 44 to 65.
            progressMin = Math.Min((int)(currentProcess * progRange), 99);     //個々のコンバート処理での進捗を考慮
            progressMax = Math.Min(progressMin + progRange - 1, 99);
            FormatConverter converter = new FormatConverter();

            // The source reference keeps the original work item's properties but points at the
            // temp files; the destination carries only folder, file and comment names.
            WorkItemProperties src = new WorkItemProperties(workItem);
            src.FolderPath = Path.GetDirectoryName(srcPath);
            src.FileName = Path.GetFileName(srcPath);
            src.InstructionCommentName = (srcICPath != null) ? Path.GetFileName(srcICPath) : "";

            DictationReference srcDict = new DictationReference(src);

            WorkItemProperties dst = new WorkItemProperties();
            dst.FolderPath = Path.GetDirectoryName(destPath);
            dst.FileName = Path.GetFileName(destPath);
            dst.InstructionCommentName = (destICPath != null) ? Path.GetFileName(destICPath) : "";

            DictationReference dstDict = new DictationReference(dst);

            // Preparation gets the decrypt password, so encrypted input is decrypted as part of
            // the conversion.
            rtn = converter.Preparation(dstDict, srcDict, this.decryptPassword, this.convertFormat);
            if (rtn == ResultCode.NORMAL)
            {
                ConverterStatus status = ConverterStatus.Unprocessing;
                int progInt = 0;

                rtn = converter.Start(false);
                // Polling loop. It is not entered when the converter fails to start; otherwise it
                // ends only on Complete or Interruption, so Stop after a cancel has to lead to
                // Interruption, and that turns into RESULT_ERROR.
                while (rtn == ResultCode.NORMAL)
                {
                    converter.GetStatus(out status);
                    if (status == ConverterStatus.Interruption)
                    {
                        rtn = RESULT_ERROR;
                        break;
                    }
                    if (status == ConverterStatus.Complete)
                    {
                        // The converter's first assumed destination item becomes convertItem, the
                        // base of the new work item in CopyWithProcessHelper.
                        convertItem = converter.assumedDestDictations[0];
                        break;
                    }

                    converter.GetProgress(out progInt);
                    // Converter progress is scaled into the slice, for example 50 percent in 44 to
                    // 65 gives 50*21/100+44 = 54, capped at 99.
                    int setProgress = Math.Min(progInt * (progressMax - progressMin) / 100 + progressMin, 99);

                    if (CallUpdateProgress(setProgress))     // 進捗表示し、中断指示があったか確認
                    {
                        converter.Stop();
                    }
                    // Polls every 100 milliseconds; the calling thread is blocked until the
                    // conversion ends.
                    Thread.Sleep(100);
                }
            }
            // The converter is disposed whatever the outcome.
            converter.Dispose();
            converter = null;
            // The input is deleted only when it is neither the original nor the output; orgPath is
            // the original's real path, so the temp copy of the original is deleted here as well.
            if (srcPath.ToUpper() != orgPath.ToUpper()
                && srcPath.ToUpper() != destPath.ToUpper()) // （#3200回避）作成途中に指定した 出力フォルダにファイルが残らないために必要
            {
                FileOperationUtilities.DeleteFile(new FileInfo(srcPath));        // decrypt前ファイルはすでにdeleteTempFilesに登録してある
                if (srcICPath != null)
                {
                    FileOperationUtilities.DeleteFile(new FileInfo(srcICPath));
                }
            }
            // 移動元を変更
            srcPath = destPath;
            // The new comment path is derived from the converted file's name rather than from
            // destICPath.
            srcICPath = (destICPath != null) ? FileOperationUtilities.GetInstructionCommentFileName(destPath) : null;

            // On failure the partial outputs are deleted.
            if (rtn != ResultCode.NORMAL)   // 失敗したら作業フォルダのファイルを削除する
            {
                FileOperationUtilities.DeleteFile(new FileInfo(destPath));        // decrypt前ファイルはすでにdeleteTempFilesに登録してある
                if (destICPath != null)
                {
                    FileOperationUtilities.DeleteFile(new FileInfo(destICPath));
                }
            }

            return rtn;
        }


        /// <summary>
        /// Encrypt(暗号化)を行う
        /// </summary>
        /// <param name="progRange">個々の移動処理で何%分割なのか</param>
        /// <param name="destPath"></param>
        /// <param name="destICPath"></param>
        /// <param name="srcPath"></param>
        /// <param name="srcICPath"></param>
        /// <returns></returns>
        private ResultCode EncryptExec(int currentProcess, int progRange,
                                       ref string destPath, string orgPath, string destICPath, 
                                       ref string srcPath, ref string srcICPath)
        {
            ResultCode rtn = ResultCode.NORMAL;
            Logging.Info(className, "Execute", "Encrypt");

            // 移動先ファイルを変更
            destPath = this.EncryptRename(destPath);

            progressMin = Math.Min((int)(currentProcess * progRange), 99);     //個々のコンバート処理での進捗を考慮
            // Slice split as in DecryptExec; after a conversion with CONVERT|ENCRYPT,
            // currentProcess 3 and progRange 22 give 66 to 77 for the audio and 78 to 87 for a
            // comment.
            progressMax = (srcICPath != null) ? Math.Min(progressMin + progRange / 2, 99) : Math.Min(progressMin + progRange - 1, 99);

            rtn = FileOperationUtilities.ConvertHeaderResult(DssCryptMulti.EncryptFile( destPath,
                                                                                        srcPath,
                                                                                        this.encryptPassword,
                                                                                        EncDecCallback,
                                                                                        (int)0,
                                                                                        false)
                                                            );

            if (rtn == ResultCode.NORMAL && srcICPath != null)     // 管理ファイルがあることが前提
            {
                // 暗号化
                progressMin = progressMax + 1;
                progressMax = Math.Min((currentProcess + 1) * progRange - 1, 99);     //個々のコンバート処理での進捗を考慮
                destICPath = this.EncryptRename(destICPath);

                rtn = FileOperationUtilities.ConvertHeaderResult(DssCryptMulti.EncryptFile(destICPath,
                                                                                        srcICPath,
                                                                                        this.encryptPassword,
                                                                                        EncDecCallback,
                                                                                        (int)0,
                                                                                        false)
                                                                );
            }

            // The unencrypted input is removed when it is an intermediate or temp file, as in
            // ConvertExec.
            if (srcPath.ToUpper() != orgPath.ToUpper()
                && srcPath.ToUpper() != destPath.ToUpper())   //（#3200回避）作成途中に指定した 出力フォルダにファイルが残らないために必要
            {
                FileOperationUtilities.DeleteFile(new FileInfo(srcPath));        // decrypt前ファイルはすでにdeleteTempFilesに登録してある
                if (srcICPath != null)
                {
                    FileOperationUtilities.DeleteFile(new FileInfo(srcICPath));
                }
            }

            // 移動元を変更
            srcPath = destPath;
            // The encrypted files become the input for the final move.
            srcICPath = destICPath;

            if (rtn != ResultCode.NORMAL)   // 失敗したら作業フォルダのファイルを削除する
            {
                FileOperationUtilities.DeleteFile(new FileInfo(destPath));        // decrypt前ファイルはすでにdeleteTempFilesに登録してある
                if (destICPath != null)
                {
                    FileOperationUtilities.DeleteFile(new FileInfo(destICPath));
                }
            }

            return rtn;
        }


        /// <summary>
        /// リネーム作業
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string SpecifiedRename(string path)
        {
            if (workItem == null)
            {
                return path;
            }

            // Only the base name of newName is used and the current extension kept, for example
            // newName memo.txt turns D:\out\a.$wma into D:\out\memo.$wma.
            if(newName!= null)
            {
                path = Path2.Combine(Path.GetDirectoryName(path),
                    Path.GetFileNameWithoutExtension(newName)+Path.GetExtension(path));
            }

            return path;
        }


        /// <summary>
        /// 復号化ファイル名
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string DecryptRename(string path)
        {
            if (workItem == null)
            {
                return path;
            }

            if (IsProcessDecrypt())
            {
                string ext = Path.GetExtension(path);
                // Removes the marker that EncryptRename adds, so .$dss becomes .dss; an extension
                // without it stays as is.
                ext = ext.Replace(".$", ".");
                path = Path2.Combine(Path.GetDirectoryName(path),
                    Path.GetFileNameWithoutExtension(path) + ext);
            }

            return path;
        }


        /// <summary>
        /// コンバートファイル名
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string ConvertRename(string path)
        {
            if (workItem == null)
            {
                return path;
            }

            if (IsProcessConvert())
            {
                // The extension is replaced by the target format's, for example any DS2 mode gives
                // .ds2 and any WMA mode .wma.
                path = Path2.Combine(Path.GetDirectoryName(path),
                    Path.GetFileNameWithoutExtension(path) + GetExtention(ToFileFormat(convertFormat)));
            }

            return path;
        }


        /// <summary>
        /// 暗号化ファイル名
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string EncryptRename(string path)
        {
            DssFileFormat format = DssFileFormat.Unknown;

            if (workItem == null)
            {
                return path;
            }

            if (IsProcessEncrypt())
            {
                if (workItem != null)
                {
                    format = workItem.FileFormat;
                }
                // The target format wins over the item's own format, since the file being
                // encrypted is the converted one.
                if (convertFormat != AudioFormat.None)
                {
                    format = ToFileFormat(convertFormat);
                }
                // DS2 files keep their extension; other formats get a $ after the dot, so .wav
                // becomes .$wav, and an empty extension stays empty.
                if (format != DssFileFormat.DS2)
                {
                    string ext = Path.GetExtension(path);
                    if (ext.Length >= 1) ext = ext.Insert(1, "$");
                    path = Path2.Combine(Path.GetDirectoryName(path),
                                         Path.GetFileNameWithoutExtension(path) + ext);
                }
            }

            return path;
        }


        /// <summary>
        /// カスタム(任意フォーマット)リネーム
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string CustomRename(string path)
        {
            string ret = path;

            try
            {
                // The pattern sees the work item's properties but the file name produced by the
                // earlier steps; only the base name of its result is used and the current
                // extension kept. Any exception leaves the path unchanged.
                DictationRename rename = new DictationRename(renameFormat, renameFormatSeparator);
                DictationReference file = new DictationReference(workItem);
                file.FileName = Path.GetFileName(path);

                string name = Path.GetFileNameWithoutExtension(rename.GetFileName(file));

                ret = Path2.Combine(Path.GetDirectoryName(path),
                                    name + Path.GetExtension(path));
            }
            catch (Exception)
            {
                ret = path;
            }


            return ret;
        }


        /// <summary>
        /// 同名ファイルが存在する場合は連番のファイル名にする
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string FileExistRename(string path)
        {
            string ret = path;
            // ファイルが存在しているか確認
            if (autoRename && File.Exists(path))
            {
                // Runs only when AutoRename is on and the file exists; the sequential name comes
                // from FilenameGenerater.
                FilenameGenerater.GetSequentialName(out ret, ret);
            }
            return ret;
        }

        /// <summary>
        /// データ更新呼出し共通ルーチン
        /// </summary>
        /// <param name="progress"></param>
        private bool CallUpdateProgress(int progress)
        {
            if (callbackFunc != null)
            {
                if (callbackFunc(progress))
                {
                    cancel = true;
                }
            }
            // Returns the cancel flag, so a caller sees true after any earlier cancel, even when
            // no delegate is set.
            return cancel;
        }


        /// <summary>
        /// ファイルコピー時のCallback
        /// </summary>
        /// <param name="copySize"></param>
        /// <param name="totalSize"></param>
        /// <returns></returns>
        private bool CallUpdateProgressHelper(long copySize, long totalSize)
        {
            // Turns bytes copied into a percentage, for example 512 of 2048 gives 25.
            int convertedProgress = (int)(((double)copySize / (double)totalSize) * 100.0);
            return CallUpdateProgress(convertedProgress);
        }


        /// <summary>
        /// Audioフォーマットをファイルフォーマットに変換
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private DssFileFormat ToFileFormat(AudioFormat format)
        {
            DssFileFormat fileFormat;

            switch (format)
            {
                case AudioFormat.None:
                    fileFormat = DssFileFormat.Unknown;
                    break;
                case AudioFormat.DSS_Mode_1:
                case AudioFormat.DSS_Mode_2:
                    fileFormat = DssFileFormat.DSS;
                    break;
                case AudioFormat.DS2_Mode_1:
                case AudioFormat.DS2_Mode_2:
                case AudioFormat.DS2_Mode_3:
                    fileFormat = DssFileFormat.DS2;
                    break;
                case AudioFormat.WMA_Mode_1:
                case AudioFormat.WMA_Mode_2:
                case AudioFormat.WMA_Mode_3:
                case AudioFormat.WMA_Mode_4:
                case AudioFormat.WMA_Mode_5:
                case AudioFormat.WMA_Mode_6:
                case AudioFormat.WMA_Mode_7:
                case AudioFormat.WMA_Mode_8:
                    fileFormat = DssFileFormat.WMA;
                    break;
                // Any other audio format maps to WAV.
                default:
                    fileFormat = DssFileFormat.WAV;
                    break;
            }


            return fileFormat;
        }


        /// <summary>
        /// ファイル名生成時に入る拡張子の取得
        /// </summary>
        /// <param name="fileFormat"></param>
        /// <returns></returns>
        private string GetExtention(DssFileFormat fileFormat)
        {
            string ext = "";

            switch (fileFormat)
            {
                case DssFileFormat.DSS:
                    ext = ".dss";
                    break;
                case DssFileFormat.DS2:
                    ext = ".ds2";
                    break;
                // MP3 shares the .wma extension; Unknown and unlisted formats give an empty
                // extension.
                case DssFileFormat.MP3:
                case DssFileFormat.WMA:
                    ext = ".wma";
                    break;
                case DssFileFormat.WAV:
                    ext = ".wav";
                    break;
            }


            return ext;
        }


        /// <summary>
        /// 出力パスを取得
        /// </summary>
        /// <returns></returns>
        private string GetDestFolderPath()
        {
            string path = "";

            if (this.destFolder != null && this.destFolder.TargetPath != null)
            {
                path = this.destFolder.TargetPath.PathIs;

                Folder folderInfo = FileOperation.Instance.Processor.GetFolder(this.destFolder.IDString);

                // Online state is checked once per instance and cached in onlineFolder: -1 means
                // not checked yet, 1 online, 0 offline. A folder the processor does not know
                // counts as online.
                if(onlineFolder < 0)
                {
                    onlineFolder = 1;
                    if (folderInfo != null)
                    {
                        onlineFolder = Folder.IsOnline(path, true) ? 1 : 0;
                    }
                }

                // Offline処理がEnableしていたらパスの書き換え
                if (folderInfo != null && onlineFolder == 0 && this.enableOffline)
                {
                    // The offline path replaces the target path only when one exists; otherwise
                    // the target path is used even when offline.
                    string offlinePath = FileOperation.Instance.Processor.GetOfflinePath(folderInfo);
                    if (!string.IsNullOrEmpty(offlinePath))
                    {
                        path = offlinePath;
                    }
                }
            }

            return path;
        }


        /// <summary>
        /// 作業フォルダ内のパスを取得
        /// </summary>
        /// <returns></returns>
        private string GetTempPath(string path)
        {
            string tempPath = string.Empty;
            try
            {
                // Creates the work folder under the system temp folder if needed and keeps only
                // the file name of the given path.
                string workFolderPath = Path2.Combine(Path.GetTempPath(), "Minoza");
                Directory.CreateDirectory(workFolderPath);
                tempPath = Path2.Combine(workFolderPath, Path.GetFileName(path));
            }
            catch (Exception ex)
            {
                // On failure the error is logged and an empty string is returned.
                Logging.Error(className, "GetTempPath", string.Empty, ex);
            }
            return tempPath;
        }


        /// <summary>
        /// Enc Dec プログレス呼出し
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private byte EncDecCallback(int progress, int param)
        {
            // Same scaling as the conversion loop: the library's percentage is mapped into
            // progressMin to progressMax and capped at 99. Returns 1 once a cancel has been
            // requested, 0 otherwise.
            int setProgress = Math.Min(progress * (progressMax - progressMin) / 100 + progressMin, 99);
            byte rtn = 0;

            if (CallUpdateProgress(setProgress))     // 進捗表示し、中断指示があったか確認
            {
                rtn = 1;
            }

            return rtn;
        }
        #endregion

        #endregion
    }
}
