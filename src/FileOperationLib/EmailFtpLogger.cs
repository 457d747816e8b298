/*
 * Appends e-mail and FTP send log lines to EmailFTP.log, which sits in the same directory as the
 * main operation log. Info and Error both go through Write. Write formats one line with a
 * timestamp, the thread ID, the level and the caller, then appends it under a lock.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using DSS.FileOperationLib.Log;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Log of the e-mail / FTP send work, in a file of its own beside the file operation log.
    /// </summary>
    internal class EmailFtpLogger
    {
        /// <summary>
        /// The lock is static, so lines written by different instances and threads in this process
        /// do not interleave.
        /// </summary>
        private static readonly object sync = new object();

        internal static string LogFilePath
        {
            // The path is worked out again on each access from the current Logging.LogFilePath.
            get { return Path.Combine(Path.GetDirectoryName(Logging.LogFilePath), "EmailFTP.log"); }
        }

        public void Info(string className, string methodName, string message)
        {
            Write("INFO", className, methodName, message);
        }

        public void Error(string className, string methodName, string message)
        {
            Write("ERROR", className, methodName, message);
        }

        private static void Write(string level, string className, string methodName, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}.{4}: {5}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, level, className, methodName, message);
            lock (sync)
            {
                try
                {
                    // The directory is created whenever it is missing, so the first write after it
                    // is removed still succeeds.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception)
                {
                    // Logging never stops the operation that logs.
                }
            }
        }
    }
}
