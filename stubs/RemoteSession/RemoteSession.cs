// Stand-in for the remote-session (VPN) detection of the program: whether it runs in a remote
// session, where recorder files are reached through the client's file access. Not in a remote
// session unless the caller sets IsVpnMode.
namespace DSS.FileOperationLib
{
    /// <summary>Remote-session state.</summary>
    public static class RemoteSession
    {
        /// <summary>True while the program runs in a remote session. False unless set.</summary>
        public static bool IsVpnMode { get; set; }
    }
}
