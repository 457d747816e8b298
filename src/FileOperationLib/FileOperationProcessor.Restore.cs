using System;
using System.Collections.Generic;
using DSS.CommonGUILib;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.FileOperationLib.CommandProc;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Members of FileOperationProcessor that RestoreItems uses.
    /// </summary>
    internal partial class FileOperationProcessor
    {
        #region Restore

        /// <summary>Adds an item that could not be processed, with the reason, to the list</summary>
        private void AddErrorItemList(ref List<ERROR_WORKITEM> list, WorkItemProperties item, ResultCode code)
        {
            if (list == null)
            {
                list = new List<ERROR_WORKITEM>();
            }
            ERROR_WORKITEM error;
            error.code = code;
            error.item = item;
            list.Add(error);
        }

        /// <summary>Lists a dictation restored into its folder in the former version's voice-folder file again</summary>
        private void SetVoiceFolderItem(WorkItemProperties item)
        {
            this.CopyVoiceFolderItem(null, item, true);
        }

        /// <summary>
        /// Items of the tree linked to the file of item are linked to newPath instead, in the tree
        /// and in their management files; changed tells whether any was.
        /// </summary>
        private void UpdateLinkedItemTargetFile(WorkItemProperties item, string newPath, out bool changed)
        {
            changed = false;
            List<Folder> folders = new List<Folder>();
            lock (this.PCFolderRootSync)
            {
                FindFolder(this.myPCFolderRoot, f => { folders.Add(f); return false; });
            }
            foreach (Folder folder in folders)
            {
                List<WorkItemProperties> linked = new List<WorkItemProperties>();
                lock (folder.workItemSync)
                {
                    linked.AddRange(folder.WorkItems.Values);
                }
                foreach (WorkItemProperties linkedItem in linked)
                {
                    if (!string.Equals(linkedItem.LinkFilePath, item.FilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    linkedItem.LinkFilePath = newPath;
                    FileOperationUtilities.UpdateManageFile(linkedItem, xml => xml.LinkFilePath = newPath);
                    changed = true;
                }
            }
        }

        /// <summary>
        /// Shows the items that could not be processed and why, in a window the user closes;
        /// nothing when the list is empty. code is the result of the whole operation (logged).
        /// </summary>
        internal void ShowErrorItemList(List<ERROR_WORKITEM> list, ResultCode code)
        {
            if (list == null || list.Count == 0)
            {
                return;
            }
            Logging.Warn(CLASSNAME, "ShowErrorItemList", Logging.Args(list.Count, code));
            List<string[]> rows = new List<string[]>();
            foreach (ERROR_WORKITEM error in list)
            {
                string reason = error.code == ResultCode.ProcRestoreDestFolderNotExist
                    ? "The folder to restore to does not exist: " + System.IO.Path.GetDirectoryName(error.item.OriginalLocation)
                    : error.code.ToString();
                rows.Add(new string[] { error.item.FileName, reason });
            }
            using (ErrorItemListDialog dialog = new ErrorItemListDialog(GUIResourceLib.Glossary.GetStringReplace(GUIResourceLib.GUIID.RESTORE), rows))
            {
                dialog.ShowDialog();
            }
        }

        #endregion
    }
}
