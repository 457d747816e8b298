/*
 * Exercises FileOperation.RestoreItems against a throwaway settings folder whose Data/Dictation
 * tree holds Folder A, Folder B, Recycle Box, Backup and E-mail. Each test first writes dictations
 * whose management files record where they came from, then starts the FileOperation singleton with
 * an OptionManager on that folder. It then restores every item listed in one source folder and
 * checks the files on disk, the folder lists, the saved management data and the notifications. The
 * constructor builds the folders before any test starts the service; Dispose terminates the
 * service, if started, and then deletes the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib;
using DSS.FolderLib;
using OptionManagement;
using DictationStatus = DSS.DictationLib.DictationStatus;
using Xunit;
using static DSS.Tests.Library;

namespace DSS.Tests
{
    /// <summary>Restore from the recycle box, the backup and the e-mail folder (job 7).</summary>
    public class RestoreTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test instance keeps each test's folders apart; the "N" format gives 32
        /// hex digits without hyphens.
        /// </summary>
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "rst_" + Guid.NewGuid().ToString("N"));

        public RestoreTests()
        {
            // Every source and target folder must exist before Start; "Gone" is left out on
            // purpose so one test has a missing target.
            foreach (string name in new[] { "Folder A", "Folder B", "Recycle Box", "Backup", "E-mail" })
            {
                Directory.CreateDirectory(this.Dir(name));
            }
        }

        public void Dispose()
        {
            // Instance is null when a test failed before calling Start, so Terminate only runs for
            // a started service.
            if (FileOperation.Instance != null)
            {
                FileOperation.Instance.Terminate();
            }
            // The recursive delete also removes the dictations that restores moved into the tree.
            Directory.Delete(this.settingsFolder, true);
        }

        private string Dir(string folder)
        {
            // For example, Dir("Folder A") gives <settingsFolder>/Data/Dictation/Folder A.
            return Path.Combine(this.settingsFolder, "Data", "Dictation", folder);
        }

        /// <summary>A dictation in folder with its management file; original: where it came from.</summary>
        private string Dictation(string folder, string name, string original, string link = null)
        {
            string path = Path.Combine(this.Dir(folder), name);
            // The audio is 800 zero-valued samples; the content does not matter to restore.
            DssFile.Create(8000, new short[800]).Save(path);
            // Completed status is set so a test can see restore change it, and OriginalLocation is
            // where restore has to put the file back.
            WorkItemProperties item = new WorkItemProperties(WorkItemKind.Dictation)
            {
                FolderPath = this.Dir(folder), FileName = name, OriginalLocation = original,
                DictationStatus = DictationStatus.Completed, LinkFilePath = link,
            };
            // SaveAll writes the management file that LoadFromManageFile reads back in the
            // assertions.
            new DictationXML(path, WorkItemKind.Dictation).SaveAll(item);
            return path;
        }

        private static ResultCode Restore(FolderType from)
        {
            CommandSpecification spec;
            // The items to restore are whatever List reports for the source folder, and the
            // command specification is discarded.
            return FileOperation.Instance.RestoreItems(Ref(from), List(from), DateTime.Now, out spec);
        }

        [Fact]
        public void RecycleBoxItemsGoBackWithStatusHistoryAndLinks()
        {
            // a and b do not exist yet, so finding them after restore proves the items went back
            // to their original paths.
            string a = Path.Combine(this.Dir("Folder A"), "a.dss");
            string b = Path.Combine(this.Dir("Folder A"), "b.dss");
            string binA = this.Dictation("Recycle Box", "a.dss", a);
            this.Dictation("Recycle Box", "b.dss", b);
            // l.dss links to the recycle-box copy of a; after restore the link has to follow a to
            // Folder A.
            string linking = this.Dictation("Folder B", "l.dss", null, binA);
            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.TranscriptionModule);
            List<SyncNotify.NoticeKind> notices = new List<SyncNotify.NoticeKind>();
            // Subscribed after Start and before Restore, so only notices raised by this restore
            // are collected.
            FileOperation.Instance.SyncNotified += (s, e) => notices.Add(((SyncNotify)s).Notice);

            Assert.Equal(ResultCode.ProcSuccess, Restore(FolderType.RecycleBox));

            Assert.Empty(List(FolderType.RecycleBox));
            // The *.dss* pattern matches both the audio files and their management files, so
            // nothing is left behind.
            Assert.Empty(Directory.GetFiles(this.Dir("Recycle Box"), "*.dss*"));
            Assert.Equal(new[] { "a.dss", "b.dss" }, List(FolderType.FolderA).Select(i => i.FileName).OrderBy(n => n));
            WorkItemProperties saved;
            Assert.True(new DictationXML(a).LoadFromManageFile(out saved));
            // Restore changes the status away from Completed and appends a history entry whose
            // kind is Invalid.
            Assert.NotEqual(DictationStatus.Completed, saved.DictationStatus);
            Assert.Equal(EditJobHistory.JobKind.Invalid, saved.EditHistory.Last().Kind);
            Assert.True(File.Exists(b));
            // The link is updated both in Folder B's list and in the management file on disk.
            Assert.Equal(a, List(FolderType.FolderB).Single().LinkFilePath);
            Assert.True(new DictationXML(linking).LoadFromManageFile(out saved));
            Assert.Equal(a, saved.LinkFilePath);
            Assert.Contains(SyncNotify.NoticeKind.ChangedItem, notices);
        }

        [Fact]
        public void BackupRestoreRenamesWhenTheNameExistsAndResolveIsOn()
        {
            string a = this.Dictation("Folder A", "a.dss", null);
            // The backup copy has the same name as the file already in Folder A, so restore meets
            // a name clash.
            this.Dictation("Backup", "a.dss", a);
            OptionManager options = new OptionManager(this.settingsFolder);
            CfgWfGeneral general = null;
            options.GetCfgWfGeneral(ref general);
            // uiResolveFilename = 1 turns on automatic renaming; it is saved before Start.
            general.uiResolveFilename = 1;
            options.SetCfgWfGeneral(general);
            FileOperation.Start(options, ModuleType.TranscriptionModule);

            Assert.Equal(ResultCode.ProcSuccess, Restore(FolderType.Backup));

            // Two items and two .dss files in Folder A mean the copy got a new name instead of
            // overwriting a.dss, and Backup still lists its item afterwards.
            Assert.Equal(2, List(FolderType.FolderA).Count);
            Assert.Equal(2, Directory.GetFiles(this.Dir("Folder A"), "*.dss").Length);
            Assert.Single(List(FolderType.Backup));
        }

        [Fact]
        public void EMailItemMovesBackAndLeavesTheEMailList()
        {
            string a = Path.Combine(this.Dir("Folder A"), "a.dss");
            this.Dictation("E-mail", "a.dss", a);
            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.TranscriptionModule);

            // The E-mail item's original location is Folder A, so after restore the file is there
            // and the E-mail list is empty.
            Assert.Equal(ResultCode.ProcSuccess, Restore(FolderType.DictationEmail));

            Assert.True(File.Exists(a));
            Assert.Empty(List(FolderType.DictationEmail));
        }

        [Fact]
        public void ItemWithoutItsFolderIsListedAndTheOthersRestore()
        {
            string a = Path.Combine(this.Dir("Folder A"), "a.dss");
            this.Dictation("Recycle Box", "a.dss", a);
            // The "Gone" folder is never created, so this item has nowhere to return to.
            this.Dictation("Recycle Box", "gone.dss", Path.Combine(this.Dir("Gone"), "gone.dss"));
            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.TranscriptionModule);
            string[] listed = null;
            int done = 0;
            // Restore blocks while it shows an error list dialog, so a thread-pool timer polls
            // every 100 ms for a visible ErrorItemListDialog. It reads the listed names and clicks
            // OK. Interlocked.Exchange lets only the first tick that finds the form act, and
            // BeginInvoke runs the control access on the form's thread.
            using (new System.Threading.Timer(_ =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "ErrorItemListDialog" && f.Visible);
                if (form != null && Interlocked.Exchange(ref done, 1) == 0)
                {
                    form.BeginInvoke(new Action(() =>
                    {
                        listed = ((ListView)form.Controls.Find("listViewItems", true)[0]).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                        ((Button)form.Controls.Find("buttonOK", true)[0]).PerformClick();
                    }));
                }
            }, null, 100, 100))
            {
                Assert.Equal(ResultCode.ProcSuccess, Restore(FolderType.RecycleBox));
            }

            // Restore still returns ProcSuccess: only gone.dss is listed as failed, a.dss is
            // restored, and gone.dss stays in the recycle box.
            Assert.Equal(new[] { "gone.dss" }, listed);
            Assert.True(File.Exists(a));
            Assert.Equal("gone.dss", List(FolderType.RecycleBox).Single().FileName);
        }

        [Fact]
        public void ParentFolderOfAnotherTypeIsRefused()
        {
            this.Dictation("Folder A", "a.dss", null);
            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.TranscriptionModule);

            // Folder A is not a restore source, so RestoreItems refuses it with
            // OutOfPCTargetFolder.
            Assert.Equal(ResultCode.OutOfPCTargetFolder, Restore(FolderType.FolderA));
        }
    }
}
