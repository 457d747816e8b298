/*
 * Starting the file-operation library for the transcription module is checked here: it scans a
 * fresh Folder A, builds a work item for each dictation it accepts, and writes or keeps management
 * files. Ending the library is checked to write a binary folder cache and a closing log line. Each
 * test gets its own settings folder under the temp path, and the constructor creates
 * Data\Dictation\Folder A inside it. Dispose terminates the static FileOperation.Instance before
 * deleting the folder, so a started library does not carry over into the next test. Results are
 * read through the Library helpers, which need a started instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib;
using DSS.FolderLib;
using OptionManagement;
using Xunit;
using static DSS.Tests.Library;

namespace DSS.Tests
{
    public class FileOperationTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no dashes, so every test instance gets its
        /// own folder name.
        /// </summary>
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "fop_" + Guid.NewGuid().ToString("N"));
        private readonly string folderA;

        public FileOperationTests()
        {
            // This is where OptionManagerTests shows the default settings put FolderA, so Start
            // finds these files without any change to the folder settings.
            this.folderA = Path.Combine(this.settingsFolder, "Data", "Dictation", "Folder A");
            Directory.CreateDirectory(this.folderA);
        }

        public void Dispose()
        {
            // The instance is static, so a test that throws after Start would otherwise leave it
            // running for the next test; it is terminated before the folder under it is deleted.
            if (FileOperation.Instance != null)
            {
                FileOperation.Instance.Terminate();
            }
            if (Directory.Exists(this.settingsFolder))
            {
                Directory.Delete(this.settingsFolder, true);
            }
        }

        /// <summary>A dictation of Folder A whose header names the author HEADER.</summary>
        private string Dictation(string name)
        {
            string path = Path.Combine(this.folderA, name);
            // One second of silence, since 8000 samples at 8000 Hz make one second. The header
            // AuthorID "HEADER" lets tests tell values read from the file header apart from values
            // kept in a management file.
            DssFile file = DssFile.Create(8000, new short[8000]);
            file.Fields["AuthorID"] = "HEADER";
            file.Save(path);
            return path;
        }

        [Fact]
        public void StartListsExactlyTheDictationsWithManagementFilesAndJobNumbers()
        {
            // a.dss has no management file, and b.dss gets one below whose AuthorID "KEPT" must
            // win over the header value.
            string plain = this.Dictation("a.dss");
            string managed = this.Dictation("b.dss");
            WorkItemProperties old = new WorkItemProperties(WorkItemKind.Dictation) { FolderPath = this.folderA, FileName = "b.dss", AuthorID = "KEPT" };
            new DictationXML(managed, WorkItemKind.Dictation).SaveAll(old);
            // The name beginning with "~$", the dictation with a reservation file and the name
            // ending in ".dss.xml.xml" must all be left out of the list, which has to hold only
            // a.dss and b.dss.
            this.Dictation("~$c.dss");
            string reserved = this.Dictation("d.dss");
            File.WriteAllText(FileOperationUtilities.GetManagementResvFileName(reserved), string.Empty);
            File.WriteAllText(Path.Combine(this.folderA, "e.dss.xml.xml"), "<x/>");
            // The instruction comment of a.dss is itself a DSS file in the same folder. It must
            // become a.dss's InstructionCommentName and must get no management file or list entry
            // of its own.
            string comment = FileOperationUtilities.GetInstructionCommentFileName(plain);
            DssFile.Create(8000, new short[800]).Save(comment);

            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.TranscriptionModule);

            List<DictationReference> items = List(FolderType.FolderA);
            Assert.Equal(new[] { "a.dss", "b.dss" }, items.Select(i => i.FileName).OrderBy(n => n));
            // Every listed item has a job number, including b.dss, whose saved management file was
            // written without one.
            Assert.All(items, i => Assert.NotEqual(0, i.JobNumber));
            Assert.True(File.Exists(DictationXML.GetManagementFileName(plain)));
            Assert.False(File.Exists(DictationXML.GetManagementFileName(comment)));
            Assert.Equal(Path.GetFileName(comment), items.Single(i => i.FileName == "a.dss").InstructionCommentName);
            Assert.Equal("KEPT", items.Single(i => i.FileName == "b.dss").AuthorID);
            Assert.Equal("HEADER", items.Single(i => i.FileName == "a.dss").AuthorID);

            WorkItemProperties saved;
            // Reloading from disk shows that Start wrote the job number it assigned into b.dss's
            // existing management file, which still holds the "KEPT" author.
            Assert.True(new DictationXML(managed).LoadFromManageFile(out saved));
            Assert.Equal(items.Single(i => i.FileName == "b.dss").JobNumber, saved.JobNumber);
            // a.dss had no management file, so Start created one and filled it from the dictation
            // header.
            Assert.True(new DictationXML(plain).LoadFromManageFile(out saved));
            Assert.Equal("HEADER", saved.AuthorID);
        }

        [Fact]
        public void TerminateWritesTheFolderCacheAndEnds()
        {
            this.Dictation("a.dss");
            OptionManager options = new OptionManager(this.settingsFolder);
            FileOperation operation = FileOperation.Start(options, ModuleType.TranscriptionModule);

            operation.Terminate();

            Assert.Null(FileOperation.Instance);
            // The cache is named after the module, for example
            // TranscriptionModule.FolderCache.bin, and sits directly in the settings folder.
            string cache = Path.Combine(this.settingsFolder, ModuleType.TranscriptionModule + ".FolderCache.bin");
            List<Folder> roots;
            using (FileStream fs = File.OpenRead(cache))
            {
                // The cache holds the root folder list serialized with BinaryFormatter. The test
                // walks from the DictationTray root to its FolderA subfolder.
                roots = (List<Folder>)new BinaryFormatter().Deserialize(fs);
            }
            Folder tray = roots.Single(f => f.MyFolderType == FolderType.DictationTray);
            Folder folderA = tray.SubFolders.Single(f => f.MyFolderType == FolderType.FolderA);
            Assert.Equal(new[] { "a.dss" }, folderA.WorkItems.Values.Select(i => i.FileName));
            // The last line of OperationLog.txt must end with "ApplicationEnd" followed by a tab.
            Assert.EndsWith("ApplicationEnd\t", File.ReadAllLines(Path.Combine(this.settingsFolder, "OperationLog.txt")).Last());
        }

        [Fact]
        public void UnreadableManagementFileIsRebuiltFromTheDictation()
        {
            string path = this.Dictation("a.dss");
            // "<other/>" is well-formed XML but not a management document. Start must rebuild the
            // file from the dictation instead of dropping the dictation.
            File.WriteAllText(DictationXML.GetManagementFileName(path), "<other/>");

            FileOperation.Start(new OptionManager(this.settingsFolder), ModuleType.TranscriptionModule);

            Assert.Equal("a.dss", List(FolderType.FolderA).Single().FileName);
            WorkItemProperties saved;
            Assert.True(new DictationXML(path).LoadFromManageFile(out saved));
        }

        [Fact]
        public void DisabledFolderAndItsItemsAreLeftOut()
        {
            this.Dictation("a.dss");
            OptionManager options = new OptionManager(this.settingsFolder);
            System.Collections.ArrayList folders = null;
            // The folder list arrives through a ref ArrayList of CfgFdFolder entries. FolderA is
            // disabled and written back before Start, so the library starts with it already off.
            options.GetCfgFdFolderList(ref folders);
            folders.Cast<CfgFdFolder>().Single(f => f.uiType == (uint)FolderType.FolderA).uiEnabled = 0;
            options.SetCfgFdFolderList(folders);

            FileOperation.Start(options, ModuleType.TranscriptionModule);

            FolderReference folder;
            FileOperation.Instance.GetFolder(out folder, FolderType.FolderA);
            // A disabled folder yields no FolderReference, and its dictation gets no management
            // file, which shows it was never scanned.
            Assert.Null(folder);
            Assert.False(File.Exists(DictationXML.GetManagementFileName(Path.Combine(this.folderA, "a.dss"))));
        }

        [Fact]
        public void OriginalFileOfAnExtensionNotAskedForMakesNoItem()
        {
            string path = this.Dictation("a.dss");
            WorkItemProperties item;

            // The extension list is given in upper case. A file whose extension is not in the list
            // returns false with a null item.
            Assert.False(FileOperationProcessor.MakeNewWorkItemPropertyFromOriginalFile(path, FoldersTargetFile.Dictation, new List<string> { ".WAV" }, false, out item));
            Assert.Null(item);
            Assert.True(FileOperationProcessor.MakeNewWorkItemPropertyFromOriginalFile(path, FoldersTargetFile.Dictation, new List<string> { ".DSS" }, false, out item));
            Assert.Equal(WorkItemKind.Dictation, item.ObjectKind);
            // The successful call builds the work item in memory only; no management file is
            // written.
            Assert.False(File.Exists(DictationXML.GetManagementFileName(path)));
        }
    }
}
