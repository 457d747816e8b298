/*
 * Decrypts, or for the two DoEncrypt command kinds encrypts, each listed dictation and document of
 * one folder in place through FileCopyAutoConvert, on the worker thread CommandBase starts.
 * ThreadFunc merges both lists, suspends the folder's watch, holds the class-wide workSync for the
 * whole loop and calls ProcessItem for each item, collecting failures in errorItems. ProcessItem
 * picks the password, runs the copy and swaps the old item for the new one in the folder cache.
 * UpdateProgressNotify, called from the worker and from the base timer, combines itemIndex with
 * itemProgress. The command ends with AfterProcess followed by NotifyAsyncCommandCompleted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DSS.DictationLib;
using DSS.FileOperationLib.CommandParams;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;

namespace DSS.FileOperationLib.CommandProc
{
    /// <summary>
    /// Asynchronous decryption, or encryption for the DoEncrypt commands, of listed items of a
    /// folder: each item is replaced in its folder by its decrypted (encrypted) file, with its
    /// management file and the folder cache updated.
    /// </summary>
    internal sealed class DecryptFileCommand : CommandBase
    {
        private const string className = "DecryptFileCommand";

        /// <summary>Held while a command of this class works on its items: the commands work one after another.</summary>
        private static readonly object workSync = new object();

        /// <summary>
        /// Items that failed, with their codes; passed to the completion notification even when
        /// empty.
        /// </summary>
        private readonly List<ERROR_WORKITEM> errorItems = new List<ERROR_WORKITEM>();
        private string fileName = string.Empty;
        private string folderName = string.Empty;
        /// <summary>
        /// Written by the worker thread and read by the timer thread in UpdateProgressNotify.
        /// </summary>
        private int itemCount;
        private int itemIndex;
        private int itemProgress;

        /// <summary>
        /// Progress is refreshed once per second.
        /// </summary>
        internal DecryptFileCommand(DateTime started, AsyncCommand command)
            : base(command, started, new TimeSpan(0, 0, 0, 1, 0))
        {
            Logging.Debug(className, "Constructor", Logging.Args(started, command));
        }

        /// <summary>True for the commands that encrypt.</summary>
        private bool IsEncrypt
        {
            get
            {
                // Every other command kind decrypts.
                return this.CommandType == AsyncCommand.DoEncryptDictationFile || this.CommandType == AsyncCommand.DoEncryptDocumentFile;
            }
        }

        /// <summary>Progress over all items: each item has an equal share.</summary>
        public sealed override void UpdateProgressNotify()
        {
            // Zero items are treated as one to avoid dividing by zero. Example: 4 items, itemIndex
            // 1, itemProgress 50 gives (100 + 50) / 4 = 37.
            int count = Math.Max(this.itemCount, 1);
            int progress = (Volatile.Read(ref this.itemIndex) * 100 + Volatile.Read(ref this.itemProgress)) / count;
            this.SetProgress(progress, this.folderName, this.fileName, -1);
        }

        public sealed override void ThreadFunc(object param)
        {
            // Thread.Name can be set only once, so it is set only while the thread is unnamed.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = className;
            }
            Logging.Info(className, "ThreadFunc", Logging.Args(param));

            // The processor of the start is kept: a Terminate during the work empties FileOperation.Instance.
            FileOperationProcessor processor = FileOperation.Instance.Processor;
            DecryptFileParam decryptParam = param as DecryptFileParam;
            // A missing parameter or folder still ends the command and notifies completion, with
            // FILE_OPE_PARAMETER_ERROR and an empty error list.
            if (decryptParam == null || decryptParam.Folder == null)
            {
                Logging.Warn(className, "ThreadFunc", ResultCode.FILE_OPE_PARAMETER_ERROR.ToString());
                this.AfterProcess(this);
                processor.NotifyAsyncCommandCompleted(this.CommandType, ResultCode.FILE_OPE_PARAMETER_ERROR, this.errorItems);
                return;
            }

            // Dictations come first, then documents; a null list is skipped.
            List<WorkItemProperties> items = new List<WorkItemProperties>();
            if (decryptParam.DictationList != null)
            {
                items.AddRange(decryptParam.DictationList);
            }
            if (decryptParam.DocumentList != null)
            {
                items.AddRange(decryptParam.DocumentList);
            }
            this.itemCount = items.Count;
            this.folderName = decryptParam.Folder.TargetName != null ? decryptParam.Folder.TargetName.NameIs : string.Empty;

            ResultCode result = ResultCode.SUCCESS;
            // When the folder is not found, items are processed from the lists as given and no
            // folder cache is updated.
            Folder folder = processor.GetFolder(decryptParam.Folder.IDString);
            if (folder != null)
            {
                folder.SuspendWatch();
            }
            // Entered before the try block; the finally releases it and resumes the folder's watch
            // even when the loop throws.
            Monitor.Enter(workSync);
            try
            {
                foreach (WorkItemProperties listed in items)
                {
                    // Checked before each item; items not yet reached are neither processed nor
                    // listed as errors.
                    if (this.IsAborted() || this.IsCanceled())
                    {
                        result = ResultCode.FILE_OPE_FILE_OPERATION_CANCEL;
                        break;
                    }
                    // The cached item is the current one; the listed reference may be older.
                    WorkItemProperties item = (folder != null ? FileOperationProcessor.GetWorkItemPropertiesFromCache(folder, listed.FilePath) : null) ?? listed;
                    this.fileName = item.FileName;
                    // Resetting to 0 shows the new item starting at its share, e.g. item 3 of 4
                    // starts at 50.
                    Volatile.Write(ref this.itemProgress, 0);
                    this.UpdateProgressNotify();

                    ResultCode itemResult = this.ProcessItem(decryptParam.Folder, folder, item);
                    // A cancel from ProcessItem (the password dialog, or an abort during the copy)
                    // ends the loop without an error entry.
                    if (itemResult == ResultCode.FILE_OPE_FILE_OPERATION_CANCEL)
                    {
                        result = itemResult;
                        break;
                    }
                    if (itemResult != ResultCode.SUCCESS)
                    {
                        ERROR_WORKITEM error;
                        error.code = itemResult;
                        error.item = item;
                        this.errorItems.Add(error);
                        // result keeps the first failure's code: if A fails with X and B fails
                        // with Y, result is X and both items are listed.
                        if (result == ResultCode.SUCCESS)
                        {
                            result = itemResult;
                        }
                    }
                    // Failed items also count as done, so progress keeps moving forward.
                    Interlocked.Increment(ref this.itemIndex);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(className, "ThreadFunc", string.Empty, ex);
                // Any exception replaces the result gathered so far.
                result = ResultCode.FILE_OPE_INTERNAL_ERROR;
            }
            finally
            {
                Monitor.Exit(workSync);
                if (folder != null)
                {
                    folder.ResumeWatch();
                }
            }

            // The command is out of the working table before listeners hear of completion.
            this.AfterProcess(this);
            processor.NotifyAsyncCommandCompleted(this.CommandType, result, this.errorItems);
        }

        /// <summary>Decrypts (encrypts) one item in its place; SUCCESS also when there is nothing to do.</summary>
        private ResultCode ProcessItem(FolderReference folderRef, Folder folder, WorkItemProperties item)
        {
            // Decrypting skips items that are not encrypted; encrypting skips items that already
            // are. Both cases count as SUCCESS.
            if (item.IsEncrypted != !this.IsEncrypt)
            {
                return ResultCode.SUCCESS;
            }
            // The transcription module encrypts dictations only toward mail and FTP folders (the
            // rule of FileCopyAutoConvert); elsewhere there is nothing to do.
            if (this.IsEncrypt
                && FileOperation.Instance.Processor.MyModuleType == ModuleType.TranscriptionModule
                && item.ObjectKind == WorkItemKind.Dictation
                && folderRef.FolderType != FolderType.DictationEmail
                && folderRef.FolderType != FolderType.DictationFTP)
            {
                return ResultCode.SUCCESS;
            }
            string password = null;
            // An enabled folder password with text wins. When decrypting, the item's
            // reply-encryption password comes next. Otherwise the user is asked, and a cancel
            // there stops the whole command.
            if (folderRef.Password != null && folderRef.Password.Enabled && !string.IsNullOrEmpty(folderRef.Password.PasswordIs))
            {
                password = folderRef.Password.PasswordIs;
            }
            else if (!this.IsEncrypt && item.ReplyEncryption != null && !string.IsNullOrEmpty(item.ReplyEncryption.Password))
            {
                password = item.ReplyEncryption.Password;
            }
            else if (!this.FileCopyAutoConvert_DisplayEncryptDialog(out password, item.FileName))
            {
                return ResultCode.FILE_OPE_FILE_OPERATION_CANCEL;
            }

            FileCopyAutoConvert autoCopy = new FileCopyAutoConvert(folderRef, item);
            // No format conversion; only the encryption changes.
            autoCopy.ConvertFormat = OptionManagement.AudioFormat.None;
            autoCopy.DecryptPassword = this.IsEncrypt ? null : password;
            autoCopy.EncryptPassword = this.IsEncrypt ? password : null;
            // A file already holding the new name is never replaced; an item whose new name is its
            // own (a DS2 file keeps its extension) is replaced in its place under its name.
            autoCopy.AutoRename = !string.Equals(autoCopy.OutputPath, item.FilePath, StringComparison.OrdinalIgnoreCase);
            autoCopy.UpdateProgress = new FileCopyAutoConvert.ProgressCallback(this.FileCopyProgress);

            WorkItemProperties newItem;
            WorkItemProperties overwriteItem;
            ResultCode result = autoCopy.Execute(false, out newItem, out overwriteItem);
            if (result != ResultCode.SUCCESS)
            {
                Logging.FailedError(result, className, "ProcessItem", item.FilePath);
                // A failure caused by abort or cancel becomes a cancel, so the loop stops instead
                // of listing the item as failed.
                return (this.IsAborted() || this.IsCanceled()) ? ResultCode.FILE_OPE_FILE_OPERATION_CANCEL : result;
            }
            if (this.IsEncrypt)
            {
                FileCopyAutoConvert.EncryptType type;
                string used;
                // Logged only when the output really is encrypted.
                if (autoCopy.IsEncrypted(out type, out used))
                {
                    FileOperation.Instance.Processor.OperationLog.ItemEncrypted(newItem);
                }
            }
            if (folder != null)
            {
                // Under the folder lock, the old item and any overwritten item are removed only if
                // the cache still holds them, then the new item is added.
                lock (folder.workItemSync)
                {
                    if (folder.WorkItems.ContainsKey(item.FilePath))
                    {
                        folder.DeleteItem(item, Folder.EventType.Innner);
                    }
                    if (overwriteItem != null && folder.WorkItems.ContainsKey(overwriteItem.FilePath))
                    {
                        folder.DeleteItem(overwriteItem, Folder.EventType.Innner);
                    }
                    folder.AddItem(newItem, Folder.EventType.Innner);
                }
            }
            return ResultCode.SUCCESS;
        }

        /// <summary>Progress of the current item; true stops it.</summary>
        private bool FileCopyProgress(int progress)
        {
            // Clamped to 0–100, so a report of 120 counts as 100 and cannot push the total past
            // the next item's share.
            Volatile.Write(ref this.itemProgress, Math.Max(0, Math.Min(100, progress)));
            this.UpdateProgressNotify();
            // Returning true asks the copy to stop.
            return this.IsAborted() || this.IsCanceled();
        }
    }
}
