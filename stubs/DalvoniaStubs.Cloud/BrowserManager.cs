// Stands in for the backup cloud service: signs the user in, lists the account's machines and
// the backed-up folders of a machine, answering from the data folder CloudFolder reads.
using System;
using System.Collections;
using System.Collections.Generic;
using DalvoniaSharedLib;
using GetFilesAndFolders;

namespace QuavaNix.BrowserManage
{
    public delegate void ServerURLCompleteDelegate(string serverURL);
    public delegate void BrowserErrorDelegate(DalvoniaErrorCodes code);
    public delegate void MachinesListedDelegate(List<MachineItem> Machines, PlanInfo PlanInfo);
    // sNextMarker: "" when the listing is complete, else where the next page starts.
    // bIsNextPage: true when this listing is a continuation page (started from a marker).
    public delegate void FilesListedDelegate(ArrayList files, string sPath, bool bIsColdStorage, string sNextMarker, bool bIsNextPage);

    // Every call answers on the calling thread through exactly one of its events.
    public class BrowserManager
    {
        public event ServerURLCompleteDelegate eventServerURLComplete;
        public event BrowserErrorDelegate eventServerURLError;
        public event MachinesListedDelegate eventMachinesListed;
        public event BrowserErrorDelegate eventListMachinesError;
        public event FilesListedDelegate eventFilesListed;
        public event BrowserErrorDelegate eventListFilesError;
        // set before GetFilesToView to continue a paged listing; used once
        public string NextMarker = "";

        public void GetServerURL(UserInfo oUserInfo)
        {
            string sServerURL = "";
            CloudFolder.Answer(() => CloudFolder.ResolveServer(oUserInfo, out sServerURL), () => eventServerURLComplete?.Invoke(sServerURL), eventServerURLError);
        }

        public void GetMachinesList(UserInfo oUserInfo)
        {
            List<MachineItem> Machines = new List<MachineItem>();
            PlanInfo oPlanInfo = null;
            CloudFolder.Answer(() => CloudFolder.ListMachines(oUserInfo, false, Machines, out oPlanInfo), () => eventMachinesListed?.Invoke(Machines, oPlanInfo), eventListMachinesError);
        }

        // Lists the folder sPath ("" = root) of machine oUserInfo.GUID, one page from NextMarker
        // on, from the storage bIsColdStorage names. Mobile machines have no Users folders, so
        // their folders get no special flags.
        public void GetFilesToView(UserInfo oUserInfo, string sPath, bool bIsColdStorage, bool bIsMobile, bool bIsAndroid)
        {
            string sMarker = NextMarker;
            NextMarker = "";
            ArrayList files = new ArrayList();
            string sNextMarker = "";
            CloudFolder.Answer(() => CloudFolder.ListFiles(oUserInfo, sPath, bIsColdStorage, !bIsMobile && !bIsAndroid, sMarker, files, out sNextMarker),
                () => eventFilesListed?.Invoke(files, sPath, bIsColdStorage, sNextMarker, !string.IsNullOrEmpty(sMarker)), eventListFilesError);
        }
    }
}
