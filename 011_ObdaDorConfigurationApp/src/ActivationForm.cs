/*
 * Runs a four-page wizard that activates an account and then sets the account the service logs on
 * as. On the verification page, the license key and identifier are checked on a background worker
 * through AppManager.ValidateAccount. On the service page, the chosen log-on account is passed to
 * AppManager.ChangeServiceSettings. Two flags record whether each step succeeded, and page changes
 * read them to keep Next disabled until that step has passed. Both buttons run ValidateChildren
 * first, because the Validating handlers write the error texts that the buttons then read from
 * wizardErrorProvider.
 */
using ObdaDor.Agent.BL;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.DAL;
using ObdaDor.Utils;
using System;
using System.Text;
using Telerik.WinControls.UI;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace ObdaDor.Configuration.App
{
    public partial class ActivationForm : RadForm
    {
        /// <summary>
        /// Module name passed to Logger when the background validation throws.
        /// </summary>
        string MODULE_NAME = "ActivationForm";
        private AutoResetEvent _workerCompleted = new AutoResetEvent(false);
        private bool _isAccountActivated = false;
        private bool _isAccountServiceSet = false;
        
        /// <summary>
        /// CheckApi is called after InitializeComponent because the designer code creates
        /// CheckApiUserControl.
        /// </summary>
        public ActivationForm()
        {
            InitializeComponent();
            CheckApiUserControl.CheckApi();
        }

        #region control events

        private void ActivationForm_Load(object sender, EventArgs e)
        {
            AppManager.LoadLocalAgent();
        }
        
        /// <summary>
        /// Only ever disables Next: arriving on the verification page before activation, or the
        /// service page before a successful save, locks it until the matching button succeeds.
        /// </summary>
        private void accountActivationWizard_SelectedPageChanged(object sender, SelectedPageChangedEventArgs e)
        {
            if ((e.SelectedPage == wizardPage1 && !_isAccountActivated) || (e.SelectedPage == wizardPage2 && !_isAccountServiceSet))
            {
                accountActivationWizard.NextButton.Enabled = false;
            }
        }

        /// <summary>
        /// Error marks are cleared on every Next so none carry over to the following page.
        /// </summary>
        private void accountActivationWizard_Next(object sender, WizardCancelEventArgs e)
        {
            wizardErrorProvider.Clear();
            if (accountActivationWizard.SelectedPage == wizardPage1)
            {
                accountValidationWaitingBar.Visible = true;
                accountValidationWaitingBar.StartWaiting();
                bool res = true;
                accountValidationWaitingBar.StopWaiting();
                accountValidationWaitingBar.Visible = false;

                if (res)
                {
                    accountActivationWizard.NextButton.Enabled = true;
                }
                else
                {
                    e.Cancel = true;
                    MessageBox.Show("Error activating your account, please make sure you enterd the correct public key and identifier");
                }

            }

        }

        private void accountActivationWizard_Cancel(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void accountActivationWizard_Finish(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// ValidateChildren raises the Validating handlers, which set or clear each box's error
        /// text; an empty error text on both boxes means both are non-empty, and only then is
        /// verification started.
        /// </summary>
        private void activateAccountButton_Click(object sender, EventArgs e)
        {
            //validate controls
            this.ValidateChildren();

            if (String.IsNullOrEmpty(wizardErrorProvider.GetError(publicKeyTextBox)) && String.IsNullOrEmpty(wizardErrorProvider.GetError(identifierTextBox)))
                ValidateAccount(publicKeyTextBox.Text, identifierTextBox.Text);
        }

        /// <summary>
        /// Any edit discards an earlier successful verification, so Next stays off until
        /// ValidateAccount succeeds again with the new text.
        /// </summary>
        private void identifierTextBox_TextChanging(object sender, EventArgs e)
        {
            _isAccountActivated = false;
            accountActivationWizard.NextButton.Enabled = false;
        }

        private void publicKeyTextBox_TextChanging(object sender, EventArgs e)
        {
            _isAccountActivated = false;
            accountActivationWizard.NextButton.Enabled = false;
        }

        private void accountTextBoxs_TextChanging(object sender, EventArgs e)
        {
            accountActivationWizard.NextButton.Enabled = false;
        }

        /// <summary>
        /// Nothing happens unless a radio button is checked and, for a user account, both name and
        /// password carry no error. The result code is 0 on success; any other code disables Next
        /// and is shown with the resource named errorCode_ plus the code, so a result of 5 looks up
        /// errorCode_5.
        /// </summary>
        private void serviceAccountSaveButton_Click(object sender, EventArgs e)
        {
            this.ValidateChildren();

            bool atLeastOneChoosed = userAccountRadioButton.IsChecked || localSystemRadioButton.IsChecked;
            bool choosedControlIsValid = (userAccountRadioButton.IsChecked && (String.IsNullOrEmpty(wizardErrorProvider.GetError(userNameTextBoxControl)) && String.IsNullOrEmpty(wizardErrorProvider.GetError(passwordTextBoxControl))) || (localSystemRadioButton.IsChecked));

            if (atLeastOneChoosed && choosedControlIsValid)
            {
                int changeServiceRes = -1; // 0 for succes, else for failure
                if (userAccountRadioButton.IsChecked)
                {
                    changeServiceRes = AppManager.ChangeServiceSettings(userNameTextBoxControl.Text, passwordTextBoxControl.Text);
                }
                else if (localSystemRadioButton.IsChecked)
                {
                    // The local system choice always sends the account name LocalSystem with an
                    // empty password.
                    changeServiceRes = AppManager.ChangeServiceSettings("LocalSystem", "");
                }
                _isAccountServiceSet = changeServiceRes == 0;
                accountActivationWizard.NextButton.Enabled = _isAccountServiceSet;
                if (changeServiceRes == 0)
                    setAccountStatusLabel.Text = "The service account was updated successfully";
                else
                    setAccountStatusLabel.Text = "Error code: " + changeServiceRes + " Please refer your system administrator for help\r\n" + Properties.Resources.ResourceManager.GetString(String.Format("errorCode_{0}", changeServiceRes));
                setAccountStatusLabel.Visible = true;
            }
        }

        /// <summary>
        /// Checking local system passes true; unchecking it passes false.
        /// </summary>
        private void localSystemRadioButton_ToggleStateChanged(object sender, StateChangedEventArgs args)
        {
            ToggleServiceAccountRadioGroup(args.ToggleState == Telerik.WinControls.Enumerations.ToggleState.On);//true = localSystem
        }

        /// <summary>
        /// Inverted so the argument still means local system: checking this account passes false,
        /// unchecking it passes true.
        /// </summary>
        private void userAccountRadioButton_ToggleStateChanged(object sender, StateChangedEventArgs args)
        {
            ToggleServiceAccountRadioGroup(args.ToggleState != Telerik.WinControls.Enumerations.ToggleState.On);//false = this account
        }
        
        /// <summary>
        /// Switching the choice re-enables Save and disables Next, so the new choice must be saved
        /// before moving on. Choosing local system also clears every error mark, since name and
        /// password no longer apply.
        /// </summary>
        private void ToggleServiceAccountRadioGroup(bool isLocalSystem)
        {
            userNameTextBoxControl.Enabled = !isLocalSystem;
            passwordTextBoxControl.Enabled = !isLocalSystem;
            serviceAccountSaveButton.Enabled = true;
            accountActivationWizard.NextButton.Enabled = false;
            if (isLocalSystem)
                wizardErrorProvider.Clear();
        }


        #endregion

        #region business logic validation
        /// <summary>
        /// The waiting bar and status label are shown before the worker starts. The worker's result
        /// is true only when a license object comes back.
        /// </summary>
        private void ValidateAccount(string publicKey, string identifier)
        {
            accountValidationWaitingBar.Visible = true;
            accountValidationWaitingBar.StartWaiting();
            accountVerficationStatusLabel.Visible = true;
            accountVerficationStatusLabel.Text = "Please wait while we verify your account...";
            BackgroundWorker licenseValidationWorker = new BackgroundWorker();
            licenseValidationWorker.WorkerReportsProgress = true;

            // Runs off the UI thread, so it reads only the captured arguments and touches no
            // controls.
            licenseValidationWorker.DoWork += (sender, e) =>
            {
                try
                {
                    AccountLicenseInfo license = null;
                    license = AppManager.ValidateAccount(identifier, publicKey);
                    e.Result = license != null ? true : false;
                }
                catch (Exception ex)
                {
                    // On an exception e.Result is never set, so the completion handler sees null
                    // and treats the account as invalid.
                    Logger.WriteError(MODULE_NAME, 0, "Error loading data on bg worker", ex);
                }
            };

            // BackgroundWorker raises this on the UI thread when it was started from it, which is
            // why controls are updated here.
            licenseValidationWorker.RunWorkerCompleted += (sender, e) =>
            {
                accountValidationWaitingBar.Visible = false;
                accountValidationWaitingBar.StopWaiting();
                // The null check guards the unboxing when DoWork threw before setting a result.
                bool isAccountValid = (e.Result != null) && (bool)e.Result; 
                if (isAccountValid)
                {
                    accountActivationWizard.NextButton.Enabled = true;
                    accountVerficationStatusLabel.Text = "Your account is verified, click next to continue";
                }
                else
                {
                    accountVerficationStatusLabel.Enabled = false;
                    accountVerficationStatusLabel.Text = "Invalid public key or identifier";
                }
                // Stored last so the flag matches what the label now reports; SelectedPageChanged
                // reads it when the page is revisited.
                _isAccountActivated = isAccountValid;
            };
            licenseValidationWorker.RunWorkerAsync();
            
        }

        /// <summary>
        /// Sets an error only for an empty key; any non-empty text, even spaces, clears it.
        /// </summary>
        private void publicKeyTextBox_Validating(object sender, CancelEventArgs e)
        {
            if (String.IsNullOrEmpty(publicKeyTextBox.Text))
            {
                wizardErrorProvider.SetError(publicKeyTextBox, "public key should not be empty");
            }
            else
                wizardErrorProvider.SetError(publicKeyTextBox, "");
        }

        private void identifierTextBox_Validating(object sender, CancelEventArgs e)
        {
            if (String.IsNullOrEmpty(identifierTextBox.Text))
            {
                wizardErrorProvider.SetError(identifierTextBox, "Account identifier should not be empty");
            }
            else
                wizardErrorProvider.SetError(identifierTextBox, "");
        }

        private void localSystemRadioButton_Validating(object sender, CancelEventArgs e)
        {
            ValidateRadioButtonGroup(sender, e);
        }

        private void userAccountRadioButton_Validating(object sender, CancelEventArgs e)
        {
            ValidateRadioButtonGroup(sender, e);
        }

        /// <summary>
        /// Shared by both radio buttons. With neither checked, the error is put on the control
        /// being validated and e.Cancel keeps focus there. Otherwise both radio errors are cleared,
        /// and choosing local system also clears stale name and password errors so they cannot
        /// block Save.
        /// </summary>
        private void ValidateRadioButtonGroup(object sender, CancelEventArgs e)
        {
            if (!localSystemRadioButton.IsChecked && !userAccountRadioButton.IsChecked)
            {
                wizardErrorProvider.SetError((Control)sender, "Please choose a System");
                e.Cancel = true;
            }
            else
            {
                wizardErrorProvider.SetError(localSystemRadioButton, "");
                wizardErrorProvider.SetError(userAccountRadioButton, "");

                if (localSystemRadioButton.IsChecked)
                {
                    wizardErrorProvider.SetError(userNameTextBoxControl, "");
                    wizardErrorProvider.SetError(passwordTextBoxControl, "");
                }
            }

        }

        /// <summary>
        /// Checked only for a user account; with local system chosen, any existing error is left
        /// unchanged.
        /// </summary>
        private void userNameTextBoxControl_Validating(object sender, CancelEventArgs e)
        {
            if (userAccountRadioButton.IsChecked)
            {
                if (String.IsNullOrEmpty(userNameTextBoxControl.Text))
                {
                    wizardErrorProvider.SetError(userNameTextBoxControl, "Please enter user name");
                }
                else
                    wizardErrorProvider.SetError(userNameTextBoxControl, "");
            }
        }

        /// <summary>
        /// Same rule as the user name: an empty password is flagged only when this account is
        /// chosen.
        /// </summary>
        private void passwordTextBoxControl_Validating(object sender, CancelEventArgs e)
        {
            if (userAccountRadioButton.IsChecked)
            {
                if (String.IsNullOrEmpty(passwordTextBoxControl.Text))
                {
                    wizardErrorProvider.SetError(passwordTextBoxControl, "Please enter password");
                }
                else
                    wizardErrorProvider.SetError(passwordTextBoxControl, "");
            }
        }

        #endregion

    }
}
