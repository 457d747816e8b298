/*
 * Changes to folder settings are checked through ApplyOptionSetting as they add, rename, move,
 * disable and remove folders in the running tree and raise SyncNotified notices. Other tests cover
 * folder encryption, auto refresh, receive-extension adjustment and grouping of e-mail send
 * reservations. Each test builds an OptionManager over a fresh temp folder, and Start starts the
 * library for a module and records every notice sender. ChangeFolders is the common path: read the
 * folder list, change it, store it, then require ApplyOptionSetting to return SUCCESS. TreeFolder
 * looks a path up in the processor's tree, so a null result means the folder is no longer in the
 * tree.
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
using DSS.FolderLib;
using OptionManagement;
using Xunit;

namespace DSS.Tests
{
    /// <summary>
    /// Folder-setting changes (job 10), folder encryption (job 6), auto refresh (job 11), document
    /// extensions (job 12) and the e-mail send list (job 13).
    /// </summary>
    public class FolderSettingTests : IDisposable
    {
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "fst_" + Guid.NewGuid().ToString("N"));
        private readonly OptionManager options;
        /// <summary>
        /// This holds each SyncNotified sender as a SyncNotify. Tests usually pick the last notice
        /// of a given NoticeKind, so earlier notices of the same kind do not matter.
        /// </summary>
        private readonly List<SyncNotify> notices = new List<SyncNotify>();

        public FolderSettingTests()
        {
            this.options = new OptionManager(this.settingsFolder);
        }

        public void Dispose()
        {
            if (FileOperation.Instance != null)
            {
                FileOperation.Instance.Terminate();
            }
            // There is no Exists check because constructing the OptionManager already wrote its
            // settings file into this folder.
            Directory.Delete(this.settingsFolder, true);
        }

        private string Data(string path)
        {
            // This is the data folder under the settings folder, where relative folder paths such
            // as "Custom" and "Dictation\Folder B" resolve.
            return Path.Combine(this.settingsFolder, "Data", path);
        }

        private static string Dictation(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            // 800 samples at 8000 Hz is a tenth of a second. The folder is created first, so a
            // subfolder such as Folder A\Sub can be made in one call.
            DssFile.Create(8000, new short[800]).Save(path);
            return path;
        }

        private void Start(ModuleType module)
        {
            // Adding to the list is locked because the auto-refresh test reads it under the same
            // lock while waiting, and the notice may be raised on another thread.
            FileOperation.Start(this.options, module).SyncNotified += (s, e) => { lock (this.notices) { this.notices.Add((SyncNotify)s); } };
        }

        /// <summary>Changes the folder settings and applies them</summary>
        private void ChangeFolders(Action<List<CfgFdFolder>> change)
        {
            ArrayList folders = null;
            this.options.GetCfgFdFolderList(ref folders);
            List<CfgFdFolder> list = folders.Cast<CfgFdFolder>().ToList();
            change(list);
            // SetCfgFdFolderList takes an ArrayList, so the list is wrapped again. The settings
            // are stored first, and then ApplyOptionSetting brings the running tree in line with
            // them.
            this.options.SetCfgFdFolderList(new ArrayList(list));
            Assert.Equal(ResultCode.SUCCESS, FileOperation.Instance.ApplyOptionSetting());
        }

        private static Folder TreeFolder(string path)
        {
            return FileOperation.Instance.Processor.GetFolder(path);
        }

        [Fact]
        public void CustomFolderIsAddedRenamedMovedWithItsFilesAndRemoved()
        {
            this.Start(ModuleType.TranscriptionModule);

            // The assertions below show uiType 100 becoming a CustomFolder and uiParent 1 placing
            // it under DictationTray. Its relative strPath is resolved under the data folder and
            // the directory is created.
            this.ChangeFolders(l => l.Add(new CfgFdFolder { uiType = 100, uiParent = 1, strPath = "Custom", strName = "Custom", uiEnabled = 1 }));
            Assert.True(Directory.Exists(this.Data("Custom")));
            Assert.Equal(FolderType.CustomFolder, TreeFolder(this.Data("Custom")).MyFolderType);
            Assert.Equal(FolderType.DictationTray, TreeFolder(this.Data("Custom")).Parent.MyFolderType);

            this.ChangeFolders(l => l.Single(f => f.uiType == 100).strName = "Renamed");
            // A rename is reported as a ChangedFolder notice whose single folder already carries
            // the new name.
            Assert.Equal("Renamed", this.notices.Last(n => n.Notice == SyncNotify.NoticeKind.ChangedFolder).Folders.Single().TargetName.NameIs);

            string file = Dictation(this.Data("Custom"), "a.dss");
            // With file moving switched on, changing strPath moves the folder's files: a.dss
            // leaves Custom and is listed under Moved.
            FileOperation.Instance.SetFileMove(true);
            this.ChangeFolders(l => l.Single(f => f.uiType == 100).strPath = "Moved");
            Assert.False(File.Exists(file));
            // The path change is reported as a DeleteFolder notice for the old full path, whose
            // IDString is that path.
            Assert.Equal(this.Data("Custom"), this.notices.Last(n => n.Notice == SyncNotify.NoticeKind.DeleteFolder).Folders.Single().IDString);
            Assert.Null(TreeFolder(this.Data("Custom")));
            Assert.Equal(new[] { "a.dss" }, TreeFolder(this.Data("Moved")).WorkItems.Values.Select(i => i.FileName));

            // Removing the folder setting takes the folder out of the tree and notifies its
            // deletion, but the directory and its file stay on disk.
            this.ChangeFolders(l => l.RemoveAll(f => f.uiType == 100));
            Assert.Null(TreeFolder(this.Data("Moved")));
            Assert.Equal(this.Data("Moved"), this.notices.Last(n => n.Notice == SyncNotify.NoticeKind.DeleteFolder).Folders.Single().IDString);
            Assert.True(File.Exists(Path.Combine(this.Data("Moved"), "a.dss")));
        }

        [Fact]
        public void DisabledEmptyFolderLeavesTheTreeWithANoticeAndComesBackEnabled()
        {
            // Folder B exists before Start, so it is in the tree, and it is empty when it is
            // disabled.
            string folderB = this.Data(Path.Combine("Dictation", "Folder B"));
            Directory.CreateDirectory(folderB);
            this.Start(ModuleType.TranscriptionModule);

            this.ChangeFolders(l => l.Single(f => f.uiType == (uint)FolderType.FolderB).uiEnabled = 0);
            Assert.Null(TreeFolder(folderB));
            Assert.Equal(folderB, this.notices.Single(n => n.Notice == SyncNotify.NoticeKind.DeleteFolder).Folders.Single().IDString);

            // The file is added while the folder is disabled; enabling it again rescans the folder
            // and lists that file as its only item.
            Dictation(folderB, "b.dss");
            this.ChangeFolders(l => l.Single(f => f.uiType == (uint)FolderType.FolderB).uiEnabled = 1);
            Assert.Single(TreeFolder(folderB).WorkItems);
        }

        [Fact]
        public void SwitchingEncryptionOnEncryptsTheFolderAndItsSubfolderAfterEachConfirmation()
        {
            string folderA = this.Data(Path.Combine("Dictation", "Folder A"));
            Dictation(folderA, "a.dss");
            Dictation(Path.Combine(folderA, "Sub"), "b.dss");
            this.Start(ModuleType.DSSDocumentModule);
            int asked = 0;
            int completed = 0;
            // This counts encryption commands that have finished; one is expected for Folder A and
            // one for its Sub folder.
            FileOperation.Instance.AsyncCommandCompleted += (c, r, e) => Interlocked.Increment(ref completed);
            // Another program holds the management file of Folder A's encrypted item, so the first
            // folder's command still runs when the person answers the subfolder's confirmation.
            DictationXML held = new DictationXML(Path.Combine(folderA, "a.$dss"), WorkItemKind.Dictation);
            // The lock is held until both confirmations have been answered, so no encryption
            // command can finish before Unlock.
            held.Lock();

            // The person answers each confirmation at once.
            Form answered = null;
            // The thread-pool timer polls every 200 ms, starting after 200 ms, for a visible
            // "Encrypt Folder" box. It clicks Yes through BeginInvoke, so the click runs on the
            // form's own thread. Keeping the box in answered stops a box that is still closing
            // from being counted or clicked twice.
            using (new System.Threading.Timer(_ =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Encrypt Folder" && f != answered);
                if (box != null)
                {
                    asked++;
                    answered = box;
                    // "&" marks a keyboard mnemonic in the caption, so "&Yes" is matched as "Yes".
                    box.BeginInvoke(new Action(() => box.Controls.OfType<Button>().First(b => b.Text.Replace("&", string.Empty) == "Yes").PerformClick()));
                }
            }, null, 200, 200))
            {
                // Both confirmations must appear while this call runs, because the timer that
                // answers them is disposed as soon as it returns.
                this.ChangeFolders(l =>
                {
                    CfgFdFolder a = l.Single(f => f.uiType == (uint)FolderType.FolderA);
                    a.uiEncryption = 1;
                    a.strPassword = "pw";
                });
            }
            Assert.Equal(0, Volatile.Read(ref completed));
            held.Unlock();
            // This waits up to 20 seconds for the two completions, which are possible only after
            // the lock is released.
            SpinWait.SpinUntil(() => Volatile.Read(ref completed) == 2, TimeSpan.FromSeconds(20));

            Assert.Equal(2, asked);
            foreach (string folder in new[] { folderA, Path.Combine(folderA, "Sub") })
            {
                // Each folder's single work item, including the one in the subfolder, must now
                // load as an encrypted DSS file.
                Assert.True(DssFile.Load(TreeFolder(folder).WorkItems.Values.Single().FilePath).Encrypted);
            }
        }

        [Fact]
        public void AutoRefreshPicksUpADroppedFile()
        {
            string folderA = this.Data(Path.Combine("Dictation", "Folder A"));
            Dictation(folderA, "a.dss");
            this.Start(ModuleType.TranscriptionModule);
            // The refresh settings are stored after Start. The dropped file is written before the
            // timer is updated, so the first refresh after the update should find it.
            this.options.SetCfgWfGeneral(new CfgWfGeneral { uiRefreshInterval = 1, uiRefreshIntervalMinute = 1 });

            Dictation(folderA, "dropped.dss");
            FileOperation.Instance.UpdateAutoRefreshTimer(false, 1);

            // The wait lasts up to 20 seconds for a ChangedFolder notice that names FolderA, and
            // reads the list under the same lock as the handler.
            Assert.True(SpinWait.SpinUntil(() => { lock (this.notices) { return this.notices.Any(n => n.Notice == SyncNotify.NoticeKind.ChangedFolder && n.Folders.Any(f => f.FolderType == FolderType.FolderA)); } }, TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { "a.dss", "dropped.dss" }, TreeFolder(folderA).WorkItems.Values.Select(i => i.FileName).OrderBy(n => n));
        }

        [Fact]
        public void ReceiveExtensionsGainTheMissingDocumentExtensionsOnce()
        {
            CfgWfReceive receive = new CfgWfReceive();
            // The existing disabled "txt" entry must keep its position and its disabled state.
            receive.cntReceivedDocumentExtensionList.Add(new CfgWfExtension { strName = "txt", uiEnable = 0 });
            this.options.SetCfgWfReceive(receive);
            this.Start(ModuleType.DSSDocumentModule);

            Assert.Equal(0, (int)FileOperation.Instance.AdjustOptionSetting_DM_ReceiveExtention());
            // The second call also returns 0 and adds nothing, so each missing extension is added
            // only once.
            Assert.Equal(0, (int)FileOperation.Instance.AdjustOptionSetting_DM_ReceiveExtention());

            this.options.GetCfgWfReceive(ref receive);
            List<CfgWfExtension> exts = receive.cntReceivedDocumentExtensionList.Cast<CfgWfExtension>().ToList();
            // The missing document extensions are appended after the existing entry in this order,
            // each enabled.
            Assert.Equal(new[] { "txt", "DOC", "DOCX", "RTF", "PDF" }, exts.Select(e => e.strName));
            Assert.Equal(new uint[] { 0, 1, 1, 1, 1 }, exts.Select(e => e.uiEnable));
        }

        [Fact]
        public void SendItemsAreGroupedByEMailProfile()
        {
            string mail = this.Data(Path.Combine("Dictation", "E-mail"));
            Guid[] guids = { Guid.NewGuid(), Guid.NewGuid() };
            string comment = null;
            // a.dss and c.dss use profile 0 and b.dss uses profile 1, so two send groups are
            // expected.
            foreach (var reserved in new[] { new { Name = "a.dss", Profile = 0 }, new { Name = "b.dss", Profile = 1 }, new { Name = "c.dss", Profile = 0 } })
            {
                string path = Dictation(mail, reserved.Name);
                WorkItemProperties item = new WorkItemProperties(WorkItemKind.Dictation) { FolderPath = mail, FileName = reserved.Name };
                // Only the first dictation, a.dss, gets an instruction comment saved next to it
                // and named in its work item.
                if (comment == null)
                {
                    comment = FileOperationUtilities.GetInstructionCommentFileName(path);
                    DssFile.Create(8000, new short[80]).Save(comment);
                    item.InstructionCommentName = Path.GetFileName(comment);
                }
                // The profile name is "Profile" followed by the index, and the GUID comes from
                // guids by that index. That GUID is what later identifies the group.
                EMailData email = new EMailData((uint)reserved.Profile, "Profile" + reserved.Profile, null, null, null, "me", "subject", "body", guids[reserved.Profile]);
                item.SendReservationInfo = new Delivery(email, null, DateTime.Now, mail);
                // The reservation is stored in each management file before Start, so the library
                // reads it during its scan.
                new DictationXML(path, WorkItemKind.Dictation).SaveAll(item);
            }
            this.Start(ModuleType.TranscriptionModule);

            List<SendItem> groups;
            Assert.Equal(ResultCode.Succeed, FileOperation.Instance.GetSendItems(SendReceiveMethod.EMail, out groups));

            // There is one group per profile, whatever the order in which the groups are returned.
            Assert.Equal(new[] { "Profile0", "Profile1" }, groups.Select(g => g.SendTargetInfo.EMail.Profile).OrderBy(p => p));
            SendItem first = groups.Single(g => g.SendTargetInfo.EMail.Guid == guids[0]);
            Assert.Equal(new[] { "a.dss", "c.dss" }, first.SendItems.Select(s => Path.GetFileName(s.SendItem)).OrderBy(n => n));
            // The group entry carries the comment's full path, not just the file name stored in
            // the work item.
            Assert.Equal(comment, first.SendItems.Single(s => s.SendItem.EndsWith("a.dss")).InstructionComment);
            Assert.Contains("GetSendItems", File.ReadAllText(EmailFtpLogger.LogFilePath));
        }
    }
}
