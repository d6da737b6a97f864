using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dalvonia.Theme;
using DalvoniaListViewLib;
using DalvoniaSharedLib;
using GetFilesAndFolders;
using QuavaNix.BrowserManage;

namespace Dalvonia
{
    public partial class RestoreForm : Form
    {
        enum Pages
        {
            PageAuth,
            PageBrowse,
            PageResType
        }

        delegate void LisMachinesErrorDelegate(DalvoniaErrorCodes code);
        delegate void SQLListMachinesErrorDelegate(DalvoniaErrorCodes code);
        delegate void ListFilesErrorDelegate(DalvoniaErrorCodes code);
        delegate void UpdateFilesListDel(object[] args);
        delegate void UpdateMachinesListDel(List<MachineItem> Machines, PlanInfo PlanInfo);
        delegate void ForceSortDelegate();
        delegate void SetBrowserWorkingStateDelegate();
        delegate void SetBrowseIdleStateDelegate();

        // The signed-in account and the machine it browses; _OriginalUserInfo is the snapshot of
        // the last successful machine selection.
        UserInfo _UserInfo;
        UserInfo _OriginalUserInfo;
        MachineItem _CurrentMachine;
        Dictionary<string, MachineItem> _machinesList;
        // CacheItems by the hash of the folder path
        Hashtable _BrowserCache;
        BrowserManager browserManager;
        SQLBrowserManager sqlbrowserManager;
        Thread _ServerURLThread;
        Thread _GetMachinesThread;
        Thread _FetchFilesthread;
        Thread _tsortThread;
        MethodInvoker _delSwichAuthWork;
        MethodInvoker _delSwichAuthIdle;
        SetBrowserWorkingStateDelegate _delSetBrowseWork;
        SetBrowseIdleStateDelegate _delSetBrowseIdel;
        bool AuthIdle = true;
        string oldGUID = "";
        SortOrder sorting = SortOrder.None;
        int sortColumn;
        string _sCurrentParentPath = "";
        bool _bIsColdStorageCurrentPath;
        // the folder and storage kind of the last listing asked for; Retry asks for them again
        string _sLastRequestedPath = "";
        bool _bIsColdStorageLastRequested;
        // the folder shown, '/'-separated; makeNavButtons turns it into buttons
        string txtPath = "";
        Pages _CurrentPage;
        bool _bIsNetBookMode;
        bool _FormHeightAdjusted;
        bool _FormWidthAdjusted;
        bool _bShowDeleted;
        // set while a next page is loading, reset when the load finishes
        bool wait;
        // where the service continues the listed folder; "" when it is complete
        string NextMarker;
        ArrayList VisitedDirs;
        int CurrentIndex;
        bool ManualCheck;

        public RestoreForm()
        {
            InitializeComponent();
            Text = GHelper.GetResourceString("APP_TITLE", true);
            _machinesList = new Dictionary<string, MachineItem>();
            _BrowserCache = new Hashtable();
            VisitedDirs = new ArrayList { "" };
            sortColumn = -1;
            NextMarker = "";

            // A screen smaller than the window shrinks it; the pages then scroll.
            Rectangle rcWork = Screen.PrimaryScreen.WorkingArea;
            _bIsNetBookMode = rcWork.Height < 600;
            _FormHeightAdjusted = Height > rcWork.Height;
            _FormWidthAdjusted = Width > rcWork.Width;
            if (_FormHeightAdjusted)
                Height = rcWork.Height;
            if (_FormWidthAdjusted)
                Width = rcWork.Width;

            browserManager = new BrowserManager();
            browserManager.eventServerURLComplete += browserManager_eventServerURLComplete;
            browserManager.eventServerURLError += browserManager_eventServerURLError;
            browserManager.eventMachinesListed += PopulateMachineListView;
            browserManager.eventListMachinesError += PopulateMachinesError;
            browserManager.eventFilesListed += browserManager_eventFilesListed;
            browserManager.eventListFilesError += ListFilesError;

            sqlbrowserManager = new SQLBrowserManager();
            sqlbrowserManager.eventSQLServerURLComplete += sqlbrowserManager_eventSQLServerURLComplete;
            sqlbrowserManager.eventSQLServerURLError += sqlbrowserManager_eventSQLServerURLError;
            sqlbrowserManager.eventSQLMachinesListed += PopulateMachineListView;
            // the URL error's handler only marshals the code to SQLListMachinesErrorHandler
            sqlbrowserManager.eventSQLListMachinesError += sqlbrowserManager_eventSQLServerURLError;

            InitializeAuthPanel();
            InitializeBrowserViewPanel();

            if (Settings.GetInstance()._OnlineSettings.IsDBBackupEnabled())
                GotoPage(Pages.PageResType);
            else
                GotoPage(Pages.PageAuth);
        }

