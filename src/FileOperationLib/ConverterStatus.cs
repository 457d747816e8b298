namespace DSS.FileOperationLib
{
    /// <summary>State of a FormatConverter run.</summary>
    internal enum ConverterStatus
    {
        Unprocessing,
        Processing,
        Interruption,
        Complete,
    }
}
