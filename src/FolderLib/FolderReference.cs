/*
 * Describes a folder together with its settings. The constructor looks up the path in the current
 * folder design. If the folder is found, it copies the normalized path, the name and the setting
 * flags from the folder's CfgFdFolder. It then builds a reference for each child folder in the
 * design in the same way, so the whole subtree below is created at once. A path the design does
 * not list keeps the path as given, and its last segment becomes the name.
 */
using System.Collections.Generic;
using System.IO;
using OptionManagement;

namespace DSS.FolderLib
{
    /// <summary>
    /// A reference to a folder with its settings. A folder of the design (FolderDesignFacade.Instance)
    /// gets its name, settings and subfolders from it; any other folder (e.g. a recorder's) only
    /// its path, name and type, the setting parts staying null.
    /// </summary>
    public class FolderReference
    {
        public FolderReference(string targetPath, FolderType folderType)
        {
            this.FolderType = folderType;
            this.SubFolders = new List<FolderReference>();
            FolderDesignFacade design = FolderDesignFacade.Instance;
            // If no design has been created yet, or the design does not list the path, the
            // reference falls back to the path as given.
            FolderManageInfo info = design != null ? design.GetFolder(targetPath) : null;
            if (info == null)
            {
                this.IDString = targetPath;
                this.TargetPath = new FolderPathInfo(targetPath);
                // Path.GetFileName returns an empty name for a path that ends in a separator.
                this.TargetName = new FolderNameInfo(Path.GetFileName(targetPath));
                return;
            }
            // The design stores full normalized paths, so two spellings of the same folder's path,
            // such as one with a trailing separator, give the same IDString.
            this.IDString = info.FolderPath;
            this.TargetPath = new FolderPathInfo(info.FolderPath);
            this.TargetName = new FolderNameInfo(info.Name);
            CfgFdFolder option = info.Option;
            // Each flag is on when its setting value is nonzero. A subfolder's Option is the
            // settings of the folder it is in, so it shares that folder's flags.
            this.Enabled = new FolderEnabled(option.uiEnabled != 0);
            this.Password = new FolderPassword(option.strPassword);
            this.AutoEncryption = new FolderAutoEncryption(option.uiEncryption != 0);
            this.AutoConversion = new FolderAutoConversion(option.uiAutoConversion != 0, (AudioFormat)option.uiConversionFormat, option.uiConversionDeleteOriginal != 0);
            this.AutoBackup = new FolderAutoBackup(option.uiAutoBackup != 0);
            this.AutoDownload = new FolderAutoDownload(option.uiAutoDownload != 0);
            // GetChildren leaves out a folder whose parent id is its own id, so that entry does
            // not make this recursion loop.
            foreach (FolderManageInfo child in design.GetChildren(info.DesignId))
            {
                this.SubFolders.Add(new FolderReference(child.FolderPath, child.InnerType));
            }
        }

        /// <summary>
        /// The type passed in is kept even when the design lists the folder as another type.
        /// </summary>
        public FolderType FolderType { get; private set; }

        /// <summary>Identifies the folder: its full path.</summary>
        public string IDString { get; private set; }

        public FolderPathInfo TargetPath { get; private set; }

        public FolderNameInfo TargetName { get; private set; }

        public List<FolderReference> SubFolders { get; private set; }

        /// <summary>
        /// This and the other setting properties below stay null for a folder outside the design.
        /// </summary>
        public FolderEnabled Enabled { get; private set; }

        public FolderPassword Password { get; private set; }

        public FolderAutoEncryption AutoEncryption { get; private set; }

        public FolderAutoConversion AutoConversion { get; private set; }

        public FolderAutoBackup AutoBackup { get; private set; }

        public FolderAutoDownload AutoDownload { get; private set; }
    }
}