        private void GotoPage(Pages page)
        {
            panelAuth.Visible = page == Pages.PageAuth;
            panelBrowse.Visible = page == Pages.PageBrowse;
            panelResType.Visible = page == Pages.PageResType;
            _CurrentPage = page;
            if (page == Pages.PageBrowse)
                LoadBrowsePanel();
        }

        private void LoadAuthenticationColors()
        {
            btnLogin.BackColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_ENABLED);
            btnLogin.ForeColor = SystemColors.HighlightText;
            lnkForgetPasswordRestore.LinkColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_ENABLED);
        }

        private void LoadBrowseColors()
        {
            btnRestoreViewNext.BackColor = ThemeLoader.GetColor(ColorIds.Button_BackgroundColor);
            btnRestoreViewNext.ForeColor = SystemColors.HighlightText;
            btnAddItemSelected.BackColor = ThemeLoader.GetColor(ColorIds.Button_BackgroundColor);
            btnSignInDiff.BackColor = ThemeLoader.GetColor(ColorIds.RestoreActiveButtonColor);
            btnSignInDiff.ForeColor = SystemColors.HighlightText;
            lnkSelectAll.LinkColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_ENABLED);
            lnkClearAll.LinkColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_ENABLED);
            lnkSelectAll.DisabledLinkColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_DISABLED);
            lnkClearAll.DisabledLinkColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_DISABLED);
        }

        // list icon size: 16 pixels at 96 dpi
        private int GetBitmapOnDpi(int dpi)
        {
            return dpi * 16 / 96;
        }

        private void ShowScrollBars()
        {
            panelAuth.AutoScroll = true;
            panelBrowse.AutoScroll = true;
            panelResType.AutoScroll = true;
        }

        /// <summary>
        /// One button per folder of txtPath, the machine's root first. A click shows that folder,
        /// from the cache when it was listed before.
        /// </summary>
        private void makeNavButtons()
        {
            foreach (Button btnOld in panelNavServer.Controls.OfType<Button>().ToList())
            {
                panelNavServer.Controls.Remove(btnOld);
                btnOld.Dispose();
            }
            List<string> lstFolders = new List<string> { "" };
            foreach (string sName in txtPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                lstFolders.Add(lstFolders.Count == 1 ? sName : lstFolders[lstFolders.Count - 1] + "/" + sName);

            int nLeft = 0;
            foreach (string sFolder in lstFolders)
            {
                // below the root, every folder of a cold-storage path is cold storage too
                bool bIsColdStorage = sFolder.Length > 0 && _bIsColdStorageCurrentPath;
                Button btnCrumb = new Button();
                btnCrumb.Text = sFolder.Length == 0 ? _CurrentMachine.MachineName : sFolder.Substring(sFolder.LastIndexOf('/') + 1);
                btnCrumb.FlatStyle = FlatStyle.Flat;
                btnCrumb.Size = new Size(TextRenderer.MeasureText(btnCrumb.Text, btnCrumb.Font).Width + 16, panelNavServer.ClientSize.Height);
                btnCrumb.Left = nLeft;
                btnCrumb.Click += delegate { FetchViewFiles(sFolder, bIsColdStorage, false); };
                panelNavServer.Controls.Add(btnCrumb);
                nLeft = btnCrumb.Right;
            }
        }

        /// <summary>
        /// Sorts the browse list by name (column 0) or by the numbers the other columns keep in
        /// their subitem tags (date, size).
        /// </summary>
        private void ForceSort(int column, SortOrder order)
        {
            Comparer<ListViewItem> oComparer = Comparer<ListViewItem>.Create((a, b) => column == 0
                ? string.Compare(a.Text, b.Text, StringComparison.CurrentCultureIgnoreCase)
                : GetSortNumber(a, column).CompareTo(GetSortNumber(b, column)));
            IEnumerable<ListViewItem> items = listViewBrowse.Items.Cast<ListViewItem>();
            ListViewItem[] arrSorted = (order == SortOrder.Descending ? items.OrderByDescending(i => i, oComparer) : items.OrderBy(i => i, oComparer)).ToArray();
            listViewBrowse.BeginUpdate();
            listViewBrowse.Items.Clear();
            listViewBrowse.Items.AddRange(arrSorted);
            listViewBrowse.EndUpdate();
        }

        // an empty or missing tag counts as 0
        private static long GetSortNumber(ListViewItem item, int column)
        {
            long llValue;
            long.TryParse(column < item.SubItems.Count ? item.SubItems[column].Tag as string : null, out llValue);
            return llValue;
        }

        private void listViewBrowse_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // The same column again turns the order round; a new column starts ascending.
            if (e.Column == sortColumn && sorting == SortOrder.Ascending)
                sorting = SortOrder.Descending;
            else
                sorting = SortOrder.Ascending;
            sortColumn = e.Column;
            ForceSort(sortColumn, sorting);
        }

        private void AddItem(MyListViewItem item)
        {
            listViewBrowse.Items.Add(item);
        }

        private void AddRestoreItem(MyListViewItem item)
        {
            listViewRestore.Items.Add(item);
        }

        /// <summary>
        /// Raised on the fetch thread. Keeps the marker and the folder for the next page, appends a
        /// continuation page to the folder's listing so the cache holds the whole folder, and
        /// ends the load.
        /// </summary>
        private void browserManager_eventFilesListed(ArrayList files, string sPath, bool bIsColdStorage, string sNextMarker, bool bIsNextPage)
        {
            CacheItems oCached = bIsNextPage ? (CacheItems)_BrowserCache[Platform.ComputeHashEx(sPath)] : null;
            if (oCached != null)
            {
                ArrayList allFiles = new ArrayList(oCached.files);
                allFiles.AddRange(files);
                files = allFiles;
            }
            NextMarker = sNextMarker;
            VisitedDirs[CurrentIndex] = sPath;
            wait = false;
            PopulateFilesListView(files, sPath, bIsColdStorage);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // nothing to list before a machine is chosen
            if (_CurrentMachine == null)
                return;
            FetchViewFiles(_sCurrentParentPath, _bIsColdStorageCurrentPath, true);
        }

        private void btnBrowserClose_Click(object sender, EventArgs e)
        {
            // Back to the restore-type page when database backup is on, else Later.
            if (Settings.GetInstance()._OnlineSettings.IsDBBackupEnabled())
                GotoPage(Pages.PageResType);
            else
                this.Close();
        }

        private void btnSignInDiff_Click(object sender, EventArgs e)
        {
            txtPassword.Text = "";
            GotoPage(Pages.PageAuth);
            SetAuthIdleState();
        }

        private void btnRestoreViewNext_Click(object sender, EventArgs e)
        {
            if (!IsAnyItemCheckedInView())
            {
                GHelper.GMessageBox(GHelper.GetResourceString("ERR_NO_ITEMS_SELECTED", true),
                    GHelper.GetResourceString("APP_TITLE", true),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1);
                return;
            }
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnResTypeFiles_Click(object sender, EventArgs e)
        {
            // signed in once a machine list has arrived; the file side lists its machines again
            if (_machinesList.Count > 0)
            {
                GotoPage(Pages.PageBrowse);
                this.GetMachines();
            }
            else
                GotoPage(Pages.PageAuth);
        }

        /// <summary>
        /// The database-backup side of the service: server URL, then the machines that hold
        /// database backups, shown in the browse page.
        /// </summary>
        private void btnResTypeSQL_Click(object sender, EventArgs e)
        {
            if (_machinesList.Count == 0)
            {
                GotoPage(Pages.PageAuth);
                return;
            }
            GotoPage(Pages.PageBrowse);
            SetBrowserWorkingState();
            _ServerURLThread = new Thread(delegate()
            {
                sqlbrowserManager.GetServerURL(_UserInfo);
            });
            _ServerURLThread.Name = "GetSQLServerURL";
            _ServerURLThread.Start();
        }

        private void GetSQLMachines()
        {
            _GetMachinesThread = new Thread(delegate()
            {
                sqlbrowserManager.GetMachinesList(_UserInfo);
            });
            _GetMachinesThread.Name = "GetSQLMachines";
            _GetMachinesThread.Start();
        }

        /// <summary>
        /// Account errors are answered as on the file side. A failed connection offers Retry, which
        /// runs the SQL chain again, or Cancel, back to the restore-type page.
        /// </summary>
        void SQLListMachinesErrorHandler(DalvoniaErrorCodes code)
        {
            if (code != DalvoniaErrorCodes.COM_ERROR_URLRESOLVE_FAILED)
            {
                ListMachinesErrorHandler(code);
                return;
            }
            SetBrowserIdleState();
            if (DialogResult.Retry == GHelper.GMessageBox(GHelper.GetResourceString("RESTORE_ERR_FAILED_CONNECTION", true), GHelper.GetResourceString("APP_TITLE", true), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1))
                btnResTypeSQL_Click(this, EventArgs.Empty);
            else
                GotoPage(Pages.PageResType);
        }
    }
}
