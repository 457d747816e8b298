namespace DSS.FileOperationLib
{
    /// <summary>
    /// Send / receive method of an item.
    /// </summary>
    public enum SendReceiveMethod
    {
        EMail,
        FTP,
    }
}
