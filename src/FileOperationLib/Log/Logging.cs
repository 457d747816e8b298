/*
 * Appends one timestamped line per call to a single log file under the local application data
 * folder, at the levels ERROR, WARN, INFO and DEBUG. Every public method funnels into Write, which
 * formats the text outside the lock, then creates the folder and appends the line under one static
 * lock. Args and Str build message text: Args summarizes collections by type name and count, and
 * Str prints null as "(null)". Write swallows any write failure, so logging never throws to its
 * caller.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using DSS.FolderLib;

namespace DSS.FileOperationLib.Log
{
    /// <summary>
    /// File operation log: one line per call, appended to the log file.
    /// </summary>
    internal static class Logging
    {
        /// <summary>
        /// Serializes appends from threads of this process only; other processes writing the same
        /// file are not covered by it.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>Log file path (under the local application data folder).</summary>
        internal static string LogFilePath
        {
            get
            {
                // Recomputed on each get; NextJobNumber in FileOperationUtilities keeps its
                // counter file in this same folder.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DSS"), "FileOperation.log");
            }
        }

        internal static void Error(string className, string methodName, string message)
        {
            Write("ERROR", className, methodName, message, null);
        }

        internal static void Error(string className, string methodName, string message, Exception ex)
        {
            // The exception's full ToString text, stack trace included, is written as detail on
            // the lines after the message.
            Write("ERROR", className, methodName, message, ex != null ? ex.ToString() : null);
        }

        internal static void Error(string className, string methodName, string message, string detail)
        {
            Write("ERROR", className, methodName, message, detail);
        }

        internal static void Warn(string className, string methodName, string message)
        {
            Write("WARN", className, methodName, message, null);
        }

        internal static void Warn(string className, string methodName, string message, Exception ex)
        {
            Write("WARN", className, methodName, message, ex != null ? ex.ToString() : null);
        }

        internal static void Info(string className, string methodName, string message)
        {
            Write("INFO", className, methodName, message, null);
        }

        internal static void Info(string className, string methodName, string message, Exception ex)
        {
            Write("INFO", className, methodName, message, ex != null ? ex.ToString() : null);
        }

        internal static void Debug(string className, string methodName, string message)
        {
            Write("DEBUG", className, methodName, message, null);
        }

        /// <summary>Logs an error when the result is not a success.</summary>
        internal static void FailedError(ResultCode result, string className, string methodName, string message)
        {
            // Only NORMAL is silent; every other code, a cancel included, is written as an error.
            if (result != ResultCode.NORMAL)
            {
                Write("ERROR", className, methodName, message, null);
            }
        }

        /// <summary>Arguments as "(a, b, ...)" for a log line.</summary>
        internal static string Args(params object[] args)
        {
            StringBuilder sb = new StringBuilder("(");
            // A null args array (Args(null)) gives "()".
            for (int i = 0; args != null && i < args.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                object arg = args[i];
                if (arg == null)
                {
                    sb.Append("(null)");
                }
                else if (arg is ICollection && !(arg is string))
                {
                    // A non-string collection shows only its type name and count, e.g. a
                    // List<string> of 3 items becomes "List`1[3]", so Args(list.Count, code) stays
                    // one short line.
                    sb.Append(arg.GetType().Name).Append("[").Append(((ICollection)arg).Count).Append("]");
                }
                else
                {
                    sb.Append(arg);
                }
            }
            return sb.Append(")").ToString();
        }

        internal static string Str(string value)
        {
            return value ?? "(null)";
        }

        internal static string Str(FolderPathInfo value)
        {
            // A null info and a null PathIs both print "(null)".
            return value != null ? Str(value.PathIs) : "(null)";
        }

        private static void Write(string level, string className, string methodName, string message, string detail)
        {
            // When detail is given it starts on its own line after the message; the bracketed
            // managed thread id separates lines from concurrent operations.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}.{4}: {5}{6}{7}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, level, className, methodName, message,
                detail != null ? Environment.NewLine : string.Empty, detail);
            lock (sync)
            {
                try
                {
                    // Resolving the path and creating the folder inside the try means a missing or
                    // unwritable location loses only this line.
                    string path = LogFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line + Environment.NewLine, Encoding.UTF8);
                }
                catch (Exception)
                {
                    // Logging never stops the operation that logs.
                }
            }
        }
    }
}
