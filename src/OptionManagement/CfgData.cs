using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OptionManagement
{
    /// <summary>
    /// Workflow: general settings.
    /// </summary>
    public class CfgWfGeneral
    {
        /// <summary>1: rename automatically when a file name already exists.</summary>
        public uint uiResolveFilename;
        /// <summary>1: refresh the folders periodically.</summary>
        public uint uiRefreshInterval;
        /// <summary>Refresh interval in minutes.</summary>
        public uint uiRefreshIntervalMinute;
        /// <summary>1: compatible with the classic (R4) voice folder files.</summary>
        public uint uiDssClassic;
    }

    /// <summary>
    /// Workflow: download settings.
    /// </summary>
    public class CfgWfDownload
    {
        /// <summary>1: advanced download (destination other than the recorder's folder).</summary>
        public uint uiAdvancedDownload;
        /// <summary>1: one folder (strAdvancedDownloadFolder), 2: by author rules (CfgWfRouting).</summary>
        public uint uiAdvancedDownloadValue;
        public string strAdvancedDownloadFolder;
        public uint uiDisplayJobDataPromptForDataEveryTimeAFileIsDownloaded;
        public uint uiDeleteDeleteOriginal;
        public uint uiDeleteDisplayConfirmationDialog;
        public uint uiDeleteDeleteLockedDSSFile;
        public uint uiRename;
        /// <summary>Rename format: field codes (uint) in order.</summary>
        [XmlArrayItem(typeof(uint))]
        public ArrayList arrRenameFormat = new ArrayList();
        public uint uiRenameFormatSeparator;
        public uint uiAutoDownloadOptionPromptForSelectingTheFileToDownload;
    }

    /// <summary>
    /// Workflow: routing of downloads by author.
    /// </summary>
    public class CfgWfRouting
    {
        /// <summary>List of CfgWfRule.</summary>
        [XmlArrayItem(typeof(CfgWfRule))]
        public ArrayList cntRule = new ArrayList();
    }

    /// <summary>
    /// One routing rule: dictations of an author go to a folder.
    /// </summary>
    public class CfgWfRule
    {
        public string strAuthor;
        /// <summary>Destination folder (option path, as CfgFdFolder.strPath).</summary>
        public string strFolder;
    }

    /// <summary>
    /// Workflow: receive settings.
    /// </summary>
    public class CfgWfReceive
    {
        /// <summary>List of CfgWfExtension: document extensions the document tray receives.</summary>
        [XmlArrayItem(typeof(CfgWfExtension))]
        public ArrayList cntReceivedDocumentExtensionList = new ArrayList();
    }

    /// <summary>
    /// One receivable document extension (without the dot, upper case).
    /// </summary>
    public class CfgWfExtension
    {
        public string strName;
        public uint uiEnable;
    }

    /// <summary>
    /// Folder design: one folder.
    /// </summary>
    public class CfgFdFolder
    {
        /// <summary>Design id: the FolderType value for the fixed folders, 100 and above for custom folders.</summary>
        public uint uiType;
        /// <summary>Design id of the parent folder (0: none).</summary>
        public uint uiParent;
        /// <summary>Path, relative to the data folder or absolute.</summary>
        public string strPath;
        public string strName;
        public uint uiEnabled;
        /// <summary>1: items copied into the folder are encrypted with strPassword.</summary>
        public uint uiEncryption;
        public string strPassword;
        public uint uiAutoBackup;
        /// <summary>1: the recorder's folder of the same type is downloaded here by auto download.</summary>
        public uint uiAutoDownload;
        public uint uiAutoConversion;
        /// <summary>AudioFormat value the items are converted to.</summary>
        public uint uiConversionFormat;
        /// <summary>1: the original is deleted after the conversion.</summary>
        public uint uiConversionDeleteOriginal;
    }

    /// <summary>
    /// The whole settings file.
    /// </summary>
    [XmlRoot("Settings")]
    public class OptionSettings
    {
        /// <summary>Folder holding the folders' data; relative to the settings folder or absolute.</summary>
        public string DataFolder;
        public CfgWfGeneral CfgWfGeneral = new CfgWfGeneral();
        public CfgWfDownload CfgWfDownload = new CfgWfDownload();
        public CfgWfRouting CfgWfRouting = new CfgWfRouting();
        public CfgWfReceive CfgWfReceive = new CfgWfReceive();
        [XmlArrayItem("Folder")]
        public List<CfgFdFolder> Folders = new List<CfgFdFolder>();
    }
}
