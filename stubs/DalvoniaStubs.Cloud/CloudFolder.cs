// Stands in for the backup cloud service's server side: accounts, machines and backed-up trees
// are read from a data folder (DALVONIA_CLOUD_DIR, else CloudSample beside the program).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalvonia.CommonTypes;
using Dalvonia.CommonTypes.MachineInfo;
using DalvoniaSharedLib;
using GetFilesAndFolders;

namespace QuavaNix.BrowserManage
{
    internal static class CloudFolder
    {
        const string COLD_STORAGE = "Cold Storage";
        const string DELETED_SUFFIX = ".deleted";

        static string DataDir()
        {
            string sDir = Environment.GetEnvironmentVariable("DALVONIA_CLOUD_DIR");
            return string.IsNullOrEmpty(sDir) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudSample") : sDir;
        }

        static int PageSize()
        {
            int nSize;
            if (int.TryParse(Environment.GetEnvironmentVariable("DALVONIA_PAGE_SIZE"), out nSize) && nSize > 0)
                return nSize;
            return 100;
        }

        // One call of the service: its answer on success, else the error event with the code (a
        // data folder that cannot be read is a failed connection).
        internal static void Answer(Func<DalvoniaErrorCodes> call, Action onSuccess, BrowserErrorDelegate onError)
        {
            DalvoniaErrorCodes code;
            try
            {
                code = call();
            }
            catch (Exception)
            {
                code = DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED;
            }
            if (code == DalvoniaErrorCodes.Success)
                onSuccess();
            else
                onError?.Invoke(code);
        }

        // Key=Value lines; a missing key reads as ""
        static Dictionary<string, string> ReadIni(string sFile)
        {
            Dictionary<string, string> dicValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string sLine in File.ReadAllLines(sFile))
            {
                int nEq = sLine.IndexOf('=');
                if (nEq > 0)
                    dicValues[sLine.Substring(0, nEq).Trim()] = sLine.Substring(nEq + 1).Trim();
            }
            return dicValues;
        }

        static string Value(Dictionary<string, string> dicValues, string sKey)
        {
            string sValue;
            return dicValues.TryGetValue(sKey, out sValue) ? sValue : "";
        }

