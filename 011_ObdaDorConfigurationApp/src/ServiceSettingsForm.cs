/*
 * Shows the local agent service's name, display name and state, lets the user start or stop it,
 * and changes the account it logs on as. Load starts a one-second timer and does a full refresh,
 * including the account radio buttons. Each later tick refreshes only the status fields, so the
 * account choices the user is editing are not overwritten. The toggle button's handler reads the
 * shared toggleState field, which UpdateScreen sets from the last reported state, to decide
 * whether a press means start or stop.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using ObdaDor.Agent.BO;
using ObdaDor.Utils;

namespace ObdaDor.Configuration.App
{
    public partial class ServiceSettingsForm : Form
    {
        private string MODULE_NAME = "ServiceSettingsForm";

        /// <summary>
        /// Created in Load and stopped in FormClosing; it stays null until Load runs.
        /// </summary>
        private Timer StatusUpdater = null;
        
        /// <summary>
        /// On means the next press starts the service, Off means it stops it.
        /// </summary>
        private Telerik.WinControls.Enumerations.ToggleState toggleState = Telerik.WinControls.Enumerations.ToggleState.On;
        
        #region FormEvents

        public ServiceSettingsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reloads the agent on every call, so each timer tick reflects the service's current
        /// state.
        /// </summary>
        private void UpdateScreen(bool refreshAccountSettings = false)
        {
            AppManager.LoadLocalAgent();
            // {0, 32} right-aligns the name in a 32-character field; a 5-character name gets 27
            // leading spaces.
            serviceNameLabel.Text = string.Format("Service Name:{0, 32}", AppManager.LocalAgent.Name);
            serviceDisplayNameLabel.Text = string.Format("Display Name:{0, 32}", AppManager.LocalAgent.DisplayName);
            serviceStatusLabel.Text = AppManager.LocalAgent.State;

            // Any state string other than exactly Stopped or Running disables the button, so no
            // start or stop request can be sent then.
            if (AppManager.LocalAgent.State.Equals("Stopped"))
            {
                startStopToggleButton.Enabled = true;
                startStopToggleButton.Text = "Start";
                toggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            }
            else if (AppManager.LocalAgent.State.Equals("Running"))
            {
                startStopToggleButton.Enabled = true;
                startStopToggleButton.Text = "Stop";
                toggleState = Telerik.WinControls.Enumerations.ToggleState.Off;
            }
            else
            {
                startStopToggleButton.Enabled = false;
            }

            if (refreshAccountSettings)
            {
                // Only the exact text LocalSystem counts as the local system account; any other
                // value selects the user-account option.
                var isLocalSystem = AppManager.LocalAgent.StartName.Equals("LocalSystem");
                if (isLocalSystem)
                    localSystemRadioButton.IsChecked = true;
                else
                    userAccountRadioButton.IsChecked = true;

                ToggleServiceAccountRadioGroup(isLocalSystem);
            }

            statusPictureBox.Image = 
                AppManager.LocalAgent.State == "Running" ? 
                Properties.Resources.online_status : Properties.Resources.offline_status;
            summaryLabel.Text = string.Format("You are currently monitoring {0} server/s", AppManager.Hosts.Count);
        }

        #endregion

        #region RadioButtons

        private void ToggleServiceAccountRadioGroup(bool isLocalSystem)
        {
            userNameTextBoxControl.Enabled = !isLocalSystem;
            passwordTextBoxControl.Enabled = !isLocalSystem;
            if (!isLocalSystem)
            {
                // The password box gets a fixed placeholder so okButton_Click can tell whether the
                // user typed a new password.
                userNameTextBoxControl.Text = AppManager.LocalAgent.StartName.Equals("LocalSystem") ? "" : AppManager.LocalAgent.StartName;
                passwordTextBoxControl.Text = "@@@!!!###$$$...";
            }
        }

        private void userAccountRadioButton_ToggleStateChanged(object sender, StateChangedEventArgs args)
        {
            // When the selection moves, both handlers fire and both pass the same value:
            // user-account turning off means local system is chosen.
            ToggleServiceAccountRadioGroup(args.ToggleState != Telerik.WinControls.Enumerations.ToggleState.On);
        }

        private void localSystemRadioButton_ToggleStateChanged(object sender, StateChangedEventArgs args)
        {
            ToggleServiceAccountRadioGroup(args.ToggleState == Telerik.WinControls.Enumerations.ToggleState.On);
        }

        #endregion

        #region ServiceStatusMethods

        private void startStopToggleButton_ToggleStateChanging(object sender, StateChangingEventArgs args)
        {
            // Uses the state from the last refresh, not the button's own toggle state.
            bool start = (toggleState == Telerik.WinControls.Enumerations.ToggleState.On);
            var result = StartStopService(start);
            // Cancelling on failure leaves the button's toggle state unchanged.
            args.Cancel = !result;
        }

        private bool StartStopService(bool start)
        {
            bool result = false;
            try
            {
                var error = "";
                // Only a false return shows the error text; a thrown exception is logged and shows
                // no message.
                result = AppManager.StartStopService(start, out error);
                if (!result)
                    MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                result = false;
                Logger.WriteError(MODULE_NAME, 0, "Failed to start/stop agent service request: " + start, ex);
            }
            return result;
        }

        #endregion

        #region UpdateCountersTimers

        private void StatusUpdater_Tick(object sender, EventArgs e)
        {
            // Runs UpdateScreen on the form's UI thread.
            Invoke((MethodInvoker)delegate
            {
                UpdateScreen();
            });
        }

        private void StartTimer()
        {
            StatusUpdater = new Timer();
            StatusUpdater.Tick += new EventHandler(StatusUpdater_Tick);
            // 1000 ms gives one status refresh per second.
            StatusUpdater.Interval = 1000;
            StatusUpdater.Start();
        }

        #endregion

        #region Buttons

        private void ServiceSettingsForm_Load(object sender, EventArgs e)
        {
            StartTimer();
            // Load finishes before the message loop can deliver a tick, so this full refresh
            // always comes first.
            UpdateScreen(refreshAccountSettings: true);
        }

        private void ServiceSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StatusUpdater.Stop();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Stays -1 when neither option is checked, or when the placeholder is kept with a
            // different user name, which leads to the error message.
            int result = -1;
            if (userAccountRadioButton.IsChecked)
            {
                // The password box still holding the placeholder means the user typed no new
                // password, so nothing is sent. That counts as success (0) only when the account
                // is the service's current one; for another account the error is shown.
                if (passwordTextBoxControl.Text != "@@@!!!###$$$...")
                    result = AppManager.ChangeServiceSettings(userNameTextBoxControl.Text, passwordTextBoxControl.Text);
                else if (userNameTextBoxControl.Text == AppManager.LocalAgent.StartName)
                    result = 0;
            }
            else if (localSystemRadioButton.IsChecked)
            {
                 // Local system is set with an empty password.
                 result = AppManager.ChangeServiceSettings("LocalSystem", "");
            }

            // Only 0 is treated as success; any other value, including -1, is shown as an error
            // code.
            if (result == 0)
                MessageBox.Show("The service account was updated successfully", "Service Control");
            else
                MessageBox.Show("There ws an error during service account, code: " + result + "\r\nPlease refer your system administrator for help", "Service Change Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion
    }
}
