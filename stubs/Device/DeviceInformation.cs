// Stand-in for the recorder's information library: the system settings a recorder reports.
// A recorder's settings are the DictationSetting given when it is attached
// (DeviceController.Attach); see Device/DeviceController.cs.
using DSS.FileOperationLib.CommandProc;

namespace DSS.DeviceInformationLib
{
    /// <summary>Value a recorder reports for a setting it does not support.</summary>
    public enum OdmsFlag
    {
        /// <summary>The setting is not supported.</summary>
        ODMS_NONSUPPORTED = -1,
    }

    /// <summary>Dictation settings of a recorder.</summary>
    internal class DictationSetting
    {
        /// <summary>Which files the recorder lets the PC download (or ODMS_NONSUPPORTED).</summary>
        public DownloadSetting downloadFileSetting;
    }
}
