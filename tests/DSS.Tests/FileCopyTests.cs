/*
 * Tests copying a dictation between folders with format conversion, encryption and renaming, and
 * folder-wide encrypt and decrypt commands. The constructor stores folder options: Folder A
 * encrypts with a password and converts to DSS, Folder D converts to WMA. Dialogs are answered by
 * timers that poll the open forms and act on the form's own thread. RunCommand waits for a
 * command's completion event and keeps its error items in a static field for the next assert. A
 * private command class stands in for real work, so the progress window's cancel button can be
 * tested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib;
using DSS.FileOperationLib.CommandProc;
using DSS.FolderLib;
using OptionManagement;
using Xunit;
using static DSS.Tests.Library;

namespace DSS.Tests
{
    /// <summary>Copy with conversion and encryption (job 4), decrypt and encrypt of a folder's items (job 5).</summary>
    public class FileCopyTests : IDisposable
    {
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "fcp_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 16000 samples of a sine wave with amplitude 8000. At 8000 Hz this is two seconds, which
        /// the copy test expects as a recording time of 2000.
        /// </summary>
        private readonly short[] samples = Enumerable.Range(0, 16000).Select(i => (short)(Math.Sin(i / 10.0) * 8000)).ToArray();

        public FileCopyTests()
        {
            // Folder A: encryption with a password and conversion to DSS; Folder D: conversion to WMA (not possible here).
            OptionManager options = new OptionManager(this.settingsFolder);
            // GetCfgFdFolderList fills the null list through ref. The changed entries are written
            // back with SetCfgFdFolderList before the folders are created.
            ArrayList folders = null;
            options.GetCfgFdFolderList(ref folders);
            foreach (CfgFdFolder f in folders)
            {
                if (f.uiType == (uint)FolderType.FolderA)
                {
                    f.uiEncryption = 1;
                    f.strPassword = "pw";
                    f.uiAutoConversion = 1;
                    f.uiConversionFormat = (uint)AudioFormat.DSS_Mode_1;
                }
                if (f.uiType == (uint)FolderType.FolderD)
                {
                    f.uiEncryption = 1;
                    f.strPassword = "pw";
                    f.uiAutoConversion = 1;
                    f.uiConversionFormat = (uint)AudioFormat.WMA_Mode_1;
                }
            }
            options.SetCfgFdFolderList(folders);
            foreach (string name in new[] { "Folder A", "Folder B", "Folder C", "Folder D" })
            {
                Directory.CreateDirectory(this.Dir(name));
            }
        }

        /// <summary>
        /// Instance is null if the test failed before Start; termination comes before the folder is
        /// deleted.
        /// </summary>
        public void Dispose()
        {
            if (FileOperation.Instance != null)
            {
                FileOperation.Instance.Terminate();
            }
            Directory.Delete(this.settingsFolder, true);
        }

        private string Dir(string folder)
        {
            return Path.Combine(this.settingsFolder, "Data", "Dictation", folder);
        }

        private void Start()
        {
            // Starts as the document module; each test calls this itself, some after putting files
            // in place.
            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.DSSDocumentModule);
        }

        /// <summary>A WAV recording in Folder B with its management file.</summary>
        private WorkItemProperties WavInFolderB()
        {
            string path = Path.Combine(this.Dir("Folder B"), "rec.wav");
            // Writes a 16-bit mono PCM WAV file. The RIFF size is 36 plus 32000 data bytes, 32036.
            // The byte rate is 8000 × 2 = 16000 and the block align is 2. Each char array is
            // written as single ASCII bytes.
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + this.samples.Length * 2); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(this.samples.Length * 2);
                foreach (short s in this.samples) w.Write(s);
            }
            // The management file next to the recording gives it WAV format and an author, which
            // every copy must keep.
            WorkItemProperties item = new WorkItemProperties(WorkItemKind.Dictation) { FolderPath = this.Dir("Folder B"), FileName = "rec.wav", FileFormat = DssFileFormat.WAV, AuthorID = "AUTHOR1" };
            new DictationXML(path, WorkItemKind.Dictation).SaveAll(item);
            return item;
        }

        /// <summary>Answers the dialog named formName, when it opens, with action (run on its thread).</summary>
        private static System.Threading.Timer Answer(string formName, Action<Form> action)
        {
            // done lets the action run only once, although the timer keeps firing every 100 ms
            // until the caller disposes it.
            int done = 0;
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer(_ =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == formName && f.Visible);
                if (form != null && Interlocked.Exchange(ref done, 1) == 0)
                {
                    // BeginInvoke queues the action on the dialog's thread and returns at once, so
                    // the timer thread never blocks on a modal dialog.
                    form.BeginInvoke(new Action(() => action(form)));
                }
            }, null, 100, 100);
            return timer;
        }

        private static void Click(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true)[0]).PerformClick();
        }

        /// <summary>
        /// Error items of the last completed command, set by RunCommand's handler and read by a
        /// test after RunCommand returns.
        /// </summary>
        private static List<ERROR_WORKITEM> lastErrorItems;

        /// <summary>
        /// Unlike the download helper, this does not retry when busy: start must return ProcSuccess
        /// on its first call. The handler is removed before the event object is disposed.
        /// </summary>
        private static ResultCode RunCommand(Func<ResultCode> start)
        {
            ResultCode completed = ResultCode.FILE_OPE_INTERNAL_ERROR;
            using (ManualResetEvent ended = new ManualResetEvent(false))
            {
                Action<AsyncCommand, ResultCode, List<ERROR_WORKITEM>> handler = (c, r, e) => { completed = r; lastErrorItems = e; ended.Set(); };
                FileOperation.Instance.AsyncCommandCompleted += handler;
                Assert.Equal(ResultCode.ProcSuccess, start());
                Assert.True(ended.WaitOne(TimeSpan.FromSeconds(60)));
                FileOperation.Instance.AsyncCommandCompleted -= handler;
            }
            return completed;
        }

        [Fact]
        public void CopyConvertsAndEncryptsAndCopyBackDecrypts()
        {
            this.Start();
            WorkItemProperties item = this.WavInFolderB();

            WorkItemProperties encrypted, overwritten;
            Assert.Equal(ResultCode.NORMAL, new FileCopyAutoConvert(Ref(FolderType.FolderA), item).Execute(true, out encrypted, out overwritten));
            string encPath = Path.Combine(this.Dir("Folder A"), "rec.$dss");
            Assert.Equal(encPath, encrypted.FilePath);
            Assert.True(DssCryptMulti.IsEncrypted(encPath, false));
            Assert.True(File.Exists(item.FilePath));
            WorkItemProperties read;
            Assert.True(new DictationXML(encPath, WorkItemKind.Dictation).LoadFromManageFile(out read));
            Assert.True(read.IsEncrypted);
            Assert.Equal(DssFileFormat.DSS, read.FileFormat);
            Assert.Equal("AUTHOR1", read.AuthorID);
            // The management file records which folder encrypted the item.
            Assert.Equal(this.Dir("Folder A"), read.EncryptedLocation);
            Assert.Equal(2000, read.RecordingTime);

            // Back the other way: decrypted into Folder C, the samples are the recording's.
            FileCopyAutoConvert back = new FileCopyAutoConvert(Ref(FolderType.FolderC), encrypted) { DecryptPassword = "pw" };
            WorkItemProperties plain;
            Assert.Equal(ResultCode.NORMAL, back.Execute(true, out plain, out overwritten));
            Assert.Equal(Path.Combine(this.Dir("Folder C"), "rec.dss"), plain.FilePath);
            Assert.Equal(this.samples, DssFile.Load(plain.FilePath).Samples);
            Assert.True(new DictationXML(plain.FilePath, WorkItemKind.Dictation).LoadFromManageFile(out read));
            Assert.False(read.IsEncrypted);
            Assert.Equal("AUTHOR1", read.AuthorID);
        }

        [Fact]
        public void MoveOntoAnExistingNameRenames()
        {
            this.Start();
            WorkItemProperties item = this.WavInFolderB();
            File.WriteAllText(Path.Combine(this.Dir("Folder C"), "rec.wav"), "other");

            WorkItemProperties moved, overwritten;
            FileCopyAutoConvert move = new FileCopyAutoConvert(Ref(FolderType.FolderC), item) { AutoRename = true };
            Assert.Equal(ResultCode.NORMAL, move.Execute(false, out moved, out overwritten));
            Assert.Equal(Path.Combine(this.Dir("Folder C"), "rec(1).wav"), moved.FilePath);
            Assert.Equal("other", File.ReadAllText(Path.Combine(this.Dir("Folder C"), "rec.wav")));
            Assert.False(File.Exists(item.FilePath));
            Assert.False(File.Exists(DictationXML.GetManagementFileName(item.FilePath)));
            WorkItemProperties read;
            Assert.True(new DictationXML(moved.FilePath, WorkItemKind.Dictation).LoadFromManageFile(out read));
            Assert.Equal("rec(1).wav", read.FileName);
            Assert.Equal("AUTHOR1", read.AuthorID);
        }

        [Fact]
        public void RenameFormatNamesTheCopy()
        {
            this.Start();
            WorkItemProperties item = this.WavInFolderB();
            item.JobNumber = 42;
            FileCopyAutoConvert copy = new FileCopyAutoConvert(Ref(FolderType.FolderC), item) { RenameFormat = new ArrayList { 1u, 3u }, RenameFormatSeparator = '_' };
            Assert.Equal(Path.Combine(this.Dir("Folder C"), "AUTHOR1_0000042.wav"), copy.OutputPath);
        }

        [Fact]
        public void WrongPasswordFailedConversionAndCancelLeaveNoFile()
        {
            this.Start();
            WorkItemProperties item = this.WavInFolderB();
            WorkItemProperties encrypted, result, overwritten;
            new FileCopyAutoConvert(Ref(FolderType.FolderA), item).Execute(true, out encrypted, out overwritten);

            // A wrong password returns FILE_OPE_PASSWORD_ERROR and no result item.
            FileCopyAutoConvert wrong = new FileCopyAutoConvert(Ref(FolderType.FolderC), encrypted) { DecryptPassword = "bad" };
            Assert.Equal(ResultCode.FILE_OPE_PASSWORD_ERROR, wrong.Execute(true, out result, out overwritten));
            Assert.Null(result);

            // WMA cannot be written here: the conversion fails before anything reaches Folder D.
            Assert.NotEqual(ResultCode.NORMAL, new FileCopyAutoConvert(Ref(FolderType.FolderD), item).Execute(true, out result, out overwritten));

            FileCopyAutoConvert cancelled = new FileCopyAutoConvert(Ref(FolderType.FolderA), item);
            // Returning true once progress is above zero makes the move end without NORMAL.
            cancelled.UpdateProgress = progress => progress > 0;
            Assert.NotEqual(ResultCode.NORMAL, cancelled.Execute(false, out result, out overwritten));

            Assert.Empty(Directory.GetFiles(this.Dir("Folder C")));
            Assert.Empty(Directory.GetFiles(this.Dir("Folder D")));
            // Folder A holds only the encrypted copy and its management file from the first copy.
            Assert.Equal(2, Directory.GetFiles(this.Dir("Folder A")).Length);
            Assert.True(File.Exists(item.FilePath));
            // No temporary file named after the recording is left in the temporary directory's
            // subfolder.
            Assert.Empty(Directory.GetFiles(Path.Combine(Path.GetTempPath(), "Minoza"), "rec*"));
        }

        [Fact]
        public void EncryptItemsThenDecryptItemsOfAFolder()
        {
            DssFile.Create(8000, this.samples).Save(Path.Combine(this.Dir("Folder A"), "d1.dss"));
            DssFile.Create(8000, new short[800]).Save(Path.Combine(this.Dir("Folder A"), "d2.ds2"));
            this.Start();
            FolderReference folderA = Ref(FolderType.FolderA);
            CommandSpecification spec;

            // Encryption renames the DSS file to .$dss and marks each item encrypted, both in its
            // reference and in the file itself.
            Assert.Equal(ResultCode.SUCCESS, RunCommand(() => FileOperation.Instance.Processor.EncryptItems(
                AsyncCommand.DoEncryptDictationFile, folderA, List(FolderType.FolderA), null, DateTime.Now, out spec)));
            List<DictationReference> list = List(FolderType.FolderA);
            // A DS2 file is encrypted and decrypted under its own name.
            Assert.Equal(new[] { "d1.$dss", "d2.ds2" }, list.Select(d => d.FileName).OrderBy(n => n));
            Assert.True(list.All(d => d.IsEncrypted && DssCryptMulti.IsEncrypted(d.FilePath, false)));

            // Decryption restores the .dss name and the samples and removes the encrypted file.
            // Afterwards no command of this type is registered as working.
            Assert.Equal(ResultCode.SUCCESS, RunCommand(() => FileOperation.Instance.DecryptItems(
                AsyncCommand.Unknown, folderA, list, null, DateTime.Now, out spec)));
            list = List(FolderType.FolderA);
            Assert.Equal(new[] { "d1.dss", "d2.ds2" }, list.Select(d => d.FileName).OrderBy(n => n));
            Assert.Equal(this.samples, DssFile.Load(Path.Combine(this.Dir("Folder A"), "d1.dss")).Samples);
            WorkItemProperties read;
            Assert.True(new DictationXML(list[0].FilePath, WorkItemKind.Dictation).LoadFromManageFile(out read));
            Assert.False(read.IsEncrypted);
            Assert.False(File.Exists(Path.Combine(this.Dir("Folder A"), "d1.$dss")));
            Assert.False(FileOperation.Instance.Processor.IsWorking(AsyncCommand.Unknown));
        }

        /// <summary>A command that works until it is cancelled.</summary>
        private sealed class WaitingCommand : CommandBase
        {
            /// <summary>
            /// The base receives the command type, a start time and a 100 ms interval.
            /// </summary>
            internal WaitingCommand() : base(AsyncCommand.Unknown, DateTime.Now, TimeSpan.FromMilliseconds(100)) { }

            /// <summary>
            /// Always reports 50 percent, so the progress window has something to show.
            /// </summary>
            public override void UpdateProgressNotify() { this.SetProgress(50, "to", "file", -1); }

            /// <summary>
            /// Polls every 20 ms until the command is cancelled or aborted, then runs the base
            /// clean-up and reports FILE_OPE_FILE_OPERATION_CANCEL, which RunCommand receives as
            /// its result.
            /// </summary>
            public override void ThreadFunc(object param)
            {
                while (!this.IsCanceled() && !this.IsAborted()) Thread.Sleep(20);
                this.AfterProcess(this);
                FileOperation.Instance.Processor.NotifyAsyncCommandCompleted(this.CommandType, ResultCode.FILE_OPE_FILE_OPERATION_CANCEL, null);
            }
        }

        [Fact]
        public void CancelInTheProgressWindowEndsTheCommand()
        {
            this.Start();
            FileOperationProcessor processor = FileOperation.Instance.Processor;
            using (Answer("ShowProgress", f => Click(f, "cancelButton")))
            {
                Assert.Equal(ResultCode.FILE_OPE_FILE_OPERATION_CANCEL, RunCommand(() =>
                {
                    WaitingCommand command = new WaitingCommand();
                    Assert.True(command.Start(null, true));
                    // Taken under the processor's own lock object, because its threads read and
                    // change the same table.
                    lock (processor.workingCommandSync) processor.workingCommand.Add(command, AsyncCommand.Unknown);
                    Assert.True(processor.IsWorking(AsyncCommand.Unknown));
                    return ResultCode.ProcSuccess;
                }));
            }
            Assert.False(processor.IsWorking(AsyncCommand.Unknown));
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Name == "ShowProgress");
        }

        [Fact]
        public void DecryptAsksThePasswordAndAWrongOneIsAnErrorItem()
        {
            this.Start();
            WorkItemProperties item = this.WavInFolderB();
            WorkItemProperties encrypted, copied, overwritten;
            new FileCopyAutoConvert(Ref(FolderType.FolderA), item).Execute(true, out encrypted, out overwritten);
            // Folder C has no password: the encrypted copy keeps its name there.
            new FileCopyAutoConvert(Ref(FolderType.FolderC), encrypted).Execute(true, out copied, out overwritten);
            List<DictationReference> list = new List<DictationReference> { new DictationReference(copied) };
            FolderReference folderC = Ref(FolderType.FolderC);
            CommandSpecification spec;

            // The user cancels the password dialog: nothing changes.
            using (Answer("PasswordDialog", f => Click(f, "cancelButton")))
            {
                Assert.Equal(ResultCode.FILE_OPE_FILE_OPERATION_CANCEL, RunCommand(() => FileOperation.Instance.DecryptItems(AsyncCommand.Unknown, folderC, list, null, DateTime.Now, out spec)));
            }
            // A wrong password: the item is reported and stays encrypted.
            using (Answer("PasswordDialog", f => { f.Controls.Find("passwordText", true)[0].Text = "bad"; Click(f, "okButton"); }))
            {
                Assert.Equal(ResultCode.FILE_OPE_PASSWORD_ERROR, RunCommand(() => FileOperation.Instance.DecryptItems(AsyncCommand.Unknown, folderC, list, null, DateTime.Now, out spec)));
                // The single error item is the encrypted file, read from what the completion
                // handler stored.
                Assert.Equal("rec.$dss", Assert.Single(lastErrorItems).item.FileName);
            }
            Assert.Equal(new[] { "rec.$dss", "rec.$dss.xml" }, Directory.GetFiles(this.Dir("Folder C")).Select(Path.GetFileName).OrderBy(n => n));

            using (Answer("PasswordDialog", f => { f.Controls.Find("passwordText", true)[0].Text = "pw"; Click(f, "okButton"); }))
            {
                Assert.Equal(ResultCode.SUCCESS, RunCommand(() => FileOperation.Instance.DecryptItems(AsyncCommand.Unknown, folderC, list, null, DateTime.Now, out spec)));
            }
            Assert.Equal(this.samples, DssFile.Load(Path.Combine(this.Dir("Folder C"), "rec.dss")).Samples);
        }
    }
}
