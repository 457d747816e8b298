namespace DSS.FileOperationLib
{
    /// <summary>
    /// Files of one item to send: the item, its management file and its instruction comment.
    /// </summary>
    public class SendItemsSet
    {
        public string SendItem { get; set; }
        public string ManagementFile { get; set; }
        public string InstructionComment { get; set; }
    }
}
