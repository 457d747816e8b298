namespace FileOperationComponentFacade
{
    /// <summary>Constants of the file operation component's callers.</summary>
    public static class Constants
    {
        /// <summary>How the licence ID of a received dictation is checked.</summary>
        public enum DSSLicenseIDCheck
        {
            /// <summary>No check.</summary>
            None,
        }
    }
}
