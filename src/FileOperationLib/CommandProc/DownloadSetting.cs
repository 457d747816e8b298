namespace DSS.FileOperationLib.CommandProc
{
    /// <summary>Which dictations of a recorder a download takes.</summary>
    internal enum DownloadSetting
    {
        ALL,
        COMPLETED,
    }
}
