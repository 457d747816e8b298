namespace DSS.CommonConstantLib
{
    /// <summary>How the licence ID of a dictation is checked when its management file is made.</summary>
    public enum DSSLicenseIDCheck
    {
        /// <summary>No check.</summary>
        None,
    }
}
