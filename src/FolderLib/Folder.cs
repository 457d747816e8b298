using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DSS.DictationLib;

namespace DSS.FolderLib
{
    /// <summary>
    /// A folder of the PC folder tree with the cache of its items (key: WorkItemProperties.GetHashKey()).
    /// Serializable, so the tree can be written as the folder cache.
    /// </summary>
    [Serializable]
    public class Folder
    {
        /// <summary>
        /// Origin of an item change: Innner = made by this library itself.
        /// </summary>
        public enum EventType
        {
            Innner,
        }

        /// <summary>Lock for WorkItems.</summary>
        public readonly object workItemSync = new object();

        [NonSerialized]
        private int suspendCount;

        /// <summary>
        /// Creates the folder and adds it to parent's SubFolders.
        /// </summary>
        public Folder(Folder parent, string targetPath, FoldersTargetFile foldersTarget, FolderType folderType, ArrayList extentions)
        {
            this.Parent = parent;
            this.TargetPath = targetPath;
            this.TargetType = foldersTarget;
            this.MyFolderType = folderType;
            this.Extentions = extentions;
            this.SubFolders = new List<Folder>();
            this.WorkItems = new Dictionary<string, WorkItemProperties>();
            if (parent != null)
            {
                parent.SubFolders.Add(this);
            }
        }

        public Folder Parent { get; private set; }

        public List<Folder> SubFolders { get; private set; }

        public string TargetPath { get; private set; }

        public FoldersTargetFile TargetType { get; private set; }

        public FolderType MyFolderType { get; private set; }

        /// <summary>Extensions (upper case, with the dot) of the files the folder lists.</summary>
        public ArrayList Extentions { get; private set; }

        public Dictionary<string, WorkItemProperties> WorkItems { get; private set; }

        /// <summary>Local copy used while the folder is not reachable.</summary>
        public string OfflinePath { get; set; }

        /// <summary>Whether the folder was reachable when last checked.</summary>
        public bool OnlineStatus { get; set; }

        /// <summary>False while an operation has suspended the watch (refreshes leave the folder alone).</summary>
        public bool IsWatching
        {
            get { return this.suspendCount == 0; }
        }

        /// <summary>
        /// Starts the folder afresh: sets its extensions, empties the item cache and resumes watching.
        /// </summary>
        public void Initialize(ArrayList extentions)
        {
            lock (this.workItemSync)
            {
                this.Extentions = extentions;
                this.WorkItems.Clear();
                this.suspendCount = 0;
            }
        }

        public void AddItem(WorkItemProperties item, EventType eventType)
        {
            lock (this.workItemSync)
            {
                this.WorkItems[item.GetHashKey()] = item;
            }
        }

        public void DeleteItem(WorkItemProperties item, EventType eventType)
        {
            lock (this.workItemSync)
            {
                this.WorkItems.Remove(item.GetHashKey());
            }
        }

        /// <summary>Suspends the watch; calls nest and each needs its ResumeWatch.</summary>
        public void SuspendWatch()
        {
            lock (this.workItemSync)
            {
                this.suspendCount++;
            }
        }

        public void ResumeWatch()
        {
            lock (this.workItemSync)
            {
                if (this.suspendCount > 0)
                {
                    this.suspendCount--;
                }
            }
        }

        /// <summary>Whether the drive or network share of path is reachable.</summary>
        public static bool IsOnline(string path)
        {
            return IsOnline(path, false);
        }

        /// <summary>
        /// Whether path is reachable: with checkFolder the folder itself must exist, otherwise its
        /// drive or network share.
        /// </summary>
        public static bool IsOnline(string path, bool checkFolder)
        {
            try
            {
                string full = Path.GetFullPath(path);
                return Directory.Exists(checkFolder ? full : Path.GetPathRoot(full));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Whether path is on the network (a UNC path or a network drive).</summary>
        public static bool IsNetworkFolder(string path)
        {
            if (path.StartsWith(@"\\") || path.StartsWith("//"))
            {
                return true;
            }
            try
            {
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).DriveType == DriveType.Network;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
