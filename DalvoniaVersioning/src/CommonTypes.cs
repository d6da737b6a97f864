/*
 * Holds types shared across the program: overlay states for files, two callback interfaces the
 * shell side implements, and a static holder for the process-wide logger and those callbacks. It
 * also holds the machine status, flag and subtype enums used when machines are described.
 */
using System;
using System.IO;
using GenieLog;

namespace Dalvonia.CommonTypes
{
    public enum IconOverLyStatus
    {
        /// <summary>
        /// The members take 0 to 3 in declared order, so inserting or reordering them changes the
        /// number each name stands for.
        /// </summary>
        OLS_BACKEDUP,
        OLS_BACKEDUP_MODIFIED,
        OLS_NOTBACKEDUP,
        OLS_COLD_STORAGE
    }

    // Implemented by the Explorer shell extension, which hands itself in; nothing here does.
    public interface IIconOverlayHandler
    {
        bool bSetIconStatus(string sItemPath, IconOverLyStatus status);
    }

    public interface IShellNotifyHandler
    {
        void vAddItem(string sFolderPath, bool bRecursive);
    }

    public static class CoreStaticMembers
    {
        /// <summary>
        /// Built on first use of CoreStaticMembers; the log goes to Dalvonia.log in the current
        /// user's temp folder.
        /// </summary>
        public static Logger ologger = new Logger(Path.Combine(Path.GetTempPath(), "Dalvonia.log"));
        // null unless the caller hands them in
        public static IIconOverlayHandler oIconOverlayhandler;
        public static IShellNotifyHandler oShellNotifyHandler;
    }
}

namespace Dalvonia.CommonTypes.MachineInfo
{
    public enum MachineStatus
    {
        ActiveMachine,
        NewMachine,
        DeletedMachine
    }

    /// <summary>
    /// MF_NONE is 0, meaning no flag is set; MF_OWNED is bit 1, so a test must use (value &amp;
    /// MF_OWNED) != 0 to allow for flags combined with it.
    /// </summary>
    [Flags]
    public enum MachineFlags
    {
        MF_NONE = 0,
        MF_OWNED = 1
    }

    public enum MachineSubType
    {
        /// <summary>
        /// Being 0, this is the value of any MachineSubType field that was never assigned.
        /// </summary>
        MAC_SUB_TYPE_NONE,
        MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID,
        MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_SEE_YOUR_DATA_A,
        MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_SEE_YOUR_DATA_I,
        MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_YOUR_CONTACTS_A,
        MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_YOUR_CONTACTS_I,
        MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_DROPBOX_BASED_MACHINE,
        MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_IIS_LOGS
    }
}
