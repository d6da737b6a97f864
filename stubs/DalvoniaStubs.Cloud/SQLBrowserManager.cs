// Stands in for the backup cloud service's MS SQL database-backup side: the same sign-in, and
// only the machines that hold database backups (SQLBackup=1 in their machine.ini).
using System;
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
            DalvoniaErrorCodes code;
            try
            {
                code = CloudFolder.ResolveServer(oUserInfo, out sServerURL);
            }
            catch (Exception)
            {
                code = DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED;
            }
            if (code == DalvoniaErrorCodes.Success)
                eventSQLServerURLComplete?.Invoke(sServerURL);
            else
                eventSQLServerURLError?.Invoke(code);
        }

        public void GetMachinesList(UserInfo oUserInfo)
        {
            List<MachineItem> Machines = new List<MachineItem>();
            PlanInfo oPlanInfo = null;
            DalvoniaErrorCodes code;
            try
            {
                code = CloudFolder.ListMachines(oUserInfo, true, Machines, out oPlanInfo);
            }
            catch (Exception)
            {
                code = DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED;
            }
            if (code == DalvoniaErrorCodes.Success)
                eventSQLMachinesListed?.Invoke(Machines, oPlanInfo);
            else
                eventSQLListMachinesError?.Invoke(code);
        }
    }
}
