/*
 * OptionManager is checked to write default settings into its folder and to keep changes across a
 * second manager over the same folder. FolderDesignFacade and FolderReference are checked to read
 * those stored values back. Folder-list and general-setting changes must raise DataChange events
 * only for entries that changed. Each test uses its own temp folder name, which the OptionManager
 * creates and Dispose removes if it exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DSS.FolderLib;
using OptionManagement;
using Xunit;

namespace DSS.Tests
{
    public class OptionManagerTests : IDisposable
    {
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "opt_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(this.settingsFolder))
            {
                Directory.Delete(this.settingsFolder, true);
            }
        }

        /// <summary>
        /// This is a linear search by uiType that returns the first match, or null when no folder
        /// of that type is in the list.
        /// </summary>
        private static CfgFdFolder Find(ArrayList folders, FolderType type)
        {
            foreach (CfgFdFolder f in folders)
            {
                if (f.uiType == (uint)type) return f;
            }
            return null;
        }

        [Fact]
        public void DefaultSettingsAreWrittenAndChangesSurviveReopening()
        {
            // Construction alone writes the settings file, and the data folder is the "Data"
            // folder under the settings folder.
            OptionManager om = new OptionManager(this.settingsFolder);
            Assert.True(File.Exists(Path.Combine(this.settingsFolder, OptionManager.SettingsFileName)));
            Assert.Equal(Path.Combine(this.settingsFolder, "Data"), om.DataFolder);

            ArrayList folders = null;
            Assert.Equal(Return.SUCCESS, om.GetCfgFdFolderList(ref folders));
            CfgFdFolder folderA = Find(folders, FolderType.FolderA);
            folderA.uiEncryption = 1;
            folderA.strPassword = "secret";
            om.SetCfgFdFolderList(folders);
            CfgWfReceive receive = null;
            om.GetCfgWfReceive(ref receive);
            receive.cntReceivedDocumentExtensionList.Add(new CfgWfExtension { strName = "DOCX", uiEnable = 1 });
            om.SetCfgWfReceive(receive);

            // A second manager over the same folder has to read from the stored file, so the
            // matching value shows the change was kept.
            OptionManager reopened = new OptionManager(this.settingsFolder);
            CfgWfReceive read = null;
            reopened.GetCfgWfReceive(ref read);
            Assert.Equal("DOCX", ((CfgWfExtension)read.cntReceivedDocumentExtensionList[0]).strName);

            // The folder model reads the same settings: path under the data folder, encryption and password.
            FolderDesignFacade design = new FolderDesignFacade(reopened);
            string pathA = Path.Combine(reopened.DataFolder, "Dictation", "Folder A");
            Assert.Equal(FolderType.FolderA, design.GetFolder(pathA).InnerType);
            // A FolderReference built from only a path and a type reports the encryption, password
            // and name stored for that folder.
            FolderReference refA = new FolderReference(pathA, FolderType.FolderA);
            Assert.True(refA.AutoEncryption.Enabled);
            Assert.Equal("secret", refA.Password.PasswordIs);
            Assert.Equal("Folder A", refA.TargetName.NameIs);
        }

        [Fact]
        public void FolderAndGeneralChangesRaiseTheChangeEvent()
        {
            OptionManager om = new OptionManager(this.settingsFolder);
            List<OptionManagerEventArgs> events = new List<OptionManagerEventArgs>();
            om.DataChange += (sender, e) => events.Add(e);

            ArrayList folders = null;
            om.GetCfgFdFolderList(ref folders);
            Find(folders, FolderType.FolderA).strName = "Renamed";
            // Folder B is removed and a custom folder of type 100 under parent 1 is added.
            // Together with the rename, this makes three changes.
            folders.Remove(Find(folders, FolderType.FolderB));
            folders.Add(new CfgFdFolder { uiType = 100, uiParent = 1, strPath = @"Dictation\Custom", strName = "Custom", uiEnabled = 1 });
            om.SetCfgFdFolderList(folders);

            // Unchanged folders raise nothing: one update, one addition, one deletion.
            Assert.Equal(3, events.Count);
            // The update event carries the folder as it was and as it is now, both as CfgFdFolder.
            OptionManagerEventArgs update = events.Find(e => e.uiOperation == (uint)OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE);
            Assert.Equal((uint)OptionManager.DataType.Folder, update.uiDataType);
            Assert.Equal("Folder A", ((CfgFdFolder)update.clsPreObj).strName);
            Assert.Equal("Renamed", ((CfgFdFolder)update.clsPostObj).strName);
            OptionManagerEventArgs add = events.Find(e => e.uiOperation == (uint)OptionManagerEventArgs.ChangeOperation.CHANGEOP_ADD);
            Assert.Null(add.clsPreObj);
            Assert.Equal(100u, ((CfgFdFolder)add.clsPostObj).uiType);
            // The removal is reported as CHANGEOP_DUMMY_DELETE, with the removed folder as the
            // previous object and no new object.
            OptionManagerEventArgs delete = events.Find(e => e.uiOperation == (uint)OptionManagerEventArgs.ChangeOperation.CHANGEOP_DUMMY_DELETE);
            Assert.Equal((uint)FolderType.FolderB, ((CfgFdFolder)delete.clsPreObj).uiType);
            Assert.Null(delete.clsPostObj);

            // The events are cleared so that the general-settings change is counted alone.
            events.Clear();
            CfgWfGeneral general = null;
            om.GetCfgWfGeneral(ref general);
            general.uiRefreshInterval = 1;
            general.uiRefreshIntervalMinute = 15;
            om.SetCfgWfGeneral(general);
            Assert.Single(events);
            Assert.Equal((uint)OptionManager.DataType.CfgWfGeneral, events[0].uiDataType);
            // The previous object shows a stored minute interval of 0 before the change to 15.
            Assert.Equal(0u, ((CfgWfGeneral)events[0].clsPreObj).uiRefreshIntervalMinute);
            Assert.Equal(15u, ((CfgWfGeneral)events[0].clsPostObj).uiRefreshIntervalMinute);
        }
    }
}
