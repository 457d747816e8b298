/*
 * Appends one line per event to OperationLog.txt in the settings folder. Each public method joins
 * its details with tabs and passes them to Write, which adds the time, the user name and the
 * operation name. When no file path could be found, nothing is logged.
 */
using System;
using System.IO;
using System.Text;
using DSS.DictationLib;
using DSS.FileOperationLib.Log;
using DSS.FolderLib;
using OptionManagement;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Log of what was done with the items (download, rename, encryption, restore) and of the end
    /// of the application: one tab-separated line per event in OperationLog.txt in the settings folder.
    /// </summary>
    internal class OperationLog
    {
        private const string FILE_NAME = "OperationLog.txt";
        /// <summary>
        /// This lock is static, so it is shared by every instance. Appends from different instances
        /// and threads therefore cannot mix their lines.
        /// </summary>
        private static readonly object sync = new object();
        private readonly string logFilePath;

        public OperationLog(IOptionManager optionManager)
        {
            // The path is set only when the IOptionManager is an OptionManager. Any other
            // implementation leaves it null, and every Write then returns at once.
            OptionManager manager = optionManager as OptionManager;
            this.logFilePath = manager != null ? Path.Combine(manager.SettingsFolder, FILE_NAME) : null;
        }

        public void ApplicationEnd()
        {
            this.Write("ApplicationEnd", string.Empty);
        }

        public void ItemRestored(WorkItemProperties item, Folder from, Folder to)
        {
            this.Write("ItemRestored", item.FileName + "\t" + from.TargetPath + "\t" + to.TargetPath);
        }

        public void ItemDownloaded(WorkItemProperties item, Folder dest)
        {
            this.Write("ItemDownloaded", item.FileName + "\t" + dest.TargetPath);
        }

        public void ItemRenamed(WorkItemProperties item, string newName)
        {
            this.Write("ItemRenamed", item.FileName + "\t" + newName);
        }

        public void ItemEncrypted(WorkItemProperties item)
        {
            this.Write("ItemEncrypted", item.FileName);
        }

        public void ManualEncrypted(string fileName, string user)
        {
            this.Write("ManualEncrypted", fileName + "\t" + user);
        }

        private void Write(string operation, string detail)
        {
            if (this.logFilePath == null)
            {
                return;
            }
            // The fields are time, user, operation and detail, followed by a newline.
            // ApplicationEnd passes an empty detail, so its line ends with a tab.
            string line = string.Format("{0:yyyy/MM/dd HH:mm:ss}\t{1}\t{2}\t{3}{4}", DateTime.Now, Environment.UserName, operation, detail, Environment.NewLine);
            try
            {
                lock (sync)
                {
                    // UTF8Encoding(false) writes the text as UTF-8 without a byte-order mark.
                    File.AppendAllText(this.logFilePath, line, new UTF8Encoding(false));
                }
            }
            catch (Exception ex)
            {
                // A failed write is reported to Logging and then swallowed, so the operation that
                // was being logged still carries on.
                Logging.Error("OperationLog", operation, this.logFilePath, ex);
            }
        }
    }
}
