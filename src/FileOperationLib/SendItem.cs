using System.Collections.Generic;
using DSS.DictationLib;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Items reserved for sending to one profile (e-mail or FTP).
    /// </summary>
    public class SendItem
    {
        /// <summary>Files to send</summary>
        public List<SendItemsSet> SendItems { get; set; }

        /// <summary>Destination (profile) shared by the items</summary>
        public Delivery SendTargetInfo { get; set; }
    }
}
