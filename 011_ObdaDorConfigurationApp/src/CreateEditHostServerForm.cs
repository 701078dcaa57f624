/*
 * Dialog that collects a server display name, address and credential type, and either fills a new
 * HostServer or overwrites the one the caller placed in HostServerObject. Load picks the
 * credential option from that object, and the resulting selection change calls SetForm, which
 * enables or locks the credential boxes and copies the object's values into the text boxes. Each
 * Validating handler records a message in the shared ErrorProvider. The Save click runs
 * validation, reads those messages back, and only when none apply writes the fields into
 * HostServerObject and closes with OK.
 */
using System;
using System.Windows.Forms;
using ObdaDor.Agent.BO;
using ObdaDor.Utils;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Data;

namespace ObdaDor.Configuration.App
{
    public partial class CreateEditHostServerForm : Form    {
        public CreateEditHostServerForm()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Null means a new server is being created; on a valid save a HostServer is assigned here,
        /// so the caller reads the result from this property after DialogResult.OK.
        /// </summary>
        public HostServer HostServerObject { get; set; }

        //------------------------------------------------------------------------------//        

        private void CreateEditHostServerForm_Load(object sender, EventArgs e)
        {         
            // New servers default to the system-account option, which keeps the credential boxes
            // locked.
            bool isNT = true;

            if (HostServerObject != null)
                isNT = HostServerObject.WinCredentials.CredentialTypeValue == WinCredential.CredentialType.NT_AUTHORITY_SYSTEM;
            
            // Assigning the index raises SelectedIndexChanged, whose handler calls SetForm to set
            // up the credential boxes and load the object's values.
            hostCredentialsTypeDropDownList.SelectedIndex = isNT ? 0 : 1;
        }

        //------------------------------------------------------------------------------//        

        private void hostOKButton_Click(object sender, EventArgs e)
        {
            // ValidateChildren raises Validating on every child that causes validation, so the
            // error texts are current even for fields the user never visited.
            this.ValidateChildren();

            bool nameValidity = String.IsNullOrEmpty(hostFormErrorProvider.GetError(hostNameTextBox));
            bool ipValidity = String.IsNullOrEmpty(hostFormErrorProvider.GetError(hostIPTextBox));
            // Index 0 is the system account, where user name and password errors are ignored.
            // SetForm also clears them and excludes both boxes from validation.
            bool credentialsValidity = hostCredentialsTypeDropDownList.SelectedIndex == 0 || (String.IsNullOrEmpty(hostFormErrorProvider.GetError(hostUserNameTextBox))
                && String.IsNullOrEmpty(hostFormErrorProvider.GetError(hostPasswordTextBox)));

            if (nameValidity && ipValidity && credentialsValidity)
            {
                WinCredential.CredentialType credentialsType;
                if (hostCredentialsTypeDropDownList.SelectedIndex == 0)
                    credentialsType = WinCredential.CredentialType.NT_AUTHORITY_SYSTEM;
                else
                    credentialsType = WinCredential.CredentialType.Custom;

                if (HostServerObject == null)
                    HostServerObject = new HostServer();

                HostServerObject.Ip = hostIPTextBox.Text;
                HostServerObject.DisplayName = hostNameTextBox.Text;
                
                // The typed user name and password are stored with either credential type.
                HostServerObject.WinCredentials = new WinCredential(hostUserNameTextBox.Text, hostPasswordTextBox.Text, credentialsType);

                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show("Some of the parameters are not valid", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);   
            }
            // Set on every click, including when validation fails and the dialog stays open.
            AppManager.ShouldReload = true;
        }

        //------------------------------------------------------------------------------//        

        private void hostCredentialsTypeDropDownList_SelectedIndexChanged(object sender, PositionChangedEventArgs e)
        {
            // Position 0 means the system account, so the credential boxes are locked.
            SetForm(e.Position == 0);
        }

        //------------------------------------------------------------------------------//        

        private void hostUserNameTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Whitespace-only input counts as missing. An empty error string clears the icon, and
            // the Save handler treats an empty string as valid.
            if (String.IsNullOrWhiteSpace(hostUserNameTextBox.Text))
                hostFormErrorProvider.SetError(hostUserNameTextBox, "User Name is required");
            else
                hostFormErrorProvider.SetError(hostUserNameTextBox, "");
        }

        private void hostPasswordTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(hostPasswordTextBox.Text))
                hostFormErrorProvider.SetError(hostPasswordTextBox, "Password is required");
            else
                hostFormErrorProvider.SetError(hostPasswordTextBox, "");
        }

        private void hostNameTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(hostNameTextBox.Text))
                hostFormErrorProvider.SetError(hostNameTextBox, "Please enter the server name");
            else
                hostFormErrorProvider.SetError(hostNameTextBox, "");
        }

        private void hostIPTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(hostIPTextBox.Text))
                hostFormErrorProvider.SetError(hostIPTextBox, "Please enter the server IP address");
            else
                hostFormErrorProvider.SetError(hostIPTextBox, "");
        }

        //------------------------------------------------------------------------------//        

        private void NewHostForm_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        //------------------------------------------------------------------------------//        

        private void SetForm(bool isNT)
        {           
            hostUserNameTextBox.ReadOnly = isNT;
            hostPasswordTextBox.ReadOnly = isNT;
            hostUserNameTextBox.Enabled = !isNT;
            hostPasswordTextBox.Enabled = !isNT;
            // Without this, ValidateChildren would flag the empty locked boxes under the system
            // account.
            hostUserNameTextBox.CausesValidation = !isNT;
            hostPasswordTextBox.CausesValidation = !isNT;
            // Clears messages left over from an earlier Custom selection.
            if (isNT)
            {
                hostFormErrorProvider.SetError(hostUserNameTextBox, "");
                hostFormErrorProvider.SetError(hostPasswordTextBox, "");
            }

            // This runs on each selection change, so the text boxes are reloaded from the stored
            // object every time.
            if (HostServerObject != null)
            {
                hostIPTextBox.Text = HostServerObject.Ip;
                hostNameTextBox.Text = HostServerObject.DisplayName;
                
                hostCredentialsTypeDropDownList.SelectedIndex = isNT ? 0 : 1;
                this.Text = "Edit Server";
                
                hostUserNameTextBox.Text = HostServerObject.WinCredentials.Username;
                hostPasswordTextBox.Text = HostServerObject.WinCredentials.Password;
            }
            else
                this.Text = "New Server";
        }       
    }
}
