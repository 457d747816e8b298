/*
 * Command-line example that starts the file operation library with options read from one settings
 * folder, prints the dictation tray and, for each subfolder, its dictation count and each
 * dictation's name, job number and recording time, then terminates the library.
 */
using System;
using System.Collections.Generic;
using DSS.DictationLib;
using DSS.FileOperationLib;
using DSS.FolderLib;
using OptionManagement;

namespace ListTray
{
    /// <summary>
    /// Starts the library on the settings folder given on the command line, lists the dictation
    /// tray's folders with their dictations, and terminates.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Zero or several arguments print the usage line and return 1 before the library is
            // started.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ListTray <settings folder>");
                return 1;
            }

            FileOperation library = FileOperation.Start(new OptionManager(args[0]), ModuleType.TranscriptionModule);
            try
            {
                FolderReference tray;
                library.GetFolder(out tray, FolderType.DictationTray);
                Console.WriteLine("{0} ({1})", tray.TargetName.NameIs, tray.TargetPath.PathIs);
                foreach (FolderReference folder in tray.SubFolders)
                {
                    List<DictationReference> dictations;
                    library.GetAllDictations(folder, null, out dictations);
                    Console.WriteLine("  {0}: {1} dictation(s)", folder.TargetName.NameIs, dictations.Count);
                    foreach (DictationReference dictation in dictations)
                    {
                        Console.WriteLine("    {0}  job {1}  {2} ms", dictation.FileName, dictation.JobNumber, dictation.RecordingTime);
                    }
                }
            }
            finally
            {
                // Terminate sits in finally so the started library is shut down even when a
                // listing call throws; 0 is returned only after the listing completes.
                library.Terminate();
            }
            return 0;
        }
    }
}
