/*
 * Queues the encryption of a PC folder's dictations and documents as an asynchronous command,
 * checks which folders may be encrypted or decrypted, keeps a compatible folder's voice-folder
 * list files in step when a dictation is copied or moved, records where an item was encrypted, and
 * reads items from a folder's cache. EncryptItems relies on IsValidFolderToEncrypt, which extends
 * IsValidFolderToDecrypt. It then starts a DecryptFileCommand and registers it in workingCommand
 * under workingCommandSync. The cache reads lock the folder's workItemSync.
 */
using System;
using System.Collections.Generic;
using DSS.DeviceOperation;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.FileOperationLib.Log;
using DSS.FileOperationLib.CommandProc;
using DSS.FolderLib;
using OptionManagement;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Members of FileOperationProcessor for copying, encrypting and decrypting items.
    /// </summary>
    internal partial class FileOperationProcessor
    {
        #region Copy, encrypt and decrypt

        internal ResultCode EncryptItems(AsyncCommand command, FolderReference targetFolder, List<DictationReference> dictationList, List<DocumentReference> documentList, DateTime started, out CommandSpecification commandSpec)
        {
            // commandSpec stays null on the early failure returns, so callers should use it only
            // after ProcSuccess.
            commandSpec = null;
            // Either list may be null on its own; the call is rejected only when both are null.
            if (dictationList == null && documentList == null)
            {
                Logging.Error(CLASSNAME, "EncryptItems", ResultCode.PRMInValid.ToString());
                return ResultCode.PRMInValid;
            }
            // Any failure code from the folder check is returned unchanged, for example PRMInValid
            // for a folder that is not in the tree.
            ResultCode result = this.IsValidFolderToEncrypt(targetFolder);
            if (result != ResultCode.ProcSuccess)
            {
                Logging.Error(CLASSNAME, "EncryptItems", "Invalid folder to encrypt.");
                return result;
            }
            // While a command of the same kind runs (an earlier folder of a tree) this one is
            // started too: it waits for its turn (DecryptFileCommand).
            Logging.Info(CLASSNAME, "EncryptItems", Logging.Args(command, Logging.Str(targetFolder.TargetPath), dictationList, documentList, started));

            commandSpec = new CommandSpecification(false, command);
            CommandParams.DecryptFileParam param = new CommandParams.DecryptFileParam();
            param.Folder = targetFolder;
            param.DictationList = dictationList;
            param.DocumentList = documentList;

            // The encrypting commands (DoEncrypt...) run the decrypt command the other way.
            DecryptFileCommand asyncCommand = new DecryptFileCommand(started, command);
            // The command is added to workingCommand only after Start succeeds, so a failed start
            // leaves the registry unchanged.
            if (!asyncCommand.Start(param, true))
            {
                Logging.Error(CLASSNAME, "EncryptItems", msgAsyncCommandStartError);
                return ResultCode.ProcCriticalErrorOccurred;
            }
            // workingCommand is shared state, so additions are made only while holding
            // workingCommandSync.
            lock (this.workingCommandSync)
            {
                this.workingCommand.Add(asyncCommand, command);
            }
            return ResultCode.ProcSuccess;
        }

        internal ResultCode IsValidFolderToEncrypt(FolderReference folder)
        {
            // Besides being a folder to decrypt in, it must have its encryption on with a password.
            ResultCode result = this.IsValidFolderToDecrypt(folder);
            // The conditions short-circuit in this order, so AutoEncryption and Password are never
            // dereferenced when null. Encryption enabled with an empty password string still gives
            // PRMInValid.
            if (result == ResultCode.ProcSuccess
                && (folder.AutoEncryption == null || !folder.AutoEncryption.Enabled
                    || folder.Password == null || !folder.Password.Enabled || string.IsNullOrEmpty(folder.Password.PasswordIs)))
            {
                result = ResultCode.PRMInValid;
            }
            return result;
        }

        /// <summary>
        /// The checks run left to right, so TargetPath is never read when folder is null. A folder
        /// missing from the tree, a directory that does not exist, or a recorder path all give
        /// PRMInValid.
        /// </summary>
        internal ResultCode IsValidFolderToDecrypt(FolderReference folder)
        {
            // A folder of the tree, present on this PC (not on a recorder).
            if (folder == null || folder.TargetPath == null || this.GetFolder(folder.IDString) == null
                || !System.IO.Directory.Exists(folder.TargetPath.PathIs) || this.IsDeviceFolder(folder.TargetPath.PathIs))
            {
                return ResultCode.PRMInValid;
            }
            return ResultCode.ProcSuccess;
        }

        internal void CopyVoiceFolderItem(WorkItemProperties src, WorkItemProperties dest, bool copy)
        {
            // The former version's voice-folder file of a compatible folder lists its dictations: the
            // new item is listed in its folder, and a moved one is taken out of its old folder.
            try
            {
                // Matching on FileName ignores case. An existing entry is updated rather than
                // added again, so copying onto the same name twice leaves one entry.
                Folder destFolder = dest != null ? this.GetFolder(dest.FolderPath) : null;
                if (destFolder != null && dest.ObjectKind == WorkItemKind.Dictation && this.IsR4CompatibleFolder(destFolder))
                {
                    DSS.FolderXMLLib.VoiceFolderXml file = new DSS.FolderXMLLib.VoiceFolderXml(destFolder.TargetPath);
                    DSS.FolderXMLLib.VoiceFolderItem voiceItem = file.Items.Find(i => string.Equals(i.FileName, dest.FileName, StringComparison.OrdinalIgnoreCase));
                    if (voiceItem == null)
                    {
                        voiceItem = new DSS.FolderXMLLib.VoiceFolderItem();
                        voiceItem.FileName = dest.FileName;
                        file.Items.Add(voiceItem);
                    }
                    voiceItem.JobNumber = dest.JobNumber;
                    voiceItem.PlaybackPosition = dest.PlaybackPosition;
                    file.Save();
                }
                // When copy is true, src is ignored, so only a move removes the old entry. A move
                // onto the same FilePath skips removal, which keeps the entry the destination step
                // just wrote.
                Folder srcFolder = src != null && !copy ? this.GetFolder(src.FolderPath) : null;
                if (srcFolder != null && src.ObjectKind == WorkItemKind.Dictation && this.IsR4CompatibleFolder(srcFolder)
                    && (dest == null || !string.Equals(src.FilePath, dest.FilePath, StringComparison.OrdinalIgnoreCase)))
                {
                    // Both list files of the source folder are cleaned, and each is saved only
                    // when RemoveAll took something out.
                    foreach (DSS.FolderXMLLib.VoiceFolderXml file in new DSS.FolderXMLLib.VoiceFolderXml[] { new DSS.FolderXMLLib.VoiceFolderXml(srcFolder.TargetPath), new DSS.FolderXMLLib.VoiceEFolderXml(srcFolder.TargetPath) })
                    {
                        if (0 < file.Items.RemoveAll(i => string.Equals(i.FileName, src.FileName, StringComparison.OrdinalIgnoreCase)))
                        {
                            file.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while reading or saving the lists is logged and swallowed, so it does
                // not fail the copy or move. Any list already saved before the exception stays
                // saved.
                Logging.Error(CLASSNAME, "CopyVoiceFolderItem", dest != null ? dest.FilePath : string.Empty, ex);
            }
        }

        internal void SetEncryptedLocation(WorkItemProperties item, bool encrypted)
        {
            // The location is the folder whose own password encrypted the item; decrypting clears it.
            if (item == null)
            {
                return;
            }
            // For example, an item encrypted in folder X gets EncryptedLocation X, and decrypting
            // sets it to an empty string. The value is then written to the management file so the
            // item and its file agree.
            item.EncryptedLocation = encrypted ? item.FolderPath : string.Empty;
            FileOperationUtilities.UpdateManageFile(item, xml => xml.EncryptedLocation = item.EncryptedLocation);
        }

        internal string GetOfflinePath(Folder folder)
        {
            // folder is not checked for null here.
            return folder.OfflinePath;
        }

        #endregion

        #region Cache

        internal static WorkItemProperties GetWorkItemPropertiesFromCache(Folder folder, string path)
        {
            // A null folder, a folder without a cache, or an empty path gives null rather than an
            // exception.
            if (folder == null || folder.WorkItems == null || string.IsNullOrEmpty(path))
            {
                return null;
            }
            // The key is the path string exactly as stored in WorkItems. The lock is the folder's
            // workItemSync, the same one the other readers and writers of the cache take.
            lock (folder.workItemSync)
            {
                WorkItemProperties item;
                return folder.WorkItems.TryGetValue(path, out item) ? item : null;
            }
        }

        #endregion
    }
}
