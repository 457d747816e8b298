/*
 * Runs one asynchronous file command on a dedicated STA background thread, optionally with a
 * progress window that a thread-pool timer refreshes at the command's interval. Start opens the
 * window, starts the timer, then launches Run, which calls the subclass's ThreadFunc and runs
 * AfterProcess itself if ThreadFunc throws before finishing. Subclasses poll IsAborted and
 * IsCanceled between steps and report through SetProgress. The shared dialogs close the progress
 * window first and reopen it afterwards with RestartProgress. The volatile flags are written and
 * read across the worker thread, the timer thread and the thread that calls SafeAbort.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DSS.CommonGUILib;
using DSS.DictationLib;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;

namespace DSS.FileOperationLib.CommandProc
{
    /// <summary>
    /// Asynchronous command: Start runs ThreadFunc on its own thread, with an optional progress
    /// window that UpdateProgressNotify refreshes at the command's interval. The command ends with
    /// AfterProcess, which takes it out of the processor's working-command table.
    /// </summary>
    internal abstract class CommandBase
    {
        private const string className = "CommandBase";

        /// <summary>How long SafeAbort(true) waits for the command's thread to end.</summary>
        private static readonly TimeSpan ABORT_WAIT = TimeSpan.FromSeconds(30);

        /// <summary>How long AfterProcess waits for Start's caller to register the command.</summary>
        private static readonly TimeSpan REGISTER_WAIT = TimeSpan.FromSeconds(5);

        private readonly AsyncCommand commandType;
        private readonly DateTime started;
        private readonly TimeSpan interval;
        /// <summary>
        /// Set once by Start; SafeAbort joins it.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Calls OnProgressTimer every interval; disposed by AfterProcess, or by Start when
        /// starting fails.
        /// </summary>
        private System.Threading.Timer progressTimer;
        /// <summary>
        /// Set by SafeAbort and never reset; ThreadFunc must poll IsAborted, and AfterProcess stops
        /// waiting for registration once it is set.
        /// </summary>
        private volatile bool aborted;
        /// <summary>
        /// Latched copy of the window's Cancel press, so the answer holds after the window has been
        /// closed.
        /// </summary>
        private volatile bool canceled;
        /// <summary>
        /// Set by AfterProcess; stops timer refreshes, keeps RestartProgress from reopening the
        /// window, and tells Run not to run AfterProcess a second time.
        /// </summary>
        private volatile bool finished;

        /// <summary>Progress window; null when the command runs without one.</summary>
        protected ShowProgress showProgress;

        /// <param name="command">kind of the command</param>
        /// <param name="started">time the caller asked for the command</param>
        /// <param name="interval">interval of the progress refresh</param>
        protected CommandBase(AsyncCommand command, DateTime started, TimeSpan interval)
        {
            this.commandType = command;
            this.started = started;
            this.interval = interval;
        }

        /// <summary>Kind of the command.</summary>
        internal AsyncCommand CommandType
        {
            get { return this.commandType; }
        }

        /// <summary>The command's work, run on its own thread; it ends by calling AfterProcess.</summary>
        public abstract void ThreadFunc(object param);

        /// <summary>Shows the current progress; called at the command's interval while it runs.</summary>
        public abstract void UpdateProgressNotify();

        /// <summary>Opens the progress window when asked, then starts ThreadFunc(param) on a new thread.</summary>
        internal bool Start(object param, bool showProgressWindow)
        {
            Logging.Info(className, "Start", Logging.Args(this.commandType, this.started, showProgressWindow));
            try
            {
                if (showProgressWindow)
                {
                    this.showProgress = new ShowProgress(this.commandType);
                    this.showProgress.Show();
                }
                // The due time equals the period, so the first refresh comes one interval after
                // Start: with a 1-second interval, at 1 s, 2 s, 3 s and so on.
                this.progressTimer = new System.Threading.Timer(this.OnProgressTimer, null, this.interval, this.interval);
                this.thread = new Thread(this.Run);
                // A background thread does not keep the process alive when the foreground threads
                // end.
                this.thread.IsBackground = true;
                // Dialogs are shown from the command's thread.
                this.thread.SetApartmentState(ApartmentState.STA);
                this.thread.Start(param);
                return true;
            }
            catch (Exception ex)
            {
                Logging.Error(className, "Start", this.commandType.ToString(), ex);
                // On failure the timer and window are torn down here because AfterProcess never
                // runs for a command whose thread did not start; the caller only sees false.
                if (this.progressTimer != null)
                {
                    this.progressTimer.Dispose();
                }
                this.EndProgress();
                return false;
            }
        }

        /// <summary>Asks the command to stop; with wait, waits (a while) until its thread has ended.</summary>
        internal void SafeAbort(bool wait)
        {
            Logging.Info(className, "SafeAbort", Logging.Args(this.commandType, wait));
            // Only a request: the work stops when ThreadFunc next checks IsAborted.
            this.aborted = true;
            Thread worker = this.thread;
            // Not joined from the worker itself, which would only block for the full ABORT_WAIT.
            // Join returns after 30 seconds even if the thread is still running, and SafeAbort
            // does not report which happened.
            if (wait && worker != null && worker != Thread.CurrentThread)
            {
                worker.Join(ABORT_WAIT);
            }
        }

        /// <summary>True once SafeAbort was called.</summary>
        protected internal bool IsAborted()
        {
            return this.aborted;
        }

        /// <summary>True once the user cancelled the command in its progress window.</summary>
        protected internal bool IsCanceled()
        {
            ShowProgress window = this.showProgress;
            // Once canceled is true it stays true.
            if (window != null && window.Canceled)
            {
                this.canceled = true;
            }
            return this.canceled;
        }

        /// <summary>Shows progress (0 to 100) in the progress window, when there is one.</summary>
        protected void SetProgress(int progress, string toFolder, string fileName, long remainSize)
        {
            ShowProgress window = this.showProgress;
            // Without a window, progress is dropped.
            if (window != null)
            {
                window.SetProgress(progress, toFolder, fileName, remainSize);
            }
        }

        /// <summary>Closes the progress window (it can be shown again with RestartProgress).</summary>
        protected void EndProgress()
        {
            ShowProgress window = this.showProgress;
            if (window != null)
            {
                // Records a Cancel press into canceled before the window goes away.
                this.IsCanceled();
                window.Close();
            }
        }

        /// <summary>Shows the progress window again after EndProgress.</summary>
        protected void RestartProgress()
        {
            ShowProgress window = this.showProgress;
            // A dialog that ends after AfterProcess has run leaves the window closed.
            if (window != null && !this.finished)
            {
                window.Show();
            }
        }

        /// <summary>
        /// End of a command: stops the progress refresh, closes the progress window and takes the
        /// command out of the processor's working-command table.
        /// </summary>
        protected void AfterProcess(CommandBase command)
        {
            Logging.Debug(className, "AfterProcess", Logging.Args(command.CommandType));
            // Set first, so a timer callback that fires during teardown returns without touching
            // the closing window.
            command.finished = true;
            if (command.progressTimer != null)
            {
                command.progressTimer.Dispose();
            }
            command.EndProgress();

            // The caller registers the command right after Start returns, so a very short command
            // can end before it is registered; it waits for that unless the command was aborted
            // (Terminate empties the table before it aborts).
            FileOperation operation = FileOperation.Instance;
            // Without an instance there is no table, so nothing is removed.
            if (operation == null)
            {
                return;
            }
            FileOperationProcessor processor = operation.Processor;
            // Each pass stops on one of three outcomes: Remove returns true because the command
            // was registered; the command was aborted; or more than 5 seconds have passed, after
            // which the command is left as it is. Sleeping outside the lock lets the registering
            // caller take workingCommandSync in the meantime.
            DateTime limit = DateTime.Now + REGISTER_WAIT;
            while (true)
            {
                lock (processor.workingCommandSync)
                {
                    if (processor.workingCommand.Remove(command) || command.aborted || DateTime.Now > limit)
                    {
                        break;
                    }
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>Asks for a password for the named file; false when the user cancels.</summary>
        protected bool FileCopyAutoConvert_DisplayEncryptDialog(out string password, string name)
        {
            // password stays null when the dialog is cancelled or left empty.
            password = null;
            // The progress window stays closed while the modal dialog is up.
            this.EndProgress();
            using (Form dialog = new Form())
            {
                dialog.Name = "PasswordDialog";
                dialog.Text = "Password";
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;
                dialog.TopMost = true;
                dialog.ClientSize = new Size(320, 100);
                dialog.StartPosition = FormStartPosition.Manual;
                dialog.Location = ShowProgress.GetStartPosition(dialog.Size);
                Label label = new Label();
                label.Text = name;
                label.SetBounds(12, 10, 296, 20);
                TextBox text = new TextBox();
                text.Name = "passwordText";
                text.UseSystemPasswordChar = true;
                text.SetBounds(12, 34, 296, 22);
                Button ok = new Button();
                ok.Name = "okButton";
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(152, 66, 75, 26);
                Button cancel = new Button();
                cancel.Name = "cancelButton";
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(233, 66, 75, 26);
                dialog.Controls.AddRange(new Control[] { label, text, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // An empty password counts as a cancel, so an empty string is never returned.
                bool result = dialog.ShowDialog() == DialogResult.OK && text.Text.Length > 0;
                if (result)
                {
                    password = text.Text;
                }
                // Reopens the progress window after either outcome.
                this.RestartProgress();
                return result;
            }
        }

        /// <summary>True when the folder can be written.</summary>
        protected bool CheckFolderAccess(string path)
        {
            // Any result code other than NORMAL means the folder cannot be written.
            return FileOperationUtilities.DirectoryAccessCheck(path) == ResultCode.NORMAL;
        }

        /// <summary>Lets the user edit the job data of a downloaded item.</summary>
        protected void JobDataEdit(WorkItemProperties item, EditJobDataCommonDialog.StyleType style, string drive, string text, bool flag)
        {
            // With a null item, the progress window is left open and nothing is edited.
            if (item == null)
            {
                return;
            }
            this.EndProgress();
            using (Form dialog = new Form())
            {
                dialog.Name = "EditJobData";
                dialog.Text = string.IsNullOrEmpty(text) ? "Job Data" : text;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;
                dialog.TopMost = true;
                dialog.ClientSize = new Size(320, 160);
                dialog.StartPosition = FormStartPosition.Manual;
                dialog.Location = ShowProgress.GetStartPosition(dialog.Size);
                Label label = new Label();
                label.Text = drive + " " + item.FileName;
                label.SetBounds(12, 10, 296, 20);
                dialog.Controls.Add(label);
                // The three boxes are stacked 28 pixels apart (y = 34, 62, 90). Their index order
                // ties each box to the field written back after OK, and null values are shown as
                // empty text.
                string[] names = { "authorText", "workTypeText", "notesText" };
                string[] values = { item.AuthorID, item.WorkTypeID, item.Notes };
                TextBox[] boxes = new TextBox[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    boxes[i] = new TextBox();
                    boxes[i].Name = names[i];
                    boxes[i].Text = values[i] ?? string.Empty;
                    boxes[i].SetBounds(12, 34 + i * 28, 296, 22);
                    dialog.Controls.Add(boxes[i]);
                }
                Button ok = new Button();
                ok.Name = "okButton";
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(152, 126, 75, 26);
                Button cancel = new Button();
                cancel.Name = "cancelButton";
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(233, 126, 75, 26);
                dialog.Controls.AddRange(new Control[] { ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // Cancel leaves the item unchanged.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    item.AuthorID = boxes[0].Text;
                    item.WorkTypeID = boxes[1].Text;
                    item.Notes = boxes[2].Text;
                }
            }
            // Runs after the dialog is disposed.
            this.RestartProgress();
        }

        /// <summary>Copies the job data edited on the source item to the downloaded item.</summary>
        protected void CopyJobData(WorkItemProperties dest, WorkItemProperties src, EditJobDataCommonDialog.StyleType style, string drive)
        {
            if (dest == null || src == null)
            {
                return;
            }
            // The in-memory item is updated first; the management file is then rewritten with the
            // same three values through the callback.
            dest.AuthorID = src.AuthorID;
            dest.WorkTypeID = src.WorkTypeID;
            dest.Notes = src.Notes;
            FileOperationUtilities.UpdateManageFile(dest, xml =>
            {
                xml.AuthorID = dest.AuthorID;
                xml.WorkTypeID = dest.WorkTypeID;
                xml.Notes = dest.Notes;
            });
        }

        /// <summary>Renames a downloaded item after the download rename format.</summary>
        protected void CustomRenameItem(ref WorkItemProperties item, WorkItemProperties src, bool autoRename, ArrayList renameFormat, uint separator)
        {
            // Without a rename format, the item keeps its name.
            if (item == null || renameFormat == null || renameFormat.Count == 0)
            {
                return;
            }
            string name = new DictationRename(renameFormat, separator).GetFileName(new DictationReference(item));
            // Names that differ only in case count as equal, so no rename happens.
            if (string.Equals(name, item.FileName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            string dest = Path2.Combine(item.FolderPath, name);
            if (System.IO.File.Exists(dest))
            {
                // Without automatic renaming an existing file keeps the item's name.
                if (!autoRename)
                {
                    // Without autoRename, an existing file at the new name makes the item keep its
                    // name.
                    return;
                }
                // dest is replaced by a sequential name derived from it.
                FilenameGenerater.GetSequentialName(out dest, dest);
            }
            // A copy of the item is passed, so item itself changes only after the file set has
            // been written under the new name in the same folder. On failure the item keeps its
            // old name.
            if (FileOperationUtilities.CopyItemFileSet(new WorkItemProperties(item), item.FolderPath, System.IO.Path.GetFileName(dest), null, true) != ResultCode.NORMAL)
            {
                return;
            }
            item.FileName = System.IO.Path.GetFileName(dest);
            if (!string.IsNullOrEmpty(item.InstructionCommentName))
            {
                // The instruction comment name is derived from the new path, so it follows the
                // renamed file.
                item.InstructionCommentName = System.IO.Path.GetFileName(FileOperationUtilities.GetInstructionCommentFileName(dest));
            }
            // Logged against src when given, otherwise against the renamed item.
            FileOperation.Instance.Processor.OperationLog.ItemRenamed(src ?? item, item.FileName);
        }

        /// <summary>Copies an item of a folder into the backup folder.</summary>
        protected void BackupItem(Folder folder, WorkItemProperties item, object arg3, bool flag, object arg5, FileCopyAutoConvert.ProgressCallback callback)
        {
            Folder backup = FileOperation.Instance.Processor.GetFolderFromType(FolderType.Backup);
            if (item == null || backup == null)
            {
                return;
            }
            // The backup keeps the item's file name unless a file of that name is already in the
            // backup folder.
            string dest = Path2.Combine(backup.TargetPath, item.FileName);
            if (System.IO.File.Exists(dest))
            {
                FilenameGenerater.GetSequentialName(out dest, dest);
            }
            // Turns a byte count into a percentage for callback, e.g. 512 of 2048 bytes gives 25.
            // The copy continues or stops according to callback's return; without a callback the
            // lambda returns false.
            FileCopyWithProgress.CopyCallback progress = (copied, total) => callback != null && callback((int)(copied * 100 / total));
            ResultCode ret = FileOperationUtilities.CopyItemFileSet(item, backup.TargetPath, System.IO.Path.GetFileName(dest), progress, false);
            if (ret != ResultCode.NORMAL)
            {
                Logging.Warn(className, "BackupItem", item.FilePath + " (" + (folder != null ? folder.TargetPath : string.Empty) + "): " + ret);
                return;
            }
            // The backup item is a copy of the item carrying the backup folder, the final name,
            // the backup time and the original path.
            WorkItemProperties backupItem = new WorkItemProperties(item);
            backupItem.FolderPath = backup.TargetPath;
            backupItem.FileName = System.IO.Path.GetFileName(dest);
            if (!string.IsNullOrEmpty(item.InstructionCommentName))
            {
                backupItem.InstructionCommentName = System.IO.Path.GetFileName(FileOperationUtilities.GetInstructionCommentFileName(dest));
            }
            backupItem.BackupDate = DateTime.Now;
            backupItem.OriginalLocation = item.FilePath;
            DictationXMLLib.DictationXML xml = new DictationXMLLib.DictationXML(backupItem.FilePath, backupItem.ObjectKind);
            // The management XML is written while locked and unlocked in finally, even if SaveAll
            // throws.
            xml.Lock();
            try
            {
                xml.SaveAll(backupItem);
            }
            finally
            {
                xml.Unlock();
            }
            // Adds the copy to the backup folder's item cache.
            backup.AddItem(backupItem, Folder.EventType.Innner);
        }

        /// <summary>Converts an item of a folder to the folder's auto-conversion format.</summary>
        protected void ConvertItem(out WorkItemProperties converted, Folder folder, WorkItemProperties item, string password, bool autoRename, bool originalDeletion, FileCopyAutoConvert.ProgressCallback callback)
        {
            converted = null;
            FolderReference folderRef;
            FileOperation.Instance.Processor.GetPCFolderReference(out folderRef, folder, false);
            // With no item, folder reference or auto-conversion setting, converted stays null.
            if (item == null || folderRef == null || folderRef.AutoConversion == null)
            {
                return;
            }
            FileCopyAutoConvert autoCopy = new FileCopyAutoConvert(folderRef, item);
            autoCopy.ConvertFormat = folderRef.AutoConversion.Format;
            // One password serves both to read an encrypted source and to encrypt the output.
            autoCopy.DecryptPassword = password;
            autoCopy.EncryptPassword = password;
            autoCopy.AutoRename = autoRename;
            autoCopy.UpdateProgress = callback;
            WorkItemProperties newItem;
            WorkItemProperties overwriteItem;
            ResultCode ret = autoCopy.Execute(!originalDeletion, out newItem, out overwriteItem);
            if (ret != ResultCode.NORMAL || newItem == null)
            {
                Logging.Warn(className, "ConvertItem", item.FilePath + ": " + ret);
                return;
            }
            // Under the folder's item lock, any overwritten item is dropped, the original is
            // dropped when originalDeletion is set, and the new item is added.
            lock (folder.workItemSync)
            {
                if (overwriteItem != null)
                {
                    folder.DeleteItem(overwriteItem, Folder.EventType.Innner);
                }
                if (originalDeletion)
                {
                    folder.DeleteItem(item, Folder.EventType.Innner);
                }
                folder.AddItem(newItem, Folder.EventType.Innner);
            }
            converted = newItem;
        }

        /// <summary>
        /// Entry point of the worker thread.
        /// </summary>
        private void Run(object param)
        {
            try
            {
                this.ThreadFunc(param);
            }
            catch (Exception ex)
            {
                Logging.Error(className, "Run", this.commandType.ToString(), ex);
                // When ThreadFunc throws before its own AfterProcess, this ends the command: the
                // timer stops, the window closes and the command leaves the table. No completion
                // is notified here.
                if (!this.finished)
                {
                    this.AfterProcess(this);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread at each timer tick.
        /// </summary>
        private void OnProgressTimer(object state)
        {
            if (this.finished)
            {
                return;
            }
            // Exceptions from UpdateProgressNotify are logged as warnings so they do not escape
            // the timer callback.
            try
            {
                this.UpdateProgressNotify();
            }
            catch (Exception ex)
            {
                Logging.Warn(className, "OnProgressTimer", this.commandType.ToString(), ex);
            }
        }
    }
}
