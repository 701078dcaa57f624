/*
 * Shows one host server's settings and its database servers, and runs three status checks (WMI,
 * ping and SQL) against that host. The constructor stores the host, loads its database servers
 * from the repository and fills the screen. SetScreen shows either an empty-state NoDBPanel or a
 * grid of the database servers. Each check runs its remote call in a BackgroundWorker and updates
 * icons, waiting bars, buttons and the matching status property only in the completion handler.
 * Host edit and delete go to listeners through events, while database add, edit and delete save
 * through the repository, then reload, redraw and re-check SQL.
 */
using System;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using ObdaDor.Agent.BO;
using System.Collections.Generic;
using ObdaDor.Agent.DAL;
using System.Drawing;
using System.ComponentModel;
using System.Linq;
using ObdaDor.Utils;
using System.Windows.Forms;
using System.Management;

namespace ObdaDor.Configuration.App
{
    public partial class HostPanel : UserControl
    {
        #region Constructors

        /// <summary>
        /// Order matters: the controls must exist before SetScreen writes to them, and
        /// CurrentHostServer must be set before LoadData, which filters by its Id.
        /// </summary>
        public HostPanel(HostServer server)
        {
            InitializeComponent();

            CurrentHostServer = server;
            LoadData();
            SetScreen();
        }

        #endregion

        #region Public

        public HostServer CurrentHostServer { get; set; }
        /// <summary>
        /// Raised with the button's sender and event args; this control does no host editing or
        /// deletion itself.
        /// </summary>
        public event EventHandler EditHostClicked;
        public event EventHandler DeleteHostClicked;

        /// <summary>
        /// Empty-state overlay for splitPanel2. SetScreen removes the old one before adding a new
        /// one, so at most one overlay is attached; once servers exist it is only hidden.
        /// </summary>
        private NoDBPanel noDB = null;

        /// <summary>
        /// Will contains the Test status.
        /// True when the status is success, false when not, null when not tested yet
        /// </summary>
        public bool? WMIStatus { get; set; }

        /// <summary>
        /// Will contains the Test status.
        /// True when the status is success, false when not, null when not tested yet
        /// </summary>
        public bool? PingStatus { get; set; }

        /// <summary>
        /// Will contains the Test status.
        /// True when the status is success, false when not, null when not tested yet
        /// </summary>
        public bool? SQLStatus { get; set; }

        /// <summary>
        /// Set by the WMI worker when the check returns error text, and shown by the details link
        /// when there is no detail list.
        /// </summary>
        private string WmiErrorMessage { get; set; }
        #endregion

        #region Private

        /// <summary>
        /// Database servers of the current host; replaced by LoadData and read by SetScreen,
        /// CheckSQLServers and OpenDBForm.
        /// </summary>
        private List<DBServer> dbs;
        /// <summary>
        /// Per-item WMI results from the last check that returned a non-empty DataList; set to null
        /// when the check returns error text.
        /// </summary>
        private List<WmiResultData> wmiResultDataList;

        #endregion

        private void HostPanel_Load(object sender, EventArgs e)
        {
            this.dbGridView.MasterTemplate.AutoSizeColumnsMode = GridViewAutoSizeColumnsMode.Fill;
            // Columns are fitted once the control loads, with the grid set to fill its width.
            this.dbGridView.MasterTemplate.BestFitColumns();
        }

        private void LoadData()
        {
            // Every database server is fetched, then filtered in memory to those whose
            // HostServerID equals this host's Id.
            var dBServerList = Repository.Instance.GetDBServers(null);
            this.dbs = dBServerList.Where(d => d.HostServerID == CurrentHostServer.Id).ToList();
        }

        private void SetScreen()
        {
            this.hostSettingsLabel.Text = CurrentHostServer.Name + " server settings";
            this.hostIDTextBox.Text = CurrentHostServer.Id.ToString();
            this.hostNameTextBox.Text = CurrentHostServer.Name;
            this.hostIPTextBox.Text = CurrentHostServer.Ip;
            // The credential type is shown as the enum value's name.
            this.credentialsTypeTextBox.Text = CurrentHostServer.WinCredentials.CredentialTypeValue.ToString();
            this.userNameTextBox.Text = CurrentHostServer.WinCredentials.Username;
            this.passwordTextBox.Text = CurrentHostServer.WinCredentials.Password;

            // With no database servers, an overlay covers the grid; its NewDBClicked is wired to
            // the same handler as the Add button, so it also opens OpenDBForm.
            if (dbs == null || dbs.Count == 0)
            {
                this.splitPanel2.Controls.Remove(noDB);
                noDB = new NoDBPanel();
                noDB.Location = this.splitPanel2.Location;
                noDB.Dock = DockStyle.Fill;
                this.splitPanel2.Controls.Add(noDB);
                noDB.BringToFront();
                noDB.NewDBClicked += addNewDBButton_Click;
                
            }
            else
            {
                // Rows are cleared first so that a reload after add, edit or delete does not
                // duplicate rows.
                this.dbGridView.Rows.Clear();
                foreach (var item in dbs)
                {
                    // Every occurrence of the password text in the connection string is replaced
                    // by asterisks, for example "User=sa;Password=abc" becomes
                    // "User=sa;Password=**************". A null or empty password leaves the
                    // string as is.
                    var connString = !string.IsNullOrEmpty(item.DBConnection.Password) ? item.DBConnection.ConnectionString.Replace(item.DBConnection.Password, "**************") : item.DBConnection.ConnectionString;
                    // Values follow the designer's column order: status image, ID, name, server
                    // name (the IP), authentication (connection type) and connection string. The
                    // Edit and Delete command columns show their default text.
                    this.dbGridView.MasterTemplate.Rows.Add(Properties.Resources.no_status, item.Id, item.DisplayName, item.DBConnection.IP,
                                   item.DBConnection.DBConnectionType, connString);
                }
                if (noDB != null)
                    noDB.Visible = false;
            }
        }

