/*
 * Tests DBVersioningManager against a SQLite snapshot file in a temporary folder that each test
 * instance creates for itself. Tests open managers through Open so that Dispose can terminate all
 * of them before it deletes the folder. Record writes a file's real date and size through AddItem,
 * and Row reads the row back by the key Platform.ComputeHashEx gives for the path. Handlers set on
 * CoreStaticMembers and the DALVONIA_USB_DRIVES variable are process-wide. Dispose resets them so
 * the next test starts without them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Dalvonia;
using Dalvonia.CommonTypes;
using Dalvonia.DeltaManagers;
using Dalvonia.Versioning;
using Microsoft.Win32;
using Xunit;
using ZetaLongPaths;

namespace Dalvonia.Tests
{
    // The snapshot database through DBVersioningManager, one test per job and then the rules
    // those jobs rest on. All tests share static state, so they stay in one class.
    public class VersioningTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" form has no separators, so each instance gets its own folder name.
        /// </summary>
        private readonly string m_sDir = Path.Combine(Path.GetTempPath(), "vt_" + Guid.NewGuid().ToString("N"));
        private readonly string m_sDb;
        /// <summary>
        /// Dispose terminates every manager listed here, including ones left open by a failed
        /// assertion.
        /// </summary>
        private readonly List<DBVersioningManager> m_lstOpened = new List<DBVersioningManager>();

        /// <summary>
        /// Implements both shell hooks and records their calls, so a test can assert which overlay
        /// each path got and which folders were refreshed.
        /// </summary>
        private class RecordingHandler : IIconOverlayHandler, IShellNotifyHandler
        {
            public Dictionary<string, IconOverLyStatus> dicStatus = new Dictionary<string, IconOverLyStatus>();
            public List<string> lstRefreshed = new List<string>();

            /// <summary>
            /// A later call for the same path overwrites the earlier status, so the dictionary
            /// holds the last status reported for each path. The method always returns true.
            /// </summary>
            public bool bSetIconStatus(string sItemPath, IconOverLyStatus status)
            {
                dicStatus[sItemPath] = status;
                return true;
            }

            public void vAddItem(string sFolderPath, bool bRecursive)
            {
                lstRefreshed.Add(sFolderPath);
            }
        }

        public VersioningTests()
        {
            Directory.CreateDirectory(m_sDir);
            m_sDb = Path.Combine(m_sDir, "snap.db");
        }

        public void Dispose()
        {
            // These are static, and a handler left set here would receive calls from other tests.
            CoreStaticMembers.oIconOverlayhandler = null;
            CoreStaticMembers.oShellNotifyHandler = null;
            Environment.SetEnvironmentVariable("DALVONIA_USB_DRIVES", null);
            foreach (DBVersioningManager m in m_lstOpened)
                m.vTerminateDBVersioningManager();
            // A file still held open makes the delete throw. The folder is then left behind, and
            // the test does not fail.
            try { Directory.Delete(m_sDir, true); } catch (IOException) { }
        }

        /// <summary>
        /// With bExisting the file must already hold the snapshot table. A missing file then gives
        /// m_bIsOK false, as OpeningAFileWithoutSnapshotTableAsExistingFails shows.
        /// </summary>
        private DBVersioningManager Open(bool bExisting = false, string sDb = null)
        {
            DBVersioningManager m = new DBVersioningManager(sDb ?? m_sDb, bExisting);
            m_lstOpened.Add(m);
            return m;
        }

        /// <summary>
        /// Terminates the manager opened last, reopens the same file as existing, and waits until
        /// DeserializeFrom has loaded its rows. Tests call it where they need the state as loaded
        /// from disk.
        /// </summary>
        private DBVersioningManager Reload()
        {
            m_lstOpened[m_lstOpened.Count - 1].vTerminateDBVersioningManager();
            DBVersioningManager m = Open(true);
            m.DeserializeFrom(m_sDb);
            m.WaitTillProcessingFinish();
            return m;
        }

        private string NewFile(string sRelPath, string sText = "data")
        {
            string sPath = Path.Combine(m_sDir, sRelPath);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            File.WriteAllText(sPath, sText);
            return sPath;
        }

        /// <summary>
        /// Passes the last write time in UTC with the file length. For a folder path
        /// FileInfo.Exists is false, so folders are recorded with size 0.
        /// </summary>
        private static bool Record(DBVersioningManager m, string sPath, ulong ullFlags = 0)
        {
            FileInfo fi = new FileInfo(sPath);
            return m.AddItem(sPath, fi.LastWriteTime.ToUniversalTime(), fi.Exists ? fi.Length : 0, ullFlags);
        }

        /// <summary>
        /// The return value of the lookup is ignored. For an absent key, vi comes back with a null
        /// path and MinValue date, which is what the null checks below rely on.
        /// </summary>
        private static VersioningInfoEx Row(DBVersioningManager m, string sPath)
        {
            VersioningInfoEx vi;
            m.GetBackupItemByKey(Platform.ComputeHashEx(sPath), out vi);
            return vi;
        }

        /// <summary>
        /// Default Timeout=0 makes a locked file fail at once instead of waiting. Opening a
        /// connection to a missing path creates the file, and one command may hold several
        /// statements.
        /// </summary>
        private static void Sql(string sDb, string sCommand)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sDb + ";Default Timeout=0"))
            {
                conn.Open();
                new SQLiteCommand(sCommand, conn).ExecuteNonQuery();
            }
        }

        [Fact]
        public void OpenCreatesTablesUpgradesOldTableAndTerminateCloses()
        {
            DBVersioningManager m = Open();
            Assert.True(m.m_bIsOK);
            // A newly created file reports FlatPST as its engine version. After terminating, the
            // manager reports -1.
            Assert.Equal((int)VersioningManager.CompEngEnum.FlatPST, m.GetNewCompressionEngineVersion());
            m.vTerminateDBVersioningManager();
            Assert.Equal(-1, m.GetNewCompressionEngineVersion());

            string sOld = Path.Combine(m_sDir, "old.db");
            // Builds the older five-column layout with one row in it. Opening it as existing must
            // add the backupdate column and fill it with "0" for that row.
            Sql(sOld, "CREATE TABLE BackupSnapshot (hash TEXT PRIMARY KEY, moddate TEXT, size INTEGER, ItemPath TEXT, flags INTEGER); INSERT INTO BackupSnapshot VALUES ('1', '0', 5, 'x', 0)");
            Assert.True(Open(true, sOld).m_bIsOK);
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sOld))
            {
                conn.Open();
                Assert.Equal("0", new SQLiteCommand("SELECT backupdate FROM BackupSnapshot", conn).ExecuteScalar());
            }

            // an open of the upgraded file leaves no lock behind once terminated (a reader left
            // open keeps its lock until it is collected, so the check starts after a collection)
            Open(true, sOld).vTerminateDBVersioningManager();
            // Six values fit only once the column exists. With Default Timeout=0, this insert also
            // fails if a lock were still held.
            Sql(sOld, "INSERT INTO BackupSnapshot VALUES ('2', '0', 5, 'y', 0, '0')");
        }

        [Fact]
        public void OpeningAFileWithoutSnapshotTableAsExistingFails()
        {
            // The constructor only creates the folder, so snap.db does not exist yet.
            Assert.False(Open(true).m_bIsOK);
        }

        [Fact]
        public void AddItemInsertsUpdatesSetsOverlayAndRestartsWatchTimer()
        {
            RecordingHandler handler = new RecordingHandler();
            CoreStaticMembers.oIconOverlayhandler = handler;
            CoreStaticMembers.oShellNotifyHandler = handler;
            DBVersioningManager m = Open();
            string sFile = NewFile("a.txt");
            m.DicManuallyWatchedFiles[sFile.ToLower()] = DateTime.MinValue;

            // The row is keyed by hash, and its stored path is read back from it. For the BACKEDUP
            // overlay the file's folder is refreshed, and here that folder is m_sDir.
            Assert.True(m.AddItem(sFile, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), 10, 0));
            Assert.Equal(sFile, Row(m, sFile).m_sItemFullPath);
            Assert.Equal(IconOverLyStatus.OLS_BACKEDUP, handler.dicStatus[sFile]);
            Assert.Equal(m_sDir, handler.lstRefreshed[0]);
            Assert.True((DateTime.Now - m.DicManuallyWatchedFiles[sFile.ToLower()]).TotalMinutes < 1);

            // A second AddItem for the same path updates the existing row instead of adding one.
            Assert.True(m.AddItem(sFile, new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc), 20, 2));
            VersioningInfoEx vi = Row(m, sFile);
            Assert.Equal(new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc), vi.m_ModDate);
            Assert.Equal(20, vi.m_llSize);
            // The stored flags are expected to be the passed 2 OR-ed with a fixed value that the
            // update adds.
            Assert.Equal(2ul | 17179869184ul, vi.m_flags);
        }

        [Fact]
        public void IsBackupNeededCountsNewAndModifiedFiles()
        {
            DBVersioningManager m = Open();
            string sFile = NewFile("a.txt", "one");
            // An unrecorded file counts as created, and the created counter goes to 1.
            Assert.True(m.IsBackupNeeded(sFile));
            Assert.Equal(1, m.nCreatedFilesCount);
            Assert.False(m.IsBackedup(sFile));

            Record(m, sFile);
            Assert.True(m.IsBackedup(sFile));
            Assert.False(m.IsBackupNeeded(sFile));

            // Moving the date back five minutes makes the recorded date differ, so the file counts
            // as modified (count 1).
            File.SetLastWriteTime(sFile, File.GetLastWriteTime(sFile).AddMinutes(-5));
            Assert.True(m.IsBackupNeeded(sFile));
            Record(m, sFile);
            File.WriteAllText(sFile, "longer");
            // Here the date equals the recorded one and only the size changes from 4 to 6 bytes.
            // The ZlpFileInfo overload still counts this as modified, so the count is 2 while
            // created stays 1.
            File.SetLastWriteTime(sFile, DateTime.SpecifyKind(Row(m, sFile).m_ModDate, DateTimeKind.Utc).ToLocalTime());
            ZlpFileInfo fi = new ZlpFileInfo(sFile);
            Assert.True(m.IsBackupNeeded(ref fi));
            Assert.Equal(2, m.nModifedFilesCount);
            Assert.Equal(1, m.nCreatedFilesCount);
        }

        [Fact]
        public void OverlayOfCheckedFilesFollowsTheirRecord()
        {
            RecordingHandler handler = new RecordingHandler();
            CoreStaticMembers.oIconOverlayhandler = handler;
            CoreStaticMembers.oShellNotifyHandler = handler;
            DBVersioningManager m = Open();
            string sFile = NewFile("a.txt");
            string sCold = NewFile("cold.txt");

            // Checking an unrecorded file reports NOTBACKEDUP. After recording, appending data
            // makes the same check report BACKEDUP_MODIFIED.
            m.IsBackupNeeded(sFile);
            Assert.Equal(IconOverLyStatus.OLS_NOTBACKEDUP, handler.dicStatus[sFile]);
            Record(m, sFile);
            File.AppendAllText(sFile, "more");
            m.IsBackupNeeded(sFile);
            Assert.Equal(IconOverLyStatus.OLS_BACKEDUP_MODIFIED, handler.dicStatus[sFile]);

            // A cold-storage flag sets the overlay when the file is recorded. After the dictionary
            // is cleared, the check sets it again and returns false.
            Record(m, sCold, FileFlags.FF_COLD_STORAGE);
            Assert.Equal(IconOverLyStatus.OLS_COLD_STORAGE, handler.dicStatus[sCold]);
            handler.dicStatus.Clear();
            Assert.False(m.IsBackupNeeded(sCold));
            Assert.Equal(IconOverLyStatus.OLS_COLD_STORAGE, handler.dicStatus[sCold]);
        }

        [Fact]
        public void FolderIsJudgedByDateOnly()
        {
            DBVersioningManager m = Open();
            string sFolder = Path.Combine(m_sDir, "folder");
            Directory.CreateDirectory(sFolder);
            // The size 999 does not match the folder, and the check still returns false, because
            // folders are compared by date alone. Flag 2 marks the row as a folder here.
            m.AddItem(sFolder, Directory.GetLastWriteTime(sFolder).ToUniversalTime(), 999, 2);
            Assert.False(m.IsBackupNeeded(sFolder));
            ZlpFileInfo fi = new ZlpFileInfo(sFolder);
            Assert.False(m.IsBackupNeeded(ref fi));
        }

        [Fact]
        public void ManuallyWatchedFilesWaitForTheirInterval()
        {
            DBVersioningManager m = Open();
            // Gives ".abc" files a two-hour interval. The test file's name is "Rule.abc".
            m.DicSpecialRulesExetinsions[".abc"] = new BackupInterval { enumIntervalDesc = IntervalDescription.Hours, nInterval = 2 };
            string sSpecial = NewFile("Rule.abc");
            string sPst = NewFile("mail.pst");
            string sBlock = NewFile("disk.img");
            string sPlain = NewFile("plain.txt");
            Settings.GetInstance()._Configurations.BlockLevelFiles.Add(sBlock);
            try
            {
                // first pass: watched from now on, and backed up at once
                foreach (string s in new[] { sSpecial, sPst, sBlock, sPlain })
                    Assert.True(m.IsBackupNeeded(s));
                // The special, PST and block-level files are now watched, and the plain text file
                // is not. New entries start at MinValue, so the first check backs them up.
                Assert.Equal(3, m.DicManuallyWatchedFiles.Count);
                Assert.Equal(DateTime.MinValue, m.DicManuallyWatchedFiles[sSpecial.ToLower()]);

                // special rule: 2 hours; forced extension and block-level file: 30 minutes
                Action<string, double> setLast = (s, dMinutes) => m.DicManuallyWatchedFiles[s.ToLower()] = DateTime.Now.AddMinutes(-dMinutes);
                // Each check compares the time since last backup with the interval. 119 < 120 and
                // 29 < 30 return false; 31 > 30 returns true.
                setLast(sSpecial, 119);
                setLast(sPst, 29);
                setLast(sBlock, 31);
                Assert.False(m.IsBackupNeeded(sSpecial));
                Assert.False(m.IsBackupNeeded(sPst));
                Assert.True(m.IsBackupNeeded(sBlock));
                // 121 minutes exceeds the 120-minute rule, so the file is due.
                setLast(sSpecial, 121);
                Assert.True(m.bBackupManuallyWatchedFile(new ZlpFileInfo(sSpecial)));

                // a watched file with no rule waits 24 hours
                setLast(sPlain, 23 * 60);
                Assert.False(m.bBackupManuallyWatchedFile(new ZlpFileInfo(sPlain)));
                setLast(sPlain, 25 * 60);
                Assert.True(m.bBackupManuallyWatchedFile(new ZlpFileInfo(sPlain)));

                // forcing the entry restarts its interval
                m.ForceUpdateManualWatchEntry(sPlain.ToUpper());
                Assert.False(m.bBackupManuallyWatchedFile(new ZlpFileInfo(sPlain)));
            }
            finally
            {
                Settings.GetInstance()._Configurations.BlockLevelFiles.Remove(sBlock);
            }
        }

        [Fact]
        public void SerializeIntoWritesRecordsThatDeserializeFromLoads()
        {
            DBVersioningManager m = Open();
            string sA = NewFile("a.txt");
            string sB = NewFile(Path.Combine("sub", "b.txt"), "bb");
            Record(m, sA);
            Record(m, sB, 64);
            string sCopy = Path.Combine(m_sDir, "copy.db");
            // No job has run yet, and the test expects false here. SerializeInto starts the copy
            // in the background, and WaitTillProcessingFinish blocks until it ends.
            Assert.False(m.IsProcessingComplete());
            Assert.True(m.SerializeInto(sCopy));
            m.WaitTillProcessingFinish();
            Assert.True(m.IsProcessingComplete());
            // a second job waits for its own end
            string sCopy2 = Path.Combine(m_sDir, "copy2.db");
            m.SerializeInto(sCopy2);
            m.WaitTillProcessingFinish();
            // The second copy, opened as existing, holds sA, so the wait covered the second job
            // and not only the first.
            Assert.Equal(sA, Row(Open(true, sCopy2), sA).m_sItemFullPath);

            DBVersioningManager copy = Open(true, sCopy);
            int nLoaded = 0;
            ManualResetEvent evtCounted = new ManualResetEvent(false);
            // The loader reports its count through this event. The test waits up to 5 s because
            // the event may arrive after the load finishes.
            copy.LoadCounterEvent += n => { nLoaded = n; evtCounted.Set(); };
            copy.DeserializeFrom(sCopy);
            copy.WaitTillProcessingFinish();
            Assert.True(copy.StopProcessing());
            Assert.True(evtCounted.WaitOne(5000));
            Assert.True(nLoaded >= 1);
            // The loaded copy judges both files as unchanged and keeps sB's flag 64.
            Assert.False(copy.IsBackupNeeded(sA));
            Assert.False(copy.IsBackupNeeded(sB));
            Assert.Equal(sB, Row(copy, sB).m_sItemFullPath);
            Assert.Equal(64ul, Row(copy, sB).m_flags);
            Assert.Equal(2, copy.GetDeletedItems().Count);
        }

        [Fact]
        public void RecordsAreReadByKeyPageFlagFolderAndSnapshot()
        {
            DBVersioningManager m = Open();
            string sA = NewFile(Path.Combine("dir", "a.txt"));
            string sB = NewFile(Path.Combine("dir", "sub", "b.vhd"));
            string sC = NewFile(Path.Combine("other", "c.txt"));
            Record(m, sA);
            Record(m, sB, 64);
            Record(m, sC);

            Assert.Equal(sA, Row(m, sA).m_sItemFullPath);
            VersioningInfoEx vi;
            // An unknown key returns 0 and leaves vi with a null path and MinValue date.
            Assert.Equal(0, m.GetBackupItemByKey(12345, out vi));
            Assert.Null(vi.m_sItemFullPath);
            Assert.Equal(DateTime.MinValue, vi.m_ModDate);

            Dictionary<ulong, VersioningInfoEx> dic;
            m.PagedGet(1, 5, out dic);
            Assert.Equal(2, dic.Count);
            m.GetBlockLevelFiles(out dic);
            // Only sB was recorded with flag 64, and only it comes back as a block-level file.
            Assert.Equal(new[] { Platform.ComputeHashEx(sB) }, dic.Keys);
            m.GetBackedUpDirectoryChildren(Path.Combine(m_sDir, "dir"), out dic);
            // Children include the nested dir\sub\b.vhd as well as dir\a.txt. other\c.txt is
            // excluded.
            Assert.Equal(2, dic.Count);

            // Nothing is reported as deleted before the file is reloaded. After the reload and the
            // removal of sC, two entries are reported, one of them sB with its flags.
            Assert.Empty(m.GetDeletedItems());
            m = Reload();
            RemoveAndCheck(m, sC);
            List<DeletedFile> lst = m.GetDeletedItems();
            Assert.Equal(2, lst.Count);
            Assert.Contains(lst, d => d.sFilePath == sB && d.lFileFLags == 64);
        }

        private static void RemoveAndCheck(DBVersioningManager m, string sPath)
        {
            m.RemoveMultiItems(new List<string> { sPath });
            Assert.Null(Row(m, sPath).m_sItemFullPath);
            Assert.False(m.IsBackedup(sPath));
        }

        [Fact]
        public void HandleDeletedItemsRemovesMissingFilesOnUSBDrivesOnly()
        {
            DBVersioningManager m = Open();
            // the colon makes the hash reported for the deleted file differ from its key
            string sGone = NewFile(Path.Combine("usb", "gone:1.txt"));
            string sKept = NewFile(Path.Combine("usb", "kept.txt"));
            string sOutside = NewFile("outside.txt");
            Record(m, sGone);
            Record(m, sKept);
            Record(m, sOutside);
            m = Reload();
            File.Delete(sGone);
            File.Delete(sOutside);

            // Without DALVONIA_USB_DRIVES set, no row is removed, even though two files are gone.
            Assert.Empty(m.HandleDeletedItems());
            Assert.Equal(sGone, Row(m, sGone).m_sItemFullPath);

            // a missing file under a listed root is deleted, one outside every listed root stays
            Environment.SetEnvironmentVariable("DALVONIA_USB_DRIVES", "x" + Path.PathSeparator + Path.Combine(m_sDir, "usb").ToUpper());
            List<DeletedFile> lst = m.HandleDeletedItems();
            Assert.Equal(sGone, Assert.Single(lst).sFilePath);
            Assert.Null(Row(m, sGone).m_sItemFullPath);
            Assert.False(m.IsBackedup(sGone));
            Assert.Equal(sOutside, Row(m, sOutside).m_sItemFullPath);
            Assert.Equal(sKept, Row(m, sKept).m_sItemFullPath);
            // The row for sGone is already gone, so a second pass finds nothing to report.
            Assert.Empty(m.HandleDeletedItems());
        }

        [Fact]
        public void SinglePathAndFolderDeletions()
        {
            DBVersioningManager m = Open();
            string sFile = NewFile("a.txt");
            string sFolder = Path.Combine(m_sDir, "dir");
            string sChild = NewFile(Path.Combine("dir", "x.txt"));
            string sSibling = NewFile(Path.Combine("dirB", "y.txt"));
            Record(m, sFile);
            Record(m, sFolder, 2);
            Record(m, sChild);
            Record(m, sSibling);

            // an existing file is removed only on request, an unknown path never
            Assert.Null(m.HandleDeletedItems(sFile, false));
            Assert.Null(m.HandleDeletedItems(Path.Combine(m_sDir, "unknown"), true));
            DeletedFile del = m.HandleDeletedItems(sFile, true);
            Assert.Equal(sFile, del.sFilePath);
            Assert.Null(Row(m, sFile).m_sItemFullPath);

            // the list only reads the rows under the folder
            Assert.Equal(sChild, Assert.Single(m.HandleDeletedFolderItemsList(sFolder, false)).sFilePath);
            Assert.Equal(sChild, Row(m, sChild).m_sItemFullPath);

            // Removes the folder row and its children. The "dirB" sibling shares the "dir" prefix
            // and survives, so a match needs the separator after the folder name.
            Assert.Equal(sFolder, m.HandleDeletedFolderItems(sFolder, true).sFilePath);
            Assert.Null(Row(m, sChild).m_sItemFullPath);
            Assert.Equal(sSibling, Row(m, sSibling).m_sItemFullPath);
            Assert.False(m.IsBackedup(sFolder));
        }

        [Fact]
        public void RenamesMoveFilesAndFolderChildren()
        {
            DBVersioningManager m = Open();
            string sOldFolder = Path.Combine(m_sDir, "A");
            string sChild = NewFile(Path.Combine("A", "x", "f.txt"));
            string sSibling = NewFile(Path.Combine("AB", "g.txt"));
            string sFile = NewFile("one.txt");
            string sListed = NewFile("two.txt");
            Record(m, sOldFolder, 2);
            Record(m, sChild);
            Record(m, sSibling);
            Record(m, sFile);
            Record(m, sListed);

            string sNewFolder = Path.Combine(m_sDir, "B");
            // A folder rename moves every row under A to B. The sibling "AB" shares the prefix and
            // stays where it was.
            m.HandleRenamedItems(sOldFolder, sNewFolder, true);
            string sNewChild = Path.Combine(sNewFolder, "x", "f.txt");
            Assert.Equal(sNewChild, Row(m, sNewChild).m_sItemFullPath);
            Assert.True(m.IsBackedup(sNewChild) && m.IsBackedup(sNewFolder));
            Assert.False(m.IsBackedup(sChild) || m.IsBackedup(sOldFolder));
            Assert.Equal(sSibling, Row(m, sSibling).m_sItemFullPath);

            string sRenamed = Path.Combine(m_sDir, "one-renamed.txt");
            m.HandleRenamedItems(sFile, sRenamed, false);
            Assert.Equal(sRenamed, Row(m, sRenamed).m_sItemFullPath);
            Assert.False(m.IsBackedup(sFile));

            string sListedNew = Path.Combine(m_sDir, "three.txt");
            File.Move(sListed, sListedNew);
            // The list overload moves the row for the renamed file. After a real move, the new
            // path is not due for backup.
            m.HandleRenamedItems(new List<RenamedPath> { new RenamedPath(sListed, sListedNew) });
            Assert.False(m.IsBackupNeeded(sListedNew));

            // a path the cache does not hold leaves the table alone
            m.HandleRenamedItems(sFile, Path.Combine(m_sDir, "never.txt"), false);
            Assert.Null(Row(m, Path.Combine(m_sDir, "never.txt")).m_sItemFullPath);
        }

        [Fact]
        public void BulkRemovalKeepsOCRRows()
        {
            DBVersioningManager m = Open();
            string sA = NewFile("a.txt");
            string sB = NewFile("b.txt");
            string sOcr = NewFile("ocr.txt");
            string sPlain = NewFile("plain.txt");
            string sScan = NewFile(Path.Combine("scans", "s.PDF"));
            string sScanOcr = NewFile(Path.Combine("scans", "t.jpg"));
            string sNote = NewFile(Path.Combine("scans", "n.txt"));
            foreach (string s in new[] { sA, sB, sPlain, sScan, sNote })
                Record(m, s);
            Record(m, sOcr, 67108864);
            Record(m, sScanOcr, 67108864);

            RemoveAndCheck(m, sA);
            // Removes the row by its hash key instead of its path, with the same effect on
            // IsBackedup.
            m.RemoveMultiItemsHashIds(new List<ulong> { Platform.ComputeHashEx(sB) });
            Assert.False(m.IsBackedup(sB));
            Assert.Null(Row(m, sB).m_sItemFullPath);

            // Rows recorded with flag 67108864 are kept, and unflagged rows in the list are
            // deleted.
            Assert.True(m.DeleteNonOCRFiles(new List<string> { sOcr, sPlain }));
            Assert.Equal(sOcr, Row(m, sOcr).m_sItemFullPath);
            Assert.Null(Row(m, sPlain).m_sItemFullPath);

            // In the directory pass, only the unflagged PDF goes. The flagged image and the text
            // note under the same folder remain.
            Assert.True(m.DeleteNonOCRDirectories(new List<string> { Path.Combine(m_sDir, "scans") }));
            Assert.Null(Row(m, sScan).m_sItemFullPath);
            Assert.Equal(sScanOcr, Row(m, sScanOcr).m_sItemFullPath);
            Assert.Equal(sNote, Row(m, sNote).m_sItemFullPath);

            // MigrateCS is static and works on the file itself. The manager is terminated first so
            // its connection does not hold the file. Both listed rows go, the flagged sOcr
            // included.
            m.vTerminateDBVersioningManager();
            DBVersioningManager.MigrateCS(m_sDb, new List<string> { sNote, sOcr });
            m = Open(true);
            Assert.Null(Row(m, sNote).m_sItemFullPath);
            Assert.Null(Row(m, sOcr).m_sItemFullPath);
            Assert.Equal(sScanOcr, Row(m, sScanOcr).m_sItemFullPath);
        }

        [Fact]
        public void CompressionEngineVersionIsStoredAndReadBack()
        {
            // Creating only the snapshot table lets Open(true) succeed on a file that has no
            // engine-version table, so the version reads -1.
            Sql(m_sDb, "CREATE TABLE BackupSnapshot (hash TEXT PRIMARY KEY, moddate TEXT, size INTEGER, ItemPath TEXT, flags INTEGER, backupdate TEXT)");
            DBVersioningManager m = Open(true);
            Assert.Equal(-1, m.GetNewCompressionEngineVersion());
            Assert.True(m.CreateCompressionEngineVersionTable(VersioningManager.CompEngEnum.FlatPST, true));
            Assert.Equal((int)VersioningManager.CompEngEnum.FlatPST, m.GetNewCompressionEngineVersion());
            // With false, the stored version is no longer read back, and the version returns to
            // -1.
            Assert.True(m.CreateCompressionEngineVersionTable(VersioningManager.CompEngEnum.FlatPST, false));
            Assert.Equal(-1, m.GetNewCompressionEngineVersion());
        }

        [Fact]
        public void DeleteCorruptPSTFilesRemovesRowsAndSignaturesUnlessEditionMode1()
        {
            DBVersioningManager m = Open();
            string sPst = NewFile("mail.pst");
            string sTxt = NewFile("note.txt");
            Record(m, sPst);
            Record(m, sTxt);
            string sSig = RSyncManager.GetSignatureFilePath(sPst);
            File.WriteAllText(sSig, "sig");
            try
            {
                // EditionMode "1" under the current user's AppConfig key makes
                // DeleteCorruptPSTFiles return true and touch nothing. The finally removes the
                // value, so later calls and tests run without it.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Dalvonia\AppConfig"))
                    key.SetValue("EditionMode", "1");
                try
                {
                    Assert.True(m.DeleteCorruptPSTFiles());
                    Assert.True(File.Exists(sSig));
                    Assert.Equal(sPst, Row(m, sPst).m_sItemFullPath);
                }
                finally
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Dalvonia\AppConfig"))
                        key.DeleteValue("EditionMode", false);
                }

                // Without the value, the PST row and its signature file are removed, and the text
                // file's row is kept.
                Assert.True(m.DeleteCorruptPSTFiles());
                Assert.False(File.Exists(sSig));
                Assert.Null(Row(m, sPst).m_sItemFullPath);
                Assert.False(m.IsBackedup(sPst));
                Assert.Equal(sTxt, Row(m, sTxt).m_sItemFullPath);
            }
            finally
            {
                File.Delete(sSig);
            }
        }

        [Fact]
        public void SkippedFilesComeFromPendingDatabase()
        {
            string sPending = Path.Combine(m_sDir, "pending.db");
            // Only rows with Reason 4 come back, in insertion order.
            Sql(sPending, "CREATE TABLE Files (Path TEXT, Reason INTEGER); INSERT INTO Files VALUES ('/a', 4), ('/b', 2), ('/c', 4)");
            Assert.Equal(new[] { "/a", "/c" }, DBVersioningManager.GetSkippedFilesFromDB(sPending));
            DBVersioningManager.ClosePendingDBConnection();

            // m_sDb has not been created yet and has no Files table, so the result is null.
            Assert.Null(DBVersioningManager.GetSkippedFilesFromDB(m_sDb));
        }
    }
}
