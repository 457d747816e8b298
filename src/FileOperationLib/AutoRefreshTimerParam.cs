using System;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Parameter of the auto refresh thread.
    /// </summary>
    internal class AutoRefreshTimerParam
    {
        /// <summary>Interval between two refreshes</summary>
        public TimeSpan RefreshInterval { get; set; }

        /// <summary>Wait before the first refresh</summary>
        public TimeSpan FirstWaitSeconds { get; set; }
    }
}
