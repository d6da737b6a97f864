/*
 * Drives the file browser of the restore form: a background thread loads a folder listing, either
 * from a per-path cache keyed by a path hash or from the server through browserManager. Error and
 * machine-list callbacks are queued back onto the form's UI thread with BeginInvoke. While a fetch
 * runs, the working state locks the navigation controls, and the idle state unlocks them again.
 * Listed entries become browse rows with localized names, icons, formatted dates and sizes. Rows
 * chosen from the browser are copied to the restore list, with server paths converted to local
 * Windows form for ordinary machines. Scrolling to the last row requests the next page through
 * NextMarker, guarded by the wait flag and the one-fetch-at-a-time rule in FetchViewFiles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GenieLog;
using Dalvonia.CommonTypes;
using Dalvonia.CommonTypes.MachineInfo;
using QuavaNix;
using Dalvonia.Theme;
using DalvoniaListViewLib;
using DalvoniaSharedLib;
using System.Threading;
using ZetaLongPaths;

namespace Dalvonia
{
    public partial class RestoreForm : Form
    {
        /// <summary>
        /// Runs on the UI thread after a listing fails. Retry repeats the last request recorded by
        /// FetchViewFiles, with the same path and archive flag, using the default forced refresh,
        /// so the cache is skipped. Cancel closes the whole form.
        /// </summary>
        private void ListFilesErrorHandler(DalvoniaErrorCodes code)
        {
            // The idle state is restored before the modal prompt, so the controls are enabled
            // again and a retry can switch them back to the working state.
            SetBrowserIdleState();
            if (DialogResult.Retry == GHelper.GMessageBox(GHelper.GetResourceString("RESTORE_ERR_FAILED_CONNECTION", true), GHelper.GetResourceString("APP_TITLE", true), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1))
            {
                FetchViewFiles(_sLastRequestedPath, _bIsColdStorageLastRequested);
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// BeginInvoke queues the handler on the form's UI thread and returns at once, so this can
        /// be called from a worker thread without blocking it.
        /// </summary>
        private void ListFilesError(DalvoniaErrorCodes code)
        {
            ListFilesErrorDelegate ListError = new ListFilesErrorDelegate(ListFilesErrorHandler);
            this.BeginInvoke(ListError, code);
        }

        /// <summary>
        /// Uses the same asynchronous marshaling for a failed machine list, handing the code to
        /// ListMachinesErrorHandler on the UI thread.
        /// </summary>
        private void PopulateMachinesError(DalvoniaErrorCodes code)
        {
            LisMachinesErrorDelegate ListError = new LisMachinesErrorDelegate(ListMachinesErrorHandler);
            this.BeginInvoke(ListError, code);
        }

        /// <summary>
        /// Passes the machine list and plan info to UpdateMachines on the UI thread without waiting
        /// for it to run.
        /// </summary>
        private void PopulateMachineListView(List<QuavaNix.BrowserManage.MachineItem> Machines, QuavaNix.BrowserManage.PlanInfo PlanInfo)
        {
            UpdateMachinesListDel ListMachinesfeed = new UpdateMachinesListDel(UpdateMachines);
            this.BeginInvoke(ListMachinesfeed, Machines, PlanInfo);
        }

        /// <summary>
        /// Body of the "GetFiles" thread started by FetchViewFiles. It normalizes the path, hashes
        /// it into a cache key, and then either fills the view from the cache or asks
        /// browserManager to fetch the folder. Nothing is returned, and every exception is
        /// swallowed by the outer catch.
        /// </summary>
        private void ThreadGetFiles(string PathtoBrowse, bool bForceRefresh, bool bIsColdStorage)
        {
            // An empty culture name gives the invariant culture, so formatting on this thread does
            // not follow the user's regional settings.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(string.Empty);
            char[] pathTrim = new char[] { '/', '\\' };
            // Trailing '/' and '\' are trimmed, so "/C/Docs/" and "/C/Docs" hash to the same key
            // and share one cache entry.
            PathtoBrowse = PathtoBrowse.TrimEnd(pathTrim);
            ulong ullHash = Dalvonia.Platform.ComputeHashEx(PathtoBrowse);
            try
            {
                try
                {
                    // If this path was already visitisted and the Refresh button was not clicked fetch me the cache version 
                    if (bForceRefresh == false && _BrowserCache.ContainsKey(ullHash))
                    {
                        // Cache entries are cast back to CacheItems. A null entry leaves the view
                        // as it is.
                        CacheItems Citem = (CacheItems)_BrowserCache[ullHash];
                        if (Citem != null)
                        {
                                // a folder shown from the cache continues no paged listing
                                NextMarker = "";
                                PopulateFilesListView(Citem.files, PathtoBrowse, bIsColdStorage);
                        }
                    }
                    else  // Fetch me a new version from the server 
                    {
                        // The server request passes whether the machine is mobile and whether it
                        // is the Android subtype. The listing is not returned to this method.
                        browserManager.GetFilesToView(_UserInfo, PathtoBrowse, bIsColdStorage, _CurrentMachine.isMobile(), _CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID);
                    }
                }
                catch (Exception)
                {
                    // Any exception on the cache path, such as a failed cast, falls back to a
                    // fresh server request for the same path. A failure here is swallowed by the
                    // outer catch.
                    browserManager.GetFilesToView(_UserInfo, PathtoBrowse, bIsColdStorage, _CurrentMachine.isMobile(), _CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID);
                }
            }
            catch { }
        }

        /// <summary>
        /// Locks navigation, machine selection, refresh, the next button and the select/clear
        /// links, and shows the loader panel, while a fetch runs. Called off the UI thread, it
        /// re-enters itself through Invoke, which blocks until the UI thread has applied the
        /// changes.
        /// </summary>
        private void SetBrowserWorkingState()
        {
            if (this.InvokeRequired)
            {
                _delSetBrowseWork = new SetBrowserWorkingStateDelegate(SetBrowserWorkingState);
                this.Invoke(_delSetBrowseWork);
            }
            else
            {
                btnRestoreViewNext.Enabled = false;
                lblNoItems.Visible = false;
                MachinesCBox.Enabled = false;
                panelNavServer.Enabled = false;
                btnRefresh.Enabled = false;

                pnlSettingsLoader.Visible = true;

                btnSignInDiff.Enabled = false;
                // The button colour is switched together with Enabled. SetBrowserIdleState puts
                // back the active colour.
                btnSignInDiff.BackColor = ThemeLoader.GetColor(ColorIds.RestoreDisableButtonColor);
                lnkSelectAll.Enabled = false;
                lnkClearAll.Enabled = false;
            }
        }

        /// <summary>
        /// Reverses SetBrowserWorkingState, using the same self-invoke pattern when called off the
        /// UI thread. lblNoItems is not touched here.
        /// </summary>
        private void SetBrowserIdleState()
        {
            if (this.InvokeRequired)
            {
                _delSetBrowseIdel = new SetBrowseIdleStateDelegate(SetBrowserIdleState);
                this.Invoke(_delSetBrowseIdel);
            }
            else
            {
                this.btnRestoreViewNext.Enabled = true;
                this.MachinesCBox.Enabled = true;
                this.panelNavServer.Enabled = true;
                this.btnRefresh.Enabled = true;

                this.pnlSettingsLoader.Visible = false;

                this.btnSignInDiff.Enabled = true;
                btnSignInDiff.BackColor = ThemeLoader.GetColor(ColorIds.RestoreActiveButtonColor);
                lnkSelectAll.Enabled = true;
                lnkClearAll.Enabled = true;
            }
        }

        /// <summary>
        /// Only one fetch thread exists at a time. A request made while _FetchFilesthread is alive
        /// is ignored, not queued. bForceRefresh defaults to true, and every call in this file
        /// keeps that default, so the cache is read only when a caller passes false.
        /// </summary>
        private void FetchViewFiles(string PathtoBrowse,bool bIsColdStorage = false, bool bForceRefresh = true)
        {

            if (_FetchFilesthread == null || _FetchFilesthread.IsAlive == false)
            {
                // The request is recorded before the thread starts, so the Retry in
                // ListFilesErrorHandler repeats exactly this path and storage.
                _sLastRequestedPath = PathtoBrowse;
                _bIsColdStorageLastRequested = bIsColdStorage;

                // The lambda captures the parameter values, so the thread works on them even if
                // the fields change later.
                _FetchFilesthread = new Thread(() => ThreadGetFiles(PathtoBrowse, bForceRefresh, bIsColdStorage));
                _FetchFilesthread.Name = "GetFiles";
                _FetchFilesthread.Start();

                // The working state is set right after Start. On the UI thread it applies
                // directly; otherwise it marshals through Invoke.
                SetBrowserWorkingState();
            }
        }

        /// <summary>
        /// Returns true whenever listViewRestore holds at least one row. The rows' Checked state is
        /// not read, so only an empty restore list gives false.
        /// </summary>
        private bool IsAnyItemCheckedInView()
        {
            if (this.listViewRestore.Items.Count > 0)
                return true;

            return false;
        }
        
        /// <summary>
        /// Only folders are opened. The folder's archive flag is passed along, so its contents are
        /// requested from the same storage. Files are ignored, and exceptions are swallowed.
        /// </summary>
        private void listViewBrowse_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.listViewBrowse.SelectedItem != null && this.listViewBrowse.SelectedItem.IsFolder)
                {
                    FetchViewFiles(listViewBrowse.SelectedItem.ItemPath,listViewBrowse.SelectedItem.IsColdStorage);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds the browse selection to the restore list. Archive and regular items may not share
        /// that list, and a selection without a path is ignored.
        /// </summary>
        private void btnAddItemSelected_Click(object sender, EventArgs e)
        {
            if (this.listViewBrowse.SelectedItem != null)
            {
                if (string.IsNullOrEmpty(listViewBrowse.SelectedItem.ItemPath))
                    return;

                bool deleteListPriorToAdding = false;
                // Stops at the first restore row whose IsColdStorage differs from the selection's.
                // Example: the list holds two regular rows and an archive item is selected, so the
                // first row differs, the flag becomes true and the loop breaks.
                foreach (MyListViewItem itm in listViewRestore.Items)
                {
                    if(listViewBrowse.SelectedItem.IsColdStorage)
                    {
                        if (itm.IsColdStorage)
                            continue;
                        else
                        {
                            deleteListPriorToAdding = true;
                            break;
                        }
                    }
                    else
                    {
                        if (itm.IsColdStorage)
                        {
                            deleteListPriorToAdding = true;
                            break;
                        }
                    }
                }
                // The prompt appears only on the browse page; on other pages a mixed item is added
                // without clearing. Answering No restores the idle state and adds nothing, and Yes
                // empties the list before the add.
                if (deleteListPriorToAdding && _CurrentPage == Pages.PageBrowse)
                {
                    if (DialogResult.No == GHelper.GMessageBox(GHelper.GetResourceString("RETORE_JOB_CANNOTBE_MIXED", true), GHelper.GetResourceString("APP_TITLE", true), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1))
                    {
                        SetBrowserIdleState();
                        return;
                    }
                    else
                        listViewRestore.Items.Clear();
                }

                // This pathAdded feeds only the log line. AddItemstoRestoreList computes the same
                // value again for the row text.
                string pathAdded = string.Empty;
                // New, deleted and owned machines, mobile ones, the listed mobile-based subtypes,
                // and archive items keep the server path as it is. Any other machine's path is
                // first converted to local Windows form by GetLocalPathFromRemotePath.
                if ((this._CurrentMachine.MachineStatus == MachineStatus.NewMachine) ||
                    (this._CurrentMachine.MachineStatus == MachineStatus.DeletedMachine) ||
                    ((this._CurrentMachine.MachineFlags & MachineFlags.MF_OWNED) == MachineFlags.MF_OWNED) ||
                    (this._CurrentMachine.isMobile()) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_SEE_YOUR_DATA_A) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_SEE_YOUR_DATA_I) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_YOUR_CONTACTS_A) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_YOUR_CONTACTS_I) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_DROPBOX_BASED_MACHINE) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_IIS_LOGS) ||
                    listViewBrowse.SelectedItem.IsColdStorage)
                {
                    pathAdded = PathHelper.TrimLongPathSymbol(PathHelper.GetWindowsLongPathName(listViewBrowse.SelectedItem.ItemPath));
                }
                else
                {
                    pathAdded = PathHelper.TrimLongPathSymbol(PathHelper.GetWindowsLongPathName(GetLocalPathFromRemotePath(listViewBrowse.SelectedItem.ItemPath)));
                }

                CoreStaticMembers.ologger.LogToFile("Adding item to restore selecting view: " + pathAdded);

                // BeginUpdate and EndUpdate hold back redraws of the restore list while the row is
                // added.
                this.listViewRestore.BeginUpdate();
                AddItemstoRestoreList(listViewBrowse.SelectedItem);
                this.listViewRestore.EndUpdate();
            }
        }

        /// <summary>
        /// Removes the selected restore row. The empty check runs even when nothing was selected,
        /// so the remove button is disabled and the empty label shown whenever the list ends up
        /// empty.
        /// </summary>
        private void btnRemoveItemSelected_Click(object sender, EventArgs e)
        {
            if (this.listViewRestore.SelectedItem != null)
            {
                this.listViewRestore.Items.RemoveAt(this.listViewRestore.SelectedItem.Index);
            }   
            if (this.listViewRestore.Items.Count == 0)
            {
                btnRemoveItemSelected.BackColor = ThemeLoader.GetColor(ColorIds.RestoreDisableButtonColor);
                btnRemoveItemSelected.Enabled = false;
                lblSelectedNoItems.Visible = true;
            }
        }

        /*Do not call this function unnecessarily as it is inefficient and 
         * should be used only where really necessary.*/
        public static string GetLocalPathFromRemotePath(string RemotePath)
        {
            // Turns a '/'-separated server path into a local Windows path. The first segment
            // becomes a drive letter when it is one character, or a server name otherwise. It logs
            // and returns an empty string for a path made only of separators, or for a single
            // segment longer than one character.
            string LocalPath = RemotePath;
            // On Windows DirectorySeparatorChar is '\', so "/C/Users/a.txt" becomes
            // "\C\Users\a.txt".
            LocalPath = LocalPath.Replace('/', System.IO.Path.DirectorySeparatorChar);
            int sepIndex = -1;
            // Removes leading separators one at a time until the first character is not a
            // separator, so "\\C\x" becomes "C\x". A path made only of separators ends up empty
            // and is rejected inside the loop.
            do
            {
                sepIndex = LocalPath.IndexOf(System.IO.Path.DirectorySeparatorChar);
                if (sepIndex == 0)
                {
                    LocalPath = LocalPath.Remove(0, 1);
                    if (string.IsNullOrEmpty(LocalPath))
                    {
                        CoreStaticMembers.ologger.LogToFile("File path specified is invalid" + RemotePath, LogActionStatus.Failed, LogActionType.Restore);
                        return string.Empty;
                    }
                }
            }
            while (sepIndex == 0);

            // With no separator left, a segment longer than 1 character cannot be a bare drive
            // name such as "C", so it is rejected.
            if (sepIndex == -1 && LocalPath.Length > 1)
            {
                CoreStaticMembers.ologger.LogToFile("Invalid path specified for file" + RemotePath, LogActionStatus.Failed, LogActionType.Restore);
                return string.Empty;
            }
            // A bare drive letter with no separator, such as "C", becomes "C:" and is then passed
            // to PathHelper.AddBS.
            if (sepIndex == -1)
            {
                LocalPath = LocalPath.Insert(1, ":");
                LocalPath = PathHelper.AddBS(LocalPath);
            }
            else if (sepIndex == 1 || LocalPath.Length == 1)
            {
                // A one-letter first segment gets a colon after it: "C\Users\a.txt" has its
                // separator at index 1 and becomes "C:\Users\a.txt".
                LocalPath = LocalPath.Insert(sepIndex, ":");
            }
            else
            {
                // A longer first segment is treated as a server name: "srv\share\f" becomes
                // "\\srv\share\f".
                LocalPath = LocalPath.Insert(0, @"\\");
            }
            return LocalPath;
        }

        /// <summary>
        /// Builds one browse row from a Files entry. PATH is the folder being listed and is empty
        /// at the top level. A failed cast or any other exception leaves the row out without
        /// notice.
        /// </summary>
        private void AddItemstoList(object Info, string PATH)
        {
            MyListViewItem listItem = new MyListViewItem();
            try
            {
                Files file = (Files)Info;
                // Deleted entries are dropped unless Show Deleted is checked. The ones that are
                // shown are drawn grey further down.
                if (_bShowDeleted == false && file.IsDeleted == true)
                {
                    return;
                }

                // Archive entries at the top level of a machine that is not new become section
                // roots. The flag is written to the file before GetImageIndex runs, so these rows
                // get icon 8.
                bool bIsSectionedItem = file.IsColdStorage && string.IsNullOrEmpty(PATH) && _CurrentMachine.MachineStatus != MachineStatus.NewMachine;
                if (bIsSectionedItem)
                    file.IsColdStorageRoot = true;
                int nItemImage = GetImageIndex(file);
                if (!file.IsFile)
                {
                    // Folder rows get three empty cells tagged "0" in the date, size and versions
                    // columns.
                    listItem.SubItems.Add("").Tag = "0";
                    listItem.SubItems.Add("").Tag = "0";
                    listItem.SubItems.Add("").Tag = "0";
                }
                else
                {
                    string strDisplayDate = string.Empty;
                    if (file.ModificationDate > DateTime.MinValue)
                    {
                        // The EditionMode setting picks the layout. 0 gives month/day/year, time,
                        // AM/PM; any other number gives year/month/day, AM/PM, time. A non-numeric
                        // value makes Convert.ToInt32 throw, and the row is skipped through the
                        // catch.
                        int nFormat = Convert.ToInt32((string)Settings.GetInstance().GetValue("AppConfig:EditionMode", Settings.SettingsType.Default));
                        // The "%H" format yields the 24-hour value without padding, from 0 to 23.
                        int Dhour = Convert.ToInt32(file.ModificationDate.ToString("%H").Trim());
                        string strTimeofDay = GHelper.GetResourceString("AM", true);//"AM";
                        // Converts to 12-hour form: 0 becomes 12 AM, 9 stays 9 AM, 12 gives 12 %
                        // 12 = 0 and then 12 PM, and 15 becomes 3 PM.
                        if (Dhour == 0)
                            Dhour = 12;
                        else if (Dhour >= 12)
                        {
                            Dhour = Dhour % 12;
                            strTimeofDay = GHelper.GetResourceString("PM", true);//"PM";
                            if (Dhour == 0)
                                Dhour = 12;
                        }
                        string dayString;
                        int iMonthDay = file.ModificationDate.Day;
                        // Day, month, hour, minute and second are each padded to two digits by
                        // hand, so 5 becomes "05". The year is left as it is.
                        if (iMonthDay < 10)
                            dayString = string.Format("0{0}", iMonthDay);
                        else
                            dayString = string.Format("{0}", iMonthDay);
                        string monthString;
                        int iMonthVal = file.ModificationDate.Month;
                        if (iMonthVal < 10)
                            monthString = string.Format("0{0}", iMonthVal);
                        else
                            monthString = string.Format("{0}", iMonthVal);
                        string yearString = string.Format("{0}", file.ModificationDate.Year);
                        string strhour;
                        if (Dhour < 10)
                            strhour = string.Format("0{0}", Dhour);
                        else
                            strhour = string.Format("{0}", Dhour);
                        string strmin;
                        if (file.ModificationDate.Minute < 10)
                            strmin = string.Format("0{0}", file.ModificationDate.Minute);
                        else
                            strmin = string.Format("{0}", file.ModificationDate.Minute);
                        string strsec;
                        if (file.ModificationDate.Second < 10)
                            strsec = string.Format("0{0}", file.ModificationDate.Second);
                        else
                            strsec = string.Format("{0}", file.ModificationDate.Second);
                        if (nFormat == 0)
                            strDisplayDate = string.Format("{0}/{1}/{2} {3}:{4}:{5} {6}", monthString, dayString, yearString, strhour, strmin, strsec, strTimeofDay); //"Mon/Day/Year HH:MM:SS AM/PM" 
                        else
                            strDisplayDate = string.Format("{0}/{1}/{2} {3} {4}:{5}:{6}", yearString, monthString, dayString, strTimeofDay, strhour, strmin, strsec);   // "Year/Mon/Day AM/PM HH:MM:SS"

                    }
                    else
                        strDisplayDate = "";

                    ListViewItem.ListViewSubItem subItem = listItem.SubItems.Add(strDisplayDate);
                    // The Tag holds the UTC file time as a string rather than the display text, or
                    // an empty string when there is no date.
                    if (file.ModificationDate > DateTime.MinValue)
                    {
                        subItem.Tag = file.ModificationDate.ToFileTimeUtc().ToString();
                    }
                    else
                    {
                        subItem.Tag = "";
                    }
                    // A negative size shows the not-available text, while the Tag still holds the
                    // raw number, for example "-1".
                    listItem.SubItems.Add(file.Size >= 0 ? GHelper.SizeFormat(file.Size) : GHelper.GetResourceString("IDS_NOT_AVAILABLE", true)).Tag = file.Size.ToString();
                    // Only non-Mac machines get the versions cell. SubItems[0] is the row's own
                    // text, so this cell is index 3, the one MouseMove underlines.
                    // UseItemStyleForSubItems must be false for the cell's ForeColor to show.
                    if (!this._CurrentMachine.IsMac())
                    {
                        listItem.SubItems.Add(GHelper.GetResourceString("IDS_SHOW_VERSIONS", true));
                        listItem.SubItems[3].ForeColor = System.Drawing.SystemColors.Highlight;
                        listItem.UseItemStyleForSubItems = false;
                    }
                }

                // The display name follows this order: flagged special folders first, then the
                // exact name "Cold Storage", then the mobile and Android rules, and otherwise the
                // entry's own Text.
                if (file.IsDesktop)
                {
                    listItem.Text = GHelper.GetResourceString("DESKTOP", true);//"Desktop";
                }
                else if (file.IsDocuments)
                {
                    listItem.Text = GHelper.GetResourceString("DOCUMENTS", true);//"Documents";;
                }
                else if (file.IsMusic)
                {
                    listItem.Text = GHelper.GetResourceString("MUSIC", true);//"Music";
                }
                else if (file.IsPhotos)
                {
                    listItem.Text = GHelper.GetResourceString("PHOTOS", true);//"Photos";
                }
                else if (file.IsVideos)
                {
                    listItem.Text = GHelper.GetResourceString("VIDEOS", true);//"Videos";
                }
                else if (file.IsNetwork)
                {
                    listItem.Text = GHelper.GetResourceString("NETWORK", true);//"Network";
                }
                else if (file.Name.CompareTo("Cold Storage") == 0)
                {
                    listItem.Text = GHelper.GetResourceString("COLD_STORAGE", true);//"Cold Storage";
                }
                else if ((this._CurrentMachine.isMobile()) || (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID))
                {
                    // Storage roots named "1" and "2" get the internal and external storage names.
                    // Other entries are matched against the folder patterns. On Android the path
                    // up to and including the first '/' is removed first, so "1/Documents" is
                    // tested as "Documents"; with no '/', IndexOf gives -1 and Remove(0, 0) leaves
                    // the path whole.
                    if (file.Name.CompareTo("1") == 0)
                    {
                        listItem.Text = GHelper.GetResourceString("IDS_INTERNAL_STORAGE", true);//"Internal Storage";
                    }
                    else if (file.Name.CompareTo("2") == 0)
                    {
                        listItem.Text = GHelper.GetResourceString("IDS_EXTERNAL_STORAGE", true);//"External Storage";
                    }
                    else if (MobilePathPatterns.DocumentsFolder.IsMatch(this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID ? file.FilePath.Remove(0, file.FilePath.IndexOf(System.IO.Path.AltDirectorySeparatorChar) + 1) : file.FilePath))
                    {
                        listItem.Text = GHelper.GetResourceString("DOCUMENTS", true);//"Documents";
                    }
                    else if (MobilePathPatterns.MusicFolder.IsMatch(this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID ? file.FilePath.Remove(0, file.FilePath.IndexOf(System.IO.Path.AltDirectorySeparatorChar) + 1) : file.FilePath))
                    {
                        listItem.Text = GHelper.GetResourceString("MUSIC", true);//"Music";
                    }
                    else if (MobilePathPatterns.PhotosFolder.IsMatch(this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID ? file.FilePath.Remove(0, file.FilePath.IndexOf(System.IO.Path.AltDirectorySeparatorChar) + 1) : file.FilePath))
                    {
                        listItem.Text = GHelper.GetResourceString("PHOTOS", true);//"Photos";
                    }
                    else if (MobilePathPatterns.VideosFolder.IsMatch(this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID ? file.FilePath.Remove(0, file.FilePath.IndexOf(System.IO.Path.AltDirectorySeparatorChar) + 1) : file.FilePath))
                    {
                        listItem.Text = GHelper.GetResourceString("VIDEOS", true);//"Videos";
                    }
                    else
                    {
                        listItem.Text = file.Text;
                    }
                }
                else
                {
                    listItem.Text = file.Text;
                }
                // Tag keeps the display text and Name the raw server name. ItemPath holds the
                // server path that double-click navigation and the add button use later.
                listItem.Tag = listItem.Text;
                listItem.Name = file.Name;
                listItem.ImageIndex = nItemImage;
                listItem.ItemPath = file.FilePath;
                listItem.IsFolder = (!file.IsFile);
                // IsSpecial also covers archive section roots, not only the flagged special
                // folders.
                listItem.IsSpecial = (file.IsDesktop || file.IsDocuments || file.IsMusic || file.IsPhotos || file.IsVideos || file.IsNetwork || bIsSectionedItem);
                listItem.IsColdStorage = file.IsColdStorage;
                listItem.IsColdStorageRoot = bIsSectionedItem;
                if (file.IsDeleted)
                {
                    listItem.ForeColor = System.Drawing.Color.Gray;
                }
                AddItem(listItem);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Toggling reloads the current folder with the default forced refresh, so the rows are
        /// rebuilt through AddItemstoList with the new filter.
        /// </summary>
        private void ckbShowDeleted_CheckedChanged(object sender, EventArgs e)
        {
            _bShowDeleted = ckbShowDeleted.CheckState == CheckState.Checked;
            FetchViewFiles(_sCurrentParentPath, _bIsColdStorageCurrentPath);
        }
                
        /// <summary>
        /// Picks the icon from ordered checks, and the first match wins: 2 desktop, 3 documents, 4
        /// photos, 5 videos, 6 music, 7 network, 8 archive root, 1 any other file, 0 any other
        /// folder. Any exception returns 8.
        /// </summary>
        private int GetImageIndex(Files file)
        {
            try
            {
                // For the media folders, a mobile machine is matched on its full path, and an
                // Android machine on the path after its first '/', the same way as the labels in
                // AddItemstoList.
                if (file.IsDesktop)
                {
                    return 2;
                }
                else if (file.IsDocuments || (MobilePathPatterns.DocumentsFolder.IsMatch(file.FilePath) && this._CurrentMachine.isMobile()) || (MobilePathPatterns.DocumentsFolder.IsMatch(file.FilePath.Remove(0, file.FilePath.IndexOf(System.IO.Path.AltDirectorySeparatorChar) + 1)) && this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID))
                {
                    return 3;
                }
                else if (file.IsPhotos || (MobilePathPatterns.PhotosFolder.IsMatch(file.FilePath) && this._CurrentMachine.isMobile()) || (MobilePathPatterns.PhotosFolder.IsMatch(file.FilePath.Remove(0, file.FilePath.IndexOf(System.IO.Path.AltDirectorySeparatorChar) + 1)) && this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID))
                {
                    return 4;
                }
                else if (file.IsVideos || (MobilePathPatterns.VideosFolder.IsMatch(file.FilePath) && this._CurrentMachine.isMobile()) || (MobilePathPatterns.VideosFolder.IsMatch(file.FilePath.Remove(0, file.FilePath.IndexOf(System.IO.Path.AltDirectorySeparatorChar) + 1)) && this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID))
                {
                    return 5;
                }
                else if (file.IsMusic || (MobilePathPatterns.MusicFolder.IsMatch(file.FilePath) && this._CurrentMachine.isMobile()) || (MobilePathPatterns.MusicFolder.IsMatch(file.FilePath.Remove(0, file.FilePath.IndexOf(System.IO.Path.AltDirectorySeparatorChar) + 1)) && this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID))
                {
                    return 6;
                }
                else if (file.IsNetwork)
                {
                    return 7;
                }
                else if(file.IsColdStorageRoot )
                {
                    return 8;
                }
                else if(file.IsFile )
                {
                    return 1;
                }
                else
                    return 0;
            }

            catch (Exception ex)
            {
                return 8;
            }
        }

        /// <summary>
        /// Loads further pages as the user scrolls. When the last row comes into view and
        /// NextMarker is not empty, the next page of the current folder is requested. The wait flag
        /// keeps repeated scroll events from starting more requests.
        /// </summary>
        private void listViewBrowse_Scroll(object sender, ScrollEventArgs e)
        {
            try
            {
                if (e.Type == ScrollEventType.EndScroll || e.Type == ScrollEventType.SmallDecrement ||
                    e.Type == (ScrollEventType)Keys.Down || e.Type == (ScrollEventType)Keys.End)
                {
                    //set a wait flag so that it doesn't keep running the function over an over again
                    if (wait == false)
                    {
                        //set the wait flag to true
                        wait = true;

                        // find the index of the last viable item left in the viewing area
                        int viewheight = listViewBrowse.ClientRectangle.Height;
                        int viewwidth = listViewBrowse.ClientRectangle.Width;
                        int seperatorindex = 0;
                        // Finds the first row whose top plus two row heights passes the client
                        // height. Outside Details view it must also pass the width in the same
                        // way. Example: with a client height of 300 and rows 20 high, the row at Y
                        // = 261 gives 301 > 300.
                        for (int j = 0; j < listViewBrowse.Items.Count; j++)
                        {
                            if (listViewBrowse.Items[j].Bounds.Y + 2 * listViewBrowse.Items[j].Bounds.Height > viewheight)
                            {
                                if (listViewBrowse.Items[j].Bounds.X + 2 * listViewBrowse.Items[j].Bounds.Width > viewwidth || listViewBrowse.View == View.Details)
                                {
                                    seperatorindex = j;
                                    break;
                                }

                            }
                        }
                        // The end counts as reached only when that row is the last one. If no row
                        // overflows, the index stays 0, so a one-row list counts as at the end; an
                        // empty list never does.
                        if (seperatorindex == (listViewBrowse.Items.Count - 1))
                        {
                            if (NextMarker != "")
                            {
                                SetBrowserWorkingState();
                                // The marker is handed to browserManager before the fetch starts.
                                browserManager.NextMarker = NextMarker;
                                // This reload keeps the folder's storage, archive or not, and the
                                // default forced refresh, so the cache is skipped.
                                FetchViewFiles(VisitedDirs[CurrentIndex].ToString(), _bIsColdStorageCurrentPath);
                            }
                        }
                        else
                        {
                            // wait is cleared only when the end was not reached, so later scroll
                            // events check again.
                            wait = false;
                        }

                    }
                }
            }
            catch (Exception ex)
            { 
            }
        }

        /// <summary>
        /// Builds a restore row from a browse row. Text and Tag get the display path, converted
        /// under the same machine rules as in btnAddItemSelected_Click. ItemPath keeps the server
        /// path, and the flags and colour are copied, so deleted items stay grey. Exceptions leave
        /// the row out.
        /// </summary>
        private void AddItemstoRestoreList(MyListViewItem selectedItem)
        {
            MyListViewItem listItem = new MyListViewItem();
            try
            {
                string pathAdded = string.Empty;
                
                if ((this._CurrentMachine.MachineStatus == MachineStatus.NewMachine) || 
                    (this._CurrentMachine.MachineStatus == MachineStatus.DeletedMachine) || 
                    ((this._CurrentMachine.MachineFlags & MachineFlags.MF_OWNED) == MachineFlags.MF_OWNED) ||
                    (this._CurrentMachine.isMobile()) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_ANDROID) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_SEE_YOUR_DATA_A) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_SEE_YOUR_DATA_I) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_YOUR_CONTACTS_A) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_YOUR_CONTACTS_I) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_DROPBOX_BASED_MACHINE) ||
                    (this._CurrentMachine.MachineSubType == MachineSubType.MAC_SUB_TYPE_OF_MOBILE_BASED_MACHINE_IIS_LOGS) ||
                    selectedItem.IsColdStorage)
                {
                    pathAdded = PathHelper.TrimLongPathSymbol(PathHelper.GetWindowsLongPathName(selectedItem.ItemPath));
                }
                else
                {
                    pathAdded = PathHelper.TrimLongPathSymbol(PathHelper.GetWindowsLongPathName(GetLocalPathFromRemotePath(selectedItem.ItemPath)));
                }

                listItem.Text = pathAdded;
                listItem.Tag = pathAdded;
                listItem.Name = selectedItem.Name;
                listItem.ItemPath = selectedItem.ItemPath;
                listItem.IsFolder = selectedItem.IsFolder;
                listItem.IsSpecial = selectedItem.IsSpecial;
                listItem.IsColdStorage = selectedItem.IsColdStorage;
                listItem.IsColdStorageRoot = selectedItem.IsColdStorageRoot;
                listItem.ForeColor = selectedItem.ForeColor;
                AddRestoreItem(listItem);
                // If First File selected enable Remove Button 
                if (listViewRestore.Items.Count > 0)
                {
                    btnRemoveItemSelected.BackColor = ThemeLoader.GetColor(ColorIds.Button_BackgroundColor);
                    btnRemoveItemSelected.Enabled = true;
                    lblSelectedNoItems.Visible = false;
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// ManualCheck is true only around each single Checked assignment. WinForms raises the
        /// check events from inside that setter, so handlers see it true only for these changes.
        /// lnkClearAll_LinkClicked follows the same pattern.
        /// </summary>
        private void lnkSelectAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            for (int itemIndex = 0; itemIndex < listViewBrowse.Items.Count; itemIndex++)
            {
                ManualCheck = true;
                listViewBrowse.Items[itemIndex].Checked = true;
                ManualCheck = false;
            }
        }

        private void lnkClearAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            for (int itemIndex = 0; itemIndex < listViewBrowse.Items.Count; itemIndex++)
            {
                ManualCheck = true;
                listViewBrowse.Items[itemIndex].Checked = false;
                ManualCheck = false;
            }
        }

        /// <summary>
        /// Gives hover feedback across all browse rows. For the row under the pointer, the area
        /// left of Position.X shows the default cursor, the first column underlines folder names
        /// under a hand cursor, and on non-Mac machines the versions cell of a file is underlined.
        /// Rows away from the pointer lose their underlines. Each font change creates a new Font.
        /// </summary>
        private void listViewBrowse_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                bool cursorchangeflag = false;
                foreach (MyListViewItem item in listViewBrowse.Items)
                {
                    if (item.Bounds.Contains(e.Location))
                    {
                        // The strip left of the row's Position.X, beyond the first 3 pixels,
                        // clears the folder underline and resets the cursor unless a hand was
                        // already set in this pass.
                        if (e.X < item.Position.X && e.X>3)
                        {
                            if (cursorchangeflag == false)
                            {
                                Cursor = Cursors.Default;
                            }
                            if (item.IsFolder)
                            {
                                Font textfont = item.Font;
                                if (textfont.Underline == true)
                                {
                                    item.Font = new Font(textfont.Name, textfont.Size, FontStyle.Regular, textfont.Unit);
                                }
                            }
                        }
                        else if (e.X < item.Bounds.Left + listViewBrowse.Columns[0].Width)
                        {
                            // In the first column only folders react. Files leave the cursor and
                            // font as they are.
                            if (item.IsFolder)
                            {
                                cursorchangeflag = true;
                                Cursor = Cursors.Hand;
                                Font textfont = item.Font;
                                if (textfont.Underline == false)
                                {
                                    item.Font = new Font(textfont.Name, textfont.Size, FontStyle.Underline, textfont.Unit);
                                }
                            }
                        }
                        else if (!this._CurrentMachine.IsMac())
                        {
                            // The versions cell is taken to be the right end of the row: its left
                            // edge is Bounds.Right minus the width of column 3. The pointer must
                            // lie strictly between that edge and Bounds.Right, on a file row.
                            int subitemleft = item.Bounds.Right - listViewBrowse.Columns[3].Width;
                            if (e.X < (subitemleft + listViewBrowse.Columns[3].Width) && e.X > subitemleft && item.IsFolder == false)
                            {
                                cursorchangeflag = true;
                                Cursor = Cursors.Hand;
                                Font subfont = item.SubItems[3].Font;
                                if (subfont.Underline == false)
                                {
                                    item.SubItems[3].Font = new Font(subfont.Name, subfont.Size, FontStyle.Underline, subfont.Unit);
                                }
                            }
                        }
                    }
                    else
                    {
                        // cursorchangeflag is set by the hovered row, so rows handled after it in
                        // the same pass do not reset the hand cursor. Rows handled before it may
                        // reset the cursor, but the hovered row sets it again.
                        if (cursorchangeflag == false)
                        {
                            Cursor = Cursors.Default;
                        }
                        if (item.IsFolder)
                        {
                            Font textfont = item.Font;
                            if (textfont.Underline == true)
                            {
                                item.Font = new Font(textfont.Name, textfont.Size, FontStyle.Regular, textfont.Unit);
                            }
                        }
                        else if (!this._CurrentMachine.IsMac())
                        {
                            Font subfont = item.SubItems[3].Font;
                            if (subfont.Underline == true)
                            {
                                item.SubItems[3].Font = new Font(subfont.Name, subfont.Size, FontStyle.Regular, subfont.Unit);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
