// Stands in for the backup cloud service's data types: the signed-in user, the listed machines,
// the plan and the listed file entries.
using System;
using Dalvonia.CommonTypes.MachineInfo;
using QuavaNix.BrowserManage;

namespace QuavaNix.BrowserManage
{
    public class MachineItem
    {
        public string MachineName { get; set; }
        public string MachineGUID { get; set; }
        public MachineFlags MachineFlags { get; set; }
        public MachineStatus MachineStatus { get; set; }
        public MachineSubType MachineSubType { get; set; }
        internal bool m_bMobile;
        internal bool m_bMac;

        // a phone or tablet backing up through the mobile app
        public bool isMobile()
        {
            return m_bMobile;
        }

        public bool IsMac()
        {
            return m_bMac;
        }
    }

    public class PlanInfo
    {
        public bool IsADFS { get; set; }
    }
}

namespace GetFilesAndFolders
{
    public class UserInfo
    {
        public string UserName = "";
        public string Password = "";
        public string Server = "";
        public string GUID = "";
        public bool IsManualLogin;
        public MachineFlags MachineFlags;
        public MachineStatus MachineStatus;
        public PlanInfo PlanInfo;

        public UserInfo()
        {
        }

        public UserInfo(UserInfo oUserInfo)
        {
            UserName = oUserInfo.UserName;
            Password = oUserInfo.Password;
            Server = oUserInfo.Server;
            GUID = oUserInfo.GUID;
            IsManualLogin = oUserInfo.IsManualLogin;
            MachineFlags = oUserInfo.MachineFlags;
            MachineStatus = oUserInfo.MachineStatus;
            PlanInfo = oUserInfo.PlanInfo;
        }

        public void Clear()
        {
            UserName = "";
            Password = "";
            Server = "";
            GUID = "";
            IsManualLogin = false;
            MachineFlags = MachineFlags.MF_NONE;
            MachineStatus = MachineStatus.ActiveMachine;
            PlanInfo = null;
        }
    }
}

namespace Dalvonia.CommonTypes
{
    // one entry of a listed backed-up folder
    public class Files
    {
        public string Name;
        public string Text;
        public string FilePath;
        public DateTime ModificationDate = DateTime.MinValue;
        public long Size = -1;
        public bool IsFile;
        public bool IsDeleted;
        public bool IsColdStorage;
        public bool IsColdStorageRoot;
        public bool IsDesktop;
        public bool IsDocuments;
        public bool IsMusic;
        public bool IsPhotos;
        public bool IsVideos;
        public bool IsNetwork;
    }
}
