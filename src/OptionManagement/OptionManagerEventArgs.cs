using System;

namespace OptionManagement
{
    /// <summary>
    /// A change of a setting: data type (OptionManager.DataType), operation (ChangeOperation),
    /// the object before (null for an addition) and after (null for a deletion).
    /// </summary>
    public class OptionManagerEventArgs : EventArgs
    {
        public enum ChangeOperation
        {
            CHANGEOP_ADD,
            CHANGEOP_DUMMY_DELETE,
            CHANGEOP_UPDATE,
        }

        public uint uiDataType;
        public uint uiOperation;
        public object clsPreObj;
        public object clsPostObj;

        public OptionManagerEventArgs(OptionManager.DataType dataType, ChangeOperation operation, object preObj, object postObj)
        {
            this.uiDataType = (uint)dataType;
            this.uiOperation = (uint)operation;
            this.clsPreObj = preObj;
            this.clsPostObj = postObj;
        }
    }
}
