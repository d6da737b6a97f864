using System;
using System.Collections.Generic;
using ZetaLongPaths;

namespace Dalvonia.Versioning
{
    // progress of a background load: the number of records loaded so far
    public delegate void LoadCounterDelegate(int nCount);

    /// <summary>
    /// The snapshot of backed-up items: what the last backup recorded for each path, which items
    /// need a backup now, and what was deleted or renamed since.
    /// </summary>
    public abstract class VersioningManager
    {
        // the compression engine versions the CompressionEngineVersion table records
        public enum CompEngEnum
        {
            FlatPST = 1
        }

        // path hash -> what the table holds for it
        public Dictionary<ulong, VersioningInfo> m_dicCachedDBRecords = new Dictionary<ulong, VersioningInfo>();
        // hashes of the previous snapshot not seen renamed or deleted yet
        public HashSet<ulong> m_dicBackedUpSnapshotPrev = new HashSet<ulong>();
        // lower-cased path -> time of the last backup attempt (MinValue: none yet)
        public Dictionary<string, DateTime> DicManuallyWatchedFiles = new Dictionary<string, DateTime>();
        // extension (with the dot) -> how often files of that extension are backed up
        public Dictionary<string, BackupInterval> DicSpecialRulesExetinsions = new Dictionary<string, BackupInterval>();
        public bool bIsDBFileExists;
        public int nModifedFilesCount;
        public int nCreatedFilesCount;

        public abstract event LoadCounterDelegate LoadCounterEvent;

        public abstract void vTerminateDBVersioningManager();
        public abstract void ForceUpdateManualWatchEntry(string filePath);
        public abstract bool AddItem(string sFullItemPath, DateTime ModDate, long ulItemSize, ulong fileFlags);
        public abstract bool IsBackedup(string sFullItemPath);
        public abstract bool IsBackupNeeded(string sFullItemPath);
        public abstract bool IsBackupNeeded(ref ZlpFileInfo fi);
        public abstract bool bBackupManuallyWatchedFile(ZlpFileInfo oFileInfo);
        public abstract bool SerializeInto(string sFileName);
        public abstract bool DeserializeFrom(string sFileName);
        public abstract bool StopProcessing();
        public abstract void WaitTillProcessingFinish();
        public abstract bool IsProcessingComplete();
        public abstract int GetBackupItemByKey(ulong key, out VersioningInfoEx vi);
        public abstract int PagedGet(int page, int limit, out Dictionary<ulong, VersioningInfoEx> result);
        public abstract int GetBackedUpDirectoryChildren(string path, out Dictionary<ulong, VersioningInfoEx> result);
        public abstract List<DeletedFile> GetDeletedItems();
        public abstract List<DeletedFile> HandleDeletedItems();
        public abstract DeletedFile HandleDeletedItems(string sPath, bool bRemove);
        public abstract DeletedFile HandleDeletedFolderItems(string sPath, bool bRemove);
        public abstract List<DeletedFile> HandleDeletedFolderItemsList(string path, bool remove);
        public abstract void HandleRenamedItems(List<RenamedPath> lsRenamedFiles);
        public abstract void HandleRenamedItems(string sOldPath, string sNewPath, bool bFolderRename);
        public abstract void RemoveMultiItems(List<string> Paths);
        public abstract void RemoveMultiItemsHashIds(List<ulong> ids);
        public abstract bool DeleteNonOCRFiles(List<string> files);
        public abstract bool DeleteNonOCRDirectories(List<string> directories);
        public abstract int GetNewCompressionEngineVersion();
        public abstract bool CreateCompressionEngineVersionTable(CompEngEnum compEngVer, bool updateWithLatestVersion);
        public abstract bool DeleteCorruptPSTFiles();
    }

    public class VersioningInfo
    {
        // modification date in UTC
        public DateTime m_ModDate;
        public long m_llSize;
        public ulong m_flags;
    }

    public class VersioningInfoEx : VersioningInfo
    {
        public string m_sItemFullPath;
    }

    public class DeletedFile
    {
        public string sFilePath;
        public string sPathHash;
        public long lFileCost;
        public long lCompressedSize;
        public long lUnCompressedSize;
        // file time (UTC)
        public long lModificationDate;
        public ulong lFileFLags;

        public DeletedFile()
        {
        }

        // every caller passes String.Empty as sEmpty; nothing keeps it
        public DeletedFile(string sFilePath, string sPathHash, long lCompressedSize, long lUnCompressedSize, string sEmpty, long lFileCost, long lModificationDate, ulong lFileFLags)
        {
            this.sFilePath = sFilePath;
            this.sPathHash = sPathHash;
            this.lCompressedSize = lCompressedSize;
            this.lUnCompressedSize = lUnCompressedSize;
            this.lFileCost = lFileCost;
            this.lModificationDate = lModificationDate;
            this.lFileFLags = lFileFLags;
        }
    }

    public class RenamedPath
    {
        public string sOldFilePath;
        public string sNewFilePath;

        public RenamedPath(string sOldFilePath, string sNewFilePath)
        {
            this.sOldFilePath = sOldFilePath;
            this.sNewFilePath = sNewFilePath;
        }
    }

    public class FileFlags
    {
        // the item was moved to cold storage
        public const ulong FF_COLD_STORAGE = 268435456ul;

        private readonly ulong m_ullFlags;

        public FileFlags(ulong ullFlags)
        {
            m_ullFlags = ullFlags;
        }

        public bool IsColdStorage
        {
            get { return (m_ullFlags & FF_COLD_STORAGE) == FF_COLD_STORAGE; }
        }
    }

    public enum IntervalDescription
    {
        Minutes,
        Hours
    }

    public struct BackupInterval
    {
        public IntervalDescription enumIntervalDesc;
        public int nInterval;
    }
}
