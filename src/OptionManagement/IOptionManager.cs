using System;
using System.Collections;

namespace OptionManagement
{
    /// <summary>
    /// Access to the settings. Get* fill a copy of the stored data; Set* store a copy and save.
    /// </summary>
    public interface IOptionManager
    {
        /// <summary>Raised after a folder setting or the general settings changed.</summary>
        event EventHandler<OptionManagerEventArgs> DataChange;

        Return GetCfgWfGeneral(ref CfgWfGeneral data);
        Return GetCfgWfDownload(ref CfgWfDownload data);
        Return GetCfgWfRouting(ref CfgWfRouting data);
        Return GetCfgWfReceive(ref CfgWfReceive data);
        Return SetCfgWfReceive(CfgWfReceive data);
        /// <summary>Fills an ArrayList of CfgFdFolder.</summary>
        Return GetCfgFdFolderList(ref ArrayList folders);
    }
}
