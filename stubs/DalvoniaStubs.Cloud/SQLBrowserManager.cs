// Stands in for the backup cloud service's MS SQL database-backup side: the same sign-in, and
// only the machines that hold database backups (SQLBackup=1 in their machine.ini).
using System.Collections.Generic;
using DalvoniaSharedLib;
using GetFilesAndFolders;

namespace QuavaNix.BrowserManage
{
    public class SQLBrowserManager
    {
        public event ServerURLCompleteDelegate eventSQLServerURLComplete;
        public event BrowserErrorDelegate eventSQLServerURLError;
        public event MachinesListedDelegate eventSQLMachinesListed;
        public event BrowserErrorDelegate eventSQLListMachinesError;

        public void GetServerURL(UserInfo oUserInfo)
        {
            string sServerURL = "";
            CloudFolder.Answer(() => CloudFolder.ResolveServer(oUserInfo, out sServerURL), () => eventSQLServerURLComplete?.Invoke(sServerURL), eventSQLServerURLError);
        }

        public void GetMachinesList(UserInfo oUserInfo)
        {
            List<MachineItem> Machines = new List<MachineItem>();
            PlanInfo oPlanInfo = null;
            CloudFolder.Answer(() => CloudFolder.ListMachines(oUserInfo, true, Machines, out oPlanInfo), () => eventSQLMachinesListed?.Invoke(Machines, oPlanInfo), eventSQLListMachinesError);
        }
    }
}
