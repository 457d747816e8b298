namespace DSS.FileOperationLib
{
    /// <summary>
    /// Result of a file operation. Every success name is the one value 0; errors are negative.
    /// </summary>
    public enum ResultCode : int
    {
        NORMAL = 0,
        ProcSuccess = 0,
        SUCCESS = 0,
        Succeed = 0,

        PRMInValid = -1,
        ArgumentError = -2,
        ProcServiceBusy = -3,
        ProcCriticalErrorOccurred = -4,
        OutOfPCTargetFolder = -5,
        ProcRestoreDestFolderNotExist = -6,
        ProcessingIsCanceled = -7,
        IS_NOT_SUPPORT_FUNCTION = -8,

        FILE_OPE_DOWNLOAD_DICTATION_ERROR = -1001,
        FILE_OPE_FILE_OPERATION_AUTHORITY_ERROR = -1002,
        FILE_OPE_FILE_OPERATION_CANCEL = -1003,
        FILE_OPE_FILE_OPERATION_UNKNOWN_ERROR = -1004,
        FILE_OPE_INTERNAL_ERROR = -1005,
        FILE_OPE_PARAMETER_ERROR = -1006,
        /// <summary>Wrong password for an encrypted file.</summary>
        FILE_OPE_PASSWORD_ERROR = -1007,
        /// <summary>The file is not a dictation this system can process.</summary>
        FILE_OPE_FILE_FORMAT_ERROR = -1008,
        /// <summary>A file could not be read or written.</summary>
        FILE_OPE_FILE_ACCESS_ERROR = -1009,
    }
}
