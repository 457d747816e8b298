/*
 * Tests for DictationXML, which writes and reads the management file kept beside a work item at
 * the item path plus ".xml". Each test builds its items as small files in a private temporary
 * folder and drives DictationXML through the public calls: saving under Lock and Unlock, loading
 * with the enum result or the bool result, turning process and status pairs into display text, and
 * locking from two threads. The schema test also switches on the dictation module's logging and
 * reads the log file afterwards, so it restores the component type and logging switch in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.GUIResourceLib;
using Xunit;

namespace DSS.Tests
{
    public class DictationXMLTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// folder under the temp path.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dxml_" + Guid.NewGuid().ToString("N"));

        public DictationXMLTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so the ".xml" files written beside the items go with the
            // folder.
            Directory.Delete(this.folder, true);
        }

        private string MakeItem(string name)
        {
            string path = Path.Combine(this.folder, name);
            // "audio" is 5 ASCII bytes, which is why the round-trip test expects a FileSize of 5L
            // after loading.
            File.WriteAllText(path, "audio");
            return path;
        }

        /// <summary>
        /// Gives the display text of a process and status pair. The round-trip test stores such
        /// texts as edit-history values, and the glossary test checks how they are built.
        /// </summary>
        private static string Display(DictationProcess process, DictationStatus status)
        {
            return DictationXML.GetProcessStatusHistoryValueStringToDisplayString(process, status);
        }

        [Fact]
        public void DictationPropertiesSurviveSaveAndLoadAndSaveAfterLoadUpdates()
        {
            string path = this.MakeItem("a.dss");
            // Every property gets a value other than its default, so any field that is dropped by
            // saving or loading shows up as a mismatch.
            WorkItemProperties item = new WorkItemProperties(WorkItemKind.Dictation);
            item.FileName = "a.dss";
            item.FolderPath = this.folder;
            item.Author = new UserInfo("host", "author");
            item.AuthorID = "AUTHOR1";
            item.CreatedDate = new DateTime(2020, 1, 2, 3, 4, 5);
            item.DictationProcess = DictationProcess.Transcription;
            item.DictationStatus = DictationStatus.InProgress;
            item.FileFormat = DssFileFormat.DS2;
            item.GUID = Guid.NewGuid();
            item.IndexMark = new List<int> { 100, 2000 };
            item.InstructionCommentName = "a_ic.dss";
            item.IsEncrypted = true;
            item.JobNumber = 42;
            item.LicenseID = DssLicenseID.DESPLAYER2002;
            item.LinkFilePath = Path.Combine(this.folder, "a.doc");
            item.Notes = "note";
            item.OptionItemData = new Queue<DssOptionItem>(new[] { new DssOptionItem { Id = "1", Name = "Ward" } });
            item.PlaybackPosition = 1500;
            item.PriorityLevel = 3;
            item.PriorityStatus = DssPriorityStatus.Urgently;
            item.QualityDetail = new DssQualityDetail { Quality = DssQuality.BusinessIndividuals, SamplesPerSec = 16000, BitsPerSec = 28000, BitsPerSample = 16, Channels = 1 };
            item.RecordingTime = 12345;
            item.ReplyEncryption = new ReplyEncryption(ReplyEncryption.EncryptionPlace.EncryptionFixed, "secret");
            item.Transcriptionist = new UserInfo("host2", "typist");
            item.TypistID = "TYPIST1";
            item.VerbalComment = new List<DssVerbalComment> { new DssVerbalComment(10, 20) };
            item.VoiceRecognition = true;
            item.WorkTypeID = "Letter";
            EMailAddressList to = new EMailAddressList(';');
            // The addresses are split from a ';'-joined string, and SaveXML is expected to give
            // the same joined string back after loading.
            to.SplitString(';', "a@example.com;b@example.com");
            item.LastSentInfo = new Delivery(new EMailData(1, "office", to, null, null, "me@example.com", "subject", "body", Guid.NewGuid()), null, new DateTime(2021, 5, 6), this.folder);
            string before = Display(DictationProcess.Recording, DictationStatus.New);
            string after = Display(DictationProcess.WaitTranscription, DictationStatus.New);
            item.EditHistory = new Queue<EditJobHistory>(new[] { new EditJobHistory
            {
                Category = EditJobHistory.HistoryKind.Setting, Kind = EditJobHistory.JobKind.ChangeWordProcessStatus,
                EditDate = new DateTime(2022, 2, 3), Editor = new UserInfo("host", "editor"), OriginalValue = before, AfterValue = after
            } });

            // This first save runs between Lock and Unlock; the later save of the loaded item
            // calls SaveAll without Lock, and both are expected to return true.
            DictationXML xml = new DictationXML(path, WorkItemKind.Dictation);
            xml.Lock();
            Assert.True(xml.SaveAll(item));
            xml.Unlock();
            // The management file name is the item path with ".xml" appended.
            Assert.True(File.Exists(path + ".xml"));

            WorkItemProperties loaded;
            // The instance is made without a kind, so ObjectKind must come back from the file
            // itself. Minoza is the result expected for a file written by SaveAll.
            Assert.Equal(DictationXML.LoadXMLFileType.Minoza, new DictationXML(path).LoadFromManageFileEx(out loaded));
            Assert.Equal(WorkItemKind.Dictation, loaded.ObjectKind);
            // FilePath was never set on the item; it is expected to match the folder and file name
            // that were set.
            Assert.Equal(path, loaded.FilePath);
            Assert.Equal("host/author", loaded.Author.HostName + "/" + loaded.Author.UserName);
            Assert.Equal("typist", loaded.Transcriptionist.UserName);
            // The scalar properties are compared as two arrays, so a failure reports the first
            // differing position. The last value is FileSize, 5 bytes from MakeItem.
            Assert.Equal(new object[] { "AUTHOR1", item.CreatedDate, DictationProcess.Transcription, DictationStatus.InProgress, DssFileFormat.DS2, item.GUID, "a_ic.dss", true, 42, DssLicenseID.DESPLAYER2002, item.LinkFilePath, "note", 1500, 3, DssPriorityStatus.Urgently, item.QualityDetail, 12345, "TYPIST1", true, "Letter", 5L },
                         new object[] { loaded.AuthorID, loaded.CreatedDate, loaded.DictationProcess, loaded.DictationStatus, loaded.FileFormat, loaded.GUID, loaded.InstructionCommentName, loaded.IsEncrypted, loaded.JobNumber, loaded.LicenseID, loaded.LinkFilePath, loaded.Notes, loaded.PlaybackPosition, loaded.PriorityLevel, loaded.PriorityStatus, loaded.QualityDetail, loaded.RecordingTime, loaded.TypistID, loaded.VoiceRecognition, loaded.WorkTypeID, loaded.FileSize });
            Assert.Equal(item.IndexMark, loaded.IndexMark);
            Assert.Equal(item.OptionItemData, loaded.OptionItemData);
            Assert.Equal(item.VerbalComment, loaded.VerbalComment);
            Assert.Equal(ReplyEncryption.EncryptionPlace.EncryptionFixed, loaded.ReplyEncryption.EncryptionType);
            Assert.Equal("secret", loaded.ReplyEncryption.Password);
            Assert.Equal(new DateTime(2021, 5, 6), loaded.LastSentInfo.DelivDate);
            Assert.Equal("office", loaded.LastSentInfo.EMail.Profile);
            Assert.Equal("a@example.com;b@example.com", loaded.LastSentInfo.EMail.To.SaveXML());
            EditJobHistory history = loaded.EditHistory.Single();
            Assert.Equal(EditJobHistory.JobKind.ChangeWordProcessStatus, history.Kind);
            Assert.Equal("editor", history.Editor.UserName);
            Assert.Equal(before, history.OriginalValue);
            Assert.Equal(after, history.AfterValue);

            // A loaded object is changed and saved by a new instance. The reload checks the two
            // changed fields and one untouched field (AuthorID), so a save after loading has to
            // keep fields it was not given new values for.
            loaded.JobNumber = 43;
            loaded.Notes = "changed";
            Assert.True(new DictationXML(path, WorkItemKind.Dictation).SaveAll(loaded));
            WorkItemProperties reloaded;
            Assert.True(new DictationXML(path).LoadFromManageFile(out reloaded));
            Assert.Equal(43, reloaded.JobNumber);
            Assert.Equal("changed", reloaded.Notes);
            Assert.Equal("AUTHOR1", reloaded.AuthorID);
        }

        [Fact]
        public void ForeignMissingAndBrokenFilesAreTold()
        {
            string path = this.MakeItem("b.doc");
            WorkItemProperties item;
            // A ".doc" item without a management file yet gives NotFound.
            Assert.Equal(DictationXML.LoadXMLFileType.NotFound, new DictationXML(path).LoadFromManageFileEx(out item));
            // Well-formed XML whose system_name is not this program's gives NotApplicable, with
            // the out item left null.
            File.WriteAllText(path + ".xml", "<root><system_name>Other</system_name><document /></root>");
            Assert.Equal(DictationXML.LoadXMLFileType.NotApplicable, new DictationXML(path).LoadFromManageFileEx(out item));
            Assert.Null(item);
            // A truncated document is expected to give NotFound rather than throw.
            File.WriteAllText(path + ".xml", "<root><system_name>");
            Assert.Equal(DictationXML.LoadXMLFileType.NotFound, new DictationXML(path).LoadFromManageFileEx(out item));
        }

        [Fact]
        public void WithLoggingOnWrittenFilesMatchTheSchemaAndAMismatchIsLogged()
        {
            // The schemas are looked up beside the running program, which is the test host here.
            string schemaDir = Path.Combine(System.Windows.Forms.Application.StartupPath, "Schema");
            // The schema files are copied from the test build output, with overwrite on, so a
            // rerun does not fail on copies left behind by an earlier run.
            Directory.CreateDirectory(schemaDir);
            foreach (string xsd in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema"), "*.xsd"))
            {
                File.Copy(xsd, Path.Combine(schemaDir, Path.GetFileName(xsd)), true);
            }
            string dictation = this.MakeItem("c.dss");
            string document = this.MakeItem("c.doc");
            // Logging is turned on only for the dictation module component, and the finally block
            // turns it off again so later tests write no log.
            UtilityLib.AppEnvironment.SetComponentType(UtilityLib.ComponentType.DictationModule);
            DSSLogger.LogManager.SetEnableLogging(DSSLogger.ComponentType.DictationModule, true);
            try
            {
                // The dictation save is expected to match the schema; the log is checked below for
                // the absence of a change-mismatch entry naming this file.
                WorkItemProperties item = new WorkItemProperties(WorkItemKind.Dictation) { FileName = "c.dss", FolderPath = this.folder, JobNumber = 7, IndexMark = new List<int> { 5 } };
                Assert.True(new DictationXML(dictation, WorkItemKind.Dictation).SaveAll(item));
                item = new WorkItemProperties(WorkItemKind.Document) { FileName = "c.doc", FolderPath = this.folder, Notes = "n" };
                Assert.True(new DictationXML(document, WorkItemKind.Document).SaveAll(item));
                // An element that the schema does not know is put into the saved dictation file,
                // so the next load of it must report a mismatch.
                File.WriteAllText(dictation + ".xml", File.ReadAllText(dictation + ".xml").Replace("<dictation>", "<dictation><unknown_item>1</unknown_item>"));

                WorkItemProperties loaded;
                // The document item carries no such element, so loading it must leave no log entry
                // that names it.
                Assert.True(new DictationXML(document).LoadFromManageFile(out loaded));
                // The mismatch is only logged: the load still returns true and keeps the saved
                // JobNumber of 7.
                Assert.True(new DictationXML(dictation).LoadFromManageFile(out loaded));
                Assert.Equal(7, loaded.JobNumber);
            }
            finally
            {
                DSSLogger.LogManager.SetEnableLogging(DSSLogger.ComponentType.DictationModule, false);
                UtilityLib.AppEnvironment.SetComponentType(UtilityLib.ComponentType.None);
            }
            // The log is read after the finally block, once logging is already off, so only
            // entries written during the try block are checked.
            string log = File.ReadAllText(FileOperationLib.Log.Logging.LogFilePath);
            Assert.DoesNotContain("ファイル名:" + document, log);
            Assert.DoesNotContain("(変更).\r\n-----> ファイル名:" + dictation, log);
            // The entry expected is the read-mismatch line naming the dictation's ".xml" file,
            // together with the name of the injected element.
            Assert.Contains("スキーマと不一致(読込み).\r\n-----> ファイル名:" + dictation + ".xml", log);
            Assert.Contains("unknown_item", log);
        }

        [Fact]
        public void ProcessAndStatusDisplayComesFromTheGlossary()
        {
            // The expected text is the glossary string of the process and the glossary string of
            // the status, joined by "/".
            Assert.Equal(Glossary.GetString((int)DsReferenceString.RK_TP_STATUS_WAITCHECKR) + "/" + Glossary.GetString((int)DsReferenceString.RK_TP_STATUS_FALSE),
                         Display(DictationProcess.WaitCheckout, DictationStatus.Failed));
            // Values outside both enums give empty parts, so only the separator is left.
            Assert.Equal("/", Display((DictationProcess)(-1), (DictationStatus)(-1)));
        }

        [Fact]
        public void LockWaitsForUnlock()
        {
            string path = this.MakeItem("d.dss");
            DictationXML first = new DictationXML(path, WorkItemKind.Dictation);
            // The main thread holds the lock on this item's management file while the second
            // thread tries to take it.
            first.Lock();
            bool secondLocked = false;
            Thread other = new Thread(() =>
            {
                DictationXML second = new DictationXML(path, WorkItemKind.Dictation);
                second.Lock();
                secondLocked = true;
                second.Unlock();
            });
            other.Start();
            // A false Join after 300 ms means the second thread is still blocked inside Lock, and
            // so it has not set secondLocked yet.
            Assert.False(other.Join(300));
            Assert.False(secondLocked);
            first.Unlock();
            // Once the first lock is released, the second thread must get the lock, release it and
            // end within 5 seconds.
            Assert.True(other.Join(5000));
            Assert.True(secondLocked);
        }
    }
}
