namespace DSS.FileOperationLib
{
    /// <summary>
    /// Kind of change notified to the transcription tray.
    /// </summary>
    public enum NotifyType
    {
        Add,
        Delete,
    }
}
