namespace DSS.FileOperationLib
{
    /// <summary>
    /// Kind of an asynchronous command of the processor.
    /// </summary>
    public enum AsyncCommand
    {
        Unknown,
        DoEncryptDictationFile,
        DoEncryptDocumentFile,
        DownloadFromDevice,
        DownloadFilesFromDevice,
        AutoDownloadFromDevice,
        UploadToDevice,
        DeleteDictation,
    }
}
