/*
 * Uploads dictations and plain files into a recorder folder on a worker thread. ThreadFunc puts
 * the dictations first and the plain files after them in one item list. It passes each item to
 * UploadItem and records each failure in errorItems. UploadItem settles name clashes and copies
 * either a dictation's file set or a single file. On a move, it also removes the source and drops
 * the item from its source folder's cache. The copy callback FileCopyProgress writes itemProgress
 * and remainSize, and UpdateProgressNotify combines them with itemIndex. Both the parameter-error
 * path and the normal path finish with AfterProcess and then NotifyAsyncCommandCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DSS.CommonGUILib;
using DSS.DictationLib;
using DSS.FileOperationLib.CommandParams;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;
using DSS.PlayerLib;

namespace DSS.FileOperationLib.CommandProc
{
    /// <summary>
    /// Asynchronous upload to a recorder folder: each dictation (with its instruction comment and
    /// management file) and each plain file is copied, or moved, into the folder.
    /// </summary>
    internal sealed class UploadDictationCommand : CommandBase
    {
        private const string className = "UploadDictationCommand";

        /// <summary>
        /// Holds one entry per item whose result was neither SUCCESS nor cancel. It is handed to
        /// the completion notice on both paths, and is empty on the parameter-error path.
        /// </summary>
        private readonly List<ERROR_WORKITEM> errorItems = new List<ERROR_WORKITEM>();
        private string folderName = string.Empty;
        private string fileName = string.Empty;
        /// <summary>
        /// Holds the bytes still to copy in the current file. It stays -1 until the first copy
        /// callback. It is read and written through Interlocked because it is a 64-bit value shared
        /// between threads.
        /// </summary>
        private long remainSize = -1;
        private int itemCount;
        /// <summary>
        /// Counts the items already handled, whether they failed, were skipped or succeeded. It
        /// combines with itemProgress (0 to 100 for the current file) to give the overall
        /// percentage.
        /// </summary>
        private int itemIndex;
        private int itemProgress;

        internal UploadDictationCommand(DateTime started)
            : base(AsyncCommand.UploadToDevice, started, new TimeSpan(0, 0, 0, 1, 0))
        {
            Logging.Debug(className, "Constructor", Logging.Args(started));
        }

        /// <summary>Progress over all items: each item has an equal share.</summary>
        public sealed override void UpdateProgressNotify()
        {
            // Math.Max keeps the divisor at 1 or more, so an empty upload list cannot divide by
            // zero.
            int count = Math.Max(this.itemCount, 1);
            // Each finished item counts 100, and the current file adds its own 0 to 100. Example:
            // with 4 items, itemIndex 1 and itemProgress 50, the result is (100 + 50) / 4 = 37.
            int progress = (Volatile.Read(ref this.itemIndex) * 100 + Volatile.Read(ref this.itemProgress)) / count;
            this.SetProgress(progress, this.folderName, this.fileName, Interlocked.Read(ref this.remainSize));
        }

        public sealed override void ThreadFunc(object param)
        {
            // A thread's name can be set only once, so it is named only when it has no name yet.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = className;
            }
            Logging.Info(className, "ThreadFunc", Logging.Args(param));

            UploadDictationParam uploadParam = param as UploadDictationParam;
            if (uploadParam == null || uploadParam.DestFolder == null)
            {
                Logging.Warn(className, "ThreadFunc", ResultCode.FILE_OPE_PARAMETER_ERROR.ToString());
                this.AfterProcess(this);
                FileOperation.Instance.Processor.NotifyAsyncCommandCompleted(this.CommandType, ResultCode.FILE_OPE_PARAMETER_ERROR, this.errorItems);
                return;
            }

            // Dictations first, then the plain files, as items of their folders.
            List<WorkItemProperties> items = new List<WorkItemProperties>();
            if (uploadParam.DictationList != null)
            {
                items.AddRange(uploadParam.DictationList);
            }
            // Items at an index below this count are dictations, which is how the flag passed to
            // UploadItem is worked out.
            int dictationCount = items.Count;
            if (uploadParam.FileList != null)
            {
                foreach (string path in uploadParam.FileList)
                {
                    items.Add(new WorkItemProperties(WorkItemKind.Unknown) { FolderPath = Path.GetDirectoryName(path), FileName = Path.GetFileName(path) });
                }
            }
            this.itemCount = items.Count;
            this.folderName = uploadParam.DestFolder.TargetName.NameIs;
            string destDir = uploadParam.DestFolder.TargetPath.PathIs;

            ResultCode result = ResultCode.SUCCESS;
            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // This is checked before each item. A cancel replaces any error code already
                    // in result, and the remaining items are not uploaded.
                    if (this.IsAborted() || this.IsCanceled())
                    {
                        result = ResultCode.FILE_OPE_FILE_OPERATION_CANCEL;
                        break;
                    }
                    WorkItemProperties item = items[i];
                    this.fileName = item.FileName;
                    // This is reset so the previous file's 100 percent does not carry over into
                    // the new item's progress.
                    Volatile.Write(ref this.itemProgress, 0);
                    this.UpdateProgressNotify();

                    ResultCode itemResult = this.UploadItem(uploadParam, destDir, item, i < dictationCount);
                    // A cancelled item (prompt closed, or the copy cancelled) is not an error.
                    if (itemResult != ResultCode.SUCCESS && itemResult != ResultCode.FILE_OPE_FILE_OPERATION_CANCEL)
                    {
                        ERROR_WORKITEM error;
                        error.code = itemResult;
                        error.item = item;
                        this.errorItems.Add(error);
                        // result keeps only the first error code. Later failures appear only in
                        // errorItems.
                        if (result == ResultCode.SUCCESS)
                        {
                            result = itemResult;
                        }
                    }
                    Interlocked.Increment(ref this.itemIndex);
                }
                // The destination drive is flushed after the loop, including after a cancel.
                FileOperationUtilities.DeviceFlush(Path2.GetDrivePath(destDir));
            }
            catch (Exception ex)
            {
                Logging.Error(className, "ThreadFunc", string.Empty, ex);
                // An exception replaces any earlier result, but the errorItems gathered so far are
                // still reported.
                result = ResultCode.FILE_OPE_INTERNAL_ERROR;
            }

            this.AfterProcess(this);
            FileOperation.Instance.Processor.NotifyAsyncCommandCompleted(this.CommandType, result, this.errorItems);
        }

        /// <summary>
        /// Copies (moves) one item into destDir. A name that is taken there is renamed when
        /// AutoRename is set, otherwise the user chooses rename, overwrite or skip (CANCEL).
        /// </summary>
        private ResultCode UploadItem(UploadDictationParam uploadParam, string destDir, WorkItemProperties item, bool dictation)
        {
            string destPath = Path2.Combine(destDir, item.FileName);
            if (File.Exists(destPath))
            {
                bool rename = uploadParam.AutoRename;
                if (!rename)
                {
                    using (PromptFileRenameOverwite dialog = new PromptFileRenameOverwite(item.FileName))
                    {
                        // Progress is stopped while the modal prompt is shown and restarted once
                        // the user has answered.
                        this.EndProgress();
                        ProgressWindow.ShowForm(dialog);
                        this.RestartProgress();
                        if (dialog.SelectedAction == PromptFileRenameOverwite.SelectAction.RENAME)
                        {
                            rename = true;
                        }
                        else if (dialog.SelectedAction != PromptFileRenameOverwite.SelectAction.OVERWRITE)
                        {
                            // Any answer other than rename or overwrite, such as closing the
                            // prompt, skips the item as a cancel, which ThreadFunc does not record
                            // as an error.
                            return ResultCode.FILE_OPE_FILE_OPERATION_CANCEL;
                        }
                    }
                }
                if (rename)
                {
                    // destPath is replaced by a sequential name generated from the taken path.
                    // Only its file name part is used for a dictation.
                    FilenameGenerater.GetSequentialName(out destPath, destPath);
                }
            }

            bool move = uploadParam.Effect == CopyEffect.EFFECT_MOVE;
            ResultCode result;
            if (dictation)
            {
                if (move)
                {
                    // On a move, the dictation is first closed in every player so its source files
                    // can be removed.
                    Player.CloseDictationWithAllPlayer(item.FilePath);
                }
                result = FileOperationUtilities.CopyItemFileSet(item, destDir, Path.GetFileName(destPath), this.FileCopyProgress, move);
            }
            else
            {
                // The destination path comes first in this call. The file is deleted again if the
                // copy fails or is cancelled.
                result = FileCopyWithProgress.Copy(destPath, item.FilePath, this.FileCopyProgress);
                // The source is deleted only after a copy that returned NORMAL.
                if (result == ResultCode.NORMAL && move)
                {
                    try
                    {
                        // The source's attributes are cleared first, so that a read-only source
                        // can still be deleted.
                        File.SetAttributes(item.FilePath, FileAttributes.Normal);
                        File.Delete(item.FilePath);
                    }
                    catch (Exception ex)
                    {
                        Logging.Error(className, "UploadItem", item.FilePath, ex);
                        // Here the copy already exists in destDir while the source remains in
                        // place.
                        result = ResultCode.FILE_OPE_FILE_ACCESS_ERROR;
                    }
                }
            }
            Logging.FailedError(result, className, "UploadItem", item.FilePath);

            // A moved item leaves its folder's cache.
            Folder folder = move && result == ResultCode.NORMAL ? FileOperation.Instance.Processor.GetFolder(item.FolderPath) : null;
            if (folder != null)
            {
                // workItemSync is the same lock that the folder queries take. The key check skips
                // items that are not in the cache.
                lock (folder.workItemSync)
                {
                    if (folder.WorkItems.ContainsKey(item.FilePath))
                    {
                        folder.DeleteItem(item, Folder.EventType.Innner);
                    }
                }
            }
            return result;
        }

        /// <summary>Progress of the current file; true stops it.</summary>
        private bool FileCopyProgress(long copySize, long totalSize)
        {
            // Example: 32768 of 131072 bytes gives 25. FileCopyWithProgress.Copy never passes a
            // totalSize below 1.
            Volatile.Write(ref this.itemProgress, (int)(copySize * 100 / totalSize));
            Interlocked.Exchange(ref this.remainSize, totalSize - copySize);
            this.UpdateProgressNotify();
            // Returning true makes the running copy stop and report a cancel.
            return this.IsAborted() || this.IsCanceled();
        }
    }
}
