using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OptionManagement;

namespace DSS.FolderLib
{
    /// <summary>
    /// The folder design: maps the folder settings (CfgFdFolder) and the subfolders found on disk to
    /// folder types, design ids and full paths. The last one created is Instance, which
    /// FolderReference reads its settings from.
    /// </summary>
    public class FolderDesignFacade
    {
        /// <summary>Design ids of custom folders start here.</summary>
        public const uint CustomFolderIdBase = 100;

        /// <summary>Design ids given to subfolders start here.</summary>
        public const uint SubFolderIdBase = 0x10000;

        private readonly OptionManager optionManager;
        private readonly object sync = new object();
        private List<FolderManageInfo> folders = new List<FolderManageInfo>();
        private readonly Dictionary<string, uint> subFolderIds = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);

        public FolderDesignFacade(OptionManager optionManager)
        {
            this.optionManager = optionManager;
            Instance = this;
            this.GetNewestFolderDesign();
            this.RegisterAllSubFolders();
        }

        public static FolderDesignFacade Instance { get; private set; }

        /// <summary>Classic (R4) compatibility, as the processor last set it.</summary>
        public bool IsR4Compatible { get; set; }

        /// <summary>All folders of the design, each parent before its children.</summary>
        public List<FolderManageInfo> Folders
        {
            get { lock (this.sync) { return new List<FolderManageInfo>(this.folders); } }
        }

        /// <summary>
        /// Normalizes a path: full path, the system's separator, no trailing separator.
        /// </summary>
        public static string FolderPathPlastic(string path)
        {
            string full = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            return full.Length > Path.GetPathRoot(full).Length ? full.TrimEnd(Path.DirectorySeparatorChar) : full;
        }

        /// <summary>
        /// Full path of a folder path of the settings (relative ones are under the data folder).
        /// </summary>
        public string PathFromOption(string optionPath)
        {
            return FolderPathPlastic(Path.Combine(this.optionManager.DataFolder, optionPath.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Folder type of a design id.
        /// </summary>
        public FolderType GetInnerFolderType(uint optionFolderType)
        {
            if (optionFolderType >= SubFolderIdBase)
            {
                return FolderType.SubFolder;
            }
            if (optionFolderType >= CustomFolderIdBase)
            {
                return FolderType.CustomFolder;
            }
            return (FolderType)optionFolderType;
        }

        /// <summary>
        /// Reads the folder settings again; the subfolders are dropped until RegisterAllSubFolders.
        /// </summary>
        public void GetNewestFolderDesign()
        {
            ArrayList options = null;
            this.optionManager.GetCfgFdFolderList(ref options);
            List<CfgFdFolder> all = options.Cast<CfgFdFolder>().ToList();
            List<FolderManageInfo> list = new List<FolderManageInfo>();
            foreach (CfgFdFolder top in all.Where(f => !all.Exists(p => p.uiType == f.uiParent)))
            {
                this.AddWithChildren(list, all, top);
            }
            lock (this.sync)
            {
                this.folders = list;
            }
        }

        private void AddWithChildren(List<FolderManageInfo> list, List<CfgFdFolder> all, CfgFdFolder option)
        {
            list.Add(new FolderManageInfo(option.uiType, option.uiParent, this.GetInnerFolderType(option.uiType),
                this.PathFromOption(option.strPath), option.strName, option));
            foreach (CfgFdFolder child in all.Where(f => f.uiParent == option.uiType && f.uiType != option.uiType))
            {
                this.AddWithChildren(list, all, child);
            }
        }

        /// <summary>
        /// Registers the directories found under the folders that hold subfolders (the dictation
        /// folders and custom folders) as subfolders, keeping the id of a path seen before.
        /// </summary>
        public void RegisterAllSubFolders()
        {
            lock (this.sync)
            {
                List<FolderManageInfo> list = this.folders.Where(f => f.InnerType != FolderType.SubFolder).ToList();
                foreach (FolderManageInfo owner in list.ToArray())
                {
                    if (HoldsSubFolders(owner.InnerType))
                    {
                        this.AddSubFolders(list, owner);
                    }
                }
                this.folders = list;
            }
        }

        private void AddSubFolders(List<FolderManageInfo> list, FolderManageInfo parent)
        {
            if (!Directory.Exists(parent.FolderPath))
            {
                return;
            }
            foreach (string dir in Directory.GetDirectories(parent.FolderPath).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                string path = FolderPathPlastic(dir);
                if (list.Exists(f => string.Equals(f.FolderPath, path, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                uint id;
                if (!this.subFolderIds.TryGetValue(path, out id))
                {
                    id = SubFolderIdBase + (uint)this.subFolderIds.Count;
                    this.subFolderIds.Add(path, id);
                }
                FolderManageInfo sub = new FolderManageInfo(id, parent.DesignId, FolderType.SubFolder, path, Path.GetFileName(path), parent.Option);
                list.Add(sub);
                this.AddSubFolders(list, sub);
            }
        }

        private static bool HoldsSubFolders(FolderType type)
        {
            return (type >= FolderType.FolderA && type <= FolderType.TranscriptionistTray) || type == FolderType.CustomFolder;
        }

        public FolderManageInfo GetFolder(string path)
        {
            string normalized = FolderPathPlastic(path);
            lock (this.sync)
            {
                return this.folders.Find(f => string.Equals(f.FolderPath, normalized, StringComparison.OrdinalIgnoreCase));
            }
        }

        public FolderManageInfo GetFolder(uint designId)
        {
            lock (this.sync)
            {
                return this.folders.Find(f => f.DesignId == designId);
            }
        }

        /// <summary>The folders whose parent is designId.</summary>
        public List<FolderManageInfo> GetChildren(uint designId)
        {
            lock (this.sync)
            {
                return this.folders.FindAll(f => f.ParentId == designId && f.DesignId != designId);
            }
        }

        /// <summary>Design id of the folder at path; 0 when it is not in the design.</summary>
        public uint FindFolderType(string path)
        {
            FolderManageInfo info = this.GetFolder(path);
            return info != null ? info.DesignId : 0;
        }

        /// <summary>
        /// Orders folder settings deepest path first, so a folder comes before the folder that
        /// contains it: the order to remove them in.
        /// </summary>
        public CfgFdFolder[] SortFolder(CfgFdFolder[] folders)
        {
            return folders.OrderByDescending(f => this.PathFromOption(f.strPath).Length).ToArray();
        }

        /// <summary>
        /// The directory of the subfolder designId has moved to newPath (moveDirectory: not used,
        /// every caller has moved it and passes false). It and the subfolders below it keep their
        /// design ids at their new paths; with rescan the subfolders are registered again at once.
        /// </summary>
        public void ChangeFolderPath(uint designId, string newPath, bool moveDirectory, bool rescan)
        {
            FolderManageInfo info = this.GetFolder(designId);
            if (info == null || info.InnerType != FolderType.SubFolder)
            {
                return;
            }
            string oldPath = info.FolderPath;
            newPath = FolderPathPlastic(newPath);
            lock (this.sync)
            {
                foreach (string path in this.subFolderIds.Keys.ToList())
                {
                    if (string.Equals(path, oldPath, StringComparison.OrdinalIgnoreCase) ||
                        path.StartsWith(oldPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        uint id = this.subFolderIds[path];
                        this.subFolderIds.Remove(path);
                        this.subFolderIds[newPath + path.Substring(oldPath.Length)] = id;
                    }
                }
            }
            if (rescan)
            {
                this.RegisterAllSubFolders();
            }
        }
    }
}
