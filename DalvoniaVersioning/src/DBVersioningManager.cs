/*
 * Keeps a SQLite table of backed-up items with one row per path, keyed by the decimal string of
 * Platform.ComputeHashEx(path). It mirrors each row's modification date, size and flags in the
 * in-memory m_dicCachedDBRecords, so change checks need no query. DeserializeFrom loads the table
 * into that cache and into m_dicBackedUpSnapshotPrev on a BackgroundWorker, and SerializeInto
 * writes the cache out to a file; StopProcessing, WaitTillProcessingFinish and
 * IsProcessingComplete coordinate with that worker through two manual-reset events. IsBackupNeeded
 * compares disk state with the cache, AddItem records a finished backup in both places, and the
 * rename and delete handlers rewrite or remove rows and cache entries together. SQL commands on
 * the shared connection m_dbConn are issued under _dbConnLock, while writes to the cache and the
 * snapshot collection lock on those collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ZetaLongPaths;
using DalvoniaSharedLib;
using GenieLog;
using System.Text;
using Dalvonia.BackupManager;
using Dalvonia.DeltaManagers;
using System.Globalization;
using Dalvonia.CommonTypes;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data.Common;

namespace Dalvonia.Versioning
{
    /// <summary>
    /// Versioning manager backed by one SQLite file: the BackupSnapshot table is the persistent
    /// record and m_dicCachedDBRecords is its in-memory copy, and most methods change both so that
    /// they stay in step.
    /// </summary>
    public class DBVersioningManager : VersioningManager
    {
        #region Members
        /// <summary>
        /// Name of the snapshot table; every query formats it into the SQL text rather than binding
        /// it as a parameter.
        /// </summary>
        static string s_sSnapshotTableName = "BackupSnapshot";
        /// <summary>
        /// Column order matters: the positional INSERT statements and the readers that use ordinals
        /// 0 to 4 assume hash, moddate, size, ItemPath, flags, backupdate. moddate is bound as a
        /// number but stored as text under TEXT affinity, which is why reads use GetString followed
        /// by Convert.ToInt64.
        /// </summary>
        static string s_sCreateSnapshotTable = "CREATE TABLE IF NOT EXISTS {0} (hash TEXT PRIMARY KEY , moddate TEXT, size INTEGER ,ItemPath TEXT, flags INTEGER, backupdate TEXT)";

        // the thread worker that will serializeDeserialize the bus colelction into the file
        private System.ComponentModel.BackgroundWorker BackgroundSerializeDeserialize;
        /// <summary>
        /// Manual-reset event polled by the serialize and load loops after each row; setting it
        /// makes the worker stop early and, when writing, roll back.
        /// </summary>
        private ManualResetEvent m_evtStopRequested = new ManualResetEvent(false);
        /// <summary>
        /// Manual-reset event set by the worker when a job returns and reset by SerializeInto and
        /// DeserializeFrom when a new job starts; WaitTillProcessingFinish, StopProcessing and
        /// IsProcessingComplete wait on it or poll it.
        /// </summary>
        private ManualResetEvent m_evtProcessingCompleted = new ManualResetEvent(false);

        /// <summary>
        /// Set by the constructor to the outcome of creating or checking the snapshot table; false
        /// when opening the database threw a SQLiteException.
        /// </summary>
        public bool m_bIsOK;
        /// <summary>
        /// The single connection opened by the constructor and shared by all instance queries;
        /// _dbConnLock serializes its use across threads.
        /// </summary>
        private SQLiteConnection m_dbConn;

        // 18-07-2014 >> Per thread SQLite connection patch
        static SQLiteConnection dbConnection = null;

        /// <summary>
        /// Guards m_dbConn. C# locks are reentrant, so a method holding this lock may call another
        /// method that takes it again on the same thread, as the serialize loop does through
        /// GetBackupItemByKey.
        /// </summary>
        private readonly object _dbConnLock = new object();

        /// <summary>
        /// Selects which branch SerializeDeserialize runs on the worker thread.
        /// </summary>
        private enum ProcessingType
        {
            PROCESS_SERIALIZE,
            PROCESS_DESERIALIZE
        };

        // structure passed by reference to all threads.
        private struct WorkerData
        {
            /// <summary>
            /// File that the serialize branch opens; the load branch reads m_dbConn instead.
            /// </summary>
            public string m_DBFileName;
            public ProcessingType m_type;
        }

        /// <summary>
        /// Table holding one row with the compression engine version;
        /// CreateCompressionEngineVersionTable rewrites it and GetNewCompressionEngineVersion reads
        /// it.
        /// </summary>
        private readonly string CompressionEngineTableName = "CompressionEngineVersion";
        #endregion


        /// <summary>
        /// Opens DBFile through System.Data.SQLite, which creates the file if it is missing. When
        /// DBCreated is false, the snapshot table and the version table are created. When DBCreated
        /// is true, the existing table only gets a backupdate column if it lacks one.
        /// </summary>
        public DBVersioningManager(string DBFile, bool DBCreated)
        {
            if (!ZlpIOHelper.FileExists(DBFile))
                bIsDBFileExists = true;

            SQLiteConnectionStringBuilder s_connectionStringBuilder = new SQLiteConnectionStringBuilder();
            s_connectionStringBuilder.Add("Data Source", DBFile);            

            try
            {
                m_dbConn = new SQLiteConnection(s_connectionStringBuilder.ConnectionString);
                m_dbConn.Open();
                // Both schema helpers report failure by returning false rather than throwing, so
                // m_bIsOK carries the result of this step while the connection stays open.
                if (DBCreated == false)
                    m_bIsOK = CreateSnapshotsTable(s_sSnapshotTableName);
                else
                    m_bIsOK = CheckTable(s_sSnapshotTableName);
            }
            catch (SQLiteException ex)
            {
                // Only a SQLiteException reaches this handler; any other exception from building
                // or opening the connection propagates to the caller.
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- DBVersioningManager Exception ::: " + ex.Message, LogActionStatus.Error, LogActionType.WriteLine);
                m_bIsOK = false;
            }

        }

        /// <summary>
        /// Finalizer that empties the cache and the snapshot collection and closes m_dbConn if it
        /// was created; any exception is logged rather than allowed to escape.
        /// </summary>
        ~DBVersioningManager()
        {
            try
            {
                lock (m_dicBackedUpSnapshotPrev) { m_dicBackedUpSnapshotPrev.Clear(); }
                lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Clear(); }

                if (m_dbConn != null)
                    m_dbConn.Close();
            }
            catch (SQLiteException ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- ~DBVersioningManager Exception ::: " + ex.Message, LogActionStatus.Error, LogActionType.WriteLine);
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- ~DBVersioningManager Exception ::: " + ex.Message, LogActionStatus.Error, LogActionType.WriteLine);
            }
        }

        /// <summary>
        /// Explicit shutdown: empties both in-memory collections and closes m_dbConn, after which
        /// queries on this instance can no longer run. Only a SQLiteException is caught.
        /// </summary>
        public override void vTerminateDBVersioningManager()
        {
            CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- Terminating theDBVersioningManager", LogActionStatus.Error, LogActionType.WriteLine);
            try
            {
                lock (m_dicBackedUpSnapshotPrev) { m_dicBackedUpSnapshotPrev.Clear(); }
                lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Clear(); }

                m_dbConn.Close();
            }
            catch (SQLiteException ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- ~vTerminateDBVersioningManager Exception ::: " + ex.Message, LogActionStatus.Error, LogActionType.WriteLine);
            }
        }

        /// <summary>
        /// Restarts the wait interval of a manually watched file by stamping it with the current
        /// time, which bBackupManuallyWatchedFile measures from. Paths that are not already watched
        /// are ignored.
        /// </summary>
        public override void ForceUpdateManualWatchEntry(string filePath)
        {
            if (String.IsNullOrEmpty(filePath) || DicManuallyWatchedFiles == null)
                return;

            try
            {
                // Lookup and write both use the lower-cased full path, which is how IsBackupNeeded
                // adds entries; any exception here is swallowed.
                if (DicManuallyWatchedFiles.ContainsKey(filePath.ToLower()))
                    DicManuallyWatchedFiles[filePath.ToLower()] = DateTime.Now;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Records a successful backup of sFullItemPath. A cached item gets its date, size and
        /// flags updated in the cache and through an UPDATE that keeps the stored path. An unknown
        /// item is added to the cache and written with INSERT OR REPLACE, including its path.
        /// Returns false only when the SQL statement throws a SQLiteException.
        /// </summary>
        public override bool AddItem(string sFullItemPath, DateTime ModDate, long ulItemSize, ulong fileFlags)
        {
            
            CoreStaticMembers.ologger.LogToFile("Adding item to DB: " + sFullItemPath);

            // Key used both for the cache and for the table's hash column, where it is stored as a
            // decimal string.
            ulong ullHash = Platform.ComputeHashEx(sFullItemPath);
            VersioningInfo versioning_info;
          
            // 17-04-2014 >> to judge if an item exist or not in the dictionary, while being backed up in the current session
            if (m_dicCachedDBRecords.TryGetValue(ullHash, out versioning_info))
            {
                // the item already exists... nothing to worry about simply update it
                // 16-06-2014 >> INIT -- the folder modification date changes whenever a new file is created within the folder, this behavior is incompatible with file history tracking
                if ((fileFlags & 2ul) == 2ul)
                    fileFlags |= 17179869184ul;
                // 16-06-2014 >> END
                versioning_info.m_ModDate = ModDate;
                versioning_info.m_llSize = ulItemSize;
                // By this point fileFlags already includes 17179869184 whenever the 2 bit was set;
                // only this update branch adds it, so a first insert stores the caller's flags
                // unchanged.
                versioning_info.m_flags = fileFlags;

                // The cached object is changed before the database is written, so if the UPDATE
                // throws, the method returns false while the cache already holds the new values.
                lock (m_dicCachedDBRecords) { m_dicCachedDBRecords[ullHash] = versioning_info; }

                // update the database
                try
                {
                    lock (_dbConnLock)
                    {
                        // The UPDATE leaves ItemPath untouched, so the path written at insert or
                        // by a rename stays. If no row has this hash, the statement changes
                        // nothing and true is still returned.
                        SQLiteCommand cmdInsert = new SQLiteCommand(String.Format("UPDATE {0} SET moddate = @moddate, size = @size, flags = @flags, backupdate = @backupdate where hash = @hash", s_sSnapshotTableName), m_dbConn);
                        cmdInsert.Parameters.AddWithValue("@hash", ullHash.ToString());
                        cmdInsert.Parameters.AddWithValue("@moddate", ModDate.ToFileTimeUtc());
                        cmdInsert.Parameters.AddWithValue("@size", ulItemSize);
                        // backupdate records when this call ran, as a UTC file time.
                        cmdInsert.Parameters.AddWithValue("@backupdate", DateTime.Now.ToFileTimeUtc());
                        // Cast to long so the full 64-bit pattern fits SQLite's signed integer;
                        // readers restore it with (ulong)GetInt64, so a value above long.MaxValue
                        // round-trips through the table as a negative number.
                        cmdInsert.Parameters.AddWithValue("@flags", (long)fileFlags);                        

                        cmdInsert.ExecuteNonQuery();
                    }

                    // add the item to the list and refresh the directory
                    if (CoreStaticMembers.oIconOverlayhandler != null)
                    {
                        try
                        {

                            // The overlay choice depends only on the cold storage flag. Overlay
                            // and shell exceptions are swallowed, so a UI failure never turns an
                            // already stored record into a false result.
                            FileFlags OFileFlags = new FileFlags(fileFlags);

                            // add the item to the koverlay manager
                            if (OFileFlags.IsColdStorage)
                            {
                                CoreStaticMembers.oIconOverlayhandler.bSetIconStatus(sFullItemPath, IconOverLyStatus.OLS_COLD_STORAGE);
                            }
                            else
                            {
                                CoreStaticMembers.oIconOverlayhandler.bSetIconStatus(sFullItemPath, IconOverLyStatus.OLS_BACKEDUP);
                            }
                            if (CoreStaticMembers.oShellNotifyHandler != null)
                            {
                                CoreStaticMembers.oShellNotifyHandler.vAddItem(ZlpPathHelper.GetParentPath(sFullItemPath).ToString(), false);
                            }
                        }
                        catch{}
                    }
                    return true;
                }
                catch (SQLiteException ex)
                {
                    CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- AddItem Exception ::: " + ex.Message, GenieLog.LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                    return false;
                }
                finally
                {
                    // Runs whether the write succeeded or threw: a manually watched file is
                    // stamped with the current time, so its next backup waits a full interval in
                    // bBackupManuallyWatchedFile.
                    if (DicManuallyWatchedFiles.ContainsKey(sFullItemPath.ToLower()))
                        DicManuallyWatchedFiles[sFullItemPath.ToLower()] = DateTime.Now;
                }
            }

            // New item: the cache entry is created before the insert, so it exists even when the
            // insert fails.
            versioning_info = new VersioningInfo();
            versioning_info.m_ModDate = ModDate;
            versioning_info.m_llSize = ulItemSize;
            versioning_info.m_flags = fileFlags;

            lock (m_dicCachedDBRecords) { m_dicCachedDBRecords[ullHash] = versioning_info; }

            // 18-07-2014 >> Per thread SQLite connection patch

            try
            {
                lock (_dbConnLock)
                {
                    // INSERT OR REPLACE overwrites any row with the same hash, such as one present
                    // in the table but absent from the cache.
                    SQLiteCommand cmdInsert = new SQLiteCommand(String.Format("insert or replace into {0} values(@hash,@moddate,@size ,@ItemPath, @flags, @backupdate)", s_sSnapshotTableName), m_dbConn);
                    cmdInsert.Parameters.AddWithValue("@hash", ullHash.ToString());
                    cmdInsert.Parameters.AddWithValue("@moddate", ModDate.ToFileTimeUtc());
                    cmdInsert.Parameters.AddWithValue("@backupdate", DateTime.Now.ToFileTimeUtc());
                    cmdInsert.Parameters.AddWithValue("@size", ulItemSize);
                    cmdInsert.Parameters.AddWithValue("@ItemPath", sFullItemPath);
                    cmdInsert.Parameters.AddWithValue("@flags", fileFlags);

                    cmdInsert.ExecuteNonQuery();
                }
                
                // add the item to the list and refresh the directory
                if (CoreStaticMembers.oIconOverlayhandler != null)
                {
                    try
                    {
                        // Same overlay and shell notification as the update branch, with
                        // exceptions swallowed.
                        FileFlags OFileFlags = new FileFlags(fileFlags);

                        // add the item to the koverlay manager
                        if (OFileFlags.IsColdStorage)
                        {
                            CoreStaticMembers.oIconOverlayhandler.bSetIconStatus(sFullItemPath, IconOverLyStatus.OLS_COLD_STORAGE);
                        }
                        else
                        {
                            CoreStaticMembers.oIconOverlayhandler.bSetIconStatus(sFullItemPath, IconOverLyStatus.OLS_BACKEDUP);
                        }
                        if (CoreStaticMembers.oShellNotifyHandler != null)
                        {
                            CoreStaticMembers.oShellNotifyHandler.vAddItem(ZlpPathHelper.GetParentPath(sFullItemPath).ToString(), false);
                        }
                    }
                    catch
                    {

                    }
                }
                return true;
            }
            catch (SQLiteException ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- AddItem Exception ::: " + ex.Message, GenieLog.LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                return false;
            }
            finally
            {
                // As in the update branch, the watch timestamp restarts even if the insert failed.
                if (DicManuallyWatchedFiles.ContainsKey(sFullItemPath.ToLower()))
                    DicManuallyWatchedFiles[sFullItemPath.ToLower()] = DateTime.Now;
            }
        }

        // this api is usefull when a file has been altered, this information is used to delta for local deletions
        public override bool IsBackedup(string sFullItemPath)
        {
            // Answers only from the cache: true when the path's hash has a non-null entry. The
            // table is not queried, so rows that DeserializeFrom has not loaded count as not
            // backed up.
            ulong ullHash = Platform.ComputeHashEx(sFullItemPath);
            VersioningInfo oversioning_info;

            CoreStaticMembers.ologger.LogToFile(String.Format("Checking if file is already backed up: {0} -- Hash: {1}", sFullItemPath, ullHash));

            if (m_dicCachedDBRecords.TryGetValue(ullHash, out oversioning_info))
            {
                if (oversioning_info != null)
                    return true;
                else
                    return false;
            }
            return false;
        }

        // this is not really a handler it merely indicates that this item is modified and it needs to be updated.. 
        // plt updates the contents of the dictionary based on their current states
        public override bool IsBackupNeeded(string sFullItemPath)
        {
            // Decides whether a path needs backup by comparing its current write time and size
            // with the cached record, updating the modified or created counters and the shell
            // overlay along the way. A changed or unknown item returns true unless
            // bBackupManuallyWatchedFile reports that its watch interval has not passed yet. An
            // unchanged item returns false.
            ZlpFileInfo oFileInfo = new ZlpFileInfo(sFullItemPath);
           
            ulong ullHash = Platform.ComputeHashEx(sFullItemPath);

            bool isExtDelayed = Settings.GetInstance().GetForcedBlockLevelExts().Contains(oFileInfo.Extension);

            bool blockLevelFile = Settings.GetInstance()._Configurations.BlockLevelFiles.Contains(oFileInfo.FullName);

            // The non-short-circuit | evaluates all three conditions; any one of them puts the
            // file under manual watch.
            if (DicSpecialRulesExetinsions.ContainsKey(oFileInfo.Extension) | isExtDelayed | blockLevelFile)
            {
                CoreStaticMembers.ologger.LogToFile("Extension is delayed: " + oFileInfo.Extension);

                try
                {
                    // A newly watched file starts at DateTime.MinValue, which
                    // bBackupManuallyWatchedFile treats as ready, so the first backup is not
                    // delayed; an existing entry keeps its timestamp.
                    if (!DicManuallyWatchedFiles.ContainsKey(oFileInfo.FullName.ToLower()))
                        DicManuallyWatchedFiles.Add(oFileInfo.FullName.ToLower(), DateTime.MinValue);
                }
                catch (Exception){}
            }

            VersioningInfo versioning_info;
            if (m_dicCachedDBRecords.TryGetValue(ullHash, out versioning_info))
            {
                // we now check the modification date, and we write off a directory size check
                // to solve the race condition problem between the directory file event and
                // child file event 
                bool isDir = (oFileInfo.Attributes & FileAttributes.Directory)
                              == FileAttributes.Directory;
                // fix: 2015/3/3 for testing timestamp only when item is backuped
                if (oFileInfo.LastWriteTime.ToUniversalTime() != versioning_info.m_ModDate || (!isDir && oFileInfo.Length != versioning_info.m_llSize))
                {
                    // Reached when the UTC write time differs from the cached date or, for a file,
                    // when the size differs. DateTime equality compares ticks only, so a date
                    // cached by AddItem matches only if the caller passed UTC. The counter and the
                    // modified overlay are updated even when the watch check below then returns
                    // false.
                    nModifedFilesCount++;
                    if (CoreStaticMembers.oIconOverlayhandler != null)
                    {
                        CoreStaticMembers.oIconOverlayhandler.bSetIconStatus(oFileInfo.FullName, IconOverLyStatus.OLS_BACKEDUP_MODIFIED);
                    }

                    // 19-10-2014 >> Knock and lock feature >> next file candidate

                    if (!bBackupManuallyWatchedFile(oFileInfo))
                    {
                        // A watched file that is still inside its interval is reported as not
                        // needing backup even though it changed; a call after the interval has
                        // passed returns true.
                        CoreStaticMembers.ologger.LogToFile(String.Format("File: {0} is under manual watch and is not ready for backup.. skip adding to backup list",oFileInfo.FullName));
                        return false;
                    }
                    return true;
                }
                else
                {
                    // 17-02-2014 >>
                    if (!Settings.GetInstance().IsIntelli() && CoreStaticMembers.oIconOverlayhandler != null)
                    {
                        try
                        {
                            // Unchanged item: when IsIntelli() is false, the overlay is refreshed
                            // from the stored flags with errors swallowed, and false is returned.
                            FileFlags OFileFlags = new FileFlags(versioning_info.m_flags);

                            // add the item to the koverlay manager
                            if (OFileFlags.IsColdStorage)
                            {
                                CoreStaticMembers.oIconOverlayhandler.bSetIconStatus(sFullItemPath, IconOverLyStatus.OLS_COLD_STORAGE);
                            }
                            else
                            {
                                CoreStaticMembers.oIconOverlayhandler.bSetIconStatus(sFullItemPath, IconOverLyStatus.OLS_BACKEDUP);
                            }
                            if (CoreStaticMembers.oShellNotifyHandler != null)
                            {
                                CoreStaticMembers.oShellNotifyHandler.vAddItem(ZlpPathHelper.GetParentPath(sFullItemPath).ToString(), false);
                            }
                        }
                        catch
                        {

                        }
                    }
                    // 17-02-2014 <<
                    return false;
                }
            }
            else
            {
                // No cached record: the item counts as created. When IsIntelli() is false it is
                // marked not backed up, but only when both the overlay handler and the shell
                // handler exist.
                nCreatedFilesCount++;
                // 17-02-2014 >>
                if (!Settings.GetInstance().IsIntelli() && CoreStaticMembers.oIconOverlayhandler != null && CoreStaticMembers.oShellNotifyHandler != null)
                {
                    CoreStaticMembers.oIconOverlayhandler.bSetIconStatus(oFileInfo.FullName, IconOverLyStatus.OLS_NOTBACKEDUP);
                    CoreStaticMembers.oShellNotifyHandler.vAddItem(ZlpPathHelper.GetParentPath(oFileInfo.FullName).ToString(), false);
                }
                // 17-02-2014 <<

                // 19-10-2014 >> Knock and lock feature >> next file candidate
                if (!bBackupManuallyWatchedFile(oFileInfo))
                {
                    // The same watch rule applies as for a modified item.
                    CoreStaticMembers.ologger.LogToFile(String.Format("File: {0} is under manual watch and is not ready for backup.. skip adding to backup list", oFileInfo.FullName));
                    return false;
                }

                return true;
            }
        }

        // PreBackup Scan API
        public override bool IsBackupNeeded(ref ZlpFileInfo fi)
        {
            // Lighter check used before a backup scan: the same cache comparison and counters as
            // the path overload, but with no overlays and no manual-watch rule. fi is passed by
            // ref but never reassigned.
            ulong ullHash = Platform.ComputeHashEx(fi.FullName);

            VersioningInfo versioning_info;
            if (m_dicCachedDBRecords.TryGetValue(ullHash, out versioning_info))
            {
                // we now check the modification date, and we write off a directory size check
                // to solve the race condition problem between the directory file event and
                // child file event                        
                bool isDir = (fi.Attributes & FileAttributes.Directory)
                              == FileAttributes.Directory;
                // fix: 2015/3/3 for testing timestamp only when item is backuped
                if (fi.LastWriteTime.ToUniversalTime() != versioning_info.m_ModDate || (!isDir && fi.Length != versioning_info.m_llSize))
                {
                    nModifedFilesCount++;
                    return true;
                }
                else
                {
                    //  the file is already backedup
                    return false;
                }
            }
            else
            {
                // Every uncached item, file or folder, is counted as created and needs backup.
                nCreatedFilesCount++;
                // we didn't find the record .. so we backup
                // only return true when we need to create the folder
                return true;
            }
        }

        /// <summary>
        /// Starts a background job that writes the whole cache into sFileName and returns at once.
        /// It returns true even when starting the job threw; callers learn of completion through
        /// WaitTillProcessingFinish or IsProcessingComplete.
        /// </summary>
        public override bool SerializeInto(string sFileName)
        {
            try
            {
                // the events are set by the previous job or stop: a new job starts unfinished and
                // unstopped
                m_evtProcessingCompleted.Reset();
                m_evtStopRequested.Reset();
                // A fresh BackgroundWorker is created for each job; its DoWork handler runs on a
                // thread-pool thread.
                BackgroundSerializeDeserialize = new System.ComponentModel.BackgroundWorker();
                BackgroundSerializeDeserialize.DoWork += OnVersioningProcessor_DoWork;
                BackgroundSerializeDeserialize.RunWorkerCompleted += OnVersioningProcessor_Completed;

                WorkerData wData;
                wData.m_DBFileName = sFileName;
                wData.m_type = ProcessingType.PROCESS_SERIALIZE;

                // WorkerData is a struct, so it is boxed here and SerializeDeserialize unboxes a
                // copy.
                BackgroundSerializeDeserialize.RunWorkerAsync(wData);
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- SerializeInto Exception ::: " + ex.Message, GenieLog.LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
            }
            return true;
        }

        /// <summary>
        /// Starts a background job that fills the cache and the snapshot collection from the table;
        /// it returns true at once even if starting threw.
        /// </summary>
        public override bool DeserializeFrom(string sFileName)
        {
            try
            {
                // the events are set by the previous job or stop: a new job starts unfinished and
                // unstopped
                m_evtProcessingCompleted.Reset();
                m_evtStopRequested.Reset();
                BackgroundSerializeDeserialize = new System.ComponentModel.BackgroundWorker();
                BackgroundSerializeDeserialize.DoWork -= OnVersioningProcessor_DoWork;
                BackgroundSerializeDeserialize.DoWork += OnVersioningProcessor_DoWork;
                BackgroundSerializeDeserialize.RunWorkerCompleted += OnVersioningProcessor_Completed;

                WorkerData wData;
                wData.m_DBFileName = sFileName;
                wData.m_type = ProcessingType.PROCESS_DESERIALIZE;

                // The load branch reads m_dbConn; sFileName travels in WorkerData, but only the
                // serialize branch opens it.
                BackgroundSerializeDeserialize.RunWorkerAsync(wData);
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- DeserializeFrom Exception ::: " + ex.Message, GenieLog.LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
            }
            return true;
        }

        // Compression engine version check, introduced for Build 2970, prev builds might encounter schema mis-match due to lack of column
        private bool IsColumnExists(string columnName, string tableName)
        {
            // Tests for a column by selecting it and reading one row. SQLite rejects a missing
            // column or table when the command runs, and any such exception yields false. An empty
            // table still yields true.
            bool bret = false;
            try
            {
                lock (_dbConnLock)
                {
                    using (SQLiteCommand command = new SQLiteCommand(string.Format("select {0} from {1}", columnName, tableName), m_dbConn))
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        reader.Read();
                    }
                }
                bret = true;
            }
            catch (Exception)
            {
                return false;
            }
            return bret;
        }

        /// <summary>
        /// Adds columnName as TEXT with default '0', so existing rows read '0' for it. Returns
        /// false after logging if SQLite refuses, for example when the column already exists.
        /// </summary>
        private bool AddColumn(string columnName, string tableName)
        {
            bool retB = false;
            try
            {
                lock (_dbConnLock)
                {
                    DbCommand command = new SQLiteCommand(m_dbConn);
                    command.CommandText = string.Format("ALTER TABLE {0} ADD COLUMN {1} TEXT DEFAULT '0';", tableName, columnName);
                    command.ExecuteNonQuery();
                }

                retB = true;
            }
            catch (SQLiteException ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- AddColumn Exception ::: " + ex.Message, GenieLog.LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                return false;
            }

            return retB;
        }

        /// <summary>
        /// Schema check for an existing database: true when the backupdate column is present or
        /// could be added. Unlike CreateSnapshotsTable, it does not touch the compression engine
        /// version table.
        /// </summary>
        private bool CheckTable(string sTableName)
        {
            try
            {
                if (IsColumnExists("backupdate", sTableName))
                    return true;            
                // Alter table, add the new column
                return AddColumn("backupdate", sTableName);
            }
            catch (Exception)
            {
                
            }

            return false;
        }

        /// <summary>
        /// Creates the snapshot table if it is missing, then writes FlatPST as the compression
        /// engine version. The result is that second step's result, so a failure there makes the
        /// constructor report m_bIsOK as false.
        /// </summary>
        private bool CreateSnapshotsTable(string sTableName)
        {
            CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- CreateSnapshotsTable", LogActionStatus.Error, LogActionType.WriteLine);
            try
            {
                lock (_dbConnLock)
                {
                    DbCommand command = new SQLiteCommand(m_dbConn);
                    command.CommandText = string.Format(s_sCreateSnapshotTable, sTableName);
                    command.ExecuteNonQuery();
                }

                return this.CreateCompressionEngineVersionTable(VersioningManager.CompEngEnum.FlatPST, true);
            }
            catch (SQLiteException ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- CreateSnapshotsTable Exception ::: " + ex.Message, LogActionStatus.Error, LogActionType.WriteLine);
                return false;
            }
        }

        // this is thread method thats serializeDeserialize the contents of the list collection
        private void OnVersioningProcessor_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // A CultureInfo with an empty name is the invariant culture, so number and date
            // conversions on this worker thread do not depend on the user's regional settings.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(String.Empty);
            // the the deserialize or the serialize based on the thread data
            e.Result = SerializeDeserialize(e);

            // DoWork sets the event as soon as the work returns. Each new job resets it first, so
            // the Completed handler, which can run after the next job has started, leaves it alone.
            m_evtProcessingCompleted.Set();            
        }

        /// <summary>
        /// Returns every row whose flags have the 64 bit set, keyed by hash; ItemPath is not copied
        /// into the result. Rows that fail to parse are skipped, and the return value is always 0.
        /// </summary>
        public int GetBlockLevelFiles(out Dictionary<ulong, VersioningInfoEx> result)
        {
            result = new Dictionary<ulong, VersioningInfoEx>();
            var cmdText = String.Format("SELECT * FROM {0} where ((flags & 64) = 64);", s_sSnapshotTableName);
            lock (_dbConnLock)
            {
                SQLiteDataReader reader = new SQLiteCommand(cmdText,
                    m_dbConn).ExecuteReader();
                while (reader.Read())
                {
                    try
                    {
                        var vi = new VersioningInfoEx();
                        ulong k = Convert.ToUInt64(reader.GetString(0));
                        vi.m_ModDate = DateTime.FromFileTimeUtc(Convert.ToInt64(reader.GetString(1)));
                        vi.m_llSize = reader.GetInt64(2);
                        vi.m_flags = (ulong)reader.GetInt64(4);
                        result[k] = vi;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Worker body for both job types. The serialize branch copies the cache into a file inside
        /// one transaction. The load branch reads all table rows into the cache and the snapshot
        /// collection. Both poll m_evtStopRequested after each row. Any exception is logged, and
        /// the method always returns 1.
        /// </summary>
        private int SerializeDeserialize(System.ComponentModel.DoWorkEventArgs e)
        {
            WorkerData wrkData = (WorkerData)e.Argument;
            SQLiteConnection s_connection = null;
            SQLiteDataReader dbReader = null;
            bool abortOperation = false;

            SQLiteConnectionStringBuilder s_connectionStringBuilder = new SQLiteConnectionStringBuilder();
            s_connectionStringBuilder.Add("Data Source", wrkData.m_DBFileName);
            
            try
            {
                switch (wrkData.m_type)
                {
                    case ProcessingType.PROCESS_SERIALIZE:
                        {
                            // The lock is held for the whole copy, so other users of m_dbConn,
                            // including AddItem, wait until the file is written.
                            lock (_dbConnLock)
                            {
                                // the snapshot is written into the given file, its table created if missing
                                s_connection = new SQLiteConnection(s_connectionStringBuilder.ConnectionString);
                                s_connection.Open();
                                // An existing table in the target is reused. The plain INSERT
                                // below throws on any hash already present there, and the
                                // undisposed transaction is then rolled back while the error is
                                // logged.
                                new SQLiteCommand(String.Format(s_sCreateSnapshotTable, s_sSnapshotTableName), s_connection).ExecuteNonQuery();
                                // One transaction covers all rows: without it each INSERT would be
                                // committed on its own, and with it a stop request can discard the
                                // whole copy.
                                using (SQLiteTransaction transaction = s_connection.BeginTransaction())
                                {

                                    using (SQLiteCommand cmd = new SQLiteCommand(s_connection))
                                    {
                                        // The parameters are created once and only their values
                                        // change per row, so one command serves every entry.
                                        SQLiteParameter param_hash = new SQLiteParameter("@hash");
                                        SQLiteParameter param_moddate = new SQLiteParameter("@moddate");
                                        SQLiteParameter param_size = new SQLiteParameter("@size");
                                        SQLiteParameter param_namepath = new SQLiteParameter("@ItemPath");
                                        SQLiteParameter param_flags = new SQLiteParameter("@flags");
                                        SQLiteParameter param_backupdate = new SQLiteParameter("@backupdate");

                                        cmd.CommandText = String.Format("INSERT INTO {0} VALUES(@hash,@moddate,@size,@ItemPath,@flags,@backupdate)", s_sSnapshotTableName);
                                        cmd.Parameters.Add(param_hash);
                                        cmd.Parameters.Add(param_moddate);
                                        cmd.Parameters.Add(param_size);
                                        cmd.Parameters.Add(param_namepath);
                                        cmd.Parameters.Add(param_flags);
                                        cmd.Parameters.Add(param_backupdate);

                                        // Each entry costs one lookup of its path through
                                        // GetBackupItemByKey, which reenters _dbConnLock on this
                                        // thread.
                                        foreach (ulong key in m_dicCachedDBRecords.Keys)
                                        {
                                            VersioningInfo currItem = m_dicCachedDBRecords[key];
                                            // the cache holds no path: it is read from the current table
                                            VersioningInfoEx backedUpItem;
                                            GetBackupItemByKey(key, out backedUpItem);

                                            param_hash.Value = key.ToString();
                                            param_moddate.Value = currItem.m_ModDate.ToFileTimeUtc();
                                            param_size.Value = currItem.m_llSize;
                                            // When the main table has no row for the key, the path
                                            // is whatever GetBackupItemByKey left in the new
                                            // VersioningInfoEx.
                                            param_namepath.Value = backedUpItem.m_sItemFullPath;
                                            param_flags.Value = currItem.m_flags;
                                            // backupdate is the time of this copy, not the item's
                                            // original backup time.
                                            param_backupdate.Value = DateTime.Now.ToFileTimeUtc();

                                            cmd.ExecuteNonQuery();
                                            // Checked after each insert: a stop request ends the
                                            // loop, and the rollback below leaves the file with no
                                            // rows from this job.
                                            if (m_evtStopRequested.WaitOne(0))
                                            {
                                                abortOperation = true;
                                                break;
                                            }
                                        }//for
                                    }//using

                                    if (abortOperation)
                                        transaction.Rollback();
                                    else
                                        transaction.Commit();
                                }//using
                            } // lock
                        }                        
                        break;

                    case ProcessingType.PROCESS_DESERIALIZE:
                        {
                            // Reads only the four columns the cache holds; paths stay in the table
                            // and are fetched by key when needed.
                            string cmdText = String.Format("SELECT hash, moddate, size, flags FROM {0}", s_sSnapshotTableName);


                            lock (_dbConnLock)
                            {
                                // Reads m_dbConn, not the worker's file name, and holds
                                // _dbConnLock until the last row.
                                dbReader = new SQLiteCommand(cmdText,
                                                  m_dbConn).ExecuteReader();

                                VersioningInfo currItem = null;
                                DateTime lastUpdateTime = DateTime.MinValue;
                                while (dbReader.Read())
                                {
                                    try
                                    {
                                        currItem = new VersioningInfo();
                                        // hash and moddate come back as text and are converted to
                                        // numbers here; a row that fails to convert is logged and
                                        // skipped while loading continues.
                                        ulong ull_key = Convert.ToUInt64(dbReader.GetString(dbReader.GetOrdinal("hash")));
                                        currItem.m_ModDate = DateTime.FromFileTimeUtc(Convert.ToInt64(dbReader.GetString(dbReader.GetOrdinal("moddate"))));
                                        currItem.m_llSize = dbReader.GetInt64(dbReader.GetOrdinal("size"));
                                        currItem.m_flags = (ulong)dbReader.GetInt64(dbReader.GetOrdinal("flags"));
                                        // Every loaded key joins the snapshot collection, which
                                        // HandleDeletedItems and GetDeletedItems walk later.
                                        lock (m_dicBackedUpSnapshotPrev)
                                        {
                                            m_dicBackedUpSnapshotPrev.Add(ull_key);
                                        }
                                        // The indexer overwrites an existing cache entry instead
                                        // of throwing on a repeated key.
                                        lock (m_dicCachedDBRecords)
                                        { m_dicCachedDBRecords[ull_key] = currItem; }

                                        // Progress is reported on the first row and then at most
                                        // about once per second. For example, a 5,000-row load
                                        // taking 2.5 seconds raises about three notifications.
                                        if (lastUpdateTime == DateTime.MinValue ||
                                            (DateTime.Now - lastUpdateTime).TotalSeconds > 1)
                                        {
                                            if (this.LoadCounterEvent != null)
                                            {
                                                // BeginInvoke runs the handler asynchronously, so
                                                // the load loop does not wait for it. The count
                                                // passed is the cache size at that moment, which
                                                // includes entries present before the load.
                                                this.LoadCounterEvent.BeginInvoke(
                                                    m_dicCachedDBRecords.Count, null, null);
                                            }
                                            lastUpdateTime = DateTime.Now;
                                        }

                                        // A stop request ends the load early and leaves the rows
                                        // read so far in the cache.
                                        if (m_evtStopRequested.WaitOne(0))
                                        {
                                            abortOperation = true;
                                            break;
                                        }
                                        currItem = null;
                                    }
                                    catch (Exception ex)
                                    {
                                        CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- SerializeDeserialize Exception (continue loading other DB records ) ::: " + ex.Message, LogActionStatus.Error, LogActionType.WriteLine);
                                    }
                                }
                            } // lock
                            break;
                        }
                }//switch
            }//try
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- SerializeDeserialize Exception ::: " + ex.Message + "StackTrace ::: " + ex.StackTrace , LogActionStatus.Error, LogActionType.WriteLine);
            }//catch
            finally
            {
                // The reader and the serialize connection are released even after an exception;
                // m_dbConn stays open.
                if (dbReader != null)
                {
                    dbReader.Close();
                    dbReader.Dispose();
                }
                if (s_connection != null)
                    s_connection.Close();
            }

            return 1;
        }

        // the worker thread now has finished, we now ccan say he has completed processing the list
        private void OnVersioningProcessor_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Asks the running job to stop and blocks until it signals completion. The completion
        /// event is reset only when a job starts, so after a finished job the wait returns at once.
        /// </summary>
        public override bool StopProcessing()
        {
            m_evtStopRequested.Set();
            m_evtProcessingCompleted.WaitOne();
            return true;
        }

        /// <summary>
        /// Blocks until the current job's DoWork has returned.
        /// </summary>
        public override void WaitTillProcessingFinish()
        {
            m_evtProcessingCompleted.WaitOne();
        }

        /// <summary>
        /// Non-blocking poll: the zero timeout only reports whether the completion event is set.
        /// </summary>
        public override bool IsProcessingComplete()
        {
            return m_evtProcessingCompleted.WaitOne(0);
        }

        /// <summary>
        /// Builds DeletedFile records from the table for every key still in the snapshot
        /// collection, without checking the disk or changing anything. Entries with an empty path
        /// or a DateTime.MinValue date are skipped, and a key whose lookup throws is skipped too.
        /// </summary>
        public override List<DeletedFile> GetDeletedItems()
        {
            List<DeletedFile> lsDel = new List<DeletedFile>();
            VersioningInfoEx oBackupItem;

            foreach (ulong currHash in m_dicBackedUpSnapshotPrev)
            {
                try
                {
                    // get back up info
                    GetBackupItemByKey(currHash, out oBackupItem);

                    if (!String.IsNullOrEmpty(oBackupItem.m_sItemFullPath) && oBackupItem.m_ModDate != DateTime.MinValue)
                    {
                        // Both size arguments receive the stored size, and the hash argument is
                        // the table key as a decimal string.
                        DeletedFile del_file = new DeletedFile(oBackupItem.m_sItemFullPath, currHash.ToString(),
                                         oBackupItem.m_llSize, oBackupItem.m_llSize, String.Empty, 0,
                                         oBackupItem.m_ModDate.ToFileTimeUtc(), oBackupItem.m_flags);                                              
                        lsDel.Add(del_file);
                    }
                    
                }
                catch (Exception){}//just continue
            }
            return lsDel;
        }

        /// <summary>
        /// Reads the row whose hash equals key into vi. Returns -1 when a value cannot be read and
        /// 0 otherwise, also when no row matches. In that case vi keeps the values of a new
        /// VersioningInfoEx, and callers tell the cases apart by checking the path or the date.
        /// </summary>
        public override int GetBackupItemByKey(ulong key, out VersioningInfoEx vi)
        {
            vi = new VersioningInfoEx();

            var cmdText = String.Format("SELECT * FROM {0} where hash = \"{1}\";", s_sSnapshotTableName, key);
            lock (_dbConnLock)
                 {
                    using (SQLiteCommand command = new SQLiteCommand(cmdText, m_dbConn))
                    using (SQLiteDataReader reader = command.ExecuteReader())
                     while (reader.Read())
                     {
                         try
                         {                             
                             // Columns are read by name here, so this method does not depend on
                             // the column order.
                             vi.m_sItemFullPath = reader.GetString(reader.GetOrdinal("ItemPath"));
                             vi.m_ModDate = DateTime.FromFileTimeUtc(Convert.ToInt64(reader.GetString(reader.GetOrdinal("moddate"))));
                             vi.m_llSize = reader.GetInt64(reader.GetOrdinal("size"));
                             vi.m_flags = (ulong)reader.GetInt64(reader.GetOrdinal("flags"));
                         }
                         catch (Exception)
                         {
                             // Error
                             return -1;
                         }
                     }
                 }
            return 0;
        }

        /// <summary>
        /// Returns up to limit rows starting at row offset page, keyed by hash. SQLite's LIMIT a, b
        /// means offset a and count b, so page = 200 and limit = 100 yield rows 201 to 300. The
        /// first unreadable row stops the read with -1 and leaves the rows already added in result.
        /// </summary>
        public override int PagedGet(int page, int limit, out Dictionary<ulong, VersioningInfoEx> result)
        {
            result = new Dictionary<ulong, VersioningInfoEx>();
            var cmdText = String.Format("SELECT * FROM {0} limit {1},{2};", s_sSnapshotTableName, page, limit);
            lock (_dbConnLock)
            {
                SQLiteDataReader reader = new SQLiteCommand(cmdText, m_dbConn).ExecuteReader();
                while (reader.Read())
                {
                    try
                    {
                        // Ordinals follow the table's column order: 0 hash, 1 moddate, 2 size, 3
                        // ItemPath, 4 flags.
                        var vi = new VersioningInfoEx { m_sItemFullPath = reader.GetString(3) };

                        vi.m_ModDate = DateTime.FromFileTimeUtc(Convert.ToInt64(reader.GetString(1)));
                        vi.m_llSize = reader.GetInt64(2);
                        vi.m_flags = (ulong)reader.GetInt64(4);

                        result[Convert.ToUInt64(reader.GetString(0))] = vi;
                    }
                    catch (Exception)
                    {
                        // Error
                        return -1;
                    }
                }
            }
            return 0;
        }

        // 17-03-2014 >> the deletion processs is moved from here to the deltas preparation for attached drives only
        public override List<DeletedFile> HandleDeletedItems()
        {
            // Scans every key of the loaded snapshot for items whose path no longer exists on
            // disk, removes their rows, and returns them as DeletedFile records. Items on a drive
            // whose root is absent are kept, and rows are deleted only when AttachedDrives reports
            // isUSB as true. Returns null if the scan itself throws; a failure on one item is
            // logged and the scan moves on.
            new AttachedDrives();
            VolumesPopulator.Instance().LoadVolumes();           

            CoreStaticMembers.ologger.LogToFile("VersioningManager ----  HandleDeletedItems ... m_dicBackedUpSnapshotPrev.Count = " + m_dicBackedUpSnapshotPrev.Count, LogActionStatus.Error, GenieLog.LogActionType.Write);
            try
            {
                CoreStaticMembers.ologger.LogToFile("Init delete list");
                List<DeletedFile> listDeleted = new List<DeletedFile>();
                VersioningInfoEx currBackupItem;
                CoreStaticMembers.ologger.LogToFile("Iterate prev snapshot");
                foreach (ulong currHash in m_dicBackedUpSnapshotPrev)
                {                                        
                    try
                    {
                        // get back up info
                        GetBackupItemByKey(currHash, out currBackupItem);
                        
                        // check for deleted
                        if (!ZlpIOHelper.FileExists(currBackupItem.m_sItemFullPath))
                        {
                            CoreStaticMembers.ologger.LogToFile("Backed up path does not exist: " + currBackupItem.m_sItemFullPath);

                            // Root of the vanished path with a separator appended. If that root
                            // itself is not available, the item is left alone rather than reported
                            // as deleted.
                            string driveRoot = ZlpPathHelper.GetPathRoot(currBackupItem.m_sItemFullPath) + System.IO.Path.DirectorySeparatorChar;

                            if (!ZlpIOHelper.DirectoryExists(driveRoot))
                            {
                                continue;
                            }


                            bool isUSB;
                            bool isNetworkNotAvailable;
                            AttachedDrives oAttachedDrives = new AttachedDrives();
                            // Reports through isUSB whether deletions on this drive are applied;
                            // only that flag decides the branch below.
                            oAttachedDrives.bShouldDeletedOrScanFromUSB(driveRoot.ToLower(), DataXMLGenerator.GetVolumeID(driveRoot, false), out isUSB, out isNetworkNotAvailable);

                            if (!isUSB)
                            {
                                CoreStaticMembers.ologger.LogToFile("Should NOT Delete the following Path form USB ", LogActionStatus.Error, GenieLog.LogActionType.Write);
                            }
                            else
                            {
                                // res counts the rows deleted, so an item whose row is already
                                // gone is not reported.
                                int res;                               

                                lock (_dbConnLock)
                                {
                                    SQLiteCommand command = new SQLiteCommand(String.Format("DELETE FROM {0} WHERE hash = @hash", s_sSnapshotTableName), m_dbConn);
                                    command.Parameters.AddWithValue("@hash", currHash.ToString());
                                    res = command.ExecuteNonQuery();
                                }

                                // add the path after verifying that it is actually deleted
                                if (res > 0)
                                {
                                    // The hash sent with the deleted file is computed from the
                                    // path after FixNetworkPath. It can therefore differ from
                                    // the table key currHash.
                                    listDeleted.Add(new DeletedFile(currBackupItem.m_sItemFullPath, Platform.ComputeHashEx(FixNetworkPath(currBackupItem.m_sItemFullPath)).ToString(), currBackupItem.m_llSize, currBackupItem.m_llSize, String.Empty, 0, currBackupItem.m_ModDate.ToFileTimeUtc(), currBackupItem.m_flags));                                                                        
                                }
                            }
                        }
                    }//try
                    catch (Exception ex){ CoreStaticMembers.ologger.LogException("Exception processing deleted item: " + currHash , ex); }
                }

                // remove all the deleted items from the list to prevent multiple deleted flag; both
                // are keyed by the hash of the path itself, not by the reported hash
                foreach (DeletedFile currDelItem in listDeleted)
                {
                    // This runs after the scan because the standard collections throw when changed
                    // during foreach.
                    ulong ullKey = Platform.ComputeHashEx(currDelItem.sFilePath);
                    lock (m_dicBackedUpSnapshotPrev) { m_dicBackedUpSnapshotPrev.Remove(ullKey); }
                    lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Remove(ullKey); }
                }

                return listDeleted;
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- HandleDeletedItems Exception ::: " + ex.Message + "StackTrace ::: " + ex.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                return null;
            }
        }

        // 27-01-2014 >>
        public override void HandleRenamedItems(List<RenamedPath> lsRenamedFiles)
        {            
            // Applies each rename in order. A rename counts as a folder rename when the new path
            // is an existing directory. An exception stops the remaining renames and is logged.
            try
            {
                foreach (RenamedPath curr_ren_item in lsRenamedFiles)
                {

                    HandleRenamedItems(curr_ren_item.sOldFilePath, curr_ren_item.sNewFilePath, ZlpIOHelper.DirectoryExists(curr_ren_item.sNewFilePath));
                }
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- HandleReanamedItems Exception ::: " + ex.Message + "StackTrace ::: " + ex.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                                
            }
        }

        /// <summary>
        /// Moves cache entries and rows from sOldPath to sNewPath. For a folder rename, every
        /// backed-up descendant first gets a new path and hash. Then, for files and folders alike,
        /// the entry for sOldPath itself is rekeyed if it is cached.
        /// </summary>
        public override void HandleRenamedItems(string sOldPath, string sNewPath, bool bFolderRename)
        {
            if (bFolderRename)
            {
                List<ulong> lsHashForRemove = new List<ulong>();

                Dictionary<ulong, VersioningInfo> new_dict = new Dictionary<ulong, VersioningInfo>(10000);
                Dictionary<ulong, VersioningInfoEx> outDictBackedupDirChildren;
                lock (m_dicCachedDBRecords)
                {                    
                    CoreStaticMembers.ologger.LogToFile("Query localDB for files with path prefix: " + sOldPath);
                    // The query matches sOldPath followed by anything, so siblings sharing the
                    // prefix are returned as well and filtered out below.
                    GetBackedUpDirectoryChildren(sOldPath, out outDictBackedupDirChildren);
                    CoreStaticMembers.ologger.LogToFile("Found " + outDictBackedupDirChildren.Count + " Files");
                }

                foreach (var k_val in outDictBackedupDirChildren)
                {                        
                    CoreStaticMembers.ologger.LogToFile("Begin rename process for entry: " + k_val.Key);
                    VersioningInfoEx old_val = k_val.Value;
                    string new_path = string.Empty;

                    CoreStaticMembers.ologger.LogToFile(String.Format("Comapring: {0} to {1}", ZlpPathHelper.GetParentPath(old_val.m_sItemFullPath).ToString().TrimLongPathSymbol(), sOldPath));
                    // Only entries whose parent path, with a backslash added, starts with sOldPath
                    // and a backslash are renamed, so a sibling such as "C:\AB" is left alone. The
                    // compare ignores case.
                    if (String.Compare(ZlpPathHelper.GetParentPath(old_val.m_sItemFullPath).ToString().TrimLongPathSymbol().AddBS(), 0, sOldPath.AddBS(), 0, sOldPath.AddBS().Length, true) == 0)
                    {
                        // Example: renaming C:\A to C:\B turns C:\A\sub\f.txt into the tail
                        // sub\f.txt and the new path C:\B\sub\f.txt. The folder's own row has the
                        // parent C:\ and is handled by the step after this loop.
                        string backed_up_parent_path_trail = old_val.m_sItemFullPath.Remove(0, sOldPath.Length).TrimStart('\\');

                        new_path = ZlpPathHelper.Combine(sNewPath, backed_up_parent_path_trail);

                        ulong ullHashOld = k_val.Key;
                        ulong ullHashNew = Platform.ComputeHashEx(new_path);
                        
                        // Rewrites hash and path together in the table; a new hash that already
                        // exists violates the primary key and throws out of this method.
                        vUpdateRenameFileOnDB(ullHashOld.ToString(), ullHashNew.ToString(), new_path);                                  
                        // The old key leaves the snapshot collection and the new key is not added,
                        // so moved entries no longer take part in the deletion scan.
                        lock (m_dicBackedUpSnapshotPrev) { m_dicBackedUpSnapshotPrev.Remove(ullHashOld); }

                        lsHashForRemove.Add(ullHashOld);
                        VersioningInfo new_val = new VersioningInfo();
                        new_val.m_ModDate = old_val.m_ModDate;
                        new_val.m_llSize = old_val.m_llSize;
                        new_val.m_flags = old_val.m_flags;
                        new_dict.Add(ullHashNew, new_val);
                        CoreStaticMembers.ologger.LogToFile(String.Format("renamed entry: {0} --> {1}", k_val.Key, new_path));
                    }
                    
                }
                
                // Cache changes are applied after the loop. Old keys are removed first so that a
                // new key equal to an old one does not collide; then new keys are added, and Add
                // throws on a key that is already cached.
                foreach (ulong ulkey in lsHashForRemove)
                {
                    lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Remove(ulkey); }
                }

                foreach (ulong ulkey in new_dict.Keys)
                {
                    lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Add(ulkey, new_dict[ulkey]); }
                }
            }

            // Runs for both file and folder renames and handles the renamed item's own entry.
            ulong old_key = Platform.ComputeHashEx(sOldPath);
            ulong new_key = Platform.ComputeHashEx(sNewPath);

            VersioningInfo old_val1;
            if (m_dicCachedDBRecords.TryGetValue(old_key, out old_val1))
            {
                // backed up file or folder rename
                vUpdateRenameFileOnDB(old_key.ToString(), new_key.ToString(), sNewPath);

                lock (m_dicBackedUpSnapshotPrev)
                {
                    m_dicBackedUpSnapshotPrev.Remove(old_key);
                }               
                                
                // The cached value moves to the new key unchanged; Add throws if the hash of
                // sNewPath is already cached.
                lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Remove(old_key); }
                lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Add(new_key, old_val1); }
            }
            else
            {
                // An uncached old path only logs; the table is not checked.
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- HandleReanamedItems : Old File Path does not exists on Serialized Dictionary" + sOldPath, LogActionStatus.Error, LogActionType.WriteLine);
            }
        }

        /// <summary>
        /// Returns every row whose ItemPath starts with path, using SQLite LIKE, which ignores
        /// ASCII case. No separator is appended, so C:\A also matches C:\AB\x. Unreadable rows are
        /// skipped, and the result is always 0.
        /// </summary>
        public override int GetBackedUpDirectoryChildren(string path, out Dictionary<ulong, VersioningInfoEx> result)
        {
            result = new Dictionary<ulong, VersioningInfoEx>();
            var cmdText = String.Format("SELECT * FROM {0} where ItemPath like @path;", s_sSnapshotTableName);
            
            lock (_dbConnLock)
            {
                SQLiteCommand command = new SQLiteCommand(cmdText, m_dbConn);
                command.Parameters.AddWithValue("@path", path + "%");
                SQLiteDataReader reader = command.ExecuteReader();

                while (reader.Read())
                {
                    try
                    {
                        var vi = new VersioningInfoEx();
                        ulong k = Convert.ToUInt64(reader.GetString(0));
                        vi.m_sItemFullPath = reader.GetString(3);
                        vi.m_ModDate = DateTime.FromFileTimeUtc(Convert.ToInt64(reader.GetString(1)));
                        vi.m_llSize = reader.GetInt64(2);
                        vi.m_flags = (ulong)reader.GetInt64(4);
                        result[k] = vi;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Changes a row's key and path in one UPDATE; date, size, flags and backupdate stay. If no
        /// row has the old hash, nothing changes.
        /// </summary>
        private void vUpdateRenameFileOnDB(string sOldPathHash, string sNewPathHash, string sNewNamepath)
        {
            lock (_dbConnLock)
            {
                SQLiteCommand command = new SQLiteCommand(String.Format("UPDATE {0} SET ItemPath = @ItemPath , hash = @Newhash  where hash = @hash", s_sSnapshotTableName), m_dbConn);
                command.Parameters.AddWithValue("@hash", sOldPathHash);
                command.Parameters.AddWithValue("@ItemPath", sNewNamepath);
                command.Parameters.AddWithValue("@Newhash", sNewPathHash);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes rows by hash inside one BEGIN/END transaction and drops the same keys from the
        /// cache and the snapshot collection as each row goes. END is SQLite's synonym for COMMIT,
        /// so after an error the handler still commits the deletions already made.
        /// </summary>
        public override void RemoveMultiItemsHashIds(List<ulong> ids)
        {
            bool inTransaction = false;

            try
            {
                SQLiteCommand command;
                lock (_dbConnLock)
                {
                    command = new SQLiteCommand("BEGIN", m_dbConn);
                    command.ExecuteNonQuery();
                    command.Dispose();
                    inTransaction = true;
                }
                lock (_dbConnLock)
                {
                    command = new SQLiteCommand(String.Format("DELETE FROM {0} WHERE hash = @hash", s_sSnapshotTableName), m_dbConn);

                    // One command with one parameter is reused for every id; only the value
                    // changes.
                    SQLiteParameter hashId = command.CreateParameter();
                    hashId.ParameterName = "@hash";
                    command.Parameters.Add(hashId);

                    foreach (ulong ullHash in ids)
                    {
                        hashId.Value = ullHash.ToString();

                        command.ExecuteNonQuery();

                        // Cache and snapshot entries are removed whether or not the table had a
                        // row for the id.
                        lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Remove(ullHash); }
                        lock (m_dicBackedUpSnapshotPrev) { m_dicBackedUpSnapshotPrev.Remove(ullHash); }
                    }
                }
                command.Dispose();

                lock (_dbConnLock)
                {
                    command = new SQLiteCommand("END", m_dbConn);
                    command.ExecuteNonQuery();
                    command.Dispose();
                }

            }//try
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- HandleDeletedItems Exception ::: " + ex.Message + "StackTrace ::: " + ex.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                if (inTransaction)
                {
                    try
                    {
                        lock (_dbConnLock)
                        {
                            SQLiteCommand command = new SQLiteCommand("END", m_dbConn);
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }
                    }
                    catch (Exception ex1)
                    {
                        CoreStaticMembers.ologger.LogToFile("Failed to end transaction: " + ex1.Message + "StackTrace ::: " + ex1.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                    }
                }
            }//catch

        }

        /// <summary>
        /// Deletes the rows of the given files within one transaction, except rows whose flags have
        /// the 67108864 bit set. Returns true only when the closing END ran.
        /// </summary>
        public override bool DeleteNonOCRFiles(List<string> files)
        {
            bool inTransaction = false;
            bool status = false;
            try
            {
                SQLiteCommand command;
                lock (_dbConnLock)
                {
                    command = new SQLiteCommand("BEGIN", m_dbConn);
                    command.ExecuteNonQuery();
                    command.Dispose();
                    inTransaction = true;
                }
                lock (_dbConnLock)
                {
                    command = new SQLiteCommand(String.Format("DELETE FROM {0} WHERE hash = @hash AND ((flags & 67108864) <> 67108864);", s_sSnapshotTableName), m_dbConn);

                    SQLiteParameter hashId = command.CreateParameter();
                    hashId.ParameterName = "@hash";
                    command.Parameters.Add(hashId);

                    foreach (string file in files)
                    {
                        ulong hash = Platform.ComputeHashEx(file);

                        hashId.Value = hash.ToString();

                        command.ExecuteNonQuery();

                        // Cache and snapshot entries are removed for every listed file, including
                        // files whose row the flag test kept.
                        lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Remove(hash); }
                        lock (m_dicBackedUpSnapshotPrev)
                        {
                            if (m_dicBackedUpSnapshotPrev.Contains(hash))
                            {
                                m_dicBackedUpSnapshotPrev.Remove(hash);
                            }
                        }
                    }

                    command.Dispose();
                }

                lock (_dbConnLock)
                {
                    command = new SQLiteCommand("END", m_dbConn);
                    command.ExecuteNonQuery();
                    command.Dispose();

                    status = true;
                }
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogException("Failed deleting non OCR files", ex);
                // After an error, END commits whatever deletions already ran, and status stays
                // false.
                if (inTransaction)
                {
                    try
                    {
                        lock (_dbConnLock)
                        {
                            SQLiteCommand command = new SQLiteCommand("END", m_dbConn);
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }
                    }
                    catch (Exception ex1)
                    {
                        CoreStaticMembers.ologger.LogToFile("Failed to end transaction: " + ex1.Message + "StackTrace ::: " + ex1.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                    }
                }
            }//catch

            return status;
        }

        /// <summary>
        /// For each directory, deletes rows of .jpg, .jpeg, .pdf, .tif and .tiff files at any depth
        /// below it whose flags lack the 67108864 bit. Each directory is a separate statement
        /// without a transaction, and the cache is not changed. An error stops at that directory
        /// and returns false, keeping earlier deletions.
        /// </summary>
        public override bool DeleteNonOCRDirectories(List<string> directories)
        {
            bool status = false;
            try
            {
                foreach (string directory in directories)
                { 
                    string directory_w_bs = directory.AddBS();
                    // Example: with the prefix C:\Scans\, the pattern C:\Scans\%.pdf also matches
                    // C:\Scans\2\x.pdf because % spans separators, and LIKE ignores ASCII case, so
                    // .PDF matches too.
                    string queryStr = String.Format("DELETE FROM {0} where (ItemPath like @dir || '%.jpg' OR ItemPath like @dir || '%.jpeg' OR ItemPath like @dir || '%.pdf' OR ItemPath like @dir || '%.tif' OR ItemPath like @dir || '%.tiff') AND ((flags & 67108864) <> 67108864);", s_sSnapshotTableName);
                
                    lock (_dbConnLock)
                    {
                        SQLiteCommand command = new SQLiteCommand(queryStr, m_dbConn);
                        command.Parameters.AddWithValue("@dir", directory_w_bs);
                        command.ExecuteNonQuery();
                        command.Dispose();
                    }
                }
                status = true;
            }
            catch (Exception ex) { CoreStaticMembers.ologger.LogException("Failed deleting non OCR files", ex);} 
            return status;
        }

        /// <summary>
        /// Uses the same transaction pattern as RemoveMultiItemsHashIds, but hashes each path with
        /// Platform.ComputeHashEx first; a path that hashes differently from its stored key removes
        /// nothing.
        /// </summary>
        public override void RemoveMultiItems(List<string> Paths)
        {
            bool inTransaction = false;

            try
            {
                SQLiteCommand command;
                lock (_dbConnLock)
                {
                    command = new SQLiteCommand("BEGIN", m_dbConn);
                    command.ExecuteNonQuery();
                    command.Dispose();
                    inTransaction = true;
                }
                lock (_dbConnLock)
                {
                    command = new SQLiteCommand(String.Format("DELETE FROM {0} WHERE hash = @hash", s_sSnapshotTableName), m_dbConn);

                    SQLiteParameter hashId = command.CreateParameter();
                    hashId.ParameterName = "@hash";
                    command.Parameters.Add(hashId);

                    foreach (string path in Paths)
                    {
                        ulong hash = Platform.ComputeHashEx(path);
                        hashId.Value = hash.ToString();
                        command.ExecuteNonQuery();
                        lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Remove(hash); }
                        lock (m_dicBackedUpSnapshotPrev)
                        {
                            if (m_dicBackedUpSnapshotPrev.Contains(hash))
                            {
                                m_dicBackedUpSnapshotPrev.Remove(hash);
                            }
                        }
                    }
                    command.Dispose();
                }

                lock (_dbConnLock)
                {
                    command = new SQLiteCommand("END", m_dbConn);
                    command.ExecuteNonQuery();
                    command.Dispose();
                }

            }//try
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- HandleDeletedItems Exception ::: " + ex.Message + "StackTrace ::: " + ex.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                if (inTransaction)
                {
                    try
                    {
                        lock (_dbConnLock)
                        {
                            SQLiteCommand command = new SQLiteCommand("END", m_dbConn);
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }
                    }
                    catch (Exception ex1)
                    {
                        CoreStaticMembers.ologger.LogToFile("Failed to end transaction: " + ex1.Message + "StackTrace ::: " + ex1.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                    }
                }
            }//catch
        }

        /// <summary>
        /// Handles one item. When its hash is cached and the file is gone, or bRemove is set, the
        /// row and both in-memory entries are removed and a DeletedFile built from the cached
        /// values is returned. It returns null when the item is not cached, still exists without
        /// bRemove, or the removal throws.
        /// </summary>
        public override DeletedFile HandleDeletedItems(string sPath, bool bRemove)
        {
            DeletedFile del_file = new DeletedFile();

            ulong ullHash = Platform.ComputeHashEx(sPath);
            VersioningInfo versioning_info;
            // improving performance intially all the items are loaded into the memory
            // but if for some reason the system has been restarted for a disk has been attached
            // the inmemory dictionary only has the items at the moment the system is restarted
            // to solve this isssue, any item that is not found in the memory we try to find it on disk
            // this will ensure that on a disk attachning and when the next backup takes place we have the most recent 
            // data these two changes will ensure:
            // 1) we dont have to query the DB for every item in the disk but only for the the deleted items
            // 2) we have the most uptodate records at the time of backup.

            if (m_dicCachedDBRecords.TryGetValue(ullHash, out versioning_info))
            {
                try
                {
                    // check for deleted
                    if (!ZlpIOHelper.FileExists(sPath) | bRemove)
                    {
                        // The non-short-circuit | in the test above checks the disk even when
                        // bRemove is true.
                        lock (_dbConnLock)
                        {
                            SQLiteCommand command = new SQLiteCommand(String.Format("DELETE FROM {0} WHERE hash = \"{1}\"", s_sSnapshotTableName, ullHash), m_dbConn);
                                              
                            command.ExecuteNonQuery();
                        }

                        // sPathHash is computed from the FixNetworkPath form of the path, so it
                        // can differ from the table key. sFilePath ends up holding sPath, because
                        // the later assignment overwrites the hash text.
                        del_file.sPathHash = Platform.ComputeHashEx(FixNetworkPath(sPath)).ToString();
                        del_file.sFilePath = ullHash.ToString();
                        del_file.lFileCost = 0;
                        del_file.lCompressedSize = versioning_info.m_llSize;
                        del_file.lUnCompressedSize = versioning_info.m_llSize;
                        del_file.lModificationDate = versioning_info.m_ModDate.ToFileTimeUtc();
                        del_file.sFilePath = sPath;
                        del_file.lFileFLags = versioning_info.m_flags;
                        
                        lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Remove(ullHash); }
                        lock (m_dicBackedUpSnapshotPrev)
                        {
                            if (m_dicBackedUpSnapshotPrev.Contains(ullHash))
                            {
                                m_dicBackedUpSnapshotPrev.Remove(ullHash);
                            }
                        }
                        return del_file;
                    }
                    return null;
                }//try
                catch (Exception ex)
                {
                    CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- HandleDeletedItems Exception ::: " + ex.Message + "StackTrace ::: " + ex.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                    return null;
                }
            }//if
            else
            {
                // it does not exist in the cache
                return null;
            }            
        }


        /// <summary>
        /// Lists, without deleting, every row whose ItemPath starts with path.AddBS() as
        /// DeletedFile records. sPathHash here is the table key, not the FixNetworkPath hash that
        /// the single-item handlers report, and a moddate that does not parse becomes 0. Returns
        /// null if the query throws.
        /// </summary>
        public override List<DeletedFile> HandleDeletedFolderItemsList(string path, bool remove)
        {
            List<DeletedFile> lstDeleted = new List<DeletedFile>();

            SQLiteDataReader sQLiteDataReader = null;
            SQLiteCommand command = null;

            try
            {
                lock (_dbConnLock)
                {
                    string cmdText = String.Format("SELECT * FROM  {0} WHERE ItemPath like @path", s_sSnapshotTableName);
                    command = new SQLiteCommand(cmdText,
                            m_dbConn);
                    command.Parameters.AddWithValue("@path", path.AddBS() + "%");
                    sQLiteDataReader = command.ExecuteReader();                    
                    DeletedFile df = null;
                    while (sQLiteDataReader.Read())
                    {
                        df = new DeletedFile();
                        long lMdate = 0;
                        df.sPathHash = sQLiteDataReader.GetString(sQLiteDataReader.GetOrdinal("hash"));
                        df.sFilePath = sQLiteDataReader.GetString(sQLiteDataReader.GetOrdinal("ItemPath"));
                        df.lFileCost = 0;
                        df.lCompressedSize = sQLiteDataReader.GetInt64(sQLiteDataReader.GetOrdinal("size"));
                        df.lUnCompressedSize = df.lCompressedSize;
                        Int64.TryParse(sQLiteDataReader.GetString(sQLiteDataReader.GetOrdinal("moddate")), out lMdate);
                        df.lModificationDate = lMdate;
                        df.lFileFLags = (ulong)sQLiteDataReader.GetInt64(sQLiteDataReader.GetOrdinal("flags"));

                        lstDeleted.Add(df);
                    }
                }

                return lstDeleted;
            }//try
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogException("Failed at HandleDeletedFolderItemsList ", ex);
                return null;
            }
            finally
            {
                if (sQLiteDataReader != null)
                    sQLiteDataReader.Close();
                if (command != null)
                    command.Dispose();
               
            }
        }

        /// <summary>
        /// Folder counterpart of HandleDeletedItems, with the same cache and existence test, but
        /// the DELETE removes every row whose ItemPath starts with sPath.AddBS(). Only the folder's
        /// own hash leaves the cache and the snapshot collection; cache entries of its descendants
        /// are not touched.
        /// </summary>
        public override DeletedFile HandleDeletedFolderItems(string sPath, bool bRemove)
        {
            DeletedFile del_file = new DeletedFile();

            ulong ullHash = Platform.ComputeHashEx(sPath);
            VersioningInfo versioning_info;
            // improving performance intially all the items are loaded into the memory
            // but if for some reason the system has been restarted for a disk has been attached
            // the inmemory dictionary only has the items at the moment the system is restarted
            // to solve this isssue, any item that is not found in the memory we try to find it on disk
            // this will ensure that on a disk attachning and when the next backup takes place we have the most recent 
            // data these two changes will ensure:
            // 1) we dont have to query the DB for every item in the disk but only for the the deleted items
            // 2) we have the most uptodate records at the time of backup.

            if (m_dicCachedDBRecords.TryGetValue(ullHash, out versioning_info))
            {
                try
                {
                    // check for deleted
                    if (!ZlpIOHelper.FileExists(sPath) | bRemove)
                    {
                        lock (_dbConnLock)
                        {
                            string cmdText = String.Format("DELETE FROM {0} WHERE ItemPath like @path", s_sSnapshotTableName);
                            SQLiteCommand command = new SQLiteCommand(cmdText,
                            m_dbConn);
                            command.Parameters.AddWithValue("@path", sPath.AddBS() + "%");
                            
                            command.ExecuteNonQuery();                            
                        }

                        del_file.sPathHash = Platform.ComputeHashEx(FixNetworkPath(sPath)).ToString();
                        del_file.sFilePath = ullHash.ToString();
                        del_file.lFileCost = 0;
                        del_file.lCompressedSize = versioning_info.m_llSize;
                        del_file.lUnCompressedSize = versioning_info.m_llSize;
                        del_file.lModificationDate = versioning_info.m_ModDate.ToFileTimeUtc();
                        del_file.sFilePath = sPath;
                        del_file.lFileFLags = versioning_info.m_flags;
                        lock (m_dicCachedDBRecords) { m_dicCachedDBRecords.Remove(ullHash); }
                        lock (m_dicBackedUpSnapshotPrev)
                        {
                            if (m_dicBackedUpSnapshotPrev.Contains(ullHash))
                            {
                                m_dicBackedUpSnapshotPrev.Remove(ullHash);
                            }
                        }
                        return del_file;
                    }
                    return null;
                }//try
                catch (Exception ex)
                {
                    CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- HandleDeletedFolderItems Exception ::: " + ex.Message + "StackTrace ::: " + ex.StackTrace, LogActionStatus.Error, GenieLog.LogActionType.WriteLine);
                    return null;
                }
            }//if
            else
            {
                // it does not exist in the cache
                return null;
            }
        }


        /// <summary>
        /// Rewrites a path into the form hashed for DeletedFile.sPathHash: each double backslash or
        /// double slash becomes NETWORK/, backslashes become slashes, and colons are removed.
        /// Example: \\server\share\a.txt gives NETWORK/server/share/a.txt, and C:\dir\a.txt gives
        /// C/dir/a.txt.
        /// </summary>
        private string FixNetworkPath(string path)
        {
            // fix 06-01-2014 | BT restore client, re-serializing deltas for network drives
            return path.Replace("\\\\", "NETWORK/").Replace("//", "NETWORK/").Replace(@"\", "/").Replace(":","");
        }

        /// <summary>
        /// Returns false only for a manually watched file whose interval since its last stamp has
        /// not passed. Unwatched files, and watched files stamped DateTime.MinValue, return true.
        /// </summary>
        public override bool bBackupManuallyWatchedFile(ZlpFileInfo oFileInfo)
        {            
            if (DicManuallyWatchedFiles.ContainsKey(oFileInfo.FullName.ToLower()))
            {
                bool isHours = false;
                BackupInterval b_interval;
                // The interval comes from the special rules for the extension. Otherwise,
                // block-level extensions and files use the configured BlockLevelInterval in
                // minutes, and everything else waits 24 hours.
                if (!DicSpecialRulesExetinsions.TryGetValue(oFileInfo.Extension, out b_interval))
                {
                    if (Settings.GetInstance().GetForcedBlockLevelExts().Contains(oFileInfo.Extension) || Settings.GetInstance()._Configurations.BlockLevelFiles.Contains(oFileInfo.FullName))
                    {
                        b_interval.enumIntervalDesc = IntervalDescription.Minutes;
                        b_interval.nInterval = Settings.GetInstance()._Configurations.BlockLevelInterval;
                    }
                    else
                    {
                        b_interval.enumIntervalDesc = IntervalDescription.Hours;
                        b_interval.nInterval = 24;
                    }
                }

                // Any unit other than Hours is measured in minutes.
                if (b_interval.enumIntervalDesc == IntervalDescription.Hours)
                    isHours = true;

                if(DicManuallyWatchedFiles[oFileInfo.FullName.ToLower()] == DateTime.MinValue)
                {
                    return true;
                }
                else if (((isHours == true) ? (DateTime.Now - DicManuallyWatchedFiles[oFileInfo.FullName.ToLower()]).TotalHours : (DateTime.Now - DicManuallyWatchedFiles[oFileInfo.FullName.ToLower()]).TotalMinutes) >= b_interval.nInterval)
                {
                    // Example: a file stamped 30 minutes ago with a 20-minute block-level interval
                    // gives 30 >= 20 and is ready, while with the 24-hour default an elapsed 23.5
                    // hours is still too early.
                    return true;
                }
               return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the Version of the last row read, or -1 when the table is empty, missing or
        /// unreadable.
        /// </summary>
        public override int GetNewCompressionEngineVersion()
        {
            int compEngVer = -1;

            try
            {
                lock (_dbConnLock)
                {
                    SQLiteDataReader reader = new SQLiteCommand(String.Format("Select Version from {0}", CompressionEngineTableName),
                    m_dbConn).ExecuteReader();

                    while (reader.Read())
                    {
                        compEngVer = reader.GetInt32(0);
                    }
                }
             }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogException("Failed checking compression engine version number.", ex);
            }

            return compEngVer;
        }

        /// <summary>
        /// Ensures the version table exists and replaces its contents with one row: compEngVer when
        /// updateWithLatestVersion is true, otherwise -1. Returns false after logging when either
        /// step throws.
        /// </summary>
        public override bool CreateCompressionEngineVersionTable(VersioningManager.CompEngEnum compEngVer, bool updateWithLatestVersion)
        {
            bool bret = false;

            try
            {
                CoreStaticMembers.ologger.LogToFile("Creating new comp table");

                int ret;
                lock (_dbConnLock)
                {
                    ret = new SQLiteCommand(String.Format("CREATE TABLE IF NOT EXISTS {0} (Version INTEGER PRIMARY KEY)", CompressionEngineTableName), m_dbConn).ExecuteNonQuery();
                }

                if (ret >= 0)
                {
                    lock (_dbConnLock)
                    {
                        SQLiteCommand command = new SQLiteCommand(String.Format("DELETE FROM {0}; Insert or replace into {0} values (@Version);", CompressionEngineTableName), m_dbConn);
                        command.Parameters.AddWithValue("@Version", updateWithLatestVersion ? (int)compEngVer : -1);
                        // Both statements run in one call; a count of zero or less is treated as a
                        // failed insert and thrown to the handler below.
                        ret = command.ExecuteNonQuery();
                    }
                    if (ret <= 0)
                        throw new Exception("Failed inserting compression engine version. SQLite error: " + ret);

                    bret = true;
                }
            }
            catch (Exception)
            {
                CoreStaticMembers.ologger.LogException("Failed inserting compression engine version number");
            }
            return bret;
        }

        /// <summary>
        /// Removes every .pst entry: its signature file is deleted, and its row, cache and snapshot
        /// entries go through RemoveMultiItemsHashIds. When EditionMode reads 1, it returns true
        /// without doing anything. An error deleting a signature file aborts the scan before any
        /// row is removed and returns false.
        /// </summary>
        public override bool DeleteCorruptPSTFiles()
        {
            try
            {
                // 10-05-2016 >> Disable the PST deletion for 7.8.2 release
                if (Convert.ToInt32((string)Settings.GetInstance().GetValue("AppConfig:EditionMode", Settings.SettingsType.SETTINGS_HKCU_TYPE)) == 1)
                {
                    return true;
                }
                // 10-05-2016 <<

                List<ulong> pst_ids = new List<ulong>();
                
                lock (_dbConnLock)
                {
                    // LIKE ignores ASCII case, so paths ending in .PST match too.
                    SQLiteDataReader reader = new SQLiteCommand(String.Format("Select * from {0} where ItemPath LIKE '%.pst'", s_sSnapshotTableName),
                    m_dbConn).ExecuteReader();

                    while (reader.Read())
                    {
                        string itemPath = reader.GetString(reader.GetOrdinal("ItemPath"));
                        ulong hash = Convert.ToUInt64(reader.GetString(reader.GetOrdinal("hash")));

                        try
                        {
                            string sigFilePath = RSyncManager.GetSignatureFilePath(itemPath);

                            CoreStaticMembers.ologger.LogToFile("Checking file: " + sigFilePath);

                            if (ZlpIOHelper.FileExists(sigFilePath))
                            {
                                int i = 0;
                                // Deletion is retried up to five times with a 500 ms pause, taking
                                // at most about 2.5 seconds per file; the row is queued for
                                // removal even if the file survives.
                                do
                                {
                                    ZlpIOHelper.DeleteFile(sigFilePath);
                                    Thread.Sleep(500);
                                    i++;
                                } while (ZlpIOHelper.FileExists(sigFilePath) && i < 5);
                            }

                            CoreStaticMembers.ologger.LogToFile("Done checking file: " + sigFilePath + " Success: " + (!ZlpIOHelper.FileExists(sigFilePath)));
                        } catch (Exception ex)
                        {
                            throw ex;
                        }

                        pst_ids.Add(hash);
                    }
                }

                // Rows are removed only after the reader loop has finished.
                if (pst_ids.Count > 0)
                    this.RemoveMultiItemsHashIds(pst_ids);
                return true;

            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogException("Failed deleting PST file entries from DB.", ex);
            }
            return false;
        }

        // 18-07-2014 >> Per thread SQLite connection patch
        public static List<string> GetSkippedFilesFromDB(string pendingDBPath)
        {

            // Opens the separate pending database at pendingDBPath on the static dbConnection and
            // returns the Path column of Files rows with Reason 4, or null on error. The
            // connection is closed in finally, and each call replaces the static connection
            // object.
            SQLiteDataReader reader = null;
            List<string> _lstPaths = new List<string>();

            try
            {
                DbConnectionStringBuilder s_connectionStringBuilder = new SQLiteConnectionStringBuilder();
                s_connectionStringBuilder.Add("Data Source", pendingDBPath);
                dbConnection = new SQLiteConnection(s_connectionStringBuilder.ConnectionString);
                dbConnection.Open();

                reader = new SQLiteCommand("SELECT Path FROM Files WHERE Reason = 4;", dbConnection).ExecuteReader();
                while (reader.Read())
                {
                    _lstPaths.Add(reader.GetString(0));
                }
                return _lstPaths;
            } catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogException("Exception at getting skipped files: ", ex);
                return null;
            } finally
            {
                dbConnection.Close();
            }
        }

        /// <summary>
        /// Closes the static pending-database connection if it is still open; any exception,
        /// including one for a connection that was never created, is logged.
        /// </summary>
        public static void ClosePendingDBConnection()
        {
            try
            {
                if (dbConnection.State == System.Data.ConnectionState.Open)
                {
                    dbConnection.Close();
                }
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogException("Exception at closing the \"pending.db\" connection: ", ex);
            }
        }

        /// <summary>
        /// Raised during loading with the current cache size, at most about once per second.
        /// </summary>
        public override event LoadCounterDelegate LoadCounterEvent;

        /// <summary>
        /// Deletes from DBFile's snapshot table every row whose ItemPath equals one of files, using
        /// one parameter per path. IN compares with SQLite's default binary collation, so the match
        /// is exact and case-sensitive. Only a SQLiteException is caught.
        /// </summary>
        public static void MigrateCS(string DBFile, List<string> files)
        {
            SQLiteConnectionStringBuilder connectionStringBuilder;
            connectionStringBuilder = new SQLiteConnectionStringBuilder();
            connectionStringBuilder.Add("Data Source", DBFile);

            try
            {
                using (SQLiteConnection s_connection = new SQLiteConnection(connectionStringBuilder.ConnectionString))
                using (SQLiteCommand command = new SQLiteCommand(s_connection))
                {
                    StringBuilder sb = new StringBuilder();
                    int index = 0;

                    foreach (String p in files)
                    {
                        string paramName = "@p" + index++;
                        sb = sb.Append(paramName + ", ");
                        command.Parameters.AddWithValue(paramName, p);
                    }
                    // Example: three paths give @p0, @p1, @p2 once TrimEnd strips the final comma
                    // and space.
                    var sItemPaths = sb.ToString().TrimEnd(',', ' ');

                    // The connection opens only after the parameters are bound, and both the
                    // connection and the command are disposed on exit.
                    s_connection.Open();

                    command.CommandText = String.Format("DELETE FROM {0} where ItemPath in ({1});", s_sSnapshotTableName, sItemPaths);
                    command.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                CoreStaticMembers.ologger.LogToFile("DBVersioningManager --- DBVersioningManager Exception ::: " + ex.Message, LogActionStatus.Error, LogActionType.WriteLine);
            }
        }
    }
}
