/*
 * Exercises FileOperation.UploadItems, which copies or moves Folder A dictations and plain files
 * into a recorder folder. The constructor creates a settings tree with two dictations in Folder A
 * and a recorder root with a DSS_FLDA subfolder, then attaches that root through DeviceController.
 * Dispose detaches it, terminates the service and deletes both trees. Each test starts
 * FileOperation itself, sometimes after saving options first. The Upload helper subscribes to
 * AsyncCommandCompleted, starts the command and blocks until the UploadToDevice completion
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DSS.DeviceOperation;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib;
using DSS.FileOperationLib.CommandProc;
using DSS.FolderLib;
using OptionManagement;
using Xunit;

namespace DSS.Tests
{
    /// <summary>Upload to a recorder (job 9).</summary>
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance keeps each test's settings tree separate.
        /// </summary>
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "upl_" + Guid.NewGuid().ToString("N"));
        private readonly string folderA;
        private readonly string recorder;
        private readonly string recorderFolder;

        public UploadTests()
        {
            this.folderA = Path.Combine(this.settingsFolder, "Data", "Dictation", "Folder A");
            // A recorder's drive is the first two characters of its root: it must differ from the settings folder's.
            this.recorder = Path.Combine("/var/tmp", "rec_" + Guid.NewGuid().ToString("N"));
            // DSS_FLDA is the recorder-side folder that Upload passes as the destination, typed as
            // FolderType.FolderA.
            this.recorderFolder = Path.Combine(this.recorder, "DSS_FLDA");
            Directory.CreateDirectory(this.folderA);
            Directory.CreateDirectory(this.recorderFolder);
            foreach (string name in new[] { "a.dss", "b.dss" })
            {
                // Each dictation holds 8000 zero samples; the tests only check where files end up,
                // not their audio.
                DssFile.Create(8000, new short[8000]).Save(Path.Combine(this.folderA, name));
            }
            DeviceController.Attach(this.recorder);
        }

        public void Dispose()
        {
            // The recorder is detached before the service is terminated and both trees are
            // deleted.
            DeviceController.Detach(this.recorder);
            if (FileOperation.Instance != null)
            {
                FileOperation.Instance.Terminate();
            }
            Directory.Delete(this.settingsFolder, true);
            Directory.Delete(this.recorder, true);
        }

        private static List<DictationReference> FolderAItems()
        {
            // Looks up Folder A and returns every dictation the service lists there; tests call it
            // again after an upload to count what is left.
            FolderReference folder;
            List<DictationReference> list;
            FileOperation.Instance.GetFolder(out folder, FolderType.FolderA);
            FileOperation.Instance.GetAllDictations(folder, null, out list);
            return list;
        }

        /// <summary>Starts the upload and waits for its completion event.</summary>
        private ResultCode Upload(List<DictationReference> dictations, List<string> files, CopyEffect effect)
        {
            FolderReference source;
            FileOperation.Instance.GetFolder(out source, FolderType.FolderA);
            FolderReference dest = new FolderReference(this.recorderFolder, FolderType.FolderA);
            // Starts as an internal error code, so a result is only SUCCESS if the matching
            // completion really set it.
            ResultCode completed = ResultCode.FILE_OPE_INTERNAL_ERROR;
            using (ManualResetEvent ended = new ManualResetEvent(false))
            {
                // Only the UploadToDevice completion counts. completed is written before Set, so
                // the waiting thread reads the final value once WaitOne returns.
                Action<AsyncCommand, ResultCode, List<ERROR_WORKITEM>> handler = (c, r, e) => { if (c == AsyncCommand.UploadToDevice) { completed = r; ended.Set(); } };
                FileOperation.Instance.AsyncCommandCompleted += handler;
                CommandSpecification spec;
                // The synchronous ProcSuccess only means the command was accepted; the outcome
                // arrives later through the handler.
                Assert.Equal(ResultCode.ProcSuccess, FileOperation.Instance.UploadItems(source, dictations, files, dest, effect, DateTime.Now, out spec));
                // Waits at most 60 seconds for the completion event.
                Assert.True(ended.WaitOne(TimeSpan.FromSeconds(60)));
                // Unsubscribing keeps this handler from reacting to later uploads in the same
                // test.
                FileOperation.Instance.AsyncCommandCompleted -= handler;
            }
            // Once completion is reported, the processor no longer lists the upload as working.
            Assert.False(FileOperation.Instance.Processor.IsWorking(AsyncCommand.UploadToDevice));
            return completed;
        }

        [Theory]
        [InlineData(CopyEffect.EFFECT_COPY)]
        [InlineData(CopyEffect.EFFECT_MOVE)]
        public void UploadsDictationsAndAFileIntoTheRecorderFolder(CopyEffect effect)
        {
            // The plain file sits outside Folder A, so it is uploaded through the files list
            // rather than as a dictation.
            string plain = Path.Combine(this.settingsFolder, "note.txt");
            File.WriteAllText(plain, "note");
            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.TranscriptionModule);
            List<DictationReference> items = FolderAItems();

            Assert.Equal(ResultCode.SUCCESS, this.Upload(items, new List<string> { plain }, effect));

            foreach (string name in new[] { "a.dss", "a.dss.xml", "b.dss", "b.dss.xml", "note.txt" })
            {
                Assert.True(File.Exists(Path.Combine(this.recorderFolder, name)), name);
            }
            WorkItemProperties uploaded;
            // The uploaded management file keeps the source item's job number.
            Assert.True(new DictationXML(Path.Combine(this.recorderFolder, "a.dss")).LoadFromManageFile(out uploaded));
            Assert.Equal(items.Single(i => i.FileName == "a.dss").JobNumber, uploaded.JobNumber);
            // With copy, the plain file, the audio and the management files stay and Folder A
            // still lists 2 items; with move all of them are gone and the list is empty.
            bool copy = effect == CopyEffect.EFFECT_COPY;
            Assert.Equal(copy, File.Exists(plain));
            Assert.Equal(copy, File.Exists(Path.Combine(this.folderA, "a.dss")));
            Assert.Equal(copy, File.Exists(Path.Combine(this.folderA, "b.dss.xml")));
            Assert.Equal(copy ? 2 : 0, FolderAItems().Count);
        }

        [Fact]
        public void ClashingNameIsRenamedWithAutoRenameAndTraysAreRefused()
        {
            OptionManager options = new OptionManager(this.settingsFolder);
            CfgWfGeneral general = null;
            options.GetCfgWfGeneral(ref general);
            general.uiResolveFilename = 1;
            options.SetCfgWfGeneral(general);
            string existing = Path.Combine(this.recorderFolder, "a.dss");
            // A non-DSS file already holds the name a.dss in the recorder folder.
            File.WriteAllText(existing, "old");
            FileOperation.Start(options, ModuleType.TranscriptionModule);

            FolderReference tray;
            CommandSpecification spec;
            FileOperation.Instance.GetFolder(out tray, FolderType.DictationTray);
            // The test expects a tray destination to be refused at once with ProcServiceBusy, so
            // no completion is awaited.
            Assert.Equal(ResultCode.ProcServiceBusy, FileOperation.Instance.UploadItems(null, FolderAItems(), null, tray, CopyEffect.EFFECT_COPY, DateTime.Now, out spec));

            Assert.Equal(ResultCode.SUCCESS, this.Upload(FolderAItems().Where(i => i.FileName == "a.dss").ToList(), null, CopyEffect.EFFECT_COPY));

            // The existing file is untouched, and the upload lands as a(1).dss with a management
            // file whose FileName matches the new name.
            Assert.Equal("old", File.ReadAllText(existing));
            string renamed = Path.Combine(this.recorderFolder, "a(1).dss");
            Assert.True(DssFile.IsDssFile(renamed));
            WorkItemProperties uploaded;
            Assert.True(new DictationXML(renamed).LoadFromManageFile(out uploaded));
            Assert.Equal("a(1).dss", uploaded.FileName);
        }
    }
}
