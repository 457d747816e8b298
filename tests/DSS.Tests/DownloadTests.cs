/*
 * Tests downloading dictations from a recorder, which is simulated as a plain directory of DSS
 * files, into the PC's dictation folders. Each test gets its own settings folder with three PC
 * folders and its own recorder directory. A test may rewrite the stored option settings, then
 * calls Start, which launches FileOperation and attaches the recorder. Download starts the
 * asynchronous command, waits for its completion event and closes the finished notice. Settings
 * must come before Start, because Start builds its OptionManager from the settings folder. Dispose
 * stops the instance, detaches the recorder and deletes both directories, so no state carries from
 * one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using DSS.DeviceOperation;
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
    /// <summary>Download from a recorder (job 8).</summary>
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test instance its own folder, so tests never see each other's
        /// settings or dictations.
        /// </summary>
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "dl_" + Guid.NewGuid().ToString("N"));
        // On another "drive" (first two characters) than the PC folders under /tmp.
        private readonly string recorder = Path.Combine("/var/tmp", "rec_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Builds the manager only for what its constructor does with the settings folder; the
        /// instance is dropped. Then creates the three PC folders that downloads write into.
        /// </summary>
        public DownloadTests()
        {
            new OptionManager(this.settingsFolder);
            foreach (string name in new[] { "Folder A", "Folder B", "Folder C" })
            {
                Directory.CreateDirectory(Path.Combine(this.settingsFolder, "Data", "Dictation", name));
            }
        }

        /// <summary>
        /// Instance is null when a test failed before Start, hence the check. Termination and
        /// detaching come first so nothing is still using the folders when they are deleted.
        /// </summary>
        public void Dispose()
        {
            if (FileOperation.Instance != null)
            {
                FileOperation.Instance.Terminate();
            }
            DeviceController.Detach(this.recorder);
            Directory.Delete(this.settingsFolder, true);
            Directory.Delete(this.recorder, true);
        }

        /// <summary>
        /// Path of a file in one of the PC dictation folders, e.g. Pc("Folder A", "a.dss") is
        /// &lt;settings&gt;/Data/Dictation/Folder A/a.dss.
        /// </summary>
        private string Pc(string folder, string name)
        {
            return Path.Combine(this.settingsFolder, "Data", "Dictation", folder, name);
        }

        /// <summary>A dictation of the recorder's folder (DSS_FLDA, ...) with an author in its header.</summary>
        private string Recording(string folder, string name, string author)
        {
            // The recorder folder (such as DSS_FLDA) is created on demand. The file holds 4000
            // silent samples at 8000 Hz, half a second of audio.
            string path = Path.Combine(this.recorder, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            DssFile file = DssFile.Create(8000, new short[4000]);
            file.Fields["AuthorID"] = author;
            file.Save(path);
            return path;
        }

        /// <summary>
        /// Round-trips the XML settings file through OptionSettings so a test can change single
        /// options before Start reads them.
        /// </summary>
        private void Settings(Action<OptionSettings> change)
        {
            XmlSerializer xs = new XmlSerializer(typeof(OptionSettings));
            string path = Path.Combine(this.settingsFolder, OptionManager.SettingsFileName);
            OptionSettings settings;
            using (FileStream fs = File.OpenRead(path))
            {
                settings = (OptionSettings)xs.Deserialize(fs);
            }
            change(settings);
            // File.Create truncates the file, so a shorter document leaves no old bytes behind.
            using (FileStream fs = File.Create(path))
            {
                xs.Serialize(fs, settings);
            }
        }

        /// <summary>
        /// Starts as the transcription module and returns the attached Device, whose download
        /// progress a test can check afterwards.
        /// </summary>
        private Device Start()
        {
            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.TranscriptionModule);
            return DeviceController.Attach(this.recorder);
        }

        private FolderReference Source(string folder, FolderType type)
        {
            return new FolderReference(Path.Combine(this.recorder, folder), type);
        }

        /// <summary>Runs a download to its end; with notice, closes the download-finished notice as a person would.</summary>
        private static ResultCode Download(AsyncCommand command, List<FolderReference> src, List<FolderReference> dest, List<DictationReference> items, bool notice = true)
        {
            // Stays an internal error unless the completion handler reports a result.
            ResultCode completed = ResultCode.FILE_OPE_INTERNAL_ERROR;
            using (ManualResetEvent ended = new ManualResetEvent(false))
            {
                // The handler runs on the command's thread; it records the result code and
                // releases the wait below.
                Action<AsyncCommand, ResultCode, List<ERROR_WORKITEM>> handler = (c, r, e) => { completed = r; ended.Set(); };
                FileOperation.Instance.AsyncCommandCompleted += handler;
                // A command tells its end just before it leaves the table of running commands.
                CommandSpecification spec;
                ResultCode started;
                DateTime limit = DateTime.Now.AddSeconds(5);
                // While the service answers ProcServiceBusy, the call is retried every 50 ms for
                // at most five seconds. Any other answer ends the loop and must be ProcSuccess.
                while ((started = FileOperation.Instance.DownloadItems(command, src, dest, items, CopyEffect.EFFECT_COPY, false, DateTime.Now, out spec)) == ResultCode.ProcServiceBusy && DateTime.Now < limit)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(ResultCode.ProcSuccess, started);
                Assert.True(ended.WaitOne(TimeSpan.FromSeconds(60)));
                // Unsubscribing matters: the event object is disposed when the using block ends,
                // and a handler left subscribed would call Set on it when a later command
                // completes.
                FileOperation.Instance.AsyncCommandCompleted -= handler;
            }
            // Pass false where the test does not wait for the download-finished notice.
            if (notice)
            {
                CloseNotice();
            }
            return completed;
        }

        /// <summary>
        /// Waits for the notice that the recorder may be disconnected and clicks its OK button (on
        /// its own thread), then waits until it is gone, so no window of an earlier test stays open.
        /// </summary>
        private static void CloseNotice()
        {
            // One ten-second limit covers both waiting for the notice to appear and waiting for it
            // to close.
            DateTime limit = DateTime.Now.AddSeconds(10);
            Form form;
            // ToArray takes a snapshot, because the UI thread can open or close forms while this
            // loop enumerates them.
            while ((form = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Name == "ShowDownloadFinished" && f.Visible)) == null)
            {
                Assert.True(DateTime.Now < limit, "No download-finished notice");
                Thread.Sleep(20);
            }
            // Invoke runs the click on the form's own thread. Find with true also searches nested
            // controls, and its first match is taken.
            form.Invoke(new Action(((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick));
            while (!form.IsDisposed)
            {
                Assert.True(DateTime.Now < limit, "The download-finished notice stays open");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void ListedItemsAreDownloadedIntoTheDictationTray()
        {
            string a = this.Recording("DSS_FLDA", "a.dss", "ALICE");
            this.Recording("DSS_FLDA", "b.dss", "BOB");
            this.Recording("DSS_FLDA", "c.dss", "CAROL");
            DateTime recorded = new DateTime(2026, 1, 2, 3, 4, 5);
            // The file's write time becomes the expected CreatedDate of the downloaded item.
            File.SetLastWriteTime(a, recorded);
            Device device = this.Start();
            FolderReference src = this.Source("DSS_FLDA", FolderType.FolderA);
            List<DictationReference> items;
            // Listing the recorder folder yields references in file order, each carrying the
            // author read from its header.
            FileOperation.Instance.GetAllDictations(src, null, out items);
            Assert.Equal(new[] { "a.dss/ALICE", "b.dss/BOB", "c.dss/CAROL" }, items.Select(i => i.FileName + "/" + i.AuthorID));

            // Excluding b.dss shows that only the passed items are copied, not the whole source
            // folder.
            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.DownloadFilesFromDevice, new List<FolderReference> { src }, new List<FolderReference> { Ref(FolderType.FolderA) }, items.Where(i => i.FileName != "b.dss").ToList()));

            List<DictationReference> cached = List(FolderType.FolderA).OrderBy(i => i.FileName).ToList();
            Assert.Equal(new[] { "a.dss/ALICE", "c.dss/CAROL" }, cached.Select(i => i.FileName + "/" + i.AuthorID));
            // Every downloaded item receives a job number; the management file must store the same
            // one.
            Assert.All(cached, i => Assert.NotEqual(0, i.JobNumber));
            Assert.True(File.Exists(a));
            Assert.False(File.Exists(this.Pc("Folder A", "b.dss")));
            WorkItemProperties saved;
            Assert.True(new DictationXML(this.Pc("Folder A", "a.dss")).LoadFromManageFile(out saved));
            Assert.Equal(cached[0].JobNumber, saved.JobNumber);
            Assert.Equal("ALICE", saved.AuthorID);
            Assert.Equal(recorded, saved.CreatedDate);
            // The edit history holds a device-transfer entry whose value is the file's full path
            // on the recorder.
            Assert.Contains(saved.EditHistory, h => h.Kind == EditJobHistory.JobKind.JobKind_DeviceTransfer && a.Equals(h.AdditionalValue));
            Assert.Equal(100, device.storageDev.DownloadProgress);
            // The log line joins the event name and the file name with a tab.
            Assert.Contains(File.ReadAllLines(Path.Combine(this.settingsFolder, "OperationLog.txt")), l => l.Contains("ItemDownloaded\ta.dss"));
        }

        [Fact]
        public void TheBackupOfADownloadRestoresIntoItsFolder()
        {
            this.Settings(s => s.Folders.Single(f => f.uiType == (uint)FolderType.FolderA).uiAutoBackup = 1);
            this.Recording("DSS_FLDA", "a.dss", "ALICE");
            this.Start();
            FolderReference src = this.Source("DSS_FLDA", FolderType.FolderA);
            List<DictationReference> items;
            FileOperation.Instance.GetAllDictations(src, null, out items);
            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.DownloadFilesFromDevice, new List<FolderReference> { src }, new List<FolderReference> { Ref(FolderType.FolderA) }, items));
            File.Delete(this.Pc("Folder A", "a.dss"));
            File.Delete(this.Pc("Folder A", "a.dss.xml"));

            CommandSpecification spec;
            Assert.Equal(ResultCode.ProcSuccess, FileOperation.Instance.RestoreItems(Ref(FolderType.Backup), List(FolderType.Backup), DateTime.Now, out spec));

            Assert.True(File.Exists(this.Pc("Folder A", "a.dss")));
        }

        [Fact]
        public void DownloadAllDeletesTheOriginalsOnceConfirmed()
        {
            this.Settings(s => { s.CfgWfDownload.uiDeleteDeleteOriginal = 1; s.CfgWfDownload.uiDeleteDisplayConfirmationDialog = 1; });
            string a = this.Recording("DSS_FLDA", "a.dss", "ALICE");
            string b = this.Recording("DSS_FLDB", "b.dss", "BOB");
            this.Start();
            int asked = 0;
            // The timer polls every 200 ms from its own thread until it is disposed after the
            // download.
            using (System.Threading.Timer answer = new System.Threading.Timer(_ =>
            {
                // The confirmation is a message box: the open form with a Yes button.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    Button yes = form.Controls.OfType<Button>().FirstOrDefault(x => x.DialogResult == DialogResult.Yes || x.Text.Replace("&", "") == "Yes");
                    // Interlocked.Exchange lets only the first form found be clicked, even when
                    // timer callbacks overlap. asked never goes beyond 1, so the later assert
                    // shows that the dialog appeared, not how often.
                    if (yes != null && Interlocked.Exchange(ref asked, 1) == 0)
                    {
                        form.BeginInvoke(new Action(yes.PerformClick));
                    }
                }
            }, null, 200, 200))
            {
                // No item list is passed, so each source folder is downloaded whole into the
                // destination at the same list position.
                Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.DownloadFromDevice,
                    new List<FolderReference> { this.Source("DSS_FLDA", FolderType.FolderA), this.Source("DSS_FLDB", FolderType.FolderB) },
                    new List<FolderReference> { Ref(FolderType.FolderA), Ref(FolderType.FolderB) }, null));
            }

            Assert.Equal(1, asked);
            Assert.True(File.Exists(this.Pc("Folder A", "a.dss")));
            Assert.True(File.Exists(this.Pc("Folder B", "b.dss")));
            Assert.False(File.Exists(a));
            Assert.False(File.Exists(b));
        }

        [Fact]
        public void AutoDownloadRoutesByAuthor()
        {
            this.Settings(s =>
            {
                s.CfgWfDownload.uiAdvancedDownload = 1;
                s.CfgWfDownload.uiAdvancedDownloadValue = 2;
                // The rule's folder is given relative to the data folder, with a backslash
                // separator.
                s.CfgWfRouting.cntRule.Add(new CfgWfRule { strAuthor = "Bob", strFolder = @"Dictation\Folder C" });
            });
            this.Recording("DSS_FLDA", "a.dss", "ALICE");
            this.Recording("DSS_FLDA", "b.dss", "BOB");
            this.Start();

            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.AutoDownloadFromDevice,
                new List<FolderReference> { this.Source("DSS_FLDA", FolderType.FolderA) }, new List<FolderReference> { Ref(FolderType.FolderA) }, null));

            Assert.Equal(new[] { "b.dss" }, List(FolderType.FolderC).Select(i => i.FileName));
            Assert.Equal(new[] { "a.dss" }, List(FolderType.FolderA).Select(i => i.FileName));
        }

        [Fact]
        public void SourceFoldersBeyondTheDestinationsAreLeftOut()
        {
            this.Recording("DSS_FLDA", "a.dss", "ALICE");
            this.Recording("DSS_FLDB", "b.dss", "BOB");
            this.Start();
            List<FolderReference> src = new List<FolderReference> { this.Source("DSS_FLDA", FolderType.FolderA), this.Source("DSS_FLDB", FolderType.FolderB) };
            List<FolderReference> dest = new List<FolderReference> { Ref(FolderType.FolderA) };

            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.DownloadFromDevice, src, dest, null));
            Assert.Equal(new[] { "a.dss" }, List(FolderType.FolderA).Select(i => i.FileName));

            // The second run finds a.dss already downloaded and adds only the new c.dss.
            this.Recording("DSS_FLDA", "c.dss", "CAROL");
            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.AutoDownloadFromDevice, src, dest, null));
            Assert.Equal(new[] { "a.dss", "c.dss" }, List(FolderType.FolderA).Select(i => i.FileName).OrderBy(n => n));
            Assert.Empty(List(FolderType.FolderB));
        }

        [Fact]
        public void AFolderThatCannotBeWrittenIsWatchedAgainAfterTheDownload()
        {
            this.Recording("DSS_FLDA", "a.dss", "ALICE");
            this.Start();
            FolderReference src = this.Source("DSS_FLDA", FolderType.FolderA);
            List<DictationReference> items;
            FileOperation.Instance.GetAllDictations(src, null, out items);
            Directory.Delete(Path.GetDirectoryName(this.Pc("Folder A", "a.dss")));

            // No notice is waited for in this case.
            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.DownloadFilesFromDevice, new List<FolderReference> { src }, new List<FolderReference> { Ref(FolderType.FolderA) }, items, false));

            Assert.True(FileOperation.Instance.Processor.GetFolderFromPath(Ref(FolderType.FolderA).IDString).IsWatching);
        }

        [Fact]
        public void AFileAlreadyDownloadedIsNotCopiedAgain()
        {
            this.Recording("DSS_FLDA", "a.dss", "ALICE");
            this.Start();
            List<FolderReference> src = new List<FolderReference> { this.Source("DSS_FLDA", FolderType.FolderA) };
            List<FolderReference> dest = new List<FolderReference> { Ref(FolderType.FolderA) };
            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.DownloadFromDevice, src, dest, null));
            int jobNumber = List(FolderType.FolderA).Single().JobNumber;

            // A second download finds the same file and neither asks nor copies.
            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.DownloadFromDevice, src, dest, null, false));

            Assert.Equal(jobNumber, List(FolderType.FolderA).Single().JobNumber);
            // Only the dictation and its management file remain in the folder, with no renamed
            // duplicate.
            Assert.Equal(new[] { "a.dss", "a.dss.xml" }, Directory.GetFiles(Path.GetDirectoryName(this.Pc("Folder A", "a.dss"))).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void ARecorderFileThatIsNoDictationIsSkipped()
        {
            this.Recording("DSS_FLDA", "a.dss", "ALICE");
            File.WriteAllText(Path.Combine(this.recorder, "DSS_FLDA", "junk.dss"), "not a dictation");
            this.Start();

            Assert.Equal(ResultCode.SUCCESS, Download(AsyncCommand.DownloadFromDevice,
                new List<FolderReference> { this.Source("DSS_FLDA", FolderType.FolderA) }, new List<FolderReference> { Ref(FolderType.FolderA) }, null));

            Assert.Equal(new[] { "a.dss" }, List(FolderType.FolderA).Select(i => i.FileName));
            Assert.False(File.Exists(this.Pc("Folder A", "junk.dss")));
        }
    }
}
