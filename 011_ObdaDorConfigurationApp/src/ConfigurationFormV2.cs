/*
 * Runs the main configuration window. On load it starts the API check, then loads data, the local
 * agent and the account state on a background worker while a loading panel covers the form. When
 * that finishes it either builds one page per host and starts a one-second timer that sets each
 * page's status icon, or shows an activation panel or an error message. Adding, editing and
 * deleting hosts go through dialogs and Repository, then reload AppManager data and rebuild the
 * pages with SetScreen. Starting and stopping the service uses WMI methods, and closing can
 * restart the service under AppManager.ClosingLock, which the timer handler also takes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.DAL;
using ObdaDor.Configuration.App.Properties;
using ObdaDor.Utils;
using Telerik.WinControls.UI;

namespace ObdaDor.Configuration.App
{
    public partial class ConfigurationFormV2 : Form
    {
        /// <summary>
        /// Source name passed to Logger calls from this form.
        /// </summary>
        string MODULE_NAME = "ConfigurationFormV2";
        /// <summary>
        /// Placeholder shown on the Hosts page when there are no hosts; replaced on each SetScreen
        /// that finds none.
        /// </summary>
        NoHostPanel noHost=null;
        AccountActivationPanel activatePanel = null;
        /// <summary>
        /// Non-null while the loading overlay is on the form; Init's error branch writes its
        /// message into this panel.
        /// </summary>
        LoadingPanel loadingPanel = null;
        /// <summary>
        /// Created by StartTimer only after a successful load; each tick refreshes the status
        /// icons.
        /// </summary>
        System.Windows.Forms.Timer StatusUpdater=null;
        public ConfigurationFormV2()
        {
            InitializeComponent();


            // Set after InitializeComponent, so it overrides the designer's client size.
            Size = new Size(1080, 550);
        }

        private void ConfigurationFormV2_Load(object sender, EventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Runs on load and again after a successful activation.
        /// </summary>
        private void Init()
        {
            checkApiUserControl1.CheckApi();

            // Later checks overwrite earlier ones, so the last failing step decides the message.
            // For example, a failed data load (2) followed by an inactive account (6) ends as 6
            // and shows the activation panel.
            int errorCode=0;
            ShowLoading(true);
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += (object d, System.ComponentModel.DoWorkEventArgs e) =>
            {
                try
                {
                    if(!AppManager.LoadData())
                        errorCode=2;

                    if (!AppManager.LoadLocalAgent())
                        errorCode = 4;

                    // ValidateAccount runs only when the account is active.
                    if (!AppManager.IsAcountActive())
                        errorCode = 6;
                    else
                        AppManager.ValidateAccount();

                }
                catch (Exception ex)
                {
                    // Any exception falls through to the generic error text in the completion
                    // handler.
                    errorCode = 10;
                    Logger.WriteError(MODULE_NAME, 0, "Error loading data on bg worker", ex);
                }
                

            };
            // The worker is started from the UI thread, so this handler runs there and may touch
            // controls directly.
            bw.RunWorkerCompleted += (object d, System.ComponentModel.RunWorkerCompletedEventArgs e) => {
                if (errorCode == 0)
                {
                    // SetScreen must run first so that UpdateScreen has host pages to scan.
                    SetScreen();
                    UpdateScreen(true);

                    StartTimer();
                    // The loading panel is removed only on success; on errors it stays up and
                    // shows the message instead.
                    ShowLoading(false);
                }
                else if (errorCode == 6)
                {
                    // Added over the still-present loading panel. After activation, Init reuses
                    // that same loading panel because the field is still set.
                    activatePanel = new AccountActivationPanel();
                    

                    activatePanel.Location = new Point(this.Location.X, this.Location.Y + 16);
                    activatePanel.Size = this.Size;
                    activatePanel.Margin = this.Margin;
                    activatePanel.Dock = System.Windows.Forms.DockStyle.Fill;
                    this.Controls.Add(activatePanel);
                    activatePanel.BringToFront();

                    activatePanel.activateAccountClicked += activatePanel_activateAccountClicked;

                }
                else
                {
                    if (errorCode == 2)
                        loadingPanel.LoadingText = "ObdaDor cannot connect to data source, please contact your system administrator";
                    else if (errorCode == 4)
                        loadingPanel.LoadingText = "RenbeRa Agent Service could not be found, please contact your system administrator";
                    else
                        loadingPanel.LoadingText = "An Error occured while loading your data, please contact your system administrator";
                }

            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Exceptions are swallowed once AppManager.Closing is set, under the lock FormClosing
        /// holds while setting it; otherwise they are rethrown.
        /// </summary>
        void StatusUpdater_Tick(object sender, EventArgs e)
        {
            try
            {
                this.Invoke(new MethodInvoker(() => {
                    UpdateScreen();
                }));
                
            }
            catch (Exception ex)
            {
                lock (AppManager.ClosingLock)
                {
                    if (!AppManager.Closing)
                    {
                        throw ex;
                    }
                }
            }
        }

        void hp_EditHostClicked(object sender, EventArgs e)
        {
            OpenHostForm();
        }

        /// <summary>
        /// Only an OK result marks the account active, reruns the full load and removes the
        /// activation panel.
        /// </summary>
        void activatePanel_activateAccountClicked(object sender, EventArgs e)
        {
            ActivationForm af = new ActivationForm();
            af.StartPosition = FormStartPosition.CenterParent;
            DialogResult result = af.ShowDialog();

            if (result == DialogResult.OK)
            {
                Repository.Instance.SetAccountActivation(true);
                Init();
                this.Controls.Remove(activatePanel);
            }
        }

        /// <summary>
        /// Raised by the no-hosts panel; with no hosts there is no selected page, so the form opens
        /// for a new host.
        /// </summary>
        private void addHostMenuButtonItem_Click(object sender, EventArgs e)
        {
            OpenHostForm();
        }

        /// <summary>
        /// A failed service call cancels the toggle change, so the button keeps its previous state.
        /// </summary>
        private void startStopToggleButton_ToggleStateChanging(object sender, StateChangingEventArgs args)
        {
            bool start = args.NewValue != Telerik.WinControls.Enumerations.ToggleState.On;
            bool result = StartStopService(start);

            args.Cancel = !result;
        }

        /// <summary>
        /// The Add Host menu forces a new host even when a host page is selected.
        /// </summary>
        private void addHostMenuButtonItem_Click_1(object sender, EventArgs e)
        {
            OpenHostForm(true);
        }

        /// <summary>
        /// Showing twice reuses the existing panel. Hiding removes it and clears the field, so the
        /// next show builds a new one.
        /// </summary>
        private void ShowLoading(bool show)
        {
            if (show)
            {
                if (loadingPanel == null)
                {
                    loadingPanel = new LoadingPanel();
                    loadingPanel.Location = new Point(Location.X, Location.Y);
                    loadingPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                    loadingPanel.Size = this.Size;
                    loadingPanel.Margin = this.Margin;
                    Controls.Add(loadingPanel);
                    loadingPanel.BringToFront();
                }
            }
            else
            {
                
                Controls.Remove(loadingPanel);
                loadingPanel = null;
                
            }
        }

        /// <summary>
        /// Rebuilds every host page from AppManager.Hosts and keeps the selection by page Name,
        /// which is the host Id. For example, if page "7" was selected, the new page for host 7 is
        /// selected again; if host 7 is gone, the page view picks the selection.
        /// </summary>
        private void SetScreen()
        {
            if (AppManager.Hosts != null && AppManager.Hosts.Count > 0)
            {
                

                if (noHost != null)
                    hostPageViewPage.Controls.Remove(noHost);

                string selectedPageName = hostsPageView.SelectedPage !=null ? hostsPageView.SelectedPage.Name : null;
                hostsPageView.Pages.Clear();

                foreach (HostServer hs in AppManager.Hosts)
                {
                    RadPageViewPage hPage = new RadPageViewPage();
                    hPage.Text = hs.Name;
                    hPage.Name = hs.Id.ToString();
                    // The neutral icon stays until UpdateScreen sees all three status results.
                    hPage.Image = Resources.no_status;
                    HostPanel hp = new HostPanel(hs);
                    hp.EditHostClicked += hp_EditHostClicked;
                    hp.DeleteHostClicked += hp_DeleteHostClicked;
                    // Starts the checks without waiting; the timer later reads WMIStatus,
                    // PingStatus and SQLStatus from this panel.
                    hp.CheckServerStatusAsync();
                    hPage.Controls.Add(hp);
                    hostsPageView.Pages.Add(hPage);
                    hPage.Dock = DockStyle.Fill;
                    hp.Dock = DockStyle.Fill;
                    if (selectedPageName != null && hPage.Name == selectedPageName)
                        hostsPageView.SelectedPage = hPage;
                }
            }
            else
            {
                hostsPageView.Pages.Clear();
                // Removes any earlier placeholder before adding a new one, so repeated calls do
                // not stack panels.
                hostPageViewPage.Controls.Remove(noHost);
                noHost = new NoHostPanel();
                noHost.Location = new Point(hostPageViewPage.Location.X, hostPageViewPage.Location.Y + 16);
                noHost.Size = hostPageViewPage.Size;
                noHost.Margin = hostPageViewPage.Margin;
                noHost.Dock = System.Windows.Forms.DockStyle.Fill;
                hostPageViewPage.Controls.Add(noHost);
                noHost.BringToFront();

                noHost.NewHostClicked += addHostMenuButtonItem_Click;
            }
            
            


            
        }

        /// <summary>
        /// Deletes the host on the selected page, found through CurrentHostServer.
        /// </summary>
        void hp_DeleteHostClicked(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("This action will delete the host configuration from your system. Are you sure you want to continue?",
                "Warnning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (result == DialogResult.OK)
            {
                if (CurrentHostServer != null)
                {
                    // Set before the delete call, so the closing prompt offers a service reload
                    // even if the delete fails.
                    AppManager.ShouldReload=true;
                    bool deleted = Repository.Instance.DeleteHostServer(CurrentHostServer.Id);

                    if (deleted)
                    {
                        AppManager.LoadData();
                        SetScreen();
                    }
                    else
                        Logger.WriteWarning(MODULE_NAME, 0, "failed to delete server id: " + CurrentHostServer.Id);
                    
                }
                else
                    Logger.WriteWarning(MODULE_NAME, 0, "unable to delete this host");
            }
        }

        /// <summary>
        /// Called every second by the timer.
        /// </summary>
        private void UpdateScreen(bool refreshAccountSettings=false)
        {
            
            foreach (RadPageViewPage p in hostsPageView.Pages)
            {
                if (p == null)
                    continue;

                
                // Searches the page recursively by control name; pages without exactly one match
                // are skipped.
                Control[] hPanel = p.Controls.Find("HostPanel", true);
                if (hPanel.Length!=1)
                {
                    continue;
                }

                HostPanel hp =(HostPanel)hPanel[0];
                // A page's icon changes only after all three checks have a value. Any false result
                // gives offline, and only three trues give online.
                if (hp.WMIStatus.HasValue && hp.PingStatus.HasValue && hp.SQLStatus.HasValue)
                {
                    if (hp.WMIStatus.Value && hp.PingStatus.Value && hp.SQLStatus.Value)
                    {
                        p.Image = Resources.online_status;
                    }
                    else
                    {
                        p.Image = Resources.offline_status;
                    }
                }
                
                
            }
        }

        /// <summary>
        /// Returns false without a message when no service object is found. A nonzero WMI
        /// ReturnValue is used to look up the resource "errorCode_" plus the code, for example
        /// "errorCode_2", which is shown to the user.
        /// </summary>
        private bool StartStopService(bool start)
        {
            bool ret = false;
            ManagementObject ManagementObj = AppManager.GetServiceObject();

            if (ManagementObj != null)
            {
                try
                {
                    string action = start ? "StartService" : "StopService";
                    ManagementBaseObject result = ManagementObj.InvokeMethod(action, null, null);
                     string value = result["ReturnValue"].ToString();
                     if (value != "0")
                     {
                        ret = false;
                        string errorMessage = Properties.Resources.ResourceManager.GetString("errorCode_" + value);
                        MessageBox.Show("Failed to " + action + " the service. error code: " + value + ". \r\nError message: " + errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                     }
                     else
                         ret = true;
                }
                catch(Exception ex)
                {
                    ret = false;
                    Logger.WriteError(MODULE_NAME, 0, "Failed to start/stop agent service request: " + start, ex);
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Starts again only if the stop succeeded. The 10-second sleep blocks the calling thread,
        /// which here is the UI thread during FormClosing.
        /// </summary>
        private bool RestartService()
        {
            bool ret = false;
            if (StartStopService(false))
            {
                System.Threading.Thread.Sleep(1000*(10));
                ret = StartStopService(true);
            }

            return ret;
        }

        /// <summary>
        /// Uses the license host limit, or 2 when there is no license info. Editing is allowed even
        /// at the limit. For example, with a limit of 2, two hosts and a selected page, a
        /// non-forced call opens the edit form, while a forced call shows the limit message.
        /// </summary>
        private void OpenHostForm(bool forceNewHost=false)
        {
            AccountLicenseInfo licenseInfo = AppManager.GetAccountLicense();
            int numOfHosts = licenseInfo != null ? licenseInfo.HostLimit : 2;
            Logger.WriteInfo("Hosts", 0, "Current num of hosts:" + AppManager.Hosts.Count + " , Limit:" + numOfHosts);
            Logger.WriteInfo("Hosts", 0, "Current num of hosts:" + AppManager.Hosts.Count + " , Limit:" + numOfHosts);

            if (AppManager.Hosts.Count < numOfHosts || (CurrentHostServer!=null && !forceNewHost) )
            {
                CreateEditHostServerForm f = new CreateEditHostServerForm();
                if (CurrentHostServer!=null && !forceNewHost)
                    f.HostServerObject = CurrentHostServer;

                DialogResult result = f.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // After saving, data is reloaded and pages rebuilt so the new or renamed host
                    // appears.
                    HostServer hs = Repository.Instance.CreateUpdateHostServer(f.HostServerObject);
                    AppManager.LoadData();
                    SetScreen();
                }
            }
            else
                MessageBox.Show("Your account reached the maximum number of hosts");
        }

        

        /// <summary>
        /// Finds the host by the Id shown in the selected page's hostIDTextBox. int.Parse throws if
        /// that text is not an integer.
        /// </summary>
        private HostServer CurrentHostServer
        {
            get
            {
                RadPageViewPage selPage = hostsPageView.SelectedPage;
                if (selPage == null)
                    return null;

                Control[] ctrs =selPage.Controls.Find("hostIDTextBox", true);
                if (ctrs.Length != 1)
                {
                    // Zero or several matching text boxes both give null.
                    Logger.WriteWarning("ConfigurationForm_V2", 0, "page returnes more wrong number of controls: " + ctrs.Length);
                    return null;
                }

                string hostID = ctrs[0].Text;

                HostServer ret = AppManager.Hosts.Where(h => h.Id == int.Parse(hostID)).FirstOrDefault();
                if (ret == null)
                    Logger.WriteWarning(MODULE_NAME, 0, "Selected Host does not exist");

                return ret;
            }
        }

        private void StartTimer()
        {
            // A Windows Forms timer ticks on the UI thread; it is started once per successful
            // Init.
            StatusUpdater = new System.Windows.Forms.Timer();
            StatusUpdater.Tick += new EventHandler(StatusUpdater_Tick);
            StatusUpdater.Interval = 1000 * 1; // in miliseconds
            StatusUpdater.Start();
        }

        /// <summary>
        /// Rebuilds the pages from freshly loaded data; selection is kept by host Id.
        /// </summary>
        private void realodDataMenuButtonItem_Click(object sender, EventArgs e)
        {
            AppManager.LoadData();
            SetScreen();
        }

        /// <summary>
        /// Closing is set under the lock first, so timer exceptions after this point are
        /// suppressed.
        /// </summary>
        private void ConfigurationFormV2_FormClosing(object sender, FormClosingEventArgs e)
        {
            lock (AppManager.ClosingLock)
            {
                AppManager.Closing = true;

                if (AppManager.ShouldReload)
                {
                    DialogResult res = MessageBox.Show("Some of the changes you made will take affect after reloading your service data. \n" +
                        "Would like to reload your service data before closing this application?", "Service Data", MessageBoxButtons.YesNo);

                    if (res == DialogResult.Yes)
                    {
                        bool rebooted = false;

                        // Refreshes the agent state so the choice between start and restart uses
                        // the current service state.
                        AppManager.LoadLocalAgent();
                        // A stopped service is only started; any other state goes through a stop,
                        // a wait and a start.
                        if (AppManager.LocalAgent.State.Equals("Stopped"))
                            rebooted = StartStopService(true);
                        else
                            rebooted = RestartService();
                        if (!rebooted)
                        {
                            // A failed start or restart keeps the form open so the user can retry.
                            e.Cancel = true;
                            MessageBox.Show("An error occurred while trying to reboot your service, \n" +
                            "please try to reboot it manually or contact your system administrator for further assistance");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the service settings dialog modally; the result has no effect on this form.
        /// </summary>
        private void settingsMenuButtonItem_Click(object sender, EventArgs e)
        {
            ServiceSettingsForm ssf = new ServiceSettingsForm();
            DialogResult result =ssf.ShowDialog();
            if (result == DialogResult.OK)
            { 

            }
        }
    }
}
