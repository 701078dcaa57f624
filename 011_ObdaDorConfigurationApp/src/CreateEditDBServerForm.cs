/*
 * A dialog that creates or edits a DBServer and its connection. On load, SetForm copies
 * DBServerObject into the fields, or falls back to HostServerObject.Ip for the server. The
 * authentication drop-down switches the user name and password boxes on or off. Save runs every
 * Validating handler, reads the error messages those handlers left in the ErrorProvider, builds a
 * connection string to tempdb, stores it in DBServerObject and closes with OK. The first time the
 * server list opens, it runs a command line against the host and fills the list from the instance
 * names in its output.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.BO;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using ObdaDor.Configuration.App.Properties;
using ObdaDor.Agent.DAL;

namespace ObdaDor.Configuration.App
{
    /// <summary>
    /// This class take care to Create or Edit a DbServer
    /// </summary>
    public partial class CreateEditDBServerForm : Form
    {
        /// <summary>
        /// Null means create. If set before the dialog is shown, the fields are filled from it and
        /// Save overwrites its DisplayName and DBConnection in place. After OK it holds the result.
        /// </summary>
        public DBServer DBServerObject { get; set; }
        /// <summary>
        /// Supplies the default server text and the host used for instance discovery; when null,
        /// neither happens.
        /// </summary>
        public HostServer HostServerObject { get; set; }
        
        /// <summary>
        /// Constructor
        /// Initialize the form
        /// </summary>
        public CreateEditDBServerForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event handler to Load the Form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateEditDBServerForm_Load(object sender, EventArgs e)
        {
            SetForm();
        }

        /// <summary>
        /// A event handler to validte Save button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dbOKButton_Click(object sender, EventArgs e)
        {
            // Raises Validating on children whose CausesValidation is on, so the ErrorProvider
            // messages read below are current; the boolean result is not used, and validity is
            // read back from the provider instead.
            ValidateChildren();

            bool isValid = string.IsNullOrEmpty(dbFormErrorProvider.GetError(dbNameTextBox));
            bool isValidIP = string.IsNullOrEmpty(dbFormErrorProvider.GetError(dbIPDropDownList));
            // Index 0 is Windows Authentication, for which the user name and password errors do
            // not count.
            bool isValidPassword = (dbCredentialsTypeDropDownList.SelectedIndex == 0 || (string.IsNullOrEmpty(dbFormErrorProvider.GetError(dbUserNameTextBox)) && string.IsNullOrEmpty(dbFormErrorProvider.GetError(dbPasswordTextBox))));

            if (isValid && isValidIP && isValidPassword)
            {
                string connectionString = string.Empty;
                DBConnection.ConnectionType connectionType; 
                if (dbCredentialsTypeDropDownList.SelectedIndex == 0)
                {
                    connectionType = DBConnection.ConnectionType.Win;
                    // DbConnectionStringBuilder quotes values that contain separators such as ';',
                    // so text typed in the server box becomes a single value rather than extra
                    // keys.
                    connectionString = new DbConnectionStringBuilder { { "Server", dbIPDropDownList.Text }, { "Database", "tempdb" }, { "Trusted_Connection", "Yes" }, { "Pooling", "False" } }.ConnectionString;
                }
                else
                {
                    connectionType = DBConnection.ConnectionType.DBUser;
                    connectionString = new DbConnectionStringBuilder { { "Server", dbIPDropDownList.Text }, { "Database", "tempdb" }, { "User Id", dbUserNameTextBox.Text }, { "Password", dbPasswordTextBox.Text }, { "Pooling", "False" } }.ConnectionString;
                }

                // An existing object is edited in place, so a caller holding the same reference
                // sees the change even before reading the result.
                if (DBServerObject == null) DBServerObject = new DBServer();
                DBServerObject.DisplayName = dbNameTextBox.Text;  
                DBServerObject.DBConnection = new DBConnection(0, connectionString, connectionType);
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                // The dialog stays open with its error icons so the user can correct the fields
                // and press Save again.
                MessageBox.Show("Some of the parameters are not valid", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Tell the framework to reload data
            AppManager.ShouldReload = true;

        }

        /// <summary>
        /// A listener for change the SQL connection type between Native and User
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dbCredentialsTypeDropDownList_SelectedIndexChanged(object sender, Telerik.WinControls.UI.Data.PositionChangedEventArgs e)
        {
            // Position 0 matches the first designer item, "Windows Authentication"; any other
            // position means SQL Server Authentication.
            bool isNT = e.Position == 0;

            SetCredentialsType(isNT);
        }

        /// <summary>
        /// A handler to Validate the UserName Text Box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dbUserNameTextBox_Validating(object sender, CancelEventArgs e)
        {
            // A whitespace-only name counts as missing; setting an empty message clears the icon,
            // which is what dbOKButton_Click tests for.
            if (string.IsNullOrWhiteSpace(this.dbUserNameTextBox.Text))
                dbFormErrorProvider.SetError(this.dbUserNameTextBox, "User Name is required");
            else
                dbFormErrorProvider.SetError(this.dbUserNameTextBox, "");
        }

        /// <summary>
        /// A handler to Validate the Password Text Box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dbPasswordTextBox_Validating(object sender, CancelEventArgs e)
        {
            // Runs only while CausesValidation is on, that is, when SQL Server Authentication is
            // selected.
            if (string.IsNullOrWhiteSpace(this.dbPasswordTextBox.Text))
                dbFormErrorProvider.SetError(this.dbPasswordTextBox, "Password is required");
            else
                dbFormErrorProvider.SetError(this.dbPasswordTextBox, "");
        }

        private void dbNameTextBox_Validating(object sender, CancelEventArgs e)
        {
            // The error text stays on this box until it is validated again with non-blank text.
            if (string.IsNullOrWhiteSpace(dbNameTextBox.Text))
                dbFormErrorProvider.SetError(dbNameTextBox, "Please enter the server name");
            else
                dbFormErrorProvider.SetError(dbNameTextBox, "");
        }

        private void dbIPDropDownList_Validating(object sender, CancelEventArgs e)
        {
            // The text may be typed by hand or picked from the list that
            // dbIPDropDownList_PopupOpening fills.
            if (string.IsNullOrWhiteSpace(dbIPDropDownList.Text))
               dbFormErrorProvider.SetError(dbIPDropDownList, "Please enter the server IP address");
            else
                dbFormErrorProvider.SetError(dbIPDropDownList, "");
        }

        /// <summary>
        /// Set the Types of User Name and Password text box if select the connection type of NT or SQL
        /// </summary>
        /// <param name="isNT"></param>
        private void SetCredentialsType(bool isNT)
        {
            // Turning off CausesValidation keeps ValidateChildren from raising the credential
            // checks under Windows authentication.
            dbUserNameTextBox.ReadOnly = isNT;
            dbPasswordTextBox.ReadOnly = isNT;
            dbUserNameTextBox.Enabled = !isNT;
            dbPasswordTextBox.Enabled = !isNT;
            dbUserNameTextBox.CausesValidation = !isNT;
            dbPasswordTextBox.CausesValidation = !isNT;

            if (isNT)
            {
                // Errors left over from an earlier SQL Server choice are cleared so no stale icon
                // remains.
                dbFormErrorProvider.SetError(dbUserNameTextBox, "");
                dbFormErrorProvider.SetError(dbPasswordTextBox, "");
            }
        }

        /// <summary>
        /// Set the Form initial components
        /// </summary>
        private void SetForm()
        {
            // A new server defaults to Windows authentication.
            bool isNT = true;

            if (DBServerObject != null)
            {
                // In edit mode DBConnection is dereferenced directly, so an edited DBServer must
                // already carry a connection.
                dbUserNameTextBox.Text = DBServerObject.DBConnection.UserName;
                dbPasswordTextBox.Text = DBServerObject.DBConnection.Password;
                dbNameTextBox.Text = DBServerObject.DisplayName;
                dbIPDropDownList.Text = DBServerObject.DBConnection.IP;

                isNT = DBServerObject.DBConnection.DBConnectionType == DBConnection.ConnectionType.Win;

                Text = "Edit SQL";
            }
            else
                Text = "New SQL";

            // When the index changes, the SelectedIndexChanged handler applies SetCredentialsType
            // for the chosen mode.
            dbCredentialsTypeDropDownList.SelectedIndex = (isNT) ? 0 : 1;
            // The host IP is used only when no server text came from the edited object.
            if (string.IsNullOrEmpty(dbIPDropDownList.Text) && HostServerObject != null)
                dbIPDropDownList.Text = HostServerObject.Ip;
        }

        /// <summary>
        /// Checks that a host name or address holds only characters that are safe on a command line
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        private static bool IsSafeHostName(string host)
        {
            // A null or empty host is rejected, so discovery never runs without a host.
            if (string.IsNullOrEmpty(host))
                return false;

            foreach (char c in host)
            {
                // Only letters, digits, '.', '-', '_' and ':' pass; for example "db-01.local" is
                // accepted, while "a&b" or a name with a space returns false.
                bool isAllowed = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '_' || c == ':';
                if (!isAllowed)
                    return false;
            }

            return true;
        }
        
        private void dbIPDropDownList_PopupOpening(object sender, CancelEventArgs e)
         {
            // Discovery runs only while the list is empty, so later openings reuse the items
            // already found.
            if (dbIPDropDownList.Items.Count == 0 && HostServerObject != null && IsSafeHostName(HostServerObject.Ip))
            {
                Cursor cursor = Cursor.Current;
                // The command runs synchronously on the UI thread, so the form waits until it
                // ends.
                Cursor.Current = Cursors.WaitCursor;

                Process cmd = new Process();
                cmd.StartInfo.FileName = "cmd";
                // The resource string is a format whose {0} placeholder receives the host address.
                cmd.StartInfo.Arguments = string.Format(Properties.Resources.findSQLServersCMD, HostServerObject.Ip);
                cmd.StartInfo.CreateNoWindow = true;
                cmd.StartInfo.RedirectStandardOutput = true;
                cmd.StartInfo.RedirectStandardError = true;
                cmd.StartInfo.UseShellExecute = false;
                cmd.Start();

                // Both streams are read to their end before WaitForExit is called.
                string output = cmd.StandardOutput.ReadToEnd();
                string error = cmd.StandardError.ReadToEnd();

                cmd.WaitForExit();
                cmd.Dispose();

                // Each piece between colons that has '(' after its first character and a ')' gives
                // the text between its last '(' and last ')'. For example, "x (SQLEXPRESS)" yields
                // "SQLEXPRESS" and adds "host\SQLEXPRESS", while "MSSQLSERVER" adds the host
                // alone.
                string[] lines = output.Split(':');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].IndexOf('(') > 0 && lines[i].IndexOf(')') > 0)   
                    {
                        string name = lines[i].Substring(lines[i].LastIndexOf('(') + 1, lines[i].LastIndexOf(')') - lines[i].LastIndexOf('(') - 1);

                        if (name.ToLower() == "mssqlserver")
                            dbIPDropDownList.Items.Add(HostServerObject.Ip);
                        else dbIPDropDownList.Items.Add(string.Format(@"{0}\{1}", HostServerObject.Ip , name));  
                        
                    }
                }

                // Restores the cursor saved before the command ran.
                Cursor.Current = cursor;
            }
        }        
    }
 
}
