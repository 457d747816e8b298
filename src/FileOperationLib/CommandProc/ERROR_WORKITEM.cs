using DSS.DictationLib;

namespace DSS.FileOperationLib.CommandProc
{
    /// <summary>An item an asynchronous command could not process, with the reason.</summary>
    public struct ERROR_WORKITEM
    {
        public ResultCode code;
        public WorkItemProperties item;
    }
}