        // The account's server address: its folder as a file:// URI. E-mails match without regard to case.
        internal static DalvoniaErrorCodes ResolveServer(UserInfo oUserInfo, out string sServerURL)
        {
            sServerURL = "";
            string sDir = DataDir();
            if (!Directory.Exists(sDir))
                return DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED;
            string sAccountDir = Directory.GetDirectories(sDir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), oUserInfo.UserName, StringComparison.OrdinalIgnoreCase));
            if (sAccountDir == null)
                return DalvoniaErrorCodes.SERV_ERROR_NO_ACCOUNT_FOUND;
            sServerURL = new Uri(Path.GetFullPath(sAccountDir)).AbsoluteUri;
            return DalvoniaErrorCodes.Success;
        }

        // Signs in at the account oUserInfo.Server names. An ADFS account accepts its password
        // (machines then stay hidden) or the user name as its identity (machines shown).
        static DalvoniaErrorCodes SignIn(UserInfo oUserInfo, out string sAccountDir, out PlanInfo oPlanInfo, out bool bShowMachines)
        {
            sAccountDir = "";
            oPlanInfo = null;
            bShowMachines = false;
            if (string.IsNullOrEmpty(oUserInfo.Server))
                return DalvoniaErrorCodes.COM_ERROR_URLRESOLVE_FAILED;
            sAccountDir = new Uri(oUserInfo.Server).LocalPath;
            string sIni = Path.Combine(sAccountDir, "account.ini");
            if (!File.Exists(sIni))
                return DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED;
            Dictionary<string, string> dicAccount = ReadIni(sIni);
            oPlanInfo = new PlanInfo { IsADFS = Value(dicAccount, "ADFS") == "1" };
            bool bADFSIdentity = oPlanInfo.IsADFS && oUserInfo.Password == oUserInfo.UserName;
            if (oUserInfo.Password != Value(dicAccount, "Password") && !bADFSIdentity)
                return DalvoniaErrorCodes.SERV_ERROR_PASSWORD;
            bShowMachines = !oPlanInfo.IsADFS || bADFSIdentity;
            switch (Value(dicAccount, "Status"))
            {
                case "Active": return DalvoniaErrorCodes.Success;
                case "Blocked": return DalvoniaErrorCodes.SERV_ERROR_BLOCKED_USER;
                case "Expired": return DalvoniaErrorCodes.SERV_ERROR_ACCOUNT_EXPIRED;
                case "Suspended": return DalvoniaErrorCodes.SERV_ERROR_ACCOUNT_SUSPENDED;
                case "SuspendedLegacy": return DalvoniaErrorCodes.SERV_ERR_ACCOUNT_SUSPENDED;
                case "SearchOnly": return DalvoniaErrorCodes.SERV_ERROR_SEARCHONLY_USER_ACCOUNT;
                case "BlockedIP": return DalvoniaErrorCodes.SERV_ERROR_BLOCKED_USER_IP_ADDRESS;
                default: return DalvoniaErrorCodes.COM_ERROR_URLRESOLVE_FAILED; // Broken: the service fails
            }
        }

        // machine folder -> its machine.ini, by machine name
        static IEnumerable<KeyValuePair<string, Dictionary<string, string>>> MachineFolders(string sAccountDir)
        {
            return Directory.GetDirectories(sAccountDir).OrderBy(d => Path.GetFileName(d), StringComparer.OrdinalIgnoreCase)
                .Where(d => File.Exists(Path.Combine(d, "machine.ini")))
                .Select(d => new KeyValuePair<string, Dictionary<string, string>>(d, ReadIni(Path.Combine(d, "machine.ini"))));
        }

        internal static DalvoniaErrorCodes ListMachines(UserInfo oUserInfo, bool bSQLBackupsOnly, List<MachineItem> Machines, out PlanInfo oPlanInfo)
        {
            string sAccountDir;
            bool bShowMachines;
            DalvoniaErrorCodes code = SignIn(oUserInfo, out sAccountDir, out oPlanInfo, out bShowMachines);
            if (code != DalvoniaErrorCodes.Success || !bShowMachines)
                return code;
            foreach (KeyValuePair<string, Dictionary<string, string>> machine in MachineFolders(sAccountDir))
            {
                if (bSQLBackupsOnly && Value(machine.Value, "SQLBackup") != "1")
                    continue;
                string sSubType = Value(machine.Value, "SubType");
                Machines.Add(new MachineItem
                {
                    MachineName = Path.GetFileName(machine.Key),
                    MachineGUID = Value(machine.Value, "GUID"),
                    MachineStatus = (MachineStatus)Enum.Parse(typeof(MachineStatus), Value(machine.Value, "Status") + "Machine"),
                    MachineFlags = Value(machine.Value, "Flags") == "1" ? MachineFlags.MF_OWNED : MachineFlags.MF_NONE,
                    // a full MachineSubType name or its last part (NONE, ANDROID, ...)
                    MachineSubType = (MachineSubType)Enum.Parse(typeof(MachineSubType), Enum.GetNames(typeof(MachineSubType)).First(n => n == sSubType || n.EndsWith("_" + sSubType))),
                    m_bMobile = Value(machine.Value, "Mobile") == "1",
                    m_bMac = Value(machine.Value, "Mac") == "1"
                });
            }
            return DalvoniaErrorCodes.Success;
        }

        // One page of the folder sPath of machine oUserInfo.GUID, from entry sMarker on, in the
        // storage asked for: cold storage holds the folders below the top "Cold Storage", the
        // normal storage the root and the rest. Names ending in .deleted are deleted entries, and
        // so is everything below a deleted folder.
        internal static DalvoniaErrorCodes ListFiles(UserInfo oUserInfo, string sPath, bool bIsColdStorage, bool bUserSpecialFolders, string sMarker, ArrayList files, out string sNextMarker)
        {
            sNextMarker = "";
            string sAccountDir;
            PlanInfo oPlanInfo;
            bool bShowMachines;
            DalvoniaErrorCodes code = SignIn(oUserInfo, out sAccountDir, out oPlanInfo, out bShowMachines);
            if (code != DalvoniaErrorCodes.Success)
                return code;
            string sDir = MachineFolders(sAccountDir).Where(m => bShowMachines && string.Equals(Value(m.Value, "GUID"), oUserInfo.GUID, StringComparison.OrdinalIgnoreCase))
                .Select(m => Path.Combine(m.Key, "files")).FirstOrDefault();
            if (sDir == null)
                return DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED;

            string[] sSegments = (sPath ?? "").Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            bool bInDeleted = false;
            foreach (string sSegment in sSegments)
            {
                if (Directory.Exists(Path.Combine(sDir, sSegment)))
                    sDir = Path.Combine(sDir, sSegment);
                else if (Directory.Exists(Path.Combine(sDir, sSegment + DELETED_SUFFIX)))
                {
                    sDir = Path.Combine(sDir, sSegment + DELETED_SUFFIX);
                    bInDeleted = true;
                }
                else
                    return DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED;
            }
            if (bIsColdStorage != (sSegments.Length > 0 && sSegments[0] == COLD_STORAGE))
                return DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED;
            bool bInUserFolder = sSegments.Length >= 2 && sSegments[sSegments.Length - 2] == "Users";

            // folders first, then by name
            List<FileSystemInfo> entries = new DirectoryInfo(sDir).GetFileSystemInfos()
                .OrderBy(i => i is FileInfo).ThenBy(i => TrimDeleted(i.Name), StringComparer.OrdinalIgnoreCase).ToList();
            int nStart;
            int.TryParse(sMarker, out nStart);
            int nEnd = Math.Min(entries.Count, nStart + PageSize());
            for (int i = nStart; i < nEnd; i++)
            {
                FileSystemInfo oInfo = entries[i];
                Files file = new Files();
                file.Name = file.Text = TrimDeleted(oInfo.Name);
                file.FilePath = sSegments.Length == 0 ? file.Name : string.Join("/", sSegments) + "/" + file.Name;
                file.ModificationDate = oInfo.LastWriteTime;
                file.IsFile = oInfo is FileInfo;
                if (file.IsFile)
                    file.Size = ((FileInfo)oInfo).Length;
                file.IsDeleted = bInDeleted || oInfo.Name != file.Name;
                file.IsColdStorage = bIsColdStorage || (sSegments.Length == 0 && file.Name == COLD_STORAGE);
                if (bUserSpecialFolders && !file.IsFile)
                {
                    file.IsDesktop = bInUserFolder && file.Name == "Desktop";
                    file.IsDocuments = bInUserFolder && file.Name == "Documents";
                    file.IsMusic = bInUserFolder && file.Name == "Music";
                    file.IsPhotos = bInUserFolder && file.Name == "Pictures";
                    file.IsVideos = bInUserFolder && file.Name == "Videos";
                    file.IsNetwork = sSegments.Length == 0 && file.Name == "Network";
                }
                files.Add(file);
            }
            if (nEnd < entries.Count)
                sNextMarker = nEnd.ToString();
            return DalvoniaErrorCodes.Success;
        }

        static string TrimDeleted(string sName)
        {
            return sName.EndsWith(DELETED_SUFFIX) ? sName.Substring(0, sName.Length - DELETED_SUFFIX.Length) : sName;
        }
    }
}
