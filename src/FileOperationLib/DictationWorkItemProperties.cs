using DSS.DictationLib;

namespace DSS.FileOperationLib
{
    /// <summary>Work item properties of an item held in a folder's cache.</summary>
    [System.Serializable]
    internal class DictationWorkItemProperties : WorkItemProperties
    {
        internal DictationWorkItemProperties(WorkItemKind kind)
            : base(kind)
        {
        }

        internal DictationWorkItemProperties(WorkItemProperties source)
            : base(source)
        {
        }
    }
}
