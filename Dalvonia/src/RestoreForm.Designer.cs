namespace Dalvonia
{
    partial class RestoreForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Three pages filling the window, one shown at a time: sign-in, browse, restore type.
        /// Texts set by InitializeAuthPanel and InitializeBrowserViewPanel are left empty here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelAuth = new System.Windows.Forms.Panel();
            this.lblRestoreTitleAuth = new System.Windows.Forms.Label();
            this.lblSignIn = new System.Windows.Forms.Label();
            this.panelAuthControls = new System.Windows.Forms.Panel();
            this.lblUserName = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.lblPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lnkForgetPasswordRestore = new System.Windows.Forms.LinkLabel();
            this.btnLogin = new System.Windows.Forms.Button();
            this.ImgSignInLoaderRestore = new System.Windows.Forms.PictureBox();
            this.pnlSocialMediaRestore = new System.Windows.Forms.Panel();
            this.lblSocialMediaRestore = new System.Windows.Forms.Label();
            this.btnFacebook = new System.Windows.Forms.Button();
            this.btnGoogleSignin = new System.Windows.Forms.Button();
            this.btnAuthBack = new System.Windows.Forms.Button();
            this.panelBrowse = new System.Windows.Forms.Panel();
            this.lblRestoreTitleBrowse = new System.Windows.Forms.Label();
            this.lblComputerName = new System.Windows.Forms.Label();
            this.MachinesCBox = new System.Windows.Forms.ComboBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.imgLeftCrumb = new System.Windows.Forms.PictureBox();
            this.panelNavServer = new System.Windows.Forms.Panel();
            this.ImgRightBar = new System.Windows.Forms.PictureBox();
            this.lblNoItems = new System.Windows.Forms.Label();
            this.pnlSettingsLoader = new System.Windows.Forms.Panel();
            this.ImgLoader = new System.Windows.Forms.PictureBox();
            this.listViewBrowse = new DalvoniaListViewLib.MyListView();
            this.btnAddItemSelected = new System.Windows.Forms.Button();
            this.btnRemoveItemSelected = new System.Windows.Forms.Button();
            this.lblSelectedNoItems = new System.Windows.Forms.Label();
            this.listViewRestore = new DalvoniaListViewLib.MyListView();
            this.lnkSelectAll = new System.Windows.Forms.LinkLabel();
            this.lnkClearAll = new System.Windows.Forms.LinkLabel();
            this.ckbShowDeleted = new System.Windows.Forms.CheckBox();
            this.btnBrowserClose = new System.Windows.Forms.Button();
            this.btnSignInDiff = new System.Windows.Forms.Button();
            this.btnRestoreViewNext = new System.Windows.Forms.Button();
            this.panelResType = new System.Windows.Forms.Panel();
            this.lblRestoreTitleResType = new System.Windows.Forms.Label();
            this.btnResTypeFiles = new System.Windows.Forms.Button();
            this.btnResTypeSQL = new System.Windows.Forms.Button();
            this.RestoreTip = new System.Windows.Forms.ToolTip(this.components);
            this.panelAuth.SuspendLayout();
            this.panelAuthControls.SuspendLayout();
            this.pnlSocialMediaRestore.SuspendLayout();
            this.panelBrowse.SuspendLayout();
            this.pnlSettingsLoader.SuspendLayout();
            this.panelResType.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelAuth
            // 
            this.panelAuth.Controls.Add(this.lblRestoreTitleAuth);
            this.panelAuth.Controls.Add(this.lblSignIn);
            this.panelAuth.Controls.Add(this.panelAuthControls);
            this.panelAuth.Controls.Add(this.pnlSocialMediaRestore);
            this.panelAuth.Controls.Add(this.btnAuthBack);
            this.panelAuth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAuth.Name = "panelAuth";
            this.panelAuth.Size = new System.Drawing.Size(800, 560);
            // 
            // lblRestoreTitleAuth
            // 
            this.lblRestoreTitleAuth.AutoSize = true;
            this.lblRestoreTitleAuth.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.lblRestoreTitleAuth.Location = new System.Drawing.Point(20, 15);
            this.lblRestoreTitleAuth.Name = "lblRestoreTitleAuth";
            // 
            // lblSignIn
            // 
            this.lblSignIn.AutoSize = true;
            this.lblSignIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.lblSignIn.Location = new System.Drawing.Point(200, 70);
            this.lblSignIn.Name = "lblSignIn";
            // 
            // panelAuthControls
            // 
            this.panelAuthControls.Controls.Add(this.ImgSignInLoaderRestore);
            this.panelAuthControls.Controls.Add(this.lblUserName);
            this.panelAuthControls.Controls.Add(this.txtUserName);
            this.panelAuthControls.Controls.Add(this.lblPassword);
            this.panelAuthControls.Controls.Add(this.txtPassword);
            this.panelAuthControls.Controls.Add(this.lnkForgetPasswordRestore);
            this.panelAuthControls.Controls.Add(this.btnLogin);
            this.panelAuthControls.Location = new System.Drawing.Point(200, 110);
            this.panelAuthControls.Name = "panelAuthControls";
            this.panelAuthControls.Size = new System.Drawing.Size(400, 200);
            // 
            // lblUserName
            // 
            this.lblUserName.AutoSize = true;
            this.lblUserName.Location = new System.Drawing.Point(0, 10);
            this.lblUserName.Name = "lblUserName";
            // 
            // txtUserName
            // 
            this.txtUserName.Location = new System.Drawing.Point(0, 30);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(400, 22);
            this.txtUserName.TabIndex = 0;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(0, 65);
            this.lblPassword.Name = "lblPassword";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(0, 85);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(400, 22);
            this.txtPassword.TabIndex = 1;
            // 
            // lnkForgetPasswordRestore
            // 
            this.lnkForgetPasswordRestore.AutoSize = true;
            this.lnkForgetPasswordRestore.Location = new System.Drawing.Point(0, 115);
            this.lnkForgetPasswordRestore.Name = "lnkForgetPasswordRestore";
            this.lnkForgetPasswordRestore.TabIndex = 3;
            this.lnkForgetPasswordRestore.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkForgetPasswordRestore_LinkClicked);
            // 
            // btnLogin
            // 
            this.btnLogin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLogin.ForeColor = System.Drawing.Color.White;
            this.btnLogin.Location = new System.Drawing.Point(0, 145);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(400, 36);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // ImgSignInLoaderRestore: the spinner inside the sign-in button while signing in
            // 
            this.ImgSignInLoaderRestore.Location = new System.Drawing.Point(366, 153);
            this.ImgSignInLoaderRestore.Name = "ImgSignInLoaderRestore";
            this.ImgSignInLoaderRestore.Size = new System.Drawing.Size(20, 20);
            this.ImgSignInLoaderRestore.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ImgSignInLoaderRestore.Visible = false;
            // 
            // pnlSocialMediaRestore
            // 
            this.pnlSocialMediaRestore.Controls.Add(this.lblSocialMediaRestore);
            this.pnlSocialMediaRestore.Controls.Add(this.btnFacebook);
            this.pnlSocialMediaRestore.Controls.Add(this.btnGoogleSignin);
            this.pnlSocialMediaRestore.Location = new System.Drawing.Point(200, 310);
            this.pnlSocialMediaRestore.Name = "pnlSocialMediaRestore";
            this.pnlSocialMediaRestore.Size = new System.Drawing.Size(400, 80);
            // 
            // lblSocialMediaRestore
            // 
            this.lblSocialMediaRestore.AutoSize = true;
            this.lblSocialMediaRestore.Location = new System.Drawing.Point(0, 10);
            this.lblSocialMediaRestore.Name = "lblSocialMediaRestore";
            // 
            // btnFacebook
            // 
            this.btnFacebook.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnFacebook.Location = new System.Drawing.Point(0, 35);
            this.btnFacebook.Name = "btnFacebook";
            this.btnFacebook.Size = new System.Drawing.Size(195, 36);
            this.btnFacebook.TabIndex = 4;
            this.btnFacebook.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnFacebook.Click += new System.EventHandler(this.btnFacebook_Click);
            // 
            // btnGoogleSignin
            // 
            this.btnGoogleSignin.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnGoogleSignin.Location = new System.Drawing.Point(205, 35);
            this.btnGoogleSignin.Name = "btnGoogleSignin";
            this.btnGoogleSignin.Size = new System.Drawing.Size(195, 36);
            this.btnGoogleSignin.TabIndex = 5;
            this.btnGoogleSignin.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnGoogleSignin.Click += new System.EventHandler(this.btnGoogleSignin_Click);
            // 
            // btnAuthBack
            // 
            this.btnAuthBack.Location = new System.Drawing.Point(20, 505);
            this.btnAuthBack.Name = "btnAuthBack";
            this.btnAuthBack.Size = new System.Drawing.Size(110, 36);
            this.btnAuthBack.TabIndex = 6;
            this.btnAuthBack.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnAuthBack.Click += new System.EventHandler(this.btnAuthBack_Click);
            // 
            // panelBrowse: controls added first lie on top (the "no items" labels and the loader
            // over the lists)
            // 
            this.panelBrowse.Controls.Add(this.lblRestoreTitleBrowse);
            this.panelBrowse.Controls.Add(this.lblComputerName);
            this.panelBrowse.Controls.Add(this.MachinesCBox);
            this.panelBrowse.Controls.Add(this.btnRefresh);
            this.panelBrowse.Controls.Add(this.imgLeftCrumb);
            this.panelBrowse.Controls.Add(this.panelNavServer);
            this.panelBrowse.Controls.Add(this.ImgRightBar);
            this.panelBrowse.Controls.Add(this.pnlSettingsLoader);
            this.panelBrowse.Controls.Add(this.lblNoItems);
            this.panelBrowse.Controls.Add(this.listViewBrowse);
            this.panelBrowse.Controls.Add(this.btnAddItemSelected);
            this.panelBrowse.Controls.Add(this.btnRemoveItemSelected);
            this.panelBrowse.Controls.Add(this.lblSelectedNoItems);
            this.panelBrowse.Controls.Add(this.listViewRestore);
            this.panelBrowse.Controls.Add(this.lnkSelectAll);
            this.panelBrowse.Controls.Add(this.lnkClearAll);
            this.panelBrowse.Controls.Add(this.ckbShowDeleted);
            this.panelBrowse.Controls.Add(this.btnBrowserClose);
            this.panelBrowse.Controls.Add(this.btnSignInDiff);
            this.panelBrowse.Controls.Add(this.btnRestoreViewNext);
            this.panelBrowse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBrowse.Name = "panelBrowse";
            this.panelBrowse.Size = new System.Drawing.Size(800, 560);
            this.panelBrowse.Visible = false;
            // 
            // lblRestoreTitleBrowse
            // 
            this.lblRestoreTitleBrowse.AutoSize = true;
            this.lblRestoreTitleBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.lblRestoreTitleBrowse.Location = new System.Drawing.Point(20, 15);
            this.lblRestoreTitleBrowse.Name = "lblRestoreTitleBrowse";
            // 
            // lblComputerName
            // 
            this.lblComputerName.AutoSize = true;
            this.lblComputerName.Location = new System.Drawing.Point(20, 60);
            this.lblComputerName.Name = "lblComputerName";
            // 
            // MachinesCBox
            // 
            this.MachinesCBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.MachinesCBox.Location = new System.Drawing.Point(100, 56);
            this.MachinesCBox.Name = "MachinesCBox";
            this.MachinesCBox.Size = new System.Drawing.Size(250, 24);
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnRefresh.Location = new System.Drawing.Point(352, 56);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(24, 24);
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // imgLeftCrumb, panelNavServer, ImgRightBar: the breadcrumb bar of the current path
            // 
            this.imgLeftCrumb.Location = new System.Drawing.Point(20, 95);
            this.imgLeftCrumb.Name = "imgLeftCrumb";
            this.imgLeftCrumb.Size = new System.Drawing.Size(8, 26);
            this.panelNavServer.Location = new System.Drawing.Point(28, 95);
            this.panelNavServer.Name = "panelNavServer";
            this.panelNavServer.Size = new System.Drawing.Size(744, 26);
            this.ImgRightBar.Location = new System.Drawing.Point(772, 95);
            this.ImgRightBar.Name = "ImgRightBar";
            this.ImgRightBar.Size = new System.Drawing.Size(8, 26);
            // 
            // pnlSettingsLoader: the spinner over the browse list while a listing loads
            // 
            this.pnlSettingsLoader.Controls.Add(this.ImgLoader);
            this.pnlSettingsLoader.Location = new System.Drawing.Point(190, 260);
            this.pnlSettingsLoader.Name = "pnlSettingsLoader";
            this.pnlSettingsLoader.Size = new System.Drawing.Size(80, 60);
            this.pnlSettingsLoader.Visible = false;
            this.ImgLoader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ImgLoader.Name = "ImgLoader";
            this.ImgLoader.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            // 
            // lblNoItems
            // 
            this.lblNoItems.AutoSize = true;
            this.lblNoItems.BackColor = System.Drawing.SystemColors.Window;
            this.lblNoItems.Location = new System.Drawing.Point(40, 180);
            this.lblNoItems.Name = "lblNoItems";
            this.lblNoItems.Visible = false;
            // 
            // listViewBrowse: the folder being browsed
            // 
            this.listViewBrowse.CheckBoxes = true;
            this.listViewBrowse.FullRowSelect = true;
            this.listViewBrowse.HideSelection = false;
            this.listViewBrowse.Location = new System.Drawing.Point(20, 130);
            this.listViewBrowse.MultiSelect = false;
            this.listViewBrowse.Name = "listViewBrowse";
            this.listViewBrowse.Size = new System.Drawing.Size(440, 310);
            this.listViewBrowse.TabIndex = 0;
            this.listViewBrowse.View = System.Windows.Forms.View.Details;
            this.listViewBrowse.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewBrowse_MouseDoubleClick);
            this.listViewBrowse.Scroll += new System.Windows.Forms.ScrollEventHandler(this.listViewBrowse_Scroll);
            this.listViewBrowse.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listViewBrowse_MouseMove);
            this.listViewBrowse.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewBrowse_ColumnClick);
            // 
            // btnAddItemSelected, btnRemoveItemSelected: between the two lists
            // 
            this.btnAddItemSelected.Location = new System.Drawing.Point(466, 250);
            this.btnAddItemSelected.Name = "btnAddItemSelected";
            this.btnAddItemSelected.Size = new System.Drawing.Size(34, 32);
            this.btnAddItemSelected.TabIndex = 1;
            this.btnAddItemSelected.Text = ">";
            this.btnAddItemSelected.Click += new System.EventHandler(this.btnAddItemSelected_Click);
            this.btnRemoveItemSelected.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRemoveItemSelected.ForeColor = System.Drawing.Color.White;
            this.btnRemoveItemSelected.Location = new System.Drawing.Point(466, 290);
            this.btnRemoveItemSelected.Name = "btnRemoveItemSelected";
            this.btnRemoveItemSelected.Size = new System.Drawing.Size(34, 32);
            this.btnRemoveItemSelected.TabIndex = 2;
            this.btnRemoveItemSelected.Text = "<";
            this.btnRemoveItemSelected.Click += new System.EventHandler(this.btnRemoveItemSelected_Click);
            // 
            // lblSelectedNoItems
            // 
            this.lblSelectedNoItems.AutoSize = true;
            this.lblSelectedNoItems.BackColor = System.Drawing.SystemColors.Window;
            this.lblSelectedNoItems.Location = new System.Drawing.Point(520, 180);
            this.lblSelectedNoItems.Name = "lblSelectedNoItems";
            this.lblSelectedNoItems.Visible = false;
            // 
            // listViewRestore: the restore list
            // 
            this.listViewRestore.FullRowSelect = true;
            this.listViewRestore.HideSelection = false;
            this.listViewRestore.Location = new System.Drawing.Point(506, 130);
            this.listViewRestore.MultiSelect = false;
            this.listViewRestore.Name = "listViewRestore";
            this.listViewRestore.Size = new System.Drawing.Size(274, 310);
            this.listViewRestore.TabIndex = 3;
            this.listViewRestore.View = System.Windows.Forms.View.Details;
            // 
            // lnkSelectAll, lnkClearAll, ckbShowDeleted: under the browse list, Left set in
            // InitializeBrowserViewPanel; the check box has its own row, as it goes to the list's
            // left edge while the pages are not shown yet
            // 
            this.lnkSelectAll.AutoSize = true;
            this.lnkSelectAll.Location = new System.Drawing.Point(20, 447);
            this.lnkSelectAll.Name = "lnkSelectAll";
            this.lnkSelectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSelectAll_LinkClicked);
            this.lnkClearAll.AutoSize = true;
            this.lnkClearAll.Location = new System.Drawing.Point(100, 447);
            this.lnkClearAll.Name = "lnkClearAll";
            this.lnkClearAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkClearAll_LinkClicked);
            this.ckbShowDeleted.AutoSize = true;
            this.ckbShowDeleted.Location = new System.Drawing.Point(20, 469);
            this.ckbShowDeleted.Name = "ckbShowDeleted";
            this.ckbShowDeleted.CheckedChanged += new System.EventHandler(this.ckbShowDeleted_CheckedChanged);
            // 
            // btnBrowserClose, btnSignInDiff, btnRestoreViewNext: the bottom row
            // 
            this.btnBrowserClose.Location = new System.Drawing.Point(20, 505);
            this.btnBrowserClose.Name = "btnBrowserClose";
            this.btnBrowserClose.Size = new System.Drawing.Size(110, 36);
            this.btnBrowserClose.TabIndex = 4;
            this.btnBrowserClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnBrowserClose.Click += new System.EventHandler(this.btnBrowserClose_Click);
            this.btnSignInDiff.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSignInDiff.ForeColor = System.Drawing.Color.White;
            this.btnSignInDiff.Location = new System.Drawing.Point(140, 505);
            this.btnSignInDiff.Name = "btnSignInDiff";
            this.btnSignInDiff.Size = new System.Drawing.Size(250, 36);
            this.btnSignInDiff.TabIndex = 5;
            this.btnSignInDiff.Click += new System.EventHandler(this.btnSignInDiff_Click);
            this.btnRestoreViewNext.Location = new System.Drawing.Point(670, 505);
            this.btnRestoreViewNext.Name = "btnRestoreViewNext";
            this.btnRestoreViewNext.Size = new System.Drawing.Size(110, 36);
            this.btnRestoreViewNext.TabIndex = 6;
            this.btnRestoreViewNext.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.btnRestoreViewNext.Click += new System.EventHandler(this.btnRestoreViewNext_Click);
            // 
            // panelResType: files or MS SQL databases
            // 
            this.panelResType.Controls.Add(this.lblRestoreTitleResType);
            this.panelResType.Controls.Add(this.btnResTypeFiles);
            this.panelResType.Controls.Add(this.btnResTypeSQL);
            this.panelResType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelResType.Name = "panelResType";
            this.panelResType.Size = new System.Drawing.Size(800, 560);
            this.panelResType.Visible = false;
            this.lblRestoreTitleResType.AutoSize = true;
            this.lblRestoreTitleResType.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold);
            this.lblRestoreTitleResType.Location = new System.Drawing.Point(20, 15);
            this.lblRestoreTitleResType.Name = "lblRestoreTitleResType";
            this.lblRestoreTitleResType.Text = "What do you want to restore?";
            this.btnResTypeFiles.Location = new System.Drawing.Point(250, 200);
            this.btnResTypeFiles.Name = "btnResTypeFiles";
            this.btnResTypeFiles.Size = new System.Drawing.Size(300, 50);
            this.btnResTypeFiles.TabIndex = 0;
            this.btnResTypeFiles.Text = "files";
            this.btnResTypeFiles.Click += new System.EventHandler(this.btnResTypeFiles_Click);
            this.btnResTypeSQL.Location = new System.Drawing.Point(250, 270);
            this.btnResTypeSQL.Name = "btnResTypeSQL";
            this.btnResTypeSQL.Size = new System.Drawing.Size(300, 50);
            this.btnResTypeSQL.TabIndex = 1;
            this.btnResTypeSQL.Text = "MS SQL databases";
            this.btnResTypeSQL.Click += new System.EventHandler(this.btnResTypeSQL_Click);
            // 
            // RestoreForm
            // 
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(800, 560);
            this.Controls.Add(this.panelAuth);
            this.Controls.Add(this.panelBrowse);
            this.Controls.Add(this.panelResType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "RestoreForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.panelAuth.ResumeLayout(false);
            this.panelAuth.PerformLayout();
            this.panelAuthControls.ResumeLayout(false);
            this.panelAuthControls.PerformLayout();
            this.pnlSocialMediaRestore.ResumeLayout(false);
            this.pnlSocialMediaRestore.PerformLayout();
            this.panelBrowse.ResumeLayout(false);
            this.panelBrowse.PerformLayout();
            this.pnlSettingsLoader.ResumeLayout(false);
            this.panelResType.ResumeLayout(false);
            this.panelResType.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panelAuth;
        private System.Windows.Forms.Label lblRestoreTitleAuth;
        private System.Windows.Forms.Label lblSignIn;
        private System.Windows.Forms.Panel panelAuthControls;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.LinkLabel lnkForgetPasswordRestore;
        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.PictureBox ImgSignInLoaderRestore;
        private System.Windows.Forms.Panel pnlSocialMediaRestore;
        private System.Windows.Forms.Label lblSocialMediaRestore;
        private System.Windows.Forms.Button btnFacebook;
        private System.Windows.Forms.Button btnGoogleSignin;
        private System.Windows.Forms.Button btnAuthBack;
        private System.Windows.Forms.Panel panelBrowse;
        private System.Windows.Forms.Label lblRestoreTitleBrowse;
        private System.Windows.Forms.Label lblComputerName;
        private System.Windows.Forms.ComboBox MachinesCBox;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.PictureBox imgLeftCrumb;
        private System.Windows.Forms.Panel panelNavServer;
        private System.Windows.Forms.PictureBox ImgRightBar;
        private System.Windows.Forms.Label lblNoItems;
        private System.Windows.Forms.Panel pnlSettingsLoader;
        private System.Windows.Forms.PictureBox ImgLoader;
        private DalvoniaListViewLib.MyListView listViewBrowse;
        private System.Windows.Forms.Button btnAddItemSelected;
        private System.Windows.Forms.Button btnRemoveItemSelected;
        private System.Windows.Forms.Label lblSelectedNoItems;
        private DalvoniaListViewLib.MyListView listViewRestore;
        private System.Windows.Forms.LinkLabel lnkSelectAll;
        private System.Windows.Forms.LinkLabel lnkClearAll;
        private System.Windows.Forms.CheckBox ckbShowDeleted;
        private System.Windows.Forms.Button btnBrowserClose;
        private System.Windows.Forms.Button btnSignInDiff;
        private System.Windows.Forms.Button btnRestoreViewNext;
        private System.Windows.Forms.Panel panelResType;
        private System.Windows.Forms.Label lblRestoreTitleResType;
        private System.Windows.Forms.Button btnResTypeFiles;
        private System.Windows.Forms.Button btnResTypeSQL;
        private System.Windows.Forms.ToolTip RestoreTip;
    }
}
