using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib.Log;
using OptionManagement;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// File operations on an item's file set (audio file, instruction comment, management file)
    /// and the names that go with it.
    /// </summary>
    internal static class FileOperationUtilities
    {
        private const string className = "FileOperationUtilities";

        /// <summary>Suffix of the instruction comment file name ("a.dss" has "a_IC.dss").</summary>
        private const string INSTRUCTION_COMMENT_SUFFIX = "_IC";

        /// <summary>Extension appended to an item's path for its reservation file.</summary>
        private const string RESERVATION_FILE_EXT = ".resv";

        /// <summary>Number of tries of CopyItemFileSet_Retry.</summary>
        private const int COPY_RETRY_COUNT = 3;

        private static readonly object jobNumberSync = new object();

        [DllImport("libc")]
        private static extern void sync();

        #region Names

        /// <summary>Instruction comment file of a dictation: "dir\name_IC.ext".</summary>
        internal static string GetInstructionCommentFileName(string path)
        {
            return Path2.Combine(Path.GetDirectoryName(path),
                Path.GetFileNameWithoutExtension(path) + INSTRUCTION_COMMENT_SUFFIX + Path.GetExtension(path));
        }

        /// <summary>Reservation file of an item: while it exists the item is reserved.</summary>
        internal static string GetManagementResvFileName(string path)
        {
            return path + RESERVATION_FILE_EXT;
        }

        /// <summary>File holding a module's folder cache, in the settings folder.</summary>
        internal static string GetBinaryCacheFilePath(OptionManager optionManager, ModuleType moduleType)
        {
            return Path.Combine(optionManager.SettingsFolder, moduleType + ".FolderCache.bin");
        }

        #endregion

        #region Job numbers and status

        /// <summary>Gives item the next job number of this system.</summary>
        /// <param name="saveManageFile">also write the number into the item's management file</param>
        /// <param name="lockManageFile">hold the management file's lock while writing it</param>
        internal static void SetNewJobNumber(WorkItemProperties item, bool saveManageFile, bool lockManageFile)
        {
            if (item == null)
            {
                return;
            }
            UpdateJobNumber(item, NextJobNumber(), saveManageFile, lockManageFile);
        }

        /// <summary>Sets item's job number.</summary>
        /// <param name="saveManageFile">also write the number into the item's management file</param>
        /// <param name="lockManageFile">hold the management file's lock while writing it</param>
        internal static void UpdateJobNumber(WorkItemProperties item, int jobNumber, bool saveManageFile, bool lockManageFile)
        {
            if (item == null)
            {
                return;
            }
            item.JobNumber = jobNumber;
            if (saveManageFile && File.Exists(DictationXML.GetManagementFileName(item.FilePath)))
            {
                DictationXML xml = new DictationXML(item.FilePath, item.ObjectKind);
                if (lockManageFile)
                {
                    xml.Lock();
                }
                try
                {
                    if (xml.LoadFromManageFile())
                    {
                        xml.JobNumber = jobNumber;
                        xml.Save(item);
                    }
                }
                finally
                {
                    if (lockManageFile)
                    {
                        xml.Unlock();
                    }
                }
            }
        }

        /// <summary>
        /// The next job number: a counter kept in a file beside the log, shared by every process
        /// through a named lock.
        /// </summary>
        private static int NextJobNumber()
        {
            string path = Path.Combine(Path.GetDirectoryName(Logging.LogFilePath), "JobNumber.txt");
            lock (jobNumberSync)
            {
                using (Mutex mutex = new Mutex(false, "DSS_JobNumber"))
                {
                    mutex.WaitOne();
                    try
                    {
                        int last = 0;
                        if (File.Exists(path))
                        {
                            int.TryParse(File.ReadAllText(path).Trim(), out last);
                        }
                        int next = (last >= int.MaxValue || last < 0) ? 1 : last + 1;
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllText(path, next.ToString());
                        return next;
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Sets a dictation's process and, when changeStatus, its status (the folder's names mapped
        /// to the dictation's by name; a name the dictation does not have means "none").
        /// </summary>
        internal static void ChangeDictationProcessStatus(WorkItemProperties item, FolderLib.DictationProcess process, FolderLib.DictationStatus status, bool changeStatus, bool saveManageFile)
        {
            if (item == null)
            {
                return;
            }
            DictationLib.DictationProcess newProcess;
            if (!Enum.TryParse(process.ToString(), out newProcess))
            {
                newProcess = (DictationLib.DictationProcess)(-1);
            }
            item.DictationProcess = newProcess;
            if (changeStatus)
            {
                DictationLib.DictationStatus newStatus;
                if (!Enum.TryParse(status.ToString(), out newStatus))
                {
                    newStatus = DictationLib.DictationStatus.None;
                }
                item.DictationStatus = newStatus;
            }
            if (saveManageFile)
            {
                UpdateManageFile(item, xml =>
                {
                    xml.DictationProcess = item.DictationProcess;
                    xml.DictationStatus = item.DictationStatus;
                });
            }
        }

        /// <summary>
        /// Changes the item's management file, when it can be loaded, under its lock, and saves it
        /// with the item.
        /// </summary>
        internal static void UpdateManageFile(WorkItemProperties item, Action<DictationXML> change)
        {
            DictationXML xml = new DictationXML(item.FilePath, item.ObjectKind);
            xml.Lock();
            try
            {
                if (xml.LoadFromManageFile())
                {
                    change(xml);
                    xml.Save(item);
                }
            }
            finally
            {
                xml.Unlock();
            }
        }

        /// <summary>Removes the items that are null or whose file no longer exists.</summary>
        internal static void RemoveInvalidItem(ref List<WorkItemProperties> items)
        {
            if (items != null)
            {
                items.RemoveAll(item => item == null || !File.Exists(item.FilePath));
            }
        }

        #endregion

        #region File operations

        /// <summary>Clears the read-only attribute of a file.</summary>
        internal static void RemoveReadOnlyAttribute(string path)
        {
            try
            {
                FileAttributes attr = File.GetAttributes(path);
                if ((attr & FileAttributes.ReadOnly) != 0)
                {
                    File.SetAttributes(path, attr & ~FileAttributes.ReadOnly);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(className, "RemoveReadOnlyAttribute", path, ex);
            }
        }

        /// <summary>Sets the read-only attribute of a file.</summary>
        internal static void AddReadOnlyAttribute(string path)
        {
            try
            {
                File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.ReadOnly);
            }
            catch (Exception ex)
            {
                Logging.Error(className, "AddReadOnlyAttribute", path, ex);
            }
        }

        /// <summary>Deletes an item's audio file, instruction comment and management file.</summary>
        internal static ResultCode DeleteItemFileSet(WorkItemProperties item)
        {
            if (item == null)
            {
                return ResultCode.FILE_OPE_PARAMETER_ERROR;
            }
            try
            {
                List<string> paths = new List<string>();
                paths.Add(item.FilePath);
                if (!string.IsNullOrEmpty(item.InstructionCommentName))
                {
                    paths.Add(Path2.Combine(item.FolderPath, item.InstructionCommentName));
                }
                paths.Add(DictationXML.GetManagementFileName(item.FilePath));
                foreach (string path in paths)
                {
                    if (File.Exists(path))
                    {
                        File.SetAttributes(path, FileAttributes.Normal);
                        File.Delete(path);
                    }
                }
                return ResultCode.NORMAL;
            }
            catch (Exception ex)
            {
                Logging.Error(className, "DeleteItemFileSet", item.FilePath, ex);
                return ResultCode.FILE_OPE_FILE_ACCESS_ERROR;
            }
        }

        /// <summary>
        /// Copies (or, with move, moves) an item's file set to destDir under destName: the audio
        /// file with progress, then its instruction comment and its management file, whose file
        /// name and instruction comment name are set to the new ones. A cancel or failure removes
        /// what was written at the destination.
        /// </summary>
        internal static ResultCode CopyItemFileSet(WorkItemProperties item, string destDir, string destName, FileCopyWithProgress.CopyCallback callback, bool move)
        {
            string src = item.FilePath;
            string dest = Path2.Combine(destDir, destName);
            string srcIC = string.IsNullOrEmpty(item.InstructionCommentName) ? null : Path2.Combine(item.FolderPath, item.InstructionCommentName);
            if (srcIC != null && !File.Exists(srcIC))
            {
                srcIC = null;
            }
            string destIC = srcIC != null ? GetInstructionCommentFileName(dest) : null;
            string srcMan = DictationXML.GetManagementFileName(src);
            string destMan = DictationXML.GetManagementFileName(dest);

            ResultCode rtn = FileCopyWithProgress.Copy(dest, src, callback);
            try
            {
                if (rtn == ResultCode.NORMAL && srcIC != null)
                {
                    File.Copy(srcIC, destIC, true);
                }
                if (rtn == ResultCode.NORMAL && File.Exists(srcMan))
                {
                    File.Copy(srcMan, destMan, true);
                    DictationXML xml = new DictationXML(dest, item.ObjectKind);
                    xml.Lock();
                    try
                    {
                        if (xml.LoadFromManageFile())
                        {
                            xml.FileName = destName;
                            xml.FolderPath = destDir;
                            xml.InstructionCommentName = destIC != null ? Path.GetFileName(destIC) : string.Empty;
                            xml.Save();
                        }
                    }
                    finally
                    {
                        xml.Unlock();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Error(className, "CopyItemFileSet", src, ex);
                rtn = ResultCode.FILE_OPE_FILE_ACCESS_ERROR;
            }

            if (rtn != ResultCode.NORMAL)
            {
                foreach (string path in new string[] { dest, destIC, destMan })
                {
                    if (path != null && File.Exists(path))
                    {
                        DeleteFile(new FileInfo(path));
                    }
                }
                return rtn;
            }
            if (move && string.Compare(src, dest, true) != 0)
            {
                rtn = DeleteItemFileSet(item);
            }
            return rtn;
        }

        /// <summary>CopyItemFileSet, tried again after a short wait while it fails (not on cancel).</summary>
        internal static ResultCode CopyItemFileSet_Retry(WorkItemProperties item, string destDir, string destName, FileCopyWithProgress.CopyCallback callback, bool move)
        {
            ResultCode rtn = ResultCode.NORMAL;
            for (int i = 0; i < COPY_RETRY_COUNT; i++)
            {
                rtn = CopyItemFileSet(item, destDir, destName, callback, move);
                if (rtn == ResultCode.NORMAL || rtn == ResultCode.FILE_OPE_FILE_OPERATION_CANCEL)
                {
                    break;
                }
                Thread.Sleep(500);
            }
            return rtn;
        }

        /// <summary>Writes the system's file buffers out to the disks (a recorder may be removed next).</summary>
        internal static void DeviceFlush(string drive)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    sync();
                }
            }
            catch (Exception ex)
            {
                Logging.Warn(className, "DeviceFlush", drive, ex);
            }
        }

        /// <summary>NORMAL when a file can be created in dir.</summary>
        internal static ResultCode DirectoryAccessCheck(string dir)
        {
            try
            {
                string probe = Path2.Combine(dir, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllBytes(probe, new byte[0]);
                File.Delete(probe);
                return ResultCode.NORMAL;
            }
            catch (Exception ex)
            {
                Logging.Error(className, "DirectoryAccessCheck", dir, ex);
                return ResultCode.FILE_OPE_FILE_ACCESS_ERROR;
            }
        }

        /// <summary>Copies src to dest, replacing dest.</summary>
        internal static ResultCode CopyFile(FileInfo src, string dest)
        {
            try
            {
                src.CopyTo(dest, true);
                return ResultCode.NORMAL;
            }
            catch (Exception ex)
            {
                Logging.Error(className, "CopyFile", src.FullName + " -> " + dest, ex);
                return ResultCode.FILE_OPE_FILE_ACCESS_ERROR;
            }
        }

        /// <summary>Moves src to dest (dest must not exist).</summary>
        internal static ResultCode MoveFile(FileInfo src, string dest)
        {
            try
            {
                src.MoveTo(dest);
                return ResultCode.NORMAL;
            }
            catch (Exception ex)
            {
                Logging.Error(className, "MoveFile", src.FullName + " -> " + dest, ex);
                return ResultCode.FILE_OPE_FILE_ACCESS_ERROR;
            }
        }

        /// <summary>Deletes a file, read-only or not; a failure is only logged.</summary>
        internal static void DeleteFile(FileInfo file)
        {
            try
            {
                if (file.Exists)
                {
                    file.Attributes = FileAttributes.Normal;
                    file.Delete();
                }
            }
            catch (Exception ex)
            {
                Logging.Error(className, "DeleteFile", file.FullName, ex);
            }
        }

        /// <summary>Result code of an encryption or decryption result.</summary>
        internal static ResultCode ConvertHeaderResult(DssCryptResult result)
        {
            switch (result)
            {
                case DssCryptResult.Success:
                    return ResultCode.NORMAL;
                case DssCryptResult.InvalidPassword:
                    return ResultCode.FILE_OPE_PASSWORD_ERROR;
                case DssCryptResult.Cancel:
                    return ResultCode.FILE_OPE_FILE_OPERATION_CANCEL;
                default:
                    return ResultCode.FILE_OPE_FILE_FORMAT_ERROR;
            }
        }

        #endregion
    }
}
