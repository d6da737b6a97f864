/*
 * Runs the sign-in and machine and file browsing steps of a restore form. Credentials come from
 * the text boxes or from a Facebook or Google dialog and are stored in _UserInfo. Background
 * threads then ask browserManager for the server URL and the machine list, and the completion and
 * error handlers carry the results back, using BeginInvoke or Invoke where they must reach the UI
 * thread. UpdateMachines fills the machine combo. Choosing a machine saves a copy of _UserInfo and
 * starts a file fetch, and listings arrive through PopulateFilesListView and ListFilesInView,
 * which cache them by path hash, fill the list and sort it. Paired working and idle methods lock
 * and unlock the controls around each request, and ListMachinesErrorHandler turns server codes
 * into messages, a return to the sign-in page, or a retry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Dalvonia.Forms;
using Dalvonia.Helpers;
using QuavaNix.BrowserManage;
using Label = System.Windows.Forms.Label;
using Dalvonia.CommonTypes;
using Dalvonia.Forms.SocialLogin;
using Dalvonia.Theme;
using GetFilesAndFolders;


namespace Dalvonia
{
    public partial class RestoreForm : Form
    {
        #region Authentication Panel Events
        /// <summary>
        /// Checks the typed e-mail and password and stops at the first failure, showing a message
        /// and focusing that field. Otherwise it fills _UserInfo and starts the server URL lookup.
        /// The Retry branch of ListMachinesErrorHandler calls it again, so it reads the text boxes
        /// afresh each time rather than reusing earlier values.
        /// </summary>
        void AuthenticateUser()
        {
            string sUserName = txtUserName.Text;
            if (string.IsNullOrEmpty(sUserName))
            {
                GHelper.GMessageBox(GHelper.GetResourceString("ERR_INVALID_EMAIL", true),
                   GHelper.GetResourceString("APP_TITLE", true),
                   MessageBoxButtons.OK,
                   MessageBoxIcon.None,
                   MessageBoxDefaultButton.Button1);
                txtUserName.Focus();
                return;
            }

            string sPassword = txtPassword.Text;
            if (string.IsNullOrEmpty(sPassword))
            {
                GHelper.GMessageBox(GHelper.GetResourceString("ERR_INVALID_PASSWORD", true),
                   GHelper.GetResourceString("APP_TITLE", true),
                   MessageBoxButtons.OK,
                   MessageBoxIcon.None,
                   MessageBoxDefaultButton.Button1);
                txtPassword.Focus();
                return;
            }
            // The password length must lie between 6 and 31 inclusive. For example, 5 characters
            // fails, 6 and 31 pass, and 32 fails.
            if (sPassword.Length > 31 || sPassword.Length < 6)
            {
                GHelper.GMessageBox(GHelper.GetResourceString("ERR_INVALID_PASSWORD_EX", true),
                   GHelper.GetResourceString("APP_TITLE", true),
                   MessageBoxButtons.OK,
                   MessageBoxIcon.None,
                   MessageBoxDefaultButton.Button1);
                txtPassword.Focus();

                return;
            }

            // The same UserInfo object is reused across attempts, so it is created only when null
            // and goes through Clear before the new credentials are written.
            if (_UserInfo == null)
                _UserInfo = new UserInfo();
            _UserInfo.Clear();
            _UserInfo.UserName = sUserName;
            _UserInfo.Password = sPassword;
            // IsManualLogin marks typed credentials. On Retry, ListMachinesErrorHandler reads it
            // to choose between running AuthenticateUser again and resending the stored social
            // credentials.
            _UserInfo.IsManualLogin = true;


            // The controls are locked before the background lookup starts, so a second sign-in
            // cannot begin while the first one is still in progress.
            SetAuthWorkingState();
            this.GetServerURL();
        }

        /// <summary>
        /// Shows the Facebook sign-in dialog modally and reads ExitCode and UserID from it once it
        /// closes. Unlike AuthenticateUser, this path does not set IsManualLogin.
        /// </summary>
        private void btnFacebook_Click(object sender, EventArgs e)
        {
            if (_UserInfo == null)
                _UserInfo = new GetFilesAndFolders.UserInfo();

            FacebookLogin fbLogin = new FacebookLogin();
            DialogResult loggedin = fbLogin.ShowDialog();
            // Any dialog result except Cancel is looked at: only a successful ExitCode starts the
            // sign-in, a failing one returns the page to idle.
            if (loggedin != DialogResult.Cancel)
            {
                if (fbLogin.ExitCode == DalvoniaSharedLib.DalvoniaErrorCodes.Success)
                {
                    _UserInfo.Clear();
                    _UserInfo.UserName = fbLogin.UserID;
                    // Social sign-in stores the provider user id as both user name and password.
                    _UserInfo.Password = fbLogin.UserID;
                    SetAuthWorkingState();
                    this.GetServerURL();
                }
                else
                    SetAuthIdleState();
            }
            else
                SetAuthIdleState();
        }

        /// <summary>
        /// Mirrors btnFacebook_Click with the Google dialog: it uses the same checks, the same
        /// credential fields and the same move to the working or idle state.
        /// </summary>
        private void btnGoogleSignin_Click(object sender, EventArgs e)
        {
            if (_UserInfo == null)
                _UserInfo = new GetFilesAndFolders.UserInfo();

            GoogleLogin gLogin = new GoogleLogin();
            DialogResult loggedin = gLogin.ShowDialog();
            if (loggedin != DialogResult.Cancel)
            {
                if (gLogin.ExitCode == DalvoniaSharedLib.DalvoniaErrorCodes.Success)
                {
                    _UserInfo.Clear();
                    _UserInfo.UserName = gLogin.UserID;
                    // Same rule as the Facebook path: the provider user id fills both credential
                    // fields, and a failed ExitCode returns the page to idle.
                    _UserInfo.Password = gLogin.UserID;
                    SetAuthWorkingState();
                    this.GetServerURL();
                }
                else
                    SetAuthIdleState();
            }
            else
                SetAuthIdleState();
        }

        /// <summary>
        /// Locks the sign-in controls while a request runs. It can be called from any thread: off
        /// the UI thread, it runs itself again through Invoke with the delegate cached in
        /// _delSwichAuthWork, and it returns after that synchronous call finishes.
        /// </summary>
        private void SetAuthWorkingState()
        {
            try
            {
                if (InvokeRequired)
                {
                    if (_delSwichAuthWork == null)
                        _delSwichAuthWork = SetAuthWorkingState;
                    Invoke(_delSwichAuthWork, new object[] { });
                    return;
                }
                ImgSignInLoaderRestore.Visible = true;
                txtUserName.Enabled = false;
                txtPassword.Enabled = false;
                btnLogin.Enabled = false;
                btnAuthBack.Enabled = false;
                btnFacebook.Enabled = false;
                btnGoogleSignin.Enabled = false;

                btnLogin.BackColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_DISABLED);
                btnLogin.Cursor = Cursors.Default;
                ImgSignInLoaderRestore.BackColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_DISABLED);
                btnAuthBack.Image = GHelper.GetResourceImage("IMG_BACK_DISABLED", this);
                // AuthIdle is set false here and true in SetAuthIdleState, so it records which of
                // the two methods ran last.
                AuthIdle = false;

            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown, so the caller continues even if only
                // some of the controls were changed.
                CoreStaticMembers.ologger.LogException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The counterpart of SetAuthWorkingState: it unlocks the sign-in controls and hides the
        /// loader. It uses the same Invoke pattern with its own cached delegate, _delSwichAuthIdle.
        /// </summary>
        private void SetAuthIdleState()
        {
            try
            {
                if (InvokeRequired)
                {
                    if (_delSwichAuthIdle == null)
                        _delSwichAuthIdle = SetAuthIdleState;
                    Invoke(_delSwichAuthIdle, new object[] { });
                    return;
                }
                txtUserName.Enabled = true;
                txtPassword.Enabled = true;
                btnAuthBack.Enabled = true;
                btnLogin.Enabled = true;
                btnFacebook.Enabled = true;
                btnGoogleSignin.Enabled = true;
                ImgSignInLoaderRestore.Visible = false;

                btnLogin.BackColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_ENABLED);
                btnLogin.Cursor = Cursors.Hand;
                // Only the image of the back button changes here. Its Tag, text and tooltip stay
                // as InitializeAuthPanel or UpdateMachines last set them.
                btnAuthBack.Image = GHelper.GetResourceImage("CANCEL_UI_BUTTON", this);
                AuthIdle = true;
            }
            catch (Exception ex)
            {
                CoreStaticMembers.ologger.LogException(ex.Message, ex);
            }
        }

        private void lnkForgetPasswordRestore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Passes a fixed link id with an empty second argument to LinkBuilder and leaves the
            // form state unchanged.
            LinkBuilder.GetInstance().GoLinkId(297, "");
        }

        /// <summary>
        /// This event can be raised on the lookup thread. BeginInvoke queues
        /// ListMachinesErrorHandler on the UI thread and returns at once, so the raising thread
        /// does not wait for the message boxes the handler shows.
        /// </summary>
        void browserManager_eventServerURLError(DalvoniaSharedLib.DalvoniaErrorCodes code)
        {
            LisMachinesErrorDelegate del = ListMachinesErrorHandler;
            this.BeginInvoke(del, new object[] { code });
        }

        /// <summary>
        /// The same queuing for the SQL lookup, which routes the error code to
        /// SQLListMachinesErrorHandler.
        /// </summary>
        void sqlbrowserManager_eventSQLServerURLError(DalvoniaSharedLib.DalvoniaErrorCodes code)
        {
            SQLListMachinesErrorDelegate del = SQLListMachinesErrorHandler;
            this.BeginInvoke(del, new object[] { code });
        }

        /// <summary>
        /// An empty URL counts as COM_ERROR_URLRESOLVE_FAILED and goes down the error path. A
        /// non-empty URL is stored in _UserInfo.Server before GetMachines, because the machine list
        /// request reads _UserInfo. The method runs on whatever thread raised the event.
        /// </summary>
        void browserManager_eventServerURLComplete(string serverURL)
        {
            if (string.IsNullOrEmpty(serverURL))
            {
                browserManager_eventServerURLError(DalvoniaSharedLib.DalvoniaErrorCodes.COM_ERROR_URLRESOLVE_FAILED);
                return;
            }
            _UserInfo.Server = serverURL;
            this.GetMachines();
        }

        /// <summary>
        /// The SQL version of the handler above: it follows the same empty-URL rule and continues
        /// with GetSQLMachines instead of GetMachines.
        /// </summary>
        void sqlbrowserManager_eventSQLServerURLComplete(string serverURL)
        {
            if (string.IsNullOrEmpty(serverURL))
            {
                sqlbrowserManager_eventSQLServerURLError(DalvoniaSharedLib.DalvoniaErrorCodes.COM_ERROR_URLRESOLVE_FAILED);
                return;
            }
            _UserInfo.Server = serverURL;
            this.GetSQLMachines();
        }

        #endregion

        #region Authentication Panel methods
        private void btnLogin_Click(object sender, EventArgs e)
        {
            AuthenticateUser();
        }

        /// <summary>
        /// Fills the sign-in page texts and images from resources. It sets btnAuthBack.Tag to 0,
        /// which the unboxing in btnAuthBack_Click needs before the first click. The social panel
        /// is shown only when Settings allows social login, and it is then placed directly below
        /// panelAuthControls.
        /// </summary>
        private void InitializeAuthPanel()
        {
            lblRestoreTitleAuth.Text = GHelper.GetResourceString("RESTORE_TITLE", true);
            lblSignIn.Text = GHelper.GetResourceString("IDS_SIGNIN_TO_DALVONIA", true);
            lblUserName.Text = GHelper.GetResourceString("EMAIL", true) + ":";
            lblPassword.Text = GHelper.GetResourceString("PASSWORD", true) + ":";
            btnLogin.Text = GHelper.GetResourceString("SIGN_IN", true);
            lnkForgetPasswordRestore.Text = GHelper.GetResourceString("FORGETPASS_DALVONIA", true);

            btnAuthBack.Visible = true;
            RestoreTip.SetToolTip(btnAuthBack, GHelper.GetResourceString("BTN_BACK", true));
            btnAuthBack.Tag = 0;

            btnAuthBack.Image = GHelper.GetResourceImage("IMG_BACK", this);
            btnAuthBack.Text = GHelper.GetResourceString("BTN_BACK", true);
            btnFacebook.Text = "  " + GHelper.GetResourceString("IDS_FACEBOOK", true);
            btnGoogleSignin.Text = "  " + GHelper.GetResourceString("IDS_GPLUS", true);
            lblSocialMediaRestore.Text = GHelper.GetResourceString("IDS_SIGNIN_SOCIAL_INFO", true);
            btnFacebook.Image = GHelper.GetResourceImage("FB", this);
            btnGoogleSignin.Image = GHelper.GetResourceImage("GPLUS", this);

            ImgSignInLoaderRestore.Image = GHelper.GetResourceImage("SIGNIN_MINI_LOADER", this);
            if (Settings.GetInstance().AllowSocialLogin())
            {
                pnlSocialMediaRestore.Visible = true;
                pnlSocialMediaRestore.Top = panelAuthControls.Bottom;
                pnlSocialMediaRestore.Left = panelAuthControls.Left;
            }
            else
                pnlSocialMediaRestore.Visible = false;
            // Centres the label horizontally in panelAuth. For example, with a panel width of 400
            // and a label width of 120, Left becomes 200 - 60 = 140.
            lblSignIn.Left = (panelAuth.Width / 2) - (lblSignIn.Width / 2);
            LoadAuthenticationColors();
        }

        private void btnAuthBack_Click(object sender, EventArgs e)
        {
            // Tag 0 means the button acts as Back and 1 means Cancel. UpdateMachines sets it to 1
            // when the account has no machines, and back to 0 when it has some.
            if ((int)btnAuthBack.Tag == 0) // back
            {
                if (Settings.GetInstance()._OnlineSettings.IsDBBackupEnabled())
                    GotoPage(Pages.PageResType);//from restore to Database Type
                else
                    GotoPage(Pages.PageBrowse);
            }
            else //cancel
            {
                // Cancel closes the whole form rather than changing pages.
                this.Close();
            }
        }


        #endregion

        #region Browser Panel Methods
        /// <summary>
        /// Sets up the browse page: its texts and tooltips, the small-icon image list, the column
        /// layout of both list views and the positions of the links and the checkbox.
        /// </summary>
        private void InitializeBrowserViewPanel()
        {
            lblRestoreTitleBrowse.Text = GHelper.GetResourceString("RESTORE_TITLE", true);
            lblComputerName.Text = GHelper.GetResourceString("LBL_COMPUTER_NAME", true) + ":";

            btnRefresh.BackgroundImage = GHelper.GetResourceImage("BTN_REFRESH", this);

            lblNoItems.Text = GHelper.GetResourceString("ERR_NO_ITEMS_IN_VIEW", true);
            lblNoItems.Visible = false;

            ImgLoader.Image = GHelper.GetResourceImage("RESTORE_LOADER", this);

            //Selected Panel 
            lnkSelectAll.Text = GHelper.GetResourceString("SELECT_ALL", true);
            lnkClearAll.Text = GHelper.GetResourceString("CLEAR_ALL", true);
            btnSignInDiff.Text = GHelper.GetResourceString("RESTORE_DIFF_LOCATION", true);

            RestoreTip.SetToolTip(btnAddItemSelected, GHelper.GetResourceString("MYCOMPUTER_XP", true));
            RestoreTip.SetToolTip(btnRemoveItemSelected, GHelper.GetResourceString("REMOVE", true));

            btnRemoveItemSelected.BackColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_DISABLED);
            btnRemoveItemSelected.Enabled = false;
            lblSelectedNoItems.Text = GHelper.GetResourceString("ERR_NO_ITEMS_SELECTED", true);
            lblSelectedNoItems.Visible = false;

            btnRestoreViewNext.Image = GHelper.GetResourceImage("IMG_NEXT", this);
            btnRestoreViewNext.Text = GHelper.GetResourceString("BTN_NEXT", true);

            RestoreTip.SetToolTip(btnRestoreViewNext, GHelper.GetResourceString("BTN_NEXT", true));
            RestoreTip.SetToolTip(btnRefresh, GHelper.GetResourceString("REFRESH", true));

            // With database backup enabled, this button acts as Back; otherwise it is shown as
            // Later with the cancel image.
            if (Settings.GetInstance()._OnlineSettings.IsDBBackupEnabled())
            {
                btnBrowserClose.Image = GHelper.GetResourceImage("IMG_BACK", this);
                btnBrowserClose.Text = GHelper.GetResourceString("BTN_BACK", true);
                RestoreTip.SetToolTip(btnBrowserClose, GHelper.GetResourceString("BTN_BACK", true));
            }
            else
            {
                btnBrowserClose.Image = GHelper.GetResourceImage("CANCEL_UI_BUTTON", this);
                btnBrowserClose.Text = GHelper.GetResourceString("ID_LATER", true);
                RestoreTip.SetToolTip(btnBrowserClose, GHelper.GetResourceString("ID_LATER", true));
            }

            System.Drawing.Image imgSmallFolder = GHelper.GetResourceImage("FOLDER_ICON", this);
            System.Drawing.Image imgSmallUnknown = GHelper.GetResourceImage("FILE_ICON", this);
            System.Drawing.Image imgSmallDesktop = GHelper.GetResourceImage("DESKTOP_ICO_LIST", this);
            System.Drawing.Image imgSmallDocs = GHelper.GetResourceImage("DOCS_ICO_LIST", this);
            System.Drawing.Image imgSmallPictures = GHelper.GetResourceImage("PIC_ICO_LIST", this);
            System.Drawing.Image imgSmallVideos = GHelper.GetResourceImage("VID_ICO_LIST", this);
            System.Drawing.Image imgSmallMusic = GHelper.GetResourceImage("MUSIC_ICO_LIST", this);
            System.Drawing.Image imgSmallNetwork = GHelper.GetResourceImage("NET_ICO_LIST", this);
            System.Drawing.Image imgSmallColdStorage = GHelper.GetResourceImage("COLDSTORAGE_ICO_LIST", this);

            // The order of the Add calls fixes each image's index in the list: folder 0, file 1,
            // desktop 2, documents 3, pictures 4, videos 5, music 6, network 7 and cold storage 8.
            // Anything that picks images by index depends on this order.
            ImageList imagelist = new ImageList();
            imagelist.Images.Add(imgSmallFolder);
            imagelist.Images.Add(imgSmallUnknown);
            imagelist.Images.Add(imgSmallDesktop);
            imagelist.Images.Add(imgSmallDocs);
            imagelist.Images.Add(imgSmallPictures);
            imagelist.Images.Add(imgSmallVideos);
            imagelist.Images.Add(imgSmallMusic);
            imagelist.Images.Add(imgSmallNetwork);
            imagelist.Images.Add(imgSmallColdStorage);

            // The icon size is square, taken from GetBitmapOnDpi for the form's horizontal DPI. It
            // is applied after the list is attached to listViewBrowse.
            int iDPIBased = GetBitmapOnDpi(DpiChecker.Instance(this).dpiHorizontalResolution);
            listViewBrowse.SmallImageList = imagelist;
            this.listViewBrowse.SmallImageList.ImageSize = new System.Drawing.Size(iDPIBased, iDPIBased);


            // Columns are added in the order name, date, size, versions. ListFilesInView reads
            // SubItems[2] and resizes Columns[1] to Columns[3] by index, so a different order
            // would size the wrong columns.
            listViewBrowse.Columns.Clear();
            ColumnHeader nameColumn = new ColumnHeader();
            nameColumn.Name = "_Name";
            nameColumn.Text = GHelper.GetResourceString("LISTVIEW_NAME_HEADER", true);
            nameColumn.Width = 300;
            nameColumn.TextAlign = HorizontalAlignment.Left;

            ColumnHeader modDateColumn = new ColumnHeader();
            modDateColumn.Name = "Date";
            modDateColumn.Text = GHelper.GetResourceString("LISTVIEW_DATEMOD_HEADER", true);
            modDateColumn.Width = 200;
            modDateColumn.TextAlign = HorizontalAlignment.Left;

            ColumnHeader SizeColumn = new ColumnHeader();
            SizeColumn.Name = "_Size";
            SizeColumn.Text = GHelper.GetResourceString("LISTVIEW_SIZE_HEADER", true);
            SizeColumn.Width = 100;
            SizeColumn.TextAlign = HorizontalAlignment.Left;

            ColumnHeader VersionColumn = new ColumnHeader();
            VersionColumn.Name = "_versions";
            VersionColumn.Text = "";
            VersionColumn.Width = 150;
            VersionColumn.TextAlign = HorizontalAlignment.Left;

            listViewBrowse.Columns.Add(nameColumn);
            listViewBrowse.Columns.Add(modDateColumn);
            listViewBrowse.Columns.Add(SizeColumn);
            listViewBrowse.Columns.Add(VersionColumn);

            listViewRestore.Columns.Clear();
            ColumnHeader pathColumn = new ColumnHeader();
            pathColumn.Name = "_Path";
            pathColumn.Text = GHelper.GetResourceString("PATH", true);
            pathColumn.Width = 340;
            pathColumn.TextAlign = HorizontalAlignment.Left;
            listViewRestore.Columns.Add(pathColumn);

            //setting lef for some controls in the panel
            lnkSelectAll.Left = listViewBrowse.Left;
            lnkClearAll.Left = lnkSelectAll.Right + 5;
            // The checkbox moves left to the list's edge when both links are hidden. Otherwise it
            // sits 50 pixels after lnkClearAll; for example, a Right of 200 gives a Left of 250.
            if (lnkSelectAll.Visible == false && lnkClearAll.Visible == false)
            {
                ckbShowDeleted.Left = listViewBrowse.Left;
            }
            else
            {
                ckbShowDeleted.Left = lnkClearAll.Right + 50;
            }
            ckbShowDeleted.CheckState = CheckState.Unchecked;
            ckbShowDeleted.Text = GHelper.GetResourceString("IDS_SHOW_DELETED_RESTORE", true);

            imgLeftCrumb.Image = GHelper.GetResourceImage("rLeft", this);
            imgLeftCrumb.SizeMode = PictureBoxSizeMode.Zoom;
            ImgRightBar.Image = GHelper.GetResourceImage("rRight", this);
            ImgRightBar.SizeMode = PictureBoxSizeMode.Zoom;
            MachinesCBox.Left = lblComputerName.Right + 2;
            btnRefresh.Left = MachinesCBox.Right + 2;
            btnSignInDiff.Visible = Settings.GetInstance().AllowRestoreFromDifferentAccount();

            // Scroll bars are turned on only in netbook mode or when the form's height or width
            // was adjusted.
            if (_bIsNetBookMode || _FormHeightAdjusted || _FormWidthAdjusted)
                ShowScrollBars();

            // These widths run after the ones set at creation and replace them. The final widths
            // are name 150, date 100, size 50, versions 75 and path 350.
            listViewBrowse.Columns[0].Width = 150;
            listViewBrowse.Columns[1].Width = 100;
            listViewBrowse.Columns[2].Width = 50;
            listViewBrowse.Columns[3].Width = 75;
            listViewRestore.Columns[0].Width = 350;

            LoadBrowseColors();
        }//InitializeBrowserViewPanel


        private void LoadBrowsePanel()
        {
            // Reads the different-account setting again each time the browse page is loaded, so a
            // change made after InitializeBrowserViewPanel takes effect.
            btnSignInDiff.Visible = Settings.GetInstance().AllowRestoreFromDifferentAccount();
        }

        /// <summary>
        /// Starts the server URL lookup on a new thread after switching the browse page to its
        /// working state. No result is returned here: browserManager reports it through events, and
        /// the handlers in this class turn those into GetMachines or an error.
        /// </summary>
        private void GetServerURL()
        {
            SetBrowserWorkingState();

            if (_ServerURLThread != null)
            {
                if (_ServerURLThread.IsAlive)
                {
                    // Abort followed by Join waits until the earlier lookup thread has ended, so
                    // two lookups started here do not overlap.
                    _ServerURLThread.Abort();
                    _ServerURLThread.Join();
                }

            }
            // The delegate reads the _UserInfo field when the thread runs, not when the thread is
            // created.
            _ServerURLThread = new System.Threading.Thread(delegate()
            {
                browserManager.GetServerURL(_UserInfo);
            });
            _ServerURLThread.Name = "GetServerURL";
            _ServerURLThread.Start();
        }
        /// <summary>
        /// The same pattern as GetServerURL for the machine list: it stops and joins any running
        /// list thread, then starts a new one on the current _UserInfo.
        /// </summary>
        private void GetMachines()
        {
            SetBrowserWorkingState();
            if (_GetMachinesThread != null && _GetMachinesThread.IsAlive)
            {
                _GetMachinesThread.Abort();
                _GetMachinesThread.Join();
            }
            _GetMachinesThread = new System.Threading.Thread(delegate()
            {

                browserManager.GetMachinesList(_UserInfo);
            });
            _GetMachinesThread.Name = "GetMachines";
            _GetMachinesThread.Start();
        }

        /// <summary>
        /// Handles a change of machine in the combo. It empties the restore selection, resolves the
        /// machine's GUID, updates _UserInfo and saves a copy of it, clears the folder cache and
        /// starts a fresh file fetch. Any exception, for example a null SelectedValue, falls to the
        /// outer catch and returns the page to idle.
        /// </summary>
        private void MachineSelectionChanged(Object senders, EventArgs args)
        {
            try
            {
                listViewRestore.Items.Clear();
                btnRemoveItemSelected.BackColor = ThemeLoader.GetColor(ColorIds.IDC_LINK_DISABLED);
                btnRemoveItemSelected.Enabled = false;
                lblSelectedNoItems.Visible = true;

                string sGUID = MachinesCBox.SelectedValue.ToString();
                // Only a value of exactly 32 characters is treated as a machine GUID. Any other
                // value leaves the page idle with nothing fetched.
                if (sGUID.Length == 32)
                {
                    try
                    {
                        _machinesList.TryGetValue(sGUID, out _CurrentMachine);
                    }
                    catch (Exception)
                    {
                    }

                    // After these lines, _UserInfo.GUID holds oldGUID. That is a value left there
                    // beforehand if one was set, otherwise the GUID just selected. oldGUID is
                    // emptied once the fetch has started.
                    if (string.IsNullOrEmpty(oldGUID))
                        oldGUID = sGUID;
                    SetBrowserWorkingState();
                    if (string.IsNullOrEmpty(oldGUID))
                        _UserInfo.GUID = sGUID;
                    else
                        _UserInfo.GUID = oldGUID;
                    _UserInfo.MachineFlags = _CurrentMachine.MachineFlags;
                    _UserInfo.MachineStatus = _CurrentMachine.MachineStatus;
                    // This copy is what ListMachinesErrorHandler restores after a failed request,
                    // so it records the last machine selection that got this far.
                    _OriginalUserInfo = new UserInfo(_UserInfo);
                    // Cache keys are hashes of the folder path alone, so entries from the previous
                    // machine must go before any path of the new one is looked up.
                    _BrowserCache.Clear();
                    FetchViewFiles("", false, true);
                    oldGUID = "";
                }
                else
                {
                    // A value that is not 32 characters long does not start a fetch.
                    SetBrowserIdleState();
                    oldGUID = "";
                }

            }
            catch (Exception)
            {
                SetBrowserIdleState();


            }

        }

        /// <summary>
        /// Runs on the UI thread, queued by PopulateFilesListView with args in the order files,
        /// path, cold-storage flag. It fills listViewBrowse, records the current path, and on the
        /// first listing after sign-in moves on from the sign-in page.
        /// </summary>
        private void ListFilesInView(object[] args)
        {
            ArrayList files = (ArrayList)args[0];
            string sPath = (string)args[1];
            bool bIsColdStorage = (bool)args[2];

            listViewBrowse.Items.Clear();
            if (files.Count > 0)
            {
                // Only non-empty listings are cached, keyed by the path hash. A later listing of
                // the same path overwrites the entry, and failures while caching are ignored.
                ulong hash = Platform.ComputeHashEx(sPath);

                try
                {
                    CacheItems cs = new CacheItems();
                    cs.FolderPath = sPath;
                    cs.files = files;

                    _BrowserCache[hash] = cs;
                }
                catch (Exception)
                {
                }

                // BeginUpdate and EndUpdate keep the list from redrawing for each added item.
                listViewBrowse.BeginUpdate();

                foreach (Files file in files)
                {
                    AddItemstoList(file, sPath);
                }


                listViewBrowse.EndUpdate();
                // The three columns are auto-sized only if at least one item has non-empty size
                // text. The resize runs again for every such item, with the same result each time.
                foreach (ListViewItem item in listViewBrowse.Items)
                {
                    if (item.SubItems[2].Text != "")
                    {
                        listViewBrowse.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                        listViewBrowse.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                        listViewBrowse.Columns[3].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    }
                }

                // Listings are sorted ascending on the name column unless a sort order and column
                // were already chosen.
                if (sorting == SortOrder.None)
                    sorting = SortOrder.Ascending;

                if (sortColumn == -1)
                    sortColumn = 0;
                // An earlier sort thread gets up to 5000 ms to finish on its own and is aborted
                // only if it is still running after that.
                if (_tsortThread != null)
                {
                    if (_tsortThread.IsAlive)
                    {
                        //use more co-operative way of shutting down
                        bool bTimedOut = !_tsortThread.Join(5000);
                        if (bTimedOut)
                            _tsortThread.Abort();
                    }

                }
                _tsortThread = new System.Threading.Thread(ForceSortThread);
                _tsortThread.Start();
            }
            // The path, the cold-storage flag and the empty-list label are updated even when the
            // listing has no files.
            _sCurrentParentPath = sPath;
            _bIsColdStorageCurrentPath = bIsColdStorage;
            SetBrowserIdleState();
            if (files.Count > 0)
                lblNoItems.Visible = false;
            else
                lblNoItems.Visible = true;
            txtPath = _sCurrentParentPath;
            this.makeNavButtons();
            // Still being on the sign-in page means this is the first listing after signing in.
            // The database-type page is chosen only if MSSQL is installed, restore is enabled and
            // _machinesList exists; any other case goes to the browse page.
            if (_CurrentPage == Pages.PageAuth)
            {
                if (DalvoniaSharedLib.MSSQLVerifier.IsMSSQLInstalled())
                {
                    if (Settings.GetInstance()._OnlineSettings.IsRestoreEnabled() && _machinesList != null)
                        GotoPage(Pages.PageResType);
                    else
                        GotoPage(Pages.PageBrowse);
                }
                else
                    GotoPage(Pages.PageBrowse);
            }
        }

        /// <summary>
        /// Runs on the helper thread and hands the work to the UI thread with Invoke. The helper
        /// thread waits there until ForceSort has sorted by the current sortColumn and sorting.
        /// </summary>
        private void ForceSortThread()
        {
            if (this.InvokeRequired)
                this.Invoke(new ForceSortDelegate(this.ForceSortThread));
            else
                ForceSort(sortColumn, sorting);
        }

        /// <summary>
        /// NOTE: never use this method to call it from inside of engine callback because all below works
        /// are executed on UI thread and this means a deadlock for server engine
        /// </summary>
        /// <param name="files"></param>
        /// <param name="sPath"></param>
        /// <param name="bIsColdStorage"></param>
        private void PopulateFilesListView(ArrayList files, string sPath, bool bIsColdStorage)
        {
            // The three values travel as one object[]. That array is wrapped in another array so
            // BeginInvoke passes it as the single args parameter of ListFilesInView.
            object[] args = new object[3];
            args[0] = files;
            args[1] = sPath;
            args[2] = bIsColdStorage;
            UpdateFilesListDel del = ListFilesInView;
            BeginInvoke(del, new object[] { args });
        }

        /// <summary>
        /// One cached folder listing: the folder's path and its files, stored in _BrowserCache
        /// under the hash of that path.
        /// </summary>
        class CacheItems
        {
            public string FolderPath;
            public ArrayList files;
        }

        /// <summary>
        /// Receives the machine list for the signed-in account. With machines, it binds them to the
        /// combo, selects the machine in _UserInfo.GUID or else the first one, rebuilds
        /// _machinesList and runs the selection handler. Without machines, it returns to the
        /// sign-in page and shows a message.
        /// </summary>
        private void UpdateMachines(List<MachineItem> Machines, PlanInfo PlanInfo)
        {
            // An empty machine list is not final for ADFS plans. The request is sent once more
            // with the user name as password; a second empty list shows the message.
            if (Machines.Count == 0)
            {
                if (PlanInfo != null)
                {
                    _UserInfo.PlanInfo = PlanInfo;
                    if (PlanInfo.IsADFS && _UserInfo.Password != _UserInfo.UserName)
                    {
                        _UserInfo.Password = _UserInfo.UserName;
                        _GetMachinesThread = new System.Threading.Thread(delegate()
                        {

                            browserManager.GetMachinesList(_UserInfo);
                        });
                        _GetMachinesThread.Name = "ListMachines";
                        _GetMachinesThread.Start();
                        return;
                    }
                }
                // With no machines, the back button becomes Later with Tag 1, so its next click
                // closes the form.
                btnAuthBack.Image = GHelper.GetResourceImage("CANCEL_UI_BUTTON", this);
                btnAuthBack.Text = GHelper.GetResourceString("ID_LATER", true);
                RestoreTip.SetToolTip(btnAuthBack, GHelper.GetResourceString("ID_LATER", true));
                btnAuthBack.Tag = 1;

                SetAuthIdleState();
                GotoPage(Pages.PageAuth);
                GHelper.GMessageBox(GHelper.GetResourceString("ERR_NO_MACHINES", true),
                  GHelper.GetResourceString("APP_TITLE", true),
                  MessageBoxButtons.OK,
                  MessageBoxIcon.Asterisk,
                  MessageBoxDefaultButton.Button1);
                return;
            }
            btnAuthBack.Image = GHelper.GetResourceImage("IMG_BACK", this);
            btnAuthBack.Text = GHelper.GetResourceString("BTN_BACK", true);
            RestoreTip.SetToolTip(btnAuthBack, GHelper.GetResourceString("BTN_BACK", true));
            btnAuthBack.Tag = 0;
            // Binding the data source and its members can raise SelectedValueChanged. The handler
            // is detached while the combo is set up, so MachineSelectionChanged does not run on a
            // half-configured combo.
            MachinesCBox.SelectedValueChanged -= MachineSelectionChanged;
            MachinesCBox.DataSource = Machines;
            MachinesCBox.DisplayMember = "MachineName";
            MachinesCBox.ValueMember = "MachineGUID";
            MachinesCBox.SelectedValueChanged += MachineSelectionChanged;
            if (!string.IsNullOrEmpty(_UserInfo.GUID))
            {
                foreach (var item in MachinesCBox.Items)
                {
                    MachineItem mi = (MachineItem)item;
                    // The GUID is compared ignoring case, so "ABC" and "abc" match. With no match,
                    // the combo keeps the selection it had after binding.
                    if (string.Compare(_UserInfo.GUID, mi.MachineGUID, true) == 0)
                    {
                        MachinesCBox.SelectedItem = item;
                        break;
                    }
                }
            }
            else
                MachinesCBox.SelectedItem = MachinesCBox.Items[0];

            // A duplicate GUID makes Add throw, and the catch skips it, so the first machine with
            // a given GUID is the one kept.
            _machinesList.Clear();
            foreach (MachineItem mi in Machines)
            {
                try
                {
                    _machinesList.Add(mi.MachineGUID, mi);
                }
                catch
                {
                }
            }
            // Setting SelectedItem above may already have fired the handler before _machinesList
            // was rebuilt. This explicit call runs the selection again with the filled dictionary.
            MachineSelectionChanged(this, null);
        }

        /// <summary>
        /// Runs on the UI thread, queued from browserManager_eventServerURLError. Account and
        /// credential errors show a message and return to an idle sign-in page. Any other code
        /// offers Retry or Cancel.
        /// </summary>
        void ListMachinesErrorHandler(DalvoniaSharedLib.DalvoniaErrorCodes code)
        {
            // The browse page leaves its working state before any message box is shown.
            SetBrowserIdleState();
            // the credentials that failed, which a Retry of a social sign-in uses again
            UserInfo oFailedUserInfo = _UserInfo;
            // Restores the credentials saved at the last successful machine selection. Before the
            // first one there is no snapshot, and _UserInfo is kept.
            if (_OriginalUserInfo != null)
                _UserInfo = new UserInfo(_OriginalUserInfo);
            switch (code)
            {
                case DalvoniaSharedLib.DalvoniaErrorCodes.SERV_ERROR_PASSWORD:
                case DalvoniaSharedLib.DalvoniaErrorCodes.SERV_ERROR_NO_ACCOUNT_FOUND:
                case DalvoniaSharedLib.DalvoniaErrorCodes.COM_ERROR_SERVERCON_FAILED:
                    GHelper.GMessageBox(GHelper.GetResourceString("ERR_ONLINE_AUTHENTICATION", true),
                        GHelper.GetResourceString("APP_TITLE", true)
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Error
                        , MessageBoxDefaultButton.Button1);
                    this.SetAuthIdleState();
                    GotoPage(Pages.PageAuth);
                    return;
                case DalvoniaSharedLib.DalvoniaErrorCodes.SERV_ERROR_BLOCKED_USER:
                    GHelper.GMessageBox(GHelper.GetResourceString("IDS_USER_BLOCKED", true),
                        GHelper.GetResourceString("APP_TITLE", true),
                        MessageBoxButtons.OK
                        , MessageBoxIcon.Error
                        , MessageBoxDefaultButton.Button1);
                    this.SetAuthIdleState();
                    GotoPage(Pages.PageAuth);
                    return;
                case DalvoniaSharedLib.DalvoniaErrorCodes.SERV_ERROR_ACCOUNT_EXPIRED:
                    AccountExpiredMessage msg = new AccountExpiredMessage();
                    msg.ShowInTaskbar = true;
                    msg.StartPosition = FormStartPosition.CenterScreen;
                    msg.ShowDialog();
                    this.SetAuthIdleState();
                    GotoPage(Pages.PageAuth);
                    return;
                case DalvoniaSharedLib.DalvoniaErrorCodes.SERV_ERROR_ACCOUNT_SUSPENDED:
                case DalvoniaSharedLib.DalvoniaErrorCodes.SERV_ERR_ACCOUNT_SUSPENDED:
                    GHelper.GMessageBox(GHelper.GetResourceString("ERR_ONLINE_ACCOUNT_SUSPENDED", true), GHelper.GetResourceString("APP_TITLE", true), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    this.SetAuthIdleState();
                    GotoPage(Pages.PageAuth);
                    return;
                case DalvoniaSharedLib.DalvoniaErrorCodes.SERV_ERROR_SEARCHONLY_USER_ACCOUNT:
                    GHelper.GMessageBox(GHelper.GetResourceString("IDS_SEARCH_ONLY_USER_ERROR", true), GHelper.GetResourceString("APP_TITLE", true), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    this.SetAuthIdleState();
                    GotoPage(Pages.PageAuth);
                    // This case ends with break rather than return. Nothing follows the switch, so
                    // the effect is the same as in the other cases.
                    break;
                case DalvoniaSharedLib.DalvoniaErrorCodes.SERV_ERROR_BLOCKED_USER_IP_ADDRESS:
                    GHelper.GMessageBox(GHelper.GetResourceString("IDS_STATUS_ACCOUNT_BLOCKED_IP_ADDRESS", true), GHelper.GetResourceString("APP_TITLE", true), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    this.SetAuthIdleState();
                    GotoPage(Pages.PageAuth);
                    return;

                default:
                    // Retry repeats the step that failed: the machine list when on the browse
                    // page, otherwise the whole sign-in starting with the server URL, a social
                    // one with the same user id.
                    if (System.Windows.Forms.DialogResult.Retry == GHelper.GMessageBox(
                       GHelper.GetResourceString("RESTORE_ERR_FAILED_CONNECTION", true),
                       GHelper.GetResourceString("APP_TITLE", true),
                       MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1))
                    {
                        if (_CurrentPage == Pages.PageBrowse)
                            this.GetMachines();
                        else if (oFailedUserInfo.IsManualLogin)
                            this.AuthenticateUser();
                        else
                        {
                            // _UserInfo is set back to the failed credentials here, because the
                            // copy restored above may come from an earlier sign-in.
                            _UserInfo = oFailedUserInfo;
                            SetAuthWorkingState();
                            this.GetServerURL();
                        }
                    }
                    else
                    {
                        // Cancel leaves the retry and returns the user to an idle sign-in page.
                        this.SetAuthIdleState();
                        GotoPage(Pages.PageAuth);
                    }
                    break;
            }
        }



        #endregion
    }

}
