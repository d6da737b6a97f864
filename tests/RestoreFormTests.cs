/*
 * Drives the restore wizard end to end through reflection: each test opens a RestoreForm inside
 * the UI fixture, reads and sets its private fields by name through F, presses its buttons, and
 * calls its protected or private handlers through Raise. Checks wait on polled conditions, the
 * page name together with Idle, rather than on fixed delays. Message boxes the form raises are
 * answered through ui.Answer, and the text it returns is compared with resource strings.
 * Environment variables for the cloud directory and the page size, the shared DB-backup setting
 * and a registry key steer the form; Dispose resets the first three after every test.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dalvonia;
using Dalvonia.CommonTypes;
using Dalvonia.Forms;
using Dalvonia.Forms.SocialLogin;
using Dalvonia.Theme;
using DalvoniaListViewLib;
using Microsoft.Win32;
using QuavaNix.BrowserManage;
using Xunit;

namespace Dalvonia.Tests
{
    // Drives RestoreForm as Program starts it, against the sample cloud data beside the tests.
    [Collection("RestoreForm")]
    public class RestoreFormTests : IDisposable
    {
        /// <summary>
        /// Non-public instance members: the form's private fields, and the protected On... methods
        /// of its list view, which GetMethod finds on the runtime type.
        /// </summary>
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance;
        const string DEMO = "demo@dalvonia.example";
        /// <summary>
        /// Fixture shared by the "RestoreForm" collection; the tests work with the form through its
        /// Run, Post, WaitFor and Answer.
        /// </summary>
        readonly RestoreFormUiFixture ui;
        /// <summary>
        /// Null until Open runs; Dispose disposes it only when set.
        /// </summary>
        RestoreForm form;
        /// <summary>
        /// Set only by TempCloud; while it is set, Dispose deletes the whole tree.
        /// </summary>
        string m_sTempCloud;

        public RestoreFormTests(RestoreFormUiFixture oUi)
        {
            ui = oUi;
        }

        /// <summary>
        /// Puts back everything a test may have changed, so the next test starts from the same
        /// state whatever order the tests run in.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DALVONIA_CLOUD_DIR", null);
            Environment.SetEnvironmentVariable("DALVONIA_PAGE_SIZE", null);
            // Settings is a shared instance: left on, it would make the next Open start on the
            // restore-type page rather than the sign-in page.
            Settings.GetInstance()._OnlineSettings.m_bDBBackupEnabled = false;
            if (form != null)
                ui.Run(() => form.Dispose());
            if (m_sTempCloud != null)
                Directory.Delete(m_sTempCloud, true);
        }

        /// <summary>
        /// Expected texts come from the same resources the form uses, so assertions hold whatever
        /// strings are loaded.
        /// </summary>
        static string S(string sId) => GHelper.GetResourceString(sId, true);
        /// <summary>
        /// GetField returns null for an unknown name, so a misspelled field fails with a
        /// NullReferenceException at this call rather than a clear assertion.
        /// </summary>
        T F<T>(string sName) => (T)typeof(RestoreForm).GetField(sName, Any).GetValue(form);
        /// <summary>
        /// The page's name through ToString, e.g. "PageAuth", "PageBrowse" or "PageResType".
        /// </summary>
        string Page => ui.Run(() => F<object>("_CurrentPage").ToString());
        MyListView List => F<MyListView>("listViewBrowse");
        /// <summary>
        /// First-column texts in display order; the default is the browse list, and
        /// "listViewRestore" selects the restore list.
        /// </summary>
        string[] Texts(string sList = "listViewBrowse") => ui.Run(() => F<MyListView>(sList).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray());
        /// <summary>
        /// First throws when no item has that text, so a missing entry fails the test here.
        /// </summary>
        ListViewItem Item(string sText) => ui.Run(() => List.Items.Cast<ListViewItem>().First(i => i.Text == sText));
        /// <summary>
        /// A thread field that is still null counts as finished, as does one whose thread has
        /// ended.
        /// </summary>
        bool Done(string sThread) => F<Thread>(sThread) == null || !F<Thread>(sThread).IsAlive;
        /// <summary>
        /// Needs the loader panel hidden and neither the fetch thread nor the sort thread alive, so
        /// a wait ends only once a listing and any sort are complete, not merely when the page name
        /// matches.
        /// </summary>
        bool Idle() => !F<Panel>("pnlSettingsLoader").Visible && Done("_FetchFilesthread") && Done("_tsortThread");
        /// <summary>
        /// Posted rather than run; callers observe the effect afterwards through WaitFor, WaitPage
        /// or Answer.
        /// </summary>
        void Click(string sButton) => ui.Post(() => F<Button>(sButton).PerformClick());
        /// <summary>
        /// Calls a non-public instance method by name, e.g. OnMouseDoubleClick on the list or
        /// lnkSelectAll_LinkClicked on the form, with the given arguments.
        /// </summary>
        void Raise(object oTarget, string sMethod, params object[] args) => ui.Post(() => oTarget.GetType().GetMethod(sMethod, Any).Invoke(oTarget, args));
        /// <summary>
        /// The page name is also passed as the description of what is being waited for.
        /// </summary>
        void WaitPage(string sPage) => ui.WaitFor(() => F<object>("_CurrentPage").ToString() == sPage && Idle(), sPage);
        /// <summary>
        /// Being either disposed or merely hidden counts as closed.
        /// </summary>
        void WaitClosed() => ui.WaitFor(() => form.IsDisposed || !form.Visible, "the wizard to close");

        void Open()
        {
            // The form is constructed and shown inside ui.Run, and the instance it returns is kept
            // for the helpers that follow.
            form = ui.Run(() =>
            {
                RestoreForm oForm = new RestoreForm();
                oForm.Show();
                return oForm;
            });
        }

        /// <summary>
        /// Does not wait for the outcome; callers follow with WaitPage, Answer or AssertIdleSignIn,
        /// depending on what they expect. The default password is the one written into TempCloud's
        /// account files.
        /// </summary>
        void SignIn(string sUser, string sPassword = "demo1234")
        {
            ui.Run(() =>
            {
                F<TextBox>("txtUserName").Text = sUser;
                F<TextBox>("txtPassword").Text = sPassword;
            });
            Click("btnLogin");
        }

        /// <summary>
        /// With bOfficePc the second machine (index 1) is chosen. Changing the selection reloads
        /// the browse page, so it is waited for a second time.
        /// </summary>
        void SignInDemo(bool bOfficePc = false)
        {
            Open();
            SignIn(DEMO);
            WaitPage("PageBrowse");
            if (bOfficePc)
            {
                ui.Run(() => F<ComboBox>("MachinesCBox").SelectedIndex = 1);
                WaitPage("PageBrowse");
            }
        }

        void OpenFolder(string sText)
        {
            // Selects the item, then raises a left double-click (two clicks at 1,1 with no wheel
            // delta) on the list, which opens the folder; the wait covers the new listing.
            ListViewItem oItem = Item(sText);
            ui.Run(() => oItem.Selected = true);
            Raise(List, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0));
            WaitPage("PageBrowse");
        }

        void Select(string sText)
        {
            ListViewItem oItem = Item(sText);
            ui.Run(() =>
            {
                // The old selection is cleared first, so only sText is selected when an add acts
                // on the selection.
                List.SelectedItems.Clear();
                oItem.Selected = true;
            });
        }

        // clicks sButton and waits for the provider's dialog
        T SocialDialog<T>(string sButton) where T : Form
        {
            Click(sButton);
            T oDialog = null;
            // The assignment inside the predicate keeps the visible dialog that was found, so it
            // can be returned once the wait succeeds.
            ui.WaitFor(() => (oDialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null, sButton);
            return oDialog;
        }

        // opens the provider's dialog and closes it with OK and sUserID
        void SocialSignIn<T>(string sButton, string sUserID) where T : Form
        {
            T oDialog = SocialDialog<T>(sButton);
            ui.Post(() =>
            {
                // The id goes into the dialog's first TextBox, and its AcceptButton confirms it;
                // an empty id is passed the same way.
                oDialog.Controls.OfType<TextBox>().First().Text = sUserID;
                oDialog.AcceptButton.PerformClick();
            });
            // The dialog counts as closed when it is disposed or merely hidden.
            ui.WaitFor(() => oDialog.IsDisposed || !oDialog.Visible, "the dialog to close");
        }

        // the last item is the first one below the visible area
        void ScrollToTheEnd()
        {
            // The client height is set to the Bottom of the last item's bounds; the EndScroll
            // event that follows, with a new value of 0, runs the list's scroll handling without
            // any real scrolling.
            ui.Run(() => List.ClientSize = new Size(List.ClientSize.Width, List.Items[List.Items.Count - 1].Bounds.Bottom));
            Raise(List, "OnScroll", new ScrollEventArgs(ScrollEventType.EndScroll, 0));
        }

        void AssertIdleSignIn()
        {
            // All three conditions must hold together: the sign-in page, an enabled sign-in button
            // and the form's AuthIdle flag.
            ui.WaitFor(() => F<object>("_CurrentPage").ToString() == "PageAuth" && F<Button>("btnLogin").Enabled && F<bool>("AuthIdle"), "an idle sign-in page");
        }

        // a cloud of its own: t@x.example (machine PC: C/Data/a.txt, C/Empty), adfs0@x.example (ADFS, no machine)
        // and the social id fb-9, whose service fails
        string TempCloud()
        {
            // The "N" format gives 32 hex digits with no dashes, so every call gets a directory of
            // its own.
            m_sTempCloud = Path.Combine(Path.GetTempPath(), "dalvonia-cloud-" + Guid.NewGuid().ToString("N"));
            // Layout: <cloud>/<account>/account.ini, and for a machine
            // <account>/<machine>/machine.ini plus files/<drive>/...; the ADFS account has no
            // machine folder at all.
            string sPc = Path.Combine(m_sTempCloud, "t@x.example", "PC");
            Directory.CreateDirectory(Path.Combine(sPc, "files", "C", "Data"));
            Directory.CreateDirectory(Path.Combine(sPc, "files", "C", "Empty"));
            File.WriteAllText(Path.Combine(sPc, "files", "C", "Data", "a.txt"), "a");
            File.WriteAllText(Path.Combine(sPc, "machine.ini"), "GUID=00112233445566778899AABBCCDDEEFF\nStatus=Active\nFlags=0\nSubType=NONE\nMobile=0\nMac=0\nSQLBackup=0\n");
            File.WriteAllText(Path.Combine(m_sTempCloud, "t@x.example", "account.ini"), "Password=demo1234\nStatus=Active\nADFS=0\n");
            Directory.CreateDirectory(Path.Combine(m_sTempCloud, "adfs0@x.example"));
            File.WriteAllText(Path.Combine(m_sTempCloud, "adfs0@x.example", "account.ini"), "Password=demo1234\nStatus=Active\nADFS=1\n");
            Directory.CreateDirectory(Path.Combine(m_sTempCloud, "fb-9"));
            // Status=Broken on the social id's account is what makes its sign-in fail with the
            // connection error.
            File.WriteAllText(Path.Combine(m_sTempCloud, "fb-9", "account.ini"), "Password=fb-9\nStatus=Broken\nADFS=0\n");
            // The sign-ins that follow read this directory; Dispose clears the variable and
            // deletes the tree.
            Environment.SetEnvironmentVariable("DALVONIA_CLOUD_DIR", m_sTempCloud);
            // The C drive folder is returned so a test can change its files while the form is
            // browsing them.
            return Path.Combine(sPc, "files", "C");
        }

        [Fact]
        public void StartOpensTheSignInPageWithItsTextsImagesAndColours()
        {
            Open();
            // Dispose leaves the DB-backup setting off, so a new form starts on the sign-in page.
            Assert.Equal("PageAuth", Page);
            ui.Run(() =>
            {
                Assert.Equal(S("APP_TITLE"), form.Text);
                Assert.True(F<Panel>("panelAuth").Visible);
                Assert.False(F<Panel>("panelBrowse").Visible || F<Panel>("panelResType").Visible);
                Assert.Equal(S("IDS_SIGNIN_TO_DALVONIA"), F<Label>("lblSignIn").Text);
                Assert.Equal(S("SIGN_IN"), F<Button>("btnLogin").Text);
                Assert.NotNull(F<Button>("btnFacebook").Image);
                Assert.Equal(ThemeLoader.GetColor(ColorIds.IDC_LINK_ENABLED), F<Button>("btnLogin").BackColor);
            });
        }

        [Fact]
        public void SignInShowsTheFirstMachinesRoot()
        {
            SignInDemo();
            Assert.Equal("ANN-PHONE", ui.Run(() => F<ComboBox>("MachinesCBox").Text));
            // The first machine is a phone, whose root shows a single internal-storage entry.
            Assert.Equal(new[] { S("IDS_INTERNAL_STORAGE") }, Texts());
        }

        [Fact]
        public void CredentialsAreRefusedBeforeAnythingIsSent()
        {
            Open();
            // Each row is user, password and expected error id. A 5-character and a 32-character
            // password both fall outside the accepted length and give the same _EX message.
            string[][] cases =
            {
                new[] { "", "demo1234", "ERR_INVALID_EMAIL" },
                new[] { DEMO, "", "ERR_INVALID_PASSWORD" },
                new[] { DEMO, "12345", "ERR_INVALID_PASSWORD_EX" },
                new[] { DEMO, new string('x', 32), "ERR_INVALID_PASSWORD_EX" }
            };
            foreach (string[] c in cases)
            {
                SignIn(c[0], c[1]);
                Assert.Equal(S(c[2]), ui.Answer(DialogResult.OK));
            }
            // The lookup thread is still null after every row, so none of these inputs reached the
            // network step.
            Assert.Null(ui.Run(() => F<Thread>("_ServerURLThread")));
        }

        [Fact]
        public void SignInErrorsShowTheirMessagesAndReturnToAnIdleSignInPage()
        {
            Open();
            string[][] cases =
            {
                new[] { DEMO, "wrong-pass", "ERR_ONLINE_AUTHENTICATION" },
                new[] { "nobody@dalvonia.example", "demo1234", "ERR_ONLINE_AUTHENTICATION" },
                new[] { "blocked@dalvonia.example", "demo1234", "IDS_USER_BLOCKED" },
                new[] { "suspended@dalvonia.example", "demo1234", "ERR_ONLINE_ACCOUNT_SUSPENDED" },
                new[] { "suspended2@dalvonia.example", "demo1234", "ERR_ONLINE_ACCOUNT_SUSPENDED" },
                new[] { "searchonly@dalvonia.example", "demo1234", "IDS_SEARCH_ONLY_USER_ERROR" },
                new[] { "blockedip@dalvonia.example", "demo1234", "IDS_STATUS_ACCOUNT_BLOCKED_IP_ADDRESS" }
            };
            // the first failure comes before any snapshot of the user exists
            foreach (string[] c in cases)
            {
                SignIn(c[0], c[1]);
                Assert.Equal(S(c[2]), ui.Answer(DialogResult.OK));
                // Each row must end on an idle sign-in page before the next row fills in the
                // fields.
                AssertIdleSignIn();
            }

            SignIn("expired@dalvonia.example");
            AccountExpiredMessage oExpired = null;
            // An expired account gets a dialog of its own rather than a message box; its accept
            // button closes it.
            ui.WaitFor(() => (oExpired = Application.OpenForms.OfType<AccountExpiredMessage>().FirstOrDefault(f => f.Visible)) != null, "the expired dialog");
            ui.Post(() => oExpired.AcceptButton.PerformClick());
            AssertIdleSignIn();

            // A cloud directory that does not exist makes even the valid demo account fail
            // authentication; clearing the variable right after gives later steps the default data
            // back.
            Environment.SetEnvironmentVariable("DALVONIA_CLOUD_DIR", Path.Combine(Path.GetTempPath(), "no-such-cloud"));
            SignIn(DEMO);
            Assert.Equal(S("ERR_ONLINE_AUTHENTICATION"), ui.Answer(DialogResult.OK));
            AssertIdleSignIn();
            Environment.SetEnvironmentVariable("DALVONIA_CLOUD_DIR", null);

            // any other failure: Retry signs in again, Cancel gives up
            SignIn("broken@dalvonia.example");
            // Two answers are needed: after Retry the same message comes back, and the Cancel that
            // follows ends it.
            Assert.Equal(S("RESTORE_ERR_FAILED_CONNECTION"), ui.Answer(DialogResult.Retry));
            Assert.Equal(S("RESTORE_ERR_FAILED_CONNECTION"), ui.Answer(DialogResult.Cancel));
            AssertIdleSignIn();
        }

        [Fact]
        public void SocialSignInContinuesWithTheProviderIdAndCancelReturnsToIdle()
        {
            Open();
            GoogleLogin oGoogle = SocialDialog<GoogleLogin>("btnGoogleSignin");
            // Cancelling the provider's dialog must return to an idle sign-in page without signing
            // in.
            ui.Post(() => oGoogle.CancelButton.PerformClick());
            AssertIdleSignIn();

            SocialSignIn<FacebookLogin>("btnFacebook", "fb-1001");
            WaitPage("PageBrowse");
            Assert.Equal("FB-LAPTOP", ui.Run(() => F<ComboBox>("MachinesCBox").Text));
            // The provider id signs in like an account name: its machine is selected and its root
            // shows drive C.
            Assert.Equal(new[] { "C" }, Texts());
        }

        [Fact]
        public void RetryOfAFailedSocialSignInAsksForTheSameUserId()
        {
            TempCloud();
            Open();
            // A first sign-in to the temporary cloud reaches the browse page, so the failing
            // social sign-in comes from a signed-in wizard.
            SignIn("t@x.example");
            WaitPage("PageBrowse");
            Click("btnSignInDiff");
            AssertIdleSignIn();
            SocialSignIn<FacebookLogin>("btnFacebook", "fb-9");
            // After Retry the same failure is shown again for the same id, and the Cancel that
            // follows ends at the idle sign-in page.
            Assert.Equal(S("RESTORE_ERR_FAILED_CONNECTION"), ui.Answer(DialogResult.Retry));
            Assert.Equal(S("RESTORE_ERR_FAILED_CONNECTION"), ui.Answer(DialogResult.Cancel));
            AssertIdleSignIn();
        }

        [Fact]
        public void ASocialDialogLeftWithoutAnIdStartsNoSignIn()
        {
            SignInDemo();
            Click("btnSignInDiff");
            AssertIdleSignIn();
            Thread oLookup = ui.Run(() => F<Thread>("_ServerURLThread"));
            SocialSignIn<GoogleLogin>("btnGoogleSignin", "");
            AssertIdleSignIn();
            // The same thread object as before the dialog means no new lookup was started for the
            // empty id.
            Assert.Same(oLookup, ui.Run(() => F<Thread>("_ServerURLThread")));
        }

        [Fact]
        public void AnAccountWithoutMachinesTurnsBackIntoLaterWhichCloses()
        {
            Open();
            SignIn("nomachines@dalvonia.example");
            Assert.Equal(S("ERR_NO_MACHINES"), ui.Answer(DialogResult.OK));
            AssertIdleSignIn();
            // After an account with no machines, the back button becomes Later, and clicking it
            // closes the wizard.
            Assert.Equal(S("ID_LATER"), ui.Run(() => F<Button>("btnAuthBack").Text));
            Click("btnAuthBack");
            WaitClosed();
        }

        [Fact]
        public void LaterIsBackAgainOnceAnAccountListsMachines()
        {
            Open();
            SignIn("nomachines@dalvonia.example");
            Assert.Equal(S("ERR_NO_MACHINES"), ui.Answer(DialogResult.OK));
            AssertIdleSignIn();
            SignIn(DEMO);
            WaitPage("PageBrowse");
            Click("btnSignInDiff");
            AssertIdleSignIn();
            // Both the button text and its tooltip must have changed back to Back.
            Assert.Equal(new[] { S("BTN_BACK"), S("BTN_BACK") }, ui.Run(() => new[] { F<Button>("btnAuthBack").Text, F<ToolTip>("RestoreTip").GetToolTip(F<Button>("btnAuthBack")) }));
            Click("btnAuthBack");
            WaitPage("PageBrowse");
        }

        [Fact]
        public void AnAdfsAccountIsAskedAgainWithItsUserNameOnce()
        {
            Open();
            SignIn("adfs@dalvonia.example");
            WaitPage("PageBrowse");
            // The ADFS account still reaches its machine after the second request.
            Assert.Equal("ADFS-PC", ui.Run(() => F<ComboBox>("MachinesCBox").Text));

            // a second empty list is final
            TempCloud();
            // Clicked inside ui.Run rather than posted, so the switch to sign-in is done before
            // SignIn fills in the fields.
            ui.Run(() => F<Button>("btnSignInDiff").PerformClick());
            SignIn("adfs0@x.example");
            // The temporary ADFS account has no machine folder, so its list is empty and the error
            // is shown.
            Assert.Equal(S("ERR_NO_MACHINES"), ui.Answer(DialogResult.OK));
            AssertIdleSignIn();
        }

        [Fact]
        public void BackOfTheSignInPageAndLaterOfTheBrowsePage()
        {
            Open();
            // Back before any sign-in opens the browse page with no account.
            Click("btnAuthBack");
            WaitPage("PageBrowse");
            // Later of the browse page
            Click("btnBrowserClose");
            WaitClosed();

            Settings.GetInstance()._OnlineSettings.m_bDBBackupEnabled = true;
            Open();
            // With DB backup on, the wizard starts on the restore-type page, and Back from sign-in
            // returns there.
            Assert.Equal("PageResType", Page);
            Click("btnResTypeFiles");
            WaitPage("PageAuth");
            Click("btnAuthBack");
            WaitPage("PageResType");
        }

        [Fact]
        public void RefreshBeforeAnySignInLeavesTheBrowsePageUsable()
        {
            Open();
            Click("btnAuthBack");
            WaitPage("PageBrowse");
            Click("btnRefresh");
            // Refresh with no account must leave Next, the machine list and the switch-account
            // button enabled.
            Assert.True(ui.Run(() => F<Button>("btnRestoreViewNext").Enabled && F<ComboBox>("MachinesCBox").Enabled && F<Button>("btnSignInDiff").Enabled));
        }

        [Fact]
        public void SignInOpensTheRestoreTypePageWhenSqlServerIsInstalled()
        {
            const string KEY = @"SOFTWARE\Microsoft\Microsoft SQL Server";
            // Registers one SQL Server instance under HKLM; the finally block removes the key so
            // the other tests see none.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY))
                key.SetValue("InstalledInstances", new[] { "MSSQLSERVER" });
            try
            {
                Open();
                SignIn(DEMO);
                WaitPage("PageResType");
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(KEY);
            }
        }

        [Fact]
        public void ChoosingAMachineEmptiesTheRestoreListAndTheCacheAndShowsItsRoot()
        {
            SignInDemo();
            Assert.Equal(new[] { "ANN-PHONE", "OFFICE-PC" }, ui.Run(() => F<ComboBox>("MachinesCBox").Items.Cast<MachineItem>().Select(m => m.MachineName).ToArray()));
            Select(S("IDS_INTERNAL_STORAGE"));
            Click("btnAddItemSelected");
            // a phone's paths are shown as they are
            ui.WaitFor(() => F<MyListView>("listViewRestore").Items.Count == 1, "the restore list");
            Assert.Equal(new[] { "1" }, Texts("listViewRestore"));

            ui.Run(() => F<ComboBox>("MachinesCBox").SelectedIndex = 1);
            WaitPage("PageBrowse");
            Assert.Empty(Texts("listViewRestore"));
            Assert.Equal(new[] { "C", S("COLD_STORAGE") }, Texts());
            // The cache holds only the new machine's root, keyed by the hash of the empty path.
            Assert.Equal(new object[] { Platform.ComputeHashEx("") }, ui.Run(() => F<Hashtable>("_BrowserCache").Keys.Cast<object>().ToArray()));
        }

        [Fact]
        public void BrowsingShowsNamesDatesSizesVersionsIconsAndDeletedEntries()
        {
            SignInDemo();
            OpenFolder(S("IDS_INTERNAL_STORAGE"));
            Assert.Equal(new[] { S("MUSIC"), S("PHOTOS") }, Texts());

            ui.Run(() => F<ComboBox>("MachinesCBox").SelectedIndex = 1);
            WaitPage("PageBrowse");
            OpenFolder("C");
            OpenFolder("Users");
            OpenFolder("Ann");
            Assert.Equal(new[] { S("DESKTOP"), S("DOCUMENTS"), S("MUSIC"), S("PHOTOS"), S("VIDEOS") }, Texts());
            // Each known folder has its own image index; e.g. Music gets 6 while Desktop gets 2.
            Assert.Equal(new[] { 2, 3, 6, 4, 5 }, ui.Run(() => List.Items.Cast<ListViewItem>().Select(i => i.ImageIndex).ToArray()));

            OpenFolder(S("DOCUMENTS"));
            Assert.Equal(new[] { "budget.txt", "report.txt" }, Texts());
            DateTime dt = File.GetLastWriteTime(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudSample", DEMO, "OFFICE-PC", "files", "C", "Users", "Ann", "Documents", "report.txt"));
            ListViewItem oReport = Item("report.txt");
            ui.Run(() =>
            {
                // Month/day/year and a 12-hour time, then the AM or PM resource text; a write at
                // 14:05:09 is shown as "02:05:09 " followed by S("PM").
                Assert.Equal(dt.ToString("MM/dd/yyyy hh:mm:ss ", CultureInfo.InvariantCulture) + S(dt.Hour < 12 ? "AM" : "PM"), oReport.SubItems[1].Text);
                // The sample report.txt is 10 bytes long, shown through SizeFormat.
                Assert.Equal(GHelper.SizeFormat(10), oReport.SubItems[2].Text);
                Assert.Equal(S("IDS_SHOW_VERSIONS"), oReport.SubItems[3].Text);
                Assert.Equal(1, oReport.ImageIndex);
                // Ticking show-deleted reloads the folder, which then also lists the deleted
                // old-report.txt in gray.
                F<CheckBox>("ckbShowDeleted").Checked = true;
            });
            WaitPage("PageBrowse");
            Assert.Equal(new[] { "budget.txt", "old-report.txt", "report.txt" }, Texts());
            Assert.Equal(Color.Gray, ui.Run(() => Item("old-report.txt").ForeColor));
        }

        [Fact]
        public void BreadcrumbsShowCachedFoldersRefreshFetchesAgainAndHeadersSort()
        {
            string sC = TempCloud();
            Open();
            SignIn("t@x.example");
            WaitPage("PageBrowse");
            OpenFolder("C");
            OpenFolder("Empty");
            Assert.True(ui.Run(() => F<Label>("lblNoItems").Visible));
            // One breadcrumb button for the machine, then one for each folder opened.
            Assert.Equal(new[] { "PC", "C", "Empty" }, ui.Run(() => F<Panel>("panelNavServer").Controls.OfType<Button>().Select(b => b.Text).ToArray()));

            Directory.Delete(Path.Combine(sC, "Data"), true);
            // Data was deleted on disk, but the C breadcrumb shows the cached listing, so Data is
            // still there; only Refresh fetches again and drops it.
            ui.Post(() => F<Panel>("panelNavServer").Controls.OfType<Button>().First(b => b.Text == "C").PerformClick());
            WaitPage("PageBrowse");
            Assert.Equal(new[] { "Data", "Empty" }, Texts());
            Click("btnRefresh");
            WaitPage("PageBrowse");
            Assert.Equal(new[] { "Empty" }, Texts());

            // same column: descending; a new column: ascending; the sizes come from the tags
            File.WriteAllText(Path.Combine(sC, "a.txt"), "a");
            File.WriteAllText(Path.Combine(sC, "b.txt"), "bbb");
            Click("btnRefresh");
            WaitPage("PageBrowse");
            // Column 0 clicked once gives Empty, b.txt, a.txt: the folder stays first and the
            // files run in descending name order.
            Raise(List, "OnColumnClick", new ColumnClickEventArgs(0));
            ui.WaitFor(() => List.Items[0].Text == "Empty", "name sort");
            Assert.Equal(new[] { "Empty", "b.txt", "a.txt" }, Texts());
            // Column 2 sorts by size, 1 byte for a.txt and 3 for b.txt, giving a.txt before b.txt,
            // with the folder still first.
            Raise(List, "OnColumnClick", new ColumnClickEventArgs(2));
            ui.WaitFor(() => List.Items[1].Text == "a.txt", "size sort");
            Assert.Equal(new[] { "Empty", "a.txt", "b.txt" }, Texts());
        }

        [Fact]
        public void ScrollingToTheEndLoadsTheNextPage()
        {
            // With two entries per page, Ann's five entries arrive as 2, then 4, then 5 as each
            // scroll to the end loads the next page.
            Environment.SetEnvironmentVariable("DALVONIA_PAGE_SIZE", "2");
            SignInDemo(true);
            OpenFolder("C");
            OpenFolder("Users");
            OpenFolder("Ann");
            Assert.Equal("2", ui.Run(() => F<string>("NextMarker")));
            foreach (int nCount in new[] { 4, 5 })
            {
                ScrollToTheEnd();
                ui.WaitFor(() => List.Items.Count == nCount && Idle() && !F<bool>("wait"), nCount + " items");
            }
            // An empty marker after the last page means there is nothing more to fetch.
            Assert.Equal("", ui.Run(() => F<string>("NextMarker")));
            object oCached = ui.Run(() => F<Hashtable>("_BrowserCache")[Platform.ComputeHashEx("C/Users/Ann")]);
            // The cache entry for "C/Users/Ann" holds all five files collected over the three
            // pages.
            Assert.Equal(5, ((ArrayList)oCached.GetType().GetField("files").GetValue(oCached)).Count);

            // a cold-storage folder goes on in cold storage
            Environment.SetEnvironmentVariable("DALVONIA_PAGE_SIZE", "1");
            ui.Post(() => F<Panel>("panelNavServer").Controls.OfType<Button>().First(b => b.Text == "OFFICE-PC").PerformClick());
            WaitPage("PageBrowse");
            OpenFolder(S("COLD_STORAGE"));
            ScrollToTheEnd();
            ui.WaitFor(() => List.Items.Count == 2 && Idle() && !F<bool>("wait"), "the second cold item");
        }

        [Fact]
        public void AFolderShownFromTheCacheNeverPagesAnother()
        {
            Environment.SetEnvironmentVariable("DALVONIA_PAGE_SIZE", "2");
            SignInDemo(true);
            OpenFolder("C");
            OpenFolder("Users");
            OpenFolder("Ann");
            // Users was listed before, so its breadcrumb shows it from the cache; the scroll that
            // follows must not add anything to that listing.
            ui.Post(() => F<Panel>("panelNavServer").Controls.OfType<Button>().First(b => b.Text == "Users").PerformClick());
            WaitPage("PageBrowse");
            ScrollToTheEnd();
            WaitPage("PageBrowse");
            Assert.Equal(new[] { "Ann" }, Texts());
        }

        [Fact]
        public void AFailedListingOffersRetryOfTheSameFolderOrCancelWhichCloses()
        {
            string sC = TempCloud();
            Open();
            SignIn("t@x.example");
            WaitPage("PageBrowse");
            OpenFolder("C");
            // the folder asked for, not the one on screen
            Directory.Delete(Path.Combine(sC, "Data"), true);
            OpenFolder("Data");
            Directory.CreateDirectory(Path.Combine(sC, "Data"));
            File.WriteAllText(Path.Combine(sC, "Data", "new.txt"), "n");
            Assert.Equal(S("RESTORE_ERR_FAILED_CONNECTION"), ui.Answer(DialogResult.Retry));
            WaitPage("PageBrowse");
            Assert.Equal(new[] { "new.txt" }, Texts());

            Directory.Delete(Path.Combine(sC, "Data"), true);
            Click("btnRefresh");
            // Cancel on a failed listing closes the wizard instead of staying on the browse page.
            Assert.Equal(S("RESTORE_ERR_FAILED_CONNECTION"), ui.Answer(DialogResult.Cancel));
            WaitClosed();
        }

        [Fact]
        public void TheRestoreListAddsRemovesAndKeepsColdStorageApart()
        {
            SignInDemo(true);
            Select("C");
            Click("btnAddItemSelected");
            ui.WaitFor(() => F<Button>("btnRemoveItemSelected").Enabled, "Remove enabled");
            // The drive root is shown as "C:" followed by the platform's separator.
            Assert.Equal(new[] { "C:" + Path.DirectorySeparatorChar }, Texts("listViewRestore"));

            Select(S("COLD_STORAGE"));
            Click("btnAddItemSelected");
            // Cold storage cannot share a job with ordinary items; answering Yes leaves the
            // cold-storage item as the only entry.
            Assert.Equal(S("RETORE_JOB_CANNOTBE_MIXED"), ui.Answer(DialogResult.Yes));
            ui.WaitFor(() => F<MyListView>("listViewRestore").Items.Count == 1 && F<MyListView>("listViewRestore").Items[0].Text == "Cold Storage", "the cold-storage item alone");

            ui.Run(() => F<MyListView>("listViewRestore").Items[0].Selected = true);
            Click("btnRemoveItemSelected");
            // Removing the last entry disables Remove and shows the empty-list label.
            ui.WaitFor(() => F<MyListView>("listViewRestore").Items.Count == 0 && !F<Button>("btnRemoveItemSelected").Enabled && F<Label>("lblSelectedNoItems").Visible, "an empty restore list");

            // The link handlers are called with a null sender and null arguments.
            Raise(form, "lnkSelectAll_LinkClicked", null, null);
            ui.WaitFor(() => List.Items.Cast<ListViewItem>().All(i => i.Checked), "all ticked");
            Raise(form, "lnkClearAll_LinkClicked", null, null);
            ui.WaitFor(() => List.Items.Cast<ListViewItem>().All(i => !i.Checked), "none ticked");

            Rectangle rc = ui.Run(() => Item("C").Bounds);
            // Moving the mouse 30 px into the row, 2 px below its top, underlines the folder name
            // under it.
            Raise(List, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, rc.Left + 30, rc.Top + 2, 0));
            ui.WaitFor(() => Item("C").Font.Underline, "the folder name underlined");
        }

        [Fact]
        public void BrowsePageButtonsNeedAnItemToGoOnAndSignInElsewhere()
        {
            SignInDemo(true);
            Click("btnRestoreViewNext");
            // Next with an empty restore list is refused with a message.
            Assert.Equal(S("ERR_NO_ITEMS_SELECTED"), ui.Answer(DialogResult.OK));

            Assert.True(ui.Run(() => F<Button>("btnSignInDiff").Visible));
            Click("btnSignInDiff");
            AssertIdleSignIn();
            // Switching account clears the password field; Back then returns to the browse page of
            // the previous account.
            Assert.Equal("", ui.Run(() => F<TextBox>("txtPassword").Text));
            Click("btnAuthBack");
            WaitPage("PageBrowse");

            Select("C");
            Click("btnAddItemSelected");
            Click("btnRestoreViewNext");
            WaitClosed();
            // With an item in the restore list, Next closes the wizard with DialogResult.OK.
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }

        [Fact]
        public void TheRestoreTypePageRunsTheFileOrTheSqlChain()
        {
            Settings.GetInstance()._OnlineSettings.m_bDBBackupEnabled = true;
            Open();
            // The SQL chain goes through sign-in first; Later on its browse page returns to the
            // restore-type page.
            Click("btnResTypeSQL");
            WaitPage("PageAuth");
            SignIn(DEMO);
            WaitPage("PageBrowse");
            Click("btnBrowserClose");
            WaitPage("PageResType");

            Click("btnResTypeSQL");
            // Choosing SQL again does not ask for a sign-in and lists only the machine with SQL
            // backups.
            ui.WaitFor(() => F<ComboBox>("MachinesCBox").Items.Count == 1 && F<object>("_CurrentPage").ToString() == "PageBrowse" && Idle() && List.Items.Count > 0, "the SQL machines");
            Assert.Equal("OFFICE-PC", ui.Run(() => F<ComboBox>("MachinesCBox").Text));
            Assert.Equal(new[] { "C", S("COLD_STORAGE") }, Texts());

            // "files" lists every machine of the account again
            Click("btnBrowserClose");
            WaitPage("PageResType");
            Click("btnResTypeFiles");
            // The file chain lists both of the account's machines again.
            ui.WaitFor(() => F<ComboBox>("MachinesCBox").Items.Count == 2 && Idle(), "the file machines");

            // its errors read as the file chain's
            Click("btnBrowserClose");
            WaitPage("PageResType");
            Environment.SetEnvironmentVariable("DALVONIA_CLOUD_DIR", Path.Combine(Path.GetTempPath(), "no-such-cloud"));
            Click("btnResTypeSQL");
            // With a cloud directory that does not exist, the SQL chain shows the same
            // authentication error as the file chain and returns to an idle sign-in page.
            Assert.Equal(S("ERR_ONLINE_AUTHENTICATION"), ui.Answer(DialogResult.OK));
            AssertIdleSignIn();
        }
    }
}
