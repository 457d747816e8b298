/*
 * Holds the whole settings document in memory, loaded from Settings.xml in the constructor after
 * copying an embedded default there if the file is missing. The settings are handed out only as
 * deep copies, made by serializing to XML and back. Every read and write of the in-memory settings
 * happens under one lock, and each setter rewrites the whole file before releasing it. Change
 * events are collected under the lock but raised only after it is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace OptionManagement
{
    /// <summary>
    /// Keeps the settings in one XML file (Settings.xml) in the settings folder the caller names.
    /// A settings folder without that file gets the default settings shipped with the library.
    /// </summary>
    public class OptionManager : IOptionManager
    {
        /// <summary>
        /// Kind of data a change event is about.
        /// </summary>
        public enum DataType
        {
            Folder,
            CfgWfGeneral,
        }

        public const string SettingsFileName = "Settings.xml";
        private const string DefaultSettingsResource = "OptionManagement.DefaultSettings.xml";

        /// <summary>
        /// Guards settings: every getter copies, and every setter replaces and saves, while holding
        /// it.
        /// </summary>
        private readonly object sync = new object();
        private OptionSettings settings;

        public event EventHandler<OptionManagerEventArgs> DataChange;

        /// <summary>
        /// Opens the settings of settingsFolder, writing the default settings there first when it has none.
        /// </summary>
        public OptionManager(string settingsFolder)
        {
            this.SettingsFolder = Path.GetFullPath(settingsFolder);
            if (!File.Exists(this.SettingsFilePath))
            {
                Directory.CreateDirectory(this.SettingsFolder);
                // With CreateNew the copy throws instead of overwriting if the file appears
                // between the existence check and this open.
                using (Stream src = typeof(OptionManager).Assembly.GetManifestResourceStream(DefaultSettingsResource))
                using (FileStream dst = new FileStream(this.SettingsFilePath, FileMode.CreateNew))
                {
                    src.CopyTo(dst);
                }
            }
            using (FileStream fs = File.OpenRead(this.SettingsFilePath))
            {
                this.settings = (OptionSettings)new XmlSerializer(typeof(OptionSettings)).Deserialize(fs);
            }
            // Backslashes become the platform separator so that a stored Windows-style relative
            // path works anywhere. An absolute DataFolder replaces the settings folder in Combine,
            // and a null one resolves to the settings folder itself. Example: settings folder
            // /home/u/cfg with "..\data" gives /home/u/data.
            string data = (this.settings.DataFolder ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar);
            this.DataFolder = Path.GetFullPath(Path.Combine(this.SettingsFolder, data));
        }

        /// <summary>Folder holding the settings file (and the caches kept beside it).</summary>
        public string SettingsFolder { get; private set; }

        public string SettingsFilePath
        {
            get { return Path.Combine(this.SettingsFolder, SettingsFileName); }
        }

        /// <summary>Folder the relative folder paths of the settings are resolved against.</summary>
        public string DataFolder { get; private set; }

        public Return GetCfgWfGeneral(ref CfgWfGeneral data)
        {
            // The caller gets a copy, so editing it changes nothing stored until a setter is
            // called.
            lock (this.sync) { data = Copy(this.settings.CfgWfGeneral); }
            return Return.SUCCESS;
        }

        public Return GetCfgWfDownload(ref CfgWfDownload data)
        {
            lock (this.sync) { data = Copy(this.settings.CfgWfDownload); }
            return Return.SUCCESS;
        }

        public Return GetCfgWfRouting(ref CfgWfRouting data)
        {
            lock (this.sync) { data = Copy(this.settings.CfgWfRouting); }
            return Return.SUCCESS;
        }

        public Return GetCfgWfReceive(ref CfgWfReceive data)
        {
            lock (this.sync) { data = Copy(this.settings.CfgWfReceive); }
            return Return.SUCCESS;
        }

        public Return SetCfgWfReceive(CfgWfReceive data)
        {
            lock (this.sync)
            {
                this.settings.CfgWfReceive = Copy(data);
                this.Save();
            }
            return Return.SUCCESS;
        }

        public Return GetCfgFdFolderList(ref ArrayList folders)
        {
            lock (this.sync)
            {
                // A fresh list of fresh copies replaces whatever list the caller passed in.
                folders = new ArrayList();
                foreach (CfgFdFolder f in this.settings.Folders)
                {
                    folders.Add(Copy(f));
                }
            }
            return Return.SUCCESS;
        }

        /// <summary>
        /// Stores the general settings and raises DataChange (CfgWfGeneral, CHANGEOP_UPDATE).
        /// </summary>
        public Return SetCfgWfGeneral(CfgWfGeneral data)
        {
            CfgWfGeneral pre;
            lock (this.sync)
            {
                // The replaced object leaves the settings here, so passing it to handlers as the
                // previous value exposes no stored state.
                pre = this.settings.CfgWfGeneral;
                this.settings.CfgWfGeneral = Copy(data);
                this.Save();
            }
            // Raised outside the lock, so handlers do not run while holding it.
            this.OnDataChange(new OptionManagerEventArgs(DataType.CfgWfGeneral, OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE, pre, Copy(data)));
            return Return.SUCCESS;
        }

        /// <summary>
        /// Stores the folder list (CfgFdFolder, matched by uiType) and raises DataChange (Folder) for
        /// each folder added (CHANGEOP_ADD), removed (CHANGEOP_DUMMY_DELETE) or changed (CHANGEOP_UPDATE).
        /// </summary>
        public Return SetCfgFdFolderList(ArrayList folders)
        {
            List<OptionManagerEventArgs> changes = new List<OptionManagerEventArgs>();
            lock (this.sync)
            {
                List<CfgFdFolder> old = this.settings.Folders;
                List<CfgFdFolder> now = new List<CfgFdFolder>();
                // Events for additions and updates follow the order of the passed list, and
                // removals come after them in the stored order. Two passed folders with the same
                // uiType are both kept, and both are compared with the same stored folder.
                foreach (CfgFdFolder f in folders)
                {
                    CfgFdFolder post = Copy(f);
                    now.Add(post);
                    // A folder counts as the same one when its uiType matches. A matched folder
                    // raises no event when the two XML forms are identical.
                    CfgFdFolder pre = old.Find(o => o.uiType == post.uiType);
                    if (pre == null)
                    {
                        changes.Add(new OptionManagerEventArgs(DataType.Folder, OptionManagerEventArgs.ChangeOperation.CHANGEOP_ADD, null, Copy(post)));
                    }
                    else if (ToXml(pre) != ToXml(post))
                    {
                        changes.Add(new OptionManagerEventArgs(DataType.Folder, OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE, pre, Copy(post)));
                    }
                }
                foreach (CfgFdFolder o in old)
                {
                    if (!now.Exists(f => f.uiType == o.uiType))
                    {
                        // A stored folder whose uiType is missing from the new list is reported as
                        // removed, with itself as the previous object.
                        changes.Add(new OptionManagerEventArgs(DataType.Folder, OptionManagerEventArgs.ChangeOperation.CHANGEOP_DUMMY_DELETE, o, null));
                    }
                }
                // The stored list is replaced as a whole, so the order of the passed list becomes
                // the stored order.
                this.settings.Folders = now;
                this.Save();
            }
            foreach (OptionManagerEventArgs e in changes)
            {
                this.OnDataChange(e);
            }
            return Return.SUCCESS;
        }

        private void OnDataChange(OptionManagerEventArgs e)
        {
            // Read once into a local so that an unsubscribe on another thread between the check
            // and the call cannot leave it null.
            EventHandler<OptionManagerEventArgs> handler = this.DataChange;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void Save()
        {
            // FileMode.Create truncates any existing file, and callers hold the lock, so two saves
            // never interleave.
            using (FileStream fs = new FileStream(this.SettingsFilePath, FileMode.Create))
            {
                new XmlSerializer(typeof(OptionSettings)).Serialize(fs, this.settings);
            }
        }

        /// <summary>
        /// Serves both as the equality test for folders, where two objects match only if their
        /// serialized text is identical, and as the first half of Copy.
        /// </summary>
        private static string ToXml<T>(T data)
        {
            using (StringWriter sw = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(sw, data);
                return sw.ToString();
            }
        }

        /// <summary>Deep copy through the XML form, so callers never share the stored objects.</summary>
        private static T Copy<T>(T data)
        {
            // Serializing and reading back builds a new object graph, including new nested
            // ArrayLists and lists, that shares nothing with the original.
            using (StringReader sr = new StringReader(ToXml(data)))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
            }
        }
    }
}
