using DSS.DictationLib;

namespace DSS.FileOperationLib.CommandProc
{
    /// <summary>An item an asynchronous command could not process, with the reason.</summary>
    internal struct ERROR_WORKITEM
    {
        internal ResultCode code;
        internal WorkItemProperties item;
    }
}
