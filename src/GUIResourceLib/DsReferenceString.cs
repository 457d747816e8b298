namespace DSS.GUIResourceLib
{
    /// <summary>Ids of the names of production processes and work statuses in the string table.</summary>
    public enum DsReferenceString
    {
        /// <summary>Process: recording.</summary>
        RK_RECORDING = 3001,
        /// <summary>Process: waiting for transcription.</summary>
        RK_TP_STATUS_WAITTYPING,
        /// <summary>Process: transcription.</summary>
        RK_EDIT_HIST_TYPING2,
        /// <summary>Process: waiting for check-out.</summary>
        RK_TP_STATUS_WAITCHECKR,
        /// <summary>Process: checked out.</summary>
        RK_TP_STATUS_CHECKIN,
        /// <summary>Process: checked in.</summary>
        RK_EDIT_HIST_CHECKR,
        /// <summary>Process: proofreading.</summary>
        RK_PROOFREAD,
        /// <summary>Process: waiting for assignment.</summary>
        RK_WAIT_ASSIGN,
        /// <summary>Status: none.</summary>
        RK_MOVE_NON,
        /// <summary>Status: new.</summary>
        RK_TP_STATUS_NEW,
        /// <summary>Status: revision.</summary>
        RK_TP_STATUS_RE,
        /// <summary>Status: in progress.</summary>
        RK_TP_STATUS_INPROGRESS,
        /// <summary>Status: completed.</summary>
        RK_TP_STATUS_COMPLETED,
        /// <summary>Status: failed.</summary>
        RK_TP_STATUS_FALSE,
    }
}
