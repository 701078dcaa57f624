/*
 * Drives the configuration app's WinForms screens against the agent's repository. Each test stores
 * hosts, SQL instances or a licence through Repository.Instance and AppManager, builds a form, and
 * invokes its private handlers and fields by reflection through Screens. Modal dialogs that a
 * handler opens are answered by the callbacks given to Screens.WithDialogs. The assertions check
 * both what the screen shows and what the repository holds afterwards. The constructor runs before
 * every test, so each test starts from the state it sets up.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.DAL;
using ObdaDor.Configuration.App;
using ObdaDor.Tests;
using Stubs.CentralServer;
using Telerik.WinControls.UI;
using Xunit;

namespace ConfigurationApp.Tests
{
    /// <summary>
    /// Being in the "ConfigurationApp" collection makes xUnit run these tests one at a time. They
    /// share AppManager's loaded data, Repository.Instance and the X display, so parallel tests
    /// would see each other's hosts and dialogs.
    /// </summary>
    [Collection("ConfigurationApp")]
    public class ScreenTests
    {
        /// <summary>
        /// xUnit builds one instance per test, so this runs before each test. The display comes
        /// first because forms need one. LoadData is called last so that AppManager's cached data
        /// is read from the store this test will use.
        /// </summary>
        public ScreenTests()
        {
            Screens.EnsureDisplay();
            TestAgent.UseNewDatabase();
            AppManager.LoadData();
        }

        /// <summary>
        /// Returns what CreateUpdateHostServer gives back, and callers use its Id to link SQL
        /// instances. AppManager is not reloaded here, so a test must call AppManager.LoadData
        /// itself before building a screen that should list the new host.
        /// </summary>
        private static HostServer AddHost(string name)
        {
            // Custom credentials keep the host's WMI check off the agent's pipe.
            return Repository.Instance.CreateUpdateHostServer(new HostServer { DisplayName = name, Ip = "127.0.0.1", WinCredentials = new WinCredential("user", "pass", WinCredential.CredentialType.Custom) });
        }

        [Fact]
        public void MainWindowShowsOnePagePerHostKeepsTheSelectedOneAndDropsDeletedOnes()
        {
            AddHost("first");
            AddHost("second");
            // Reloaded after both inserts so the form built next sees the two hosts.
            AppManager.LoadData();
            using (ConfigurationFormV2 form = new ConfigurationFormV2())
            {
                RadPageView pages = Screens.Get<RadPageView>(form, "hostsPageView");
                // SetScreen builds the page view from AppManager's hosts: one page per host in the
                // order they were added, each with a HostPanel as its first control.
                Screens.Call(form, "SetScreen");
                Assert.Equal(new[] { "first", "second" }, pages.Pages.Select(p => p.Text));
                Assert.Equal("first", ((HostPanel)pages.Pages[0].Controls[0]).CurrentHostServer.Name);

                // A second SetScreen with the second page selected must keep that selection rather
                // than fall back to the first page.
                pages.SelectedPage = pages.Pages[1];
                Screens.Call(form, "SetScreen");
                Assert.Equal("second", pages.SelectedPage.Text);

                // Each host deleted through its panel's Delete Host, confirmed with OK; once the
                // last is gone no host page is left.
                for (int i = 0; i < 2; i++)
                    Screens.WithDialogs(() => Screens.Call(form, "hp_DeleteHostClicked", null, EventArgs.Empty), dialog => dialog.DialogResult = DialogResult.OK);
                // After two confirmed deletes, both the store and the page view must be empty, so
                // a delete removes the stored host as well as its page.
                Assert.Empty(Repository.Instance.GetHostServers());
                Assert.Empty(pages.Pages);
            }
        }

        /// <summary>
        /// Starts the check through the private CheckWMI, then treats the check button being
        /// enabled again as the end of the check. It waits at most 300 rounds of 50 ms, about 15 s,
        /// without failing, so a check that hangs shows up in the caller's assertion.
        /// Application.DoEvents processes this thread's pending window messages while it waits.
        /// </summary>
        private static void CheckWmi(HostPanel panel)
        {
            RadButton button = Screens.Get<RadButton>(panel, "hostCheckWMIButton");
            Screens.Call(panel, "CheckWMI");
            for (int i = 0; i < 300 && !button.Enabled; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>The dialog that the WMI status's "More Details" link opens.</summary>
        private static Form WmiDetails(HostPanel panel)
        {
            // Stays null if no modal dialog opens before the handler returns. The callback closes
            // the dialog at once, so the caller gets a closed form whose type is all it checks.
            Form details = null;
            Screens.WithDialogs(() => Screens.Call(panel, "WmiErrorDetailslinkLabel_LinkClicked", null, null), dialog => { details = dialog; dialog.Close(); });
            return details;
        }

        [Fact]
        public void WmiCheckFailsWhenTheHostIsUnreachableAndDetailsShowTheLatestCheck()
        {
            // 127.0.0.5 is another host to the WMI stand-in, one that it cannot reach.
            HostServer host = Repository.Instance.CreateUpdateHostServer(new HostServer { DisplayName = "far", Ip = "127.0.0.5", WinCredentials = new WinCredential("", "", WinCredential.CredentialType.NT_AUTHORITY_SYSTEM) });
            // Stopped in the finally block, so a failed assertion does not leave the pipe server
            // running for the next test.
            ConfigurationPipeServer.Start();
            try
            {
                using (HostPanel panel = new HostPanel(host))
                {
                    // Through the agent's pipe each probe fails, and the details list them.
                    CheckWmi(panel);
                    // An unreachable host must leave the status false.
                    Assert.False(panel.WMIStatus);
                    Assert.IsType<WmiErrorsDetailsForm>(WmiDetails(panel));

                    // With an account of its own the host is checked by the app, which cannot connect.
                    panel.CurrentHostServer.WinCredentials = new WinCredential("agentuser", "Agent.Pass1", WinCredential.CredentialType.Custom);
                    CheckWmi(panel);
                    Assert.False(panel.WMIStatus);
                    // The second check gives some other dialog than WmiErrorsDetailsForm, so the
                    // details follow the latest check rather than the first one.
                    Assert.IsNotType<WmiErrorsDetailsForm>(WmiDetails(panel));
                }
            }
            finally
            {
                ConfigurationPipeServer.Stop();
            }
        }

        [Fact]
        public void ServiceAccountIsReportedUpdatedOnlyWhenItIs()
        {
            // The services file is rewritten before each form is built, so the form starts from a
            // different current account each round. Its folder is created first because it may not
            // exist under the test output.
            string services = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Windows", "services.txt"));
            Directory.CreateDirectory(Path.GetDirectoryName(services));
            List<string> captions = new List<string>();
            // Records each dialog's caption in order, one per OK click, which gives the
            // two-element list checked at the end.
            Action<Form> close = dialog => { captions.Add(dialog.Text); dialog.Close(); };
            // Round one: the current account is LocalSystem and the new .\agentuser comes with no
            // password, which gives "Service Change Error". Round two: the current account is
            // already .\agentuser, so nothing changes and "Service Control" shows.
            foreach (string account in new[] { "LocalSystem", @".\agentuser" })
            {
                File.WriteAllText(services, "Name=RenbeRaAgentService\nDisplayName=RenbeRa Agent Service\nPathName=/bin/true\nStartName=" + account + "\n");
                using (ServiceSettingsForm form = new ServiceSettingsForm())
                {
                    // Show raises Load, so the form fills its fields before the test overrides the
                    // account choice and user name.
                    form.Show();
                    // This account, with its user name and the password box as the form filled it.
                    Screens.Get<RadRadioButton>(form, "userAccountRadioButton").IsChecked = true;
                    Screens.Get<RadTextBoxControl>(form, "userNameTextBoxControl").Text = @".\agentuser";
                    Screens.WithDialogs(() => Screens.Call(form, "okButton_Click", null, EventArgs.Empty), close);
                    form.Close();
                }
            }

            // A new account without its password is not applied; the current one is kept as it is.
            Assert.Equal(new[] { "Service Change Error", "Service Control" }, captions);
        }

        [Fact]
        public void AddHostSavesTheFormAndEditFillsItFromTheStoredHost()
        {
            using (ConfigurationFormV2 form = new ConfigurationFormV2())
            {
                // With true, OpenHostForm opens an empty add dialog. The callback fills it and
                // saves it through the OK handler while the dialog is still modal.
                Screens.WithDialogs(() => Screens.Call(form, "OpenHostForm", true), dialog =>
                {
                    Screens.Get<RadTextBox>(dialog, "hostNameTextBox").Text = "web01";
                    Screens.Get<RadTextBox>(dialog, "hostIPTextBox").Text = "127.0.0.5";
                    Screens.Call(dialog, "hostOKButton_Click", null, EventArgs.Empty);
                });
                HostServer stored = Repository.Instance.GetHostServers().Single();
                Assert.Equal("web01", stored.Name);
                Assert.Equal("127.0.0.5", stored.Ip);
                // No credentials were entered, so the stored host carries the NT_AUTHORITY_SYSTEM
                // type.
                Assert.Equal(WinCredential.CredentialType.NT_AUTHORITY_SYSTEM, stored.WinCredentials.CredentialTypeValue);

                // The edit form opens on the stored values, so a save changes only what was edited.
                Screens.Call(form, "SetScreen");
                string shownName = null;
                // With false, the form edits a stored host. SetScreen above has just built the
                // page for web01, the only host.
                Screens.WithDialogs(() => Screens.Call(form, "OpenHostForm", false), dialog =>
                {
                    shownName = Screens.Get<RadTextBox>(dialog, "hostNameTextBox").Text;
                    Screens.Get<RadTextBox>(dialog, "hostIPTextBox").Text = "127.0.0.6";
                    Screens.Call(dialog, "hostOKButton_Click", null, EventArgs.Empty);
                });
                Assert.Equal("web01", shownName);
                // Single() also proves that the edit updated the row instead of adding a second
                // host.
                stored = Repository.Instance.GetHostServers().Single();
                Assert.Equal("web01", stored.Name);
                Assert.Equal("127.0.0.6", stored.Ip);
            }
        }

        [Fact]
        public void AddingIsRefusedAtTheLicenceLimitsAndEditingIsNot()
        {
            // Limits of one host and one SQL instance; the host and instance below reach both.
            AppManager.SaveAccountLicense(new AccountLicenseInfo { HostLimit = 1, SQLLimit = 1 });
            HostServer host = AddHost("only");
            DBServer db = Repository.Instance.CreateUpdateDBServer(new DBServer { HostServerID = host.Id, DisplayName = "main", DBConnection = new DBConnection(0, "Server=127.0.0.1;Database=tempdb;Trusted_Connection=Yes;Pooling=False", DBConnection.ConnectionType.Win) });
            // Reloaded so that AppManager's hosts include the one just stored, which the panel
            // below is built from.
            AppManager.LoadData();
            List<string> dialogs = new List<string>();
            Action<Form> close = dialog => { dialogs.Add(dialog.GetType().Name); dialog.Close(); };

            // Adding a host at the limit shows a message box, which the callback records and
            // closes.
            using (ConfigurationFormV2 form = new ConfigurationFormV2())
                Screens.WithDialogs(() => Screens.Call(form, "OpenHostForm", true), close);
            using (HostPanel panel = new HostPanel(AppManager.Hosts.Single()))
            {
                // Id 0 asks for a new instance and is refused. The stored instance's Id opens its
                // edit form, which is closed without saving.
                Screens.WithDialogs(() => Screens.Call(panel, "OpenDBForm", 0), close);
                Screens.WithDialogs(() => Screens.Call(panel, "OpenDBForm", db.Id), close);
            }

            // The two refusals are message boxes; editing the instance at the limit opens its form.
            Assert.Equal(3, dialogs.Count);
            Assert.DoesNotContain("CreateEdit", dialogs[0]);
            Assert.DoesNotContain("CreateEdit", dialogs[1]);
            Assert.Equal("CreateEditDBServerForm", dialogs[2]);
            // Neither store grew, so the refusals saved nothing.
            Assert.Single(Repository.Instance.GetHostServers());
            Assert.Single(Repository.Instance.GetDBServers(null));
        }

        [Fact]
        public void SqlFormBuildsTheConnectionStringOfEachAuthentication()
        {
            HostServer host = AddHost("db-host");
            using (CreateEditDBServerForm form = new CreateEditDBServerForm { HostServerObject = host })
            {
                form.Show();
                Screens.Get<RadTextBox>(form, "dbNameTextBox").Text = "main";
                Screens.Call(form, "dbOKButton_Click", null, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(DBConnection.ConnectionType.Win, form.DBServerObject.DBConnection.DBConnectionType);
                Assert.Equal("Server=127.0.0.1;Database=tempdb;Trusted_Connection=Yes;Pooling=False", form.DBServerObject.DBConnection.ConnectionString);
            }

            DBServer saved;
            using (CreateEditDBServerForm form = new CreateEditDBServerForm { HostServerObject = host })
            {
                form.Show();
                Screens.Get<RadTextBox>(form, "dbNameTextBox").Text = "reports";
                Screens.Get<RadDropDownList>(form, "dbIPDropDownList").Text = @"127.0.0.1\SQLEXPRESS";
                // Index 1 is SQL Server authentication, as the DBUser type asserted below shows.
                Screens.Get<RadDropDownList>(form, "dbCredentialsTypeDropDownList").SelectedIndex = 1;
                Screens.Get<RadTextBox>(form, "dbUserNameTextBox").Text = "monitor";
                Screens.Get<RadTextBox>(form, "dbPasswordTextBox").Text = "Mon.Pass1";
                Screens.Call(form, "dbOKButton_Click", null, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // The host's Id is set on the form's object before saving, so the stored instance
                // belongs to that host.
                form.DBServerObject.HostServerID = host.Id;
                saved = Repository.Instance.CreateUpdateDBServer(form.DBServerObject);
            }
            // The typed instance name becomes Server, and Database stays tempdb although the
            // display name is "reports". The login is written as User Id and Password.
            Assert.Equal(@"Server=127.0.0.1\SQLEXPRESS;Database=tempdb;User Id=monitor;Password=Mon.Pass1;Pooling=False", saved.DBConnection.ConnectionString);
            Assert.Equal(DBConnection.ConnectionType.DBUser, saved.DBConnection.DBConnectionType);

            // Editing opens on SQL Server authentication with the stored login.
            using (CreateEditDBServerForm form = new CreateEditDBServerForm { HostServerObject = host, DBServerObject = saved })
            {
                form.Show();
                Assert.Equal(1, Screens.Get<RadDropDownList>(form, "dbCredentialsTypeDropDownList").SelectedIndex);
                Assert.True(Screens.Get<RadTextBox>(form, "dbUserNameTextBox").Enabled);
                Assert.Equal("monitor", Screens.Get<RadTextBox>(form, "dbUserNameTextBox").Text);
                form.Close();
            }

            // A password holding ';' and '=' reaches SQL Server as typed.
            using (CreateEditDBServerForm form = new CreateEditDBServerForm { HostServerObject = host })
            {
                form.Show();
                Screens.Get<RadTextBox>(form, "dbNameTextBox").Text = "audit";
                Screens.Get<RadDropDownList>(form, "dbCredentialsTypeDropDownList").SelectedIndex = 1;
                Screens.Get<RadTextBox>(form, "dbUserNameTextBox").Text = "monitor";
                Screens.Get<RadTextBox>(form, "dbPasswordTextBox").Text = "Mon;Pass=1";
                Screens.Call(form, "dbOKButton_Click", null, EventArgs.Empty);
                // Parsing the string back checks the quoting. A plain concatenation would cut the
                // value at ';', and the parsed password would then differ from "Mon;Pass=1".
                SqlConnectionStringBuilder sent = new SqlConnectionStringBuilder(form.DBServerObject.DBConnection.ConnectionString);
                Assert.Equal("Mon;Pass=1", sent.Password);
                Assert.Equal("monitor", sent.UserID);
            }
        }

        [Fact]
        public void EmptyFieldsAreRefusedAndCredentialsOnlyWhenTheyAreUsed()
        {
            using (CreateEditHostServerForm form = new CreateEditHostServerForm())
            {
                form.Show();
                // ValidateChildren runs each control's Validating handler, which sets or clears
                // the error provider's message for it.
                form.ValidateChildren();
                ErrorProvider errors = Screens.Get<ErrorProvider>(form, "hostFormErrorProvider");
                Assert.Equal("Please enter the server name", errors.GetError(Screens.Get<RadTextBox>(form, "hostNameTextBox")));
                Assert.Equal("Please enter the server IP address", errors.GetError(Screens.Get<RadTextBox>(form, "hostIPTextBox")));
                // The default credentials type needs no user name, so that box has no error even
                // though it is empty.
                Assert.Equal("", errors.GetError(Screens.Get<RadTextBox>(form, "hostUserNameTextBox")));
                form.Close();
            }
            using (CreateEditDBServerForm form = new CreateEditDBServerForm())
            {
                form.Show();
                // SQL Server authentication makes user name and password required. Name and server
                // are filled, so only those two boxes should report errors.
                Screens.Get<RadDropDownList>(form, "dbCredentialsTypeDropDownList").SelectedIndex = 1;
                Screens.Get<RadTextBox>(form, "dbNameTextBox").Text = "main";
                Screens.Get<RadDropDownList>(form, "dbIPDropDownList").Text = "127.0.0.1";
                form.ValidateChildren();
                ErrorProvider errors = Screens.Get<ErrorProvider>(form, "dbFormErrorProvider");
                // GetError returns an empty string when a control has no error.
                Assert.Equal("", errors.GetError(Screens.Get<RadTextBox>(form, "dbNameTextBox")));
                Assert.Equal("User Name is required", errors.GetError(Screens.Get<RadTextBox>(form, "dbUserNameTextBox")));
                Assert.Equal("Password is required", errors.GetError(Screens.Get<RadTextBox>(form, "dbPasswordTextBox")));
                form.Close();
            }
        }

        [Fact]
        public void ActivationIsRefusedByTheLicenceServerAndStoresNothing()
        {
            // The licence server listens on a local port and keeps its data in a new folder from
            // TestAgent.
            CentralServer central = new CentralServer("http://127.0.0.1:19131/", TestAgent.NewFolder());
            central.Start();
            try
            {
                // A refused account gives null, and no licence or public key may be stored after
                // it.
                Assert.Null(AppManager.ValidateAccount("acme", "PUBKEY-123"));
                Assert.Null(AppManager.GetAccountLicense());
                Assert.Equal(string.Empty, Repository.Instance.GetPublicKey());
            }
            finally
            {
                // Stopped in the finally block so that the port is freed even when an assertion
                // fails.
                central.Stop();
            }
        }
    }
}
