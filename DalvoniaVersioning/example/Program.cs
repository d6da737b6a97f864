/*
 * Main takes a snapshot database path and a folder. It opens the database through
 * DBVersioningManager, loads it, and waits for that processing before scanning. It then walks
 * every file under the folder, including subfolders, and records each one that IsBackupNeeded
 * accepts. Last, it prints the manager's new and modified counts and terminates it.
 */
using System;
using System.IO;
using Dalvonia.Versioning;

namespace Dalvonia.Versioning.Example
{
    // Records a folder's files in a snapshot database and reports what needed backing up.
    class Program
    {
        static int Main(string[] args)
        {
            // Any argument count other than two ends with exit code 1; 0 is returned only after a
            // full scan.
            if (args.Length != 2)
            {
                Console.WriteLine("usage: DalvoniaVersioningExample.exe <database file> <folder>");
                return 1;
            }

            // DBCreated false means a new file whose tables are created
            DBVersioningManager oManager = new DBVersioningManager(args[0], File.Exists(args[0]));
            if (!oManager.m_bIsOK)
            {
                Console.WriteLine("cannot open the snapshot database " + args[0]);
                return 1;
            }
            // The scan starts only after WaitTillProcessingFinish returns, so the loaded snapshot
            // is in place before any IsBackupNeeded check.
            oManager.DeserializeFrom(args[0]);
            oManager.WaitTillProcessingFinish();

            // GetFullPath turns a relative folder argument into an absolute one, so every recorded
            // path is a full path.
            foreach (string sFile in Directory.GetFiles(Path.GetFullPath(args[1]), "*", SearchOption.AllDirectories))
            {
                if (!oManager.IsBackupNeeded(sFile))
                    continue;
                FileInfo oInfo = new FileInfo(sFile);
                // The write time is passed as UTC, with the file's length in bytes and 0 as the
                // last argument.
                oManager.AddItem(sFile, oInfo.LastWriteTime.ToUniversalTime(), oInfo.Length, 0);
                Console.WriteLine("recorded " + sFile);
            }

            Console.WriteLine("{0} new, {1} modified file(s) found", oManager.nCreatedFilesCount, oManager.nModifedFilesCount);
            oManager.vTerminateDBVersioningManager();
            return 0;
        }
    }
}
