namespace DSS.FileOperationLib
{
    /// <summary>
    /// What an entry point started: the command and whether it already completed.
    /// </summary>
    public class CommandSpecification
    {
        public CommandSpecification(bool completed, AsyncCommand command)
        {
        }
    }
}
