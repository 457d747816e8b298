namespace DSS.FolderLib
{
    /// <summary>
    /// Kind of a folder. The value of a fixed folder is also its design id (CfgFdFolder.uiType).
    /// </summary>
    public enum FolderType
    {
        DictationTray = 1,
        FolderA = 2,
        FolderB = 3,
        FolderC = 4,
        FolderD = 5,
        FolderE = 6,
        FolderF = 7,
        FolderG = 8,
        Finished = 9,
        MyDocument = 10,
        RecordingTray = 11,
        TranscriptionistTray = 12,
        Backup = 13,
        RecycleBox = 14,
        DictationEmail = 15,
        DictationFTP = 16,
        DocumentTray = 17,
        DocumentEMail = 18,
        DocumentFTP = 19,
        CustomFolder = 20,
        SubFolder = 21,
    }

    /// <summary>
    /// What a folder holds. DictationFile and TaskMessageFile are the same values as Dictation and Document.
    /// </summary>
    public enum FoldersTargetFile
    {
        Dictation = 0,
        Document = 1,
        DictationFile = Dictation,
        TaskMessageFile = Document,
    }

    /// <summary>
    /// Which copy of a folder is read: the folder itself (Online), its offline copy, or both.
    /// </summary>
    public enum LoadItemTarget
    {
        All,
        Online,
        Offline,
    }

    /// <summary>
    /// Process of a dictation as the folder model sets it (distinct from DSS.DictationLib.DictationProcess).
    /// </summary>
    public enum DictationProcess
    {
        None,
    }

    /// <summary>
    /// Status of a dictation as the folder model sets it (distinct from DSS.DictationLib.DictationStatus).
    /// </summary>
    public enum DictationStatus
    {
        Normal,
    }

    /// <summary>
    /// Asked during a long folder operation; true cancels it.
    /// </summary>
    public delegate bool ProcessCanceler();
}
