namespace DSS.FileOperationLib
{
    /// <summary>
    /// What an entry point started: the command and whether it already completed.
    /// </summary>
    public class CommandSpecification
    {
        public CommandSpecification(bool completed, AsyncCommand command)
        {
            this.Completed = completed;
            this.Command = command;
        }

        /// <summary>true when the work finished synchronously, false when a command runs on</summary>
        public bool Completed { get; private set; }

        /// <summary>The command that was started</summary>
        public AsyncCommand Command { get; private set; }
    }
}
