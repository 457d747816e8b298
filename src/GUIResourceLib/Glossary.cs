/*
 * Maps integer ids to the program's screen texts through one static dictionary built on first use
 * of the class. GUIID constants, DsReferenceString values cast to int and a few bare numbers all
 * share the same key space.
 */
using System.Collections.Generic;

namespace DSS.GUIResourceLib
{
    /// <summary>The string table: screen texts by id.</summary>
    public static class Glossary
    {
        /// <summary>
        /// Keys must stay unique across all three id sources. A repeated key makes this initializer
        /// throw, which shows up as a TypeInitializationException on the first use of Glossary. The
        /// DsReferenceString entries run from 3001 to 3014 because the enum counts up from
        /// RK_RECORDING.
        /// </summary>
        private static readonly Dictionary<int, string> table = new Dictionary<int, string>
        {
            { 1298, "Download" },
            { 1422, "The download has finished. Delete the downloaded files from the recorder?" },
            { GUIID.COMPLETE_ENCRYPT_FOLDER, "Encrypt every file in the folder \"{0}\" now?" },
            { GUIID.ENCRYPT_FOLDER, "Encrypt Folder" },
            { GUIID.FILE_ALREADY_EXIST_AUTO_RENAME, "\"{0}\" already exists in the restore folder. Replace it with the restored file?" },
            { GUIID.RESTORE, "&Restore" },
            { (int)DsReferenceString.RK_RECORDING, "Recording" },
            { (int)DsReferenceString.RK_TP_STATUS_WAITTYPING, "Waiting for Transcription" },
            { (int)DsReferenceString.RK_EDIT_HIST_TYPING2, "Transcription" },
            { (int)DsReferenceString.RK_TP_STATUS_WAITCHECKR, "Waiting for Check-out" },
            { (int)DsReferenceString.RK_TP_STATUS_CHECKIN, "Checked Out" },
            { (int)DsReferenceString.RK_EDIT_HIST_CHECKR, "Checked In" },
            { (int)DsReferenceString.RK_PROOFREAD, "Proofreading" },
            { (int)DsReferenceString.RK_WAIT_ASSIGN, "Waiting for Assignment" },
            { (int)DsReferenceString.RK_MOVE_NON, "None" },
            { (int)DsReferenceString.RK_TP_STATUS_NEW, "New" },
            { (int)DsReferenceString.RK_TP_STATUS_RE, "Revision" },
            { (int)DsReferenceString.RK_TP_STATUS_INPROGRESS, "In Progress" },
            { (int)DsReferenceString.RK_TP_STATUS_COMPLETED, "Completed" },
            { (int)DsReferenceString.RK_TP_STATUS_FALSE, "Failed" },
        };

        /// <summary>The text of an id.</summary>
        public static string GetString(int id)
        {
            // An id that is not in the table throws KeyNotFoundException instead of returning a
            // default text.
            return table[id];
        }

        /// <summary>The text of an id without its access-key marks ('&amp;'), as used in captions.</summary>
        public static string GetStringReplace(int id)
        {
            // Every '&' is removed, so "&Restore" becomes "Restore", and a text without one comes
            // back unchanged.
            return table[id].Replace("&", string.Empty);
        }
    }
}
