namespace DSS.UtilityLib
{
    /// <summary>
    /// Checks access to folders. One instance is shared until it is released.
    /// </summary>
    public sealed class FolderAccessChecker
    {
        private static readonly object instanceSync = new object();
        private static FolderAccessChecker instance;

        private FolderAccessChecker()
        {
        }

        /// <summary>Drops the shared instance.</summary>
        public static void ReleaseInstance()
        {
            lock (instanceSync)
            {
                instance = null;
            }
        }
    }
}