        #region Events

        private void hostCheckWMIButton_Click(object sender, EventArgs e)
        {
            CheckWMI();
        }

        private void hostCheckPingButton_Click(object sender, EventArgs e)
        {
            CheckPing();
        }

        private void hostCheckSQLServersButton_Click(object sender, EventArgs e)
        {
            CheckSQLServers();
        }

        private void editHostButton_Click(object sender, EventArgs e)
        {
            if (this.EditHostClicked != null)
                this.EditHostClicked(sender, e);
        }

        private void addNewDBButton_Click(object sender, EventArgs e)
        {
            OpenDBForm();
        }

        private void dbGridView_CommandCellClick(object sender, GridViewCellEventArgs e)
        {
            // The ID cell is parsed before branching because both commands need it.
            var column = e.Column.Name;

            //Get DB id
            int dbId = int.Parse(e.Row.Cells["IDColumn"].Value.ToString());

            if (column == "deleteColumn")
            {
                //Delete Selected DB

                DialogResult result = MessageBox.Show("This action will delete the db configuration from your system. \n\rAre you sure you want to continue?",
                                                       "Warnning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.OK)
                {
                    // Only on a successful delete is the list reloaded, redrawn and re-checked;
                    // otherwise a warning is logged.
                    var isDeleted = Repository.Instance.DeleteDBServer(dbId);
                    if (isDeleted)
                    {
                        LoadData();
                        this.SetScreen();

                        CheckSQLServers();
                    }
                    else
                        Logger.WriteWarning("HostPanel", 0, "failed to delete db id: " + dbId, null);
                }
            }
            else if (column == "editColumn")
            {
                OpenDBForm(dbId);
            }
        }

        private void deleteHostButton_Click(object sender, EventArgs e)
        {
            if (this.DeleteHostClicked != null)
                this.DeleteHostClicked(sender, e);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Starts all three checks and returns before any finishes; the status properties are set
        /// later, in whatever order the workers complete.
        /// </summary>
        public void CheckServerStatusAsync()
        {
            CheckWMI();
            CheckPing();
            CheckSQLServers();
        }

        #endregion 

        #region Private

        private void CheckWMI()
        {
            // The details link is hidden for the duration of the check so a previous failure's
            // link does not stay visible.
            this.WmiErrorDetailslinkLabel.Visible = false;

            bool success = false;
            this.wmiWaitingBar.Visible = true;
            this.wmiWaitingBar.StartWaiting();

            // Host IP and credentials are read on the UI thread before the worker starts; the
            // DoWork lambda uses only these captured locals.
            string hostIP = this.hostIPTextBox.Text;
            this.hostCheckWMIButton.Enabled = false;

            string userName = null;
            string password = null;
            // Only the Custom credential type passes the stored user name and password. Any
            // other type passes null for both.
            if (CurrentHostServer.WinCredentials.CredentialTypeValue == WinCredential.CredentialType.Custom)
            {
                userName = CurrentHostServer.WinCredentials.Username;
                password = CurrentHostServer.WinCredentials.Password;
            }

            var worker = new BackgroundWorker();
            // Three outcomes: non-blank Result text fails with a message; a non-empty DataList
            // fails with per-item details; anything else succeeds. For example, an empty Result
            // with two DataList items gives success false and a two-entry list.
            worker.DoWork += (d, e) =>
            {
                ServerActionResult result = AppManager.CheckRemoteWMI(hostIP, userName, password);
                if (!string.IsNullOrWhiteSpace(result.Result))
                {
                    WmiErrorMessage = result.Result;
                    wmiResultDataList = null;
                    success = false;
                }
                else if (result.DataList != null && result.DataList.Count > 0) 
                {
                    success = false;
                    wmiResultDataList = new List<WmiResultData>();
                    foreach (ResultData data in result.DataList)
                    {
                        // The "as" cast adds null for any item that is not a WmiResultData.
                        wmiResultDataList.Add(data as WmiResultData);
                    }
                }
                else
                    success = true;
            };

            worker.RunWorkerCompleted += (d, e) =>
            {
                // BackgroundWorker raises RunWorkerCompleted on the thread that started it when
                // that thread has a synchronization context, so these control updates run on the
                // UI thread.
                this.wmiStatusPictureBox.Image = success ? Properties.Resources.online_status : Properties.Resources.offline_status;
                this.wmiWaitingBar.StopWaiting();
                this.wmiWaitingBar.Visible = false;
                this.hostCheckWMIButton.Enabled = true;
                this.WMIStatus = success;
                this.WmiErrorDetailslinkLabel.Visible = !success;
            };
            worker.RunWorkerAsync();
        }

        private void CheckPing()
        {
            bool success = false;
            this.pingWaitingBar.Visible = true;
            this.pingWaitingBar.StartWaiting();

            string hostIP = this.hostIPTextBox.Text;
            if (hostIP == "." || hostIP.ToLower() == "local" || hostIP.ToLower() == "localhost")
                hostIP = "127.0.0.1";

            this.hostCheckPingButton.Enabled = false;
            var worker = new BackgroundWorker();
            worker.DoWork += (d, e) =>
            {
                success = AppManager.CheckRemotePing(hostIP);

            };

            worker.RunWorkerCompleted += (d, e) =>
            {
                this.pingStatusPictureBox.Image = success ? Properties.Resources.online_status : Properties.Resources.offline_status;
                this.pingWaitingBar.StopWaiting();
                this.pingWaitingBar.Visible = false;
                this.hostCheckPingButton.Enabled = true;
                PingStatus = success;
            };
            worker.RunWorkerAsync();
        }

        private void CheckSQLServers()
        {
            this.sqlServersWaitingBar.Visible = true;
            this.sqlServersWaitingBar.StartWaiting();

            this.hostCheckSQLServersButton.Enabled = false;

            // Filled by the worker with one entry per database Id and read only after the worker
            // completes.
            Dictionary<int, bool> SQLServersStatus = new Dictionary<int, bool>();
            var worker = new BackgroundWorker();
            worker.DoWork += (d, e) =>
            {
                foreach (DBServer db in dbs)
                {
                    bool status = AppManager.CheckRemoteSQL(db);
                    SQLServersStatus.Add(db.Id, status);
                }
            };

            worker.RunWorkerCompleted += (d, e) =>
            {
                // Overall status is the AND of every result whose grid row is found, starting at
                // true, so a host with no databases shows online. For example, {3: true, 5: false}
                // gives false.
                bool isGlobalStatus = true;

                if (dbs.Count == 0) 
                    isGlobalStatus = true; 

                foreach (var status in SQLServersStatus)
                {
                    // Rows are matched to results by parsing each row's ID cell.
                    var grdRow = this.dbGridView.Rows.Where(i => int.Parse(i.Cells["IDColumn"].Value.ToString()) == status.Key).FirstOrDefault();
                    if (grdRow != null)
                    {
                        grdRow.Cells["statusImageColumn"].Value = status.Value ? Properties.Resources.online_status : Properties.Resources.offline_status;
                        isGlobalStatus &= status.Value;
                    }
                }
                SQLStatusPictureBox.Image = isGlobalStatus ? Properties.Resources.online_status : Properties.Resources.offline_status;
                this.sqlServersWaitingBar.StopWaiting();
                this.sqlServersWaitingBar.Visible = false;
                this.hostCheckSQLServersButton.Enabled = true;
                SQLStatus = isGlobalStatus;
            };
            worker.RunWorkerAsync();
        }

        private void OpenDBForm(int dbID = 0)
        {
            DBServer dbServer = null;
            // A dbID of 0 means a new database; otherwise the existing entry is looked up in dbs
            // and passed to the form.
            if (dbID != 0)
                dbServer = dbs.Where(d => d.Id == dbID).FirstOrDefault();

            var licenseInfo = AppManager.GetAccountLicense();
            // The database limit comes from the account license, or is 2 when no license is
            // returned.
            var num = licenseInfo != null ? licenseInfo.SQLLimit : 2;

            // Editing an existing database is always allowed; adding is allowed only below the
            // limit. With a limit of 2 and two databases, adding shows the message.
            if (dbs.Count < num || dbServer != null)
            {
                var hostServer = this.CurrentHostServer;

                var form = new CreateEditDBServerForm();
                form.DBServerObject = dbServer;
                form.HostServerObject = hostServer;

                var result = form.ShowDialog();

                if (result == DialogResult.OK)
                {
                    // The host Id is assigned before saving so a new database belongs to this
                    // host; then the list is reloaded, redrawn and re-checked.
                    form.DBServerObject.HostServerID = hostServer.Id;
                    dbServer = Repository.Instance.CreateUpdateDBServer(form.DBServerObject);
                    LoadData();
                    this.SetScreen();
                    CheckSQLServers();
                }
            }
            else
                MessageBox.Show("Your account reached the maximum number of sql instances");
        }
        #endregion

        private void WmiErrorDetailslinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Per-item details are preferred; without them, the stored error text is shown in a
            // message box.
            if (wmiResultDataList != null && wmiResultDataList.Count > 0)
            {
                var form = new WmiErrorsDetailsForm(wmiResultDataList);
                form.ShowDialog();
            }
            else
            {
                MessageBox.Show(WmiErrorMessage, "Error",
                              MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
