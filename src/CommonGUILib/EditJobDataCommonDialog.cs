namespace DSS.CommonGUILib
{
    /// <summary>Job data editing dialog.</summary>
    public sealed class EditJobDataCommonDialog
    {
        /// <summary>Layout of the dialog.</summary>
        public enum StyleType
        {
            /// <summary>The light-weight layout, used while downloading.</summary>
            LIGHT_WEIGHT,
        }
    }
}
