namespace ObdaDor.Configuration.App
{
    partial class HostPanel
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Telerik.WinControls.UI.GridViewImageColumn gridViewImageColumn1 = new Telerik.WinControls.UI.GridViewImageColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn1 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn2 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn3 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn4 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewTextBoxColumn gridViewTextBoxColumn5 = new Telerik.WinControls.UI.GridViewTextBoxColumn();
            Telerik.WinControls.UI.GridViewCommandColumn gridViewCommandColumn1 = new Telerik.WinControls.UI.GridViewCommandColumn();
            Telerik.WinControls.UI.GridViewCommandColumn gridViewCommandColumn2 = new Telerik.WinControls.UI.GridViewCommandColumn();
            this.hostMainPanel = new Telerik.WinControls.UI.RadPanel();
            this.hostSplitContainer = new Telerik.WinControls.UI.RadSplitContainer();
            this.splitPanel1 = new Telerik.WinControls.UI.SplitPanel();
            this.deleteHostButton = new Telerik.WinControls.UI.RadButton();
            this.radLabel6 = new Telerik.WinControls.UI.RadLabel();
            this.wmiStatusPictureBox = new System.Windows.Forms.PictureBox();
            this.radLabel5 = new Telerik.WinControls.UI.RadLabel();
            this.pingStatusPictureBox = new System.Windows.Forms.PictureBox();
            this.passwordTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.userNameTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.passwordLabel = new Telerik.WinControls.UI.RadLabel();
            this.userNameLabel = new Telerik.WinControls.UI.RadLabel();
            this.credentialsTypeTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
            this.hostCheckWMIButton = new Telerik.WinControls.UI.RadButton();
            this.hostCheckPingButton = new Telerik.WinControls.UI.RadButton();
            this.hostIDTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
            this.editHostButton = new Telerik.WinControls.UI.RadButton();
            this.hostIPTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.hostNameTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
            this.hostSettingsLabel = new Telerik.WinControls.UI.RadLabel();
            this.wmiWaitingBar = new Telerik.WinControls.UI.RadWaitingBar();
            this.pingWaitingBar = new Telerik.WinControls.UI.RadWaitingBar();
            this.splitPanel2 = new Telerik.WinControls.UI.SplitPanel();
            this.sqlServersWaitingBar = new Telerik.WinControls.UI.RadWaitingBar();
            this.hostCheckSQLServersButton = new Telerik.WinControls.UI.RadButton();
            this.radLabel7 = new Telerik.WinControls.UI.RadLabel();
            this.SQLStatusPictureBox = new System.Windows.Forms.PictureBox();
            this.addNewDBButton = new Telerik.WinControls.UI.RadButton();
            this.dbGridView = new Telerik.WinControls.UI.RadGridView();
            this.WmiErrorDetailslinkLabel = new System.Windows.Forms.LinkLabel();
            this.radLabel8 = new Telerik.WinControls.UI.RadLabel();
            ((System.ComponentModel.ISupportInitialize)(this.hostMainPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostSplitContainer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.deleteHostButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wmiStatusPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pingStatusPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userNameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userNameLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.credentialsTypeTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCheckWMIButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCheckPingButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostIDTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.editHostButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostIPTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostNameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostSettingsLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wmiWaitingBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pingWaitingBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sqlServersWaitingBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCheckSQLServersButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SQLStatusPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.addNewDBButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbGridView.MasterTemplate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel8)).BeginInit();
            this.SuspendLayout();
            // 
            // hostMainPanel
            // 
            this.hostMainPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostMainPanel.Controls.Add(this.hostSplitContainer);
            this.hostMainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostMainPanel.Location = new System.Drawing.Point(0, 0);
            this.hostMainPanel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostMainPanel.Name = "hostMainPanel";
            // 
            // 
            // 
            this.hostMainPanel.RootElement.AccessibleDescription = null;
            this.hostMainPanel.RootElement.AccessibleName = null;
            this.hostMainPanel.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 300, 150);
            this.hostMainPanel.Size = new System.Drawing.Size(1275, 832);
            this.hostMainPanel.TabIndex = 0;
            this.hostMainPanel.Text = "radPanel1";
            // 
            // hostSplitContainer
            // 
            this.hostSplitContainer.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostSplitContainer.Controls.Add(this.splitPanel1);
            this.hostSplitContainer.Controls.Add(this.splitPanel2);
            this.hostSplitContainer.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.hostSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.hostSplitContainer.Name = "hostSplitContainer";
            this.hostSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // 
            // 
            this.hostSplitContainer.RootElement.AccessibleDescription = null;
            this.hostSplitContainer.RootElement.AccessibleName = null;
            this.hostSplitContainer.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 300, 300);
            this.hostSplitContainer.RootElement.MinSize = new System.Drawing.Size(19, 20);
            this.hostSplitContainer.Size = new System.Drawing.Size(1275, 832);
            this.hostSplitContainer.SplitterWidth = 4;
            this.hostSplitContainer.TabIndex = 0;
            this.hostSplitContainer.TabStop = false;
            this.hostSplitContainer.Text = "radSplitContainer1";
            // 
            // splitPanel1
            // 
            this.splitPanel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.splitPanel1.Controls.Add(this.deleteHostButton);
            this.splitPanel1.Controls.Add(this.radLabel6);
            this.splitPanel1.Controls.Add(this.wmiStatusPictureBox);
            this.splitPanel1.Controls.Add(this.radLabel5);
            this.splitPanel1.Controls.Add(this.pingStatusPictureBox);
            this.splitPanel1.Controls.Add(this.passwordTextBox);
            this.splitPanel1.Controls.Add(this.userNameTextBox);
            this.splitPanel1.Controls.Add(this.passwordLabel);
            this.splitPanel1.Controls.Add(this.userNameLabel);
            this.splitPanel1.Controls.Add(this.credentialsTypeTextBox);
            this.splitPanel1.Controls.Add(this.radLabel4);
            this.splitPanel1.Controls.Add(this.hostCheckWMIButton);
            this.splitPanel1.Controls.Add(this.hostCheckPingButton);
            this.splitPanel1.Controls.Add(this.wmiWaitingBar);
            this.splitPanel1.Controls.Add(this.pingWaitingBar);
            this.splitPanel1.Controls.Add(this.hostIDTextBox);
            this.splitPanel1.Controls.Add(this.radLabel3);
            this.splitPanel1.Controls.Add(this.editHostButton);
            this.splitPanel1.Controls.Add(this.hostIPTextBox);
            this.splitPanel1.Controls.Add(this.hostNameTextBox);
            this.splitPanel1.Controls.Add(this.radLabel1);
            this.splitPanel1.Controls.Add(this.radLabel2);
            this.splitPanel1.Controls.Add(this.hostSettingsLabel);
            this.splitPanel1.Location = new System.Drawing.Point(0, 0);
            this.splitPanel1.Name = "splitPanel1";
            // 
            // 
            // 
            this.splitPanel1.RootElement.AccessibleDescription = null;
            this.splitPanel1.RootElement.AccessibleName = null;
            this.splitPanel1.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 300, 300);
            this.radLabel5.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 27);
            this.splitPanel1.Size = new System.Drawing.Size(1275, 374);
            this.splitPanel1.SizeInfo.AutoSizeScale = new System.Drawing.SizeF(0F, -0.04826255F);
            this.splitPanel1.SizeInfo.SplitterCorrection = new System.Drawing.Size(0, -7);
            this.splitPanel1.TabIndex = 0;
            this.splitPanel1.TabStop = false;
            this.splitPanel1.Text = "splitPanel1";
            // 
            // deleteHostButton
            // 
            this.deleteHostButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.deleteHostButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.deleteHostButton.Location = new System.Drawing.Point(1101, 110);
            this.deleteHostButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.deleteHostButton.Name = "deleteHostButton";
            // 
            // 
            // 
            this.deleteHostButton.RootElement.AccessibleDescription = null;
            this.deleteHostButton.RootElement.AccessibleName = null;
            this.deleteHostButton.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 165, 36);
            this.deleteHostButton.Size = new System.Drawing.Size(165, 28);
            this.deleteHostButton.TabIndex = 22;
            this.deleteHostButton.Text = "Delete Host";
            this.deleteHostButton.Click += new System.EventHandler(this.deleteHostButton_Click);
            // 
            // radLabel6
            // 
            this.radLabel6.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel6.Location = new System.Drawing.Point(46, 258);
            this.radLabel6.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radLabel6.Name = "radLabel6";
            // 
            // 
            // 
            this.radLabel6.RootElement.AccessibleDescription = null;
            this.radLabel6.RootElement.AccessibleName = null;
            this.radLabel6.RootElement.ControlBounds = new System.Drawing.Rectangle(46, 258, 150, 27);
            this.radLabel6.Size = new System.Drawing.Size(92, 27);
            this.radLabel6.TabIndex = 31;
            this.radLabel6.Text = "WMI status";
            // 
            // wmiStatusPictureBox
            // 
            this.wmiStatusPictureBox.Image = global::ObdaDor.Configuration.App.Properties.Resources.no_status;
            this.wmiStatusPictureBox.Location = new System.Drawing.Point(15, 262);
            this.wmiStatusPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wmiStatusPictureBox.Name = "wmiStatusPictureBox";
            this.wmiStatusPictureBox.Size = new System.Drawing.Size(22, 23);
            this.wmiStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.wmiStatusPictureBox.TabIndex = 30;
            this.wmiStatusPictureBox.TabStop = false;
            // 
            // radLabel5
            // 
            this.radLabel5.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel5.Location = new System.Drawing.Point(46, 223);
            this.radLabel5.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radLabel5.Name = "radLabel5";
            // 
            // 
            // 
            this.radLabel5.RootElement.AccessibleDescription = null;
            this.radLabel5.RootElement.AccessibleName = null;
            this.radLabel5.RootElement.ControlBounds = new System.Drawing.Rectangle(46, 223, 150, 27);
            this.radLabel5.Size = new System.Drawing.Size(103, 27);
            this.radLabel5.TabIndex = 29;
            this.radLabel5.Text = "Server status";
            // 
            // pingStatusPictureBox
            // 
            this.pingStatusPictureBox.Image = global::ObdaDor.Configuration.App.Properties.Resources.no_status;
            this.pingStatusPictureBox.Location = new System.Drawing.Point(15, 226);
            this.pingStatusPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pingStatusPictureBox.Name = "pingStatusPictureBox";
            this.pingStatusPictureBox.Size = new System.Drawing.Size(22, 23);
            this.pingStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pingStatusPictureBox.TabIndex = 28;
            this.pingStatusPictureBox.TabStop = false;
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.passwordTextBox.Enabled = false;
            this.passwordTextBox.Location = new System.Drawing.Point(640, 146);
            this.passwordTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.ReadOnly = true;
            // 
            // 
            // 
            this.passwordTextBox.RootElement.AccessibleDescription = null;
            this.passwordTextBox.RootElement.AccessibleName = null;
            this.passwordTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 30);
            this.passwordTextBox.RootElement.Enabled = false;
            this.passwordTextBox.RootElement.StretchVertically = true;
            this.passwordTextBox.Size = new System.Drawing.Size(210, 28);
            this.passwordTextBox.TabIndex = 23;
            this.passwordTextBox.Text = "***********";
            // 
            // userNameTextBox
            // 
            this.userNameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.userNameTextBox.Enabled = false;
            this.userNameTextBox.Location = new System.Drawing.Point(640, 110);
            this.userNameTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.userNameTextBox.Name = "userNameTextBox";
            this.userNameTextBox.ReadOnly = true;
            // 
            // 
            // 
            this.userNameTextBox.RootElement.AccessibleDescription = null;
            this.userNameTextBox.RootElement.AccessibleName = null;
            this.userNameTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 30);
            this.userNameTextBox.RootElement.Enabled = false;
            this.userNameTextBox.RootElement.StretchVertically = true;
            this.userNameTextBox.Size = new System.Drawing.Size(210, 28);
            this.userNameTextBox.TabIndex = 22;
            this.userNameTextBox.Text = "demo_user";
            // 
            // passwordLabel
            // 
            this.passwordLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.passwordLabel.Location = new System.Drawing.Point(524, 150);
            this.passwordLabel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.passwordLabel.Name = "passwordLabel";
            // 
            // 
            // 
            this.passwordLabel.RootElement.AccessibleDescription = null;
            this.passwordLabel.RootElement.AccessibleName = null;
            this.passwordLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 27);
            this.passwordLabel.Size = new System.Drawing.Size(82, 27);
            this.passwordLabel.TabIndex = 20;
            this.passwordLabel.Text = "Password:";
            // 
            // userNameLabel
            // 
            this.userNameLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.userNameLabel.Location = new System.Drawing.Point(514, 112);
            this.userNameLabel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.userNameLabel.Name = "userNameLabel";
            // 
            // 
            // 
            this.userNameLabel.RootElement.AccessibleDescription = null;
            this.userNameLabel.RootElement.AccessibleName = null;
            this.userNameLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 27);
            this.userNameLabel.Size = new System.Drawing.Size(92, 27);
            this.userNameLabel.TabIndex = 19;
            this.userNameLabel.Text = "User name:";
            // 
            // credentialsTypeTextBox
            // 
            this.credentialsTypeTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.credentialsTypeTextBox.Enabled = false;
            this.credentialsTypeTextBox.Location = new System.Drawing.Point(640, 75);
            this.credentialsTypeTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.credentialsTypeTextBox.Name = "credentialsTypeTextBox";
            this.credentialsTypeTextBox.ReadOnly = true;
            // 
            // 
            // 
            this.credentialsTypeTextBox.RootElement.AccessibleDescription = null;
            this.credentialsTypeTextBox.RootElement.AccessibleName = null;
            this.credentialsTypeTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 30);
            this.credentialsTypeTextBox.RootElement.Enabled = false;
            this.credentialsTypeTextBox.RootElement.StretchVertically = true;
            this.credentialsTypeTextBox.Size = new System.Drawing.Size(210, 28);
            this.credentialsTypeTextBox.TabIndex = 21;
            this.credentialsTypeTextBox.Text = "Windows Authentication";
            // 
            // radLabel4
            // 
            this.radLabel4.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel4.Location = new System.Drawing.Point(474, 75);
            this.radLabel4.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radLabel4.Name = "radLabel4";
            // 
            // 
            // 
            this.radLabel4.RootElement.AccessibleDescription = null;
            this.radLabel4.RootElement.AccessibleName = null;
            this.radLabel4.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 27);
            this.radLabel4.Size = new System.Drawing.Size(132, 27);
            this.radLabel4.TabIndex = 18;
            this.radLabel4.Text = "Credentials type:";
            // 
            // hostCheckWMIButton
            // 
            this.hostCheckWMIButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostCheckWMIButton.Location = new System.Drawing.Point(214, 258);
            this.hostCheckWMIButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostCheckWMIButton.Name = "hostCheckWMIButton";
            // 
            // 
            // 
            this.hostCheckWMIButton.RootElement.AccessibleDescription = null;
            this.hostCheckWMIButton.RootElement.AccessibleName = null;
            this.hostCheckWMIButton.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 165, 36);
            this.hostCheckWMIButton.Size = new System.Drawing.Size(150, 28);
            this.hostCheckWMIButton.TabIndex = 27;
            this.hostCheckWMIButton.Text = "re-check";
            this.hostCheckWMIButton.Click += new System.EventHandler(this.hostCheckWMIButton_Click);
            // 
            // hostCheckPingButton
            // 
            this.hostCheckPingButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostCheckPingButton.Location = new System.Drawing.Point(214, 222);
            this.hostCheckPingButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostCheckPingButton.Name = "hostCheckPingButton";
            // 
            // 
            // 
            this.hostCheckPingButton.RootElement.AccessibleDescription = null;
            this.hostCheckPingButton.RootElement.AccessibleName = null;
            this.hostCheckPingButton.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 165, 36);
            this.hostCheckPingButton.Size = new System.Drawing.Size(150, 28);
            this.hostCheckPingButton.TabIndex = 24;
            this.hostCheckPingButton.Text = "re-check";
            this.hostCheckPingButton.Click += new System.EventHandler(this.hostCheckPingButton_Click);
            // 
            // hostIDTextBox
            // 
            this.hostIDTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostIDTextBox.Enabled = false;
            this.hostIDTextBox.Location = new System.Drawing.Point(214, 75);
            this.hostIDTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostIDTextBox.Name = "hostIDTextBox";
            this.hostIDTextBox.ReadOnly = true;
            // 
            // 
            // 
            this.hostIDTextBox.RootElement.AccessibleDescription = null;
            this.hostIDTextBox.RootElement.AccessibleName = null;
            this.hostIDTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 30);
            this.hostIDTextBox.RootElement.Enabled = false;
            this.hostIDTextBox.RootElement.StretchVertically = true;
            this.hostIDTextBox.Size = new System.Drawing.Size(210, 28);
            this.hostIDTextBox.TabIndex = 19;
            this.hostIDTextBox.Text = "14";
            // 
            // radLabel3
            // 
            this.radLabel3.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel3.Location = new System.Drawing.Point(15, 75);
            this.radLabel3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radLabel3.Name = "radLabel3";
            // 
            // 
            // 
            this.radLabel3.RootElement.AccessibleDescription = null;
            this.radLabel3.RootElement.AccessibleName = null;
            this.radLabel3.RootElement.ControlBounds = new System.Drawing.Rectangle(15, 60, 150, 27);
            this.radLabel3.Size = new System.Drawing.Size(75, 27);
            this.radLabel3.TabIndex = 16;
            this.radLabel3.Text = "Server ID";
            // 
            // editHostButton
            // 
            this.editHostButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.editHostButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.editHostButton.Location = new System.Drawing.Point(1101, 75);
            this.editHostButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.editHostButton.Name = "editHostButton";
            // 
            // 
            // 
            this.editHostButton.RootElement.AccessibleDescription = null;
            this.editHostButton.RootElement.AccessibleName = null;
            this.editHostButton.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 165, 36);
            this.editHostButton.Size = new System.Drawing.Size(165, 28);
            this.editHostButton.TabIndex = 21;
            this.editHostButton.Text = "Edit";
            this.editHostButton.Click += new System.EventHandler(this.editHostButton_Click);
            // 
            // hostIPTextBox
            // 
            this.hostIPTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostIPTextBox.Enabled = false;
            this.hostIPTextBox.Location = new System.Drawing.Point(214, 146);
            this.hostIPTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostIPTextBox.Name = "hostIPTextBox";
            this.hostIPTextBox.ReadOnly = true;
            // 
            // 
            // 
            this.hostIPTextBox.RootElement.AccessibleDescription = null;
            this.hostIPTextBox.RootElement.AccessibleName = null;
            this.hostIPTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(214, 131, 150, 30);
            this.hostIPTextBox.RootElement.Enabled = false;
            this.hostIPTextBox.RootElement.StretchVertically = true;
            this.hostIPTextBox.Size = new System.Drawing.Size(210, 28);
            this.hostIPTextBox.TabIndex = 20;
            this.hostIPTextBox.Text = "127.0.0.1";
            // 
            // hostNameTextBox
            // 
            this.hostNameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostNameTextBox.Enabled = false;
            this.hostNameTextBox.Location = new System.Drawing.Point(214, 110);
            this.hostNameTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostNameTextBox.Name = "hostNameTextBox";
            this.hostNameTextBox.ReadOnly = true;
            // 
            // 
            // 
            this.hostNameTextBox.RootElement.AccessibleDescription = null;
            this.hostNameTextBox.RootElement.AccessibleName = null;
            this.hostNameTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(214, 95, 150, 30);
            this.hostNameTextBox.RootElement.Enabled = false;
            this.hostNameTextBox.RootElement.StretchVertically = true;
            this.hostNameTextBox.Size = new System.Drawing.Size(210, 28);
            this.hostNameTextBox.TabIndex = 18;
            this.hostNameTextBox.Text = "Dummy Server";
            // 
            // radLabel1
            // 
            this.radLabel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel1.Location = new System.Drawing.Point(15, 150);
            this.radLabel1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radLabel1.Name = "radLabel1";
            // 
            // 
            // 
            this.radLabel1.RootElement.AccessibleDescription = null;
            this.radLabel1.RootElement.AccessibleName = null;
            this.radLabel1.RootElement.ControlBounds = new System.Drawing.Rectangle(15, 135, 150, 27);
            this.radLabel1.Size = new System.Drawing.Size(139, 27);
            this.radLabel1.TabIndex = 17;
            this.radLabel1.Text = "Server IP address:";
            // 
            // radLabel2
            // 
            this.radLabel2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel2.Location = new System.Drawing.Point(15, 112);
            this.radLabel2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radLabel2.Name = "radLabel2";
            // 
            // 
            // 
            this.radLabel2.RootElement.AccessibleDescription = null;
            this.radLabel2.RootElement.AccessibleName = null;
            this.radLabel2.RootElement.ControlBounds = new System.Drawing.Rectangle(15, 97, 150, 27);
            this.radLabel2.Size = new System.Drawing.Size(161, 27);
            this.radLabel2.TabIndex = 15;
            this.radLabel2.Text = "Server display name:";
            // 
            // hostSettingsLabel
            // 
            this.hostSettingsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top));
            this.hostSettingsLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostSettingsLabel.Font = new System.Drawing.Font("Segoe UI", 15.25F);
            this.hostSettingsLabel.Location = new System.Drawing.Point(528, 12);
            this.hostSettingsLabel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostSettingsLabel.Name = "hostSettingsLabel";
            // 
            // 
            // 
            this.hostSettingsLabel.RootElement.AccessibleDescription = null;
            this.hostSettingsLabel.RootElement.AccessibleName = null;
            this.hostSettingsLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 27);
            this.hostSettingsLabel.Size = new System.Drawing.Size(219, 49);
            this.hostSettingsLabel.TabIndex = 14;
            this.hostSettingsLabel.Text = "Server Settings";
            // 
            // wmiWaitingBar
            // 
            this.wmiWaitingBar.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.wmiWaitingBar.Location = new System.Drawing.Point(380, 260);
            this.wmiWaitingBar.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wmiWaitingBar.Name = "wmiWaitingBar";
            // 
            // 
            // 
            this.wmiWaitingBar.RootElement.AccessibleDescription = null;
            this.wmiWaitingBar.RootElement.AccessibleName = null;
            this.wmiWaitingBar.RootElement.ControlBounds = new System.Drawing.Rectangle(380, 260, 195, 36);
            this.wmiWaitingBar.Size = new System.Drawing.Size(195, 26);
            this.wmiWaitingBar.TabIndex = 26;
            this.wmiWaitingBar.Text = "radWaitingBar1";
            this.wmiWaitingBar.Visible = false;
            this.wmiWaitingBar.WaitingStyle = Telerik.WinControls.Enumerations.WaitingBarStyles.FadingCells;
            // 
            // pingWaitingBar
            // 
            this.pingWaitingBar.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pingWaitingBar.Location = new System.Drawing.Point(380, 223);
            this.pingWaitingBar.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.pingWaitingBar.Name = "pingWaitingBar";
            // 
            // 
            // 
            this.pingWaitingBar.RootElement.AccessibleDescription = null;
            this.pingWaitingBar.RootElement.AccessibleName = null;
            this.pingWaitingBar.RootElement.ControlBounds = new System.Drawing.Rectangle(380, 223, 195, 36);
            this.pingWaitingBar.Size = new System.Drawing.Size(195, 26);
            this.pingWaitingBar.TabIndex = 23;
            this.pingWaitingBar.Text = "radWaitingBar1";
            this.pingWaitingBar.Visible = false;
            this.pingWaitingBar.WaitingStyle = Telerik.WinControls.Enumerations.WaitingBarStyles.FadingCells;
            // 
            // splitPanel2
            // 
            this.splitPanel2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.splitPanel2.Controls.Add(this.sqlServersWaitingBar);
            this.splitPanel2.Controls.Add(this.hostCheckSQLServersButton);
            this.splitPanel2.Controls.Add(this.radLabel7);
            this.splitPanel2.Controls.Add(this.SQLStatusPictureBox);
            this.splitPanel2.Controls.Add(this.addNewDBButton);
            this.splitPanel2.Controls.Add(this.dbGridView);
            this.splitPanel2.Location = new System.Drawing.Point(0, 382);
            this.splitPanel2.Name = "splitPanel2";
            // 
            // 
            // 
            this.splitPanel2.RootElement.AccessibleDescription = null;
            this.splitPanel2.RootElement.AccessibleName = null;
            this.splitPanel2.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 382, 300, 300);
            this.splitPanel2.RootElement.MinSize = new System.Drawing.Size(25, 25);
            this.splitPanel2.Size = new System.Drawing.Size(1279, 458);
            this.splitPanel2.SizeInfo.AutoSizeScale = new System.Drawing.SizeF(0F, 0.04826255F);
            this.splitPanel2.SizeInfo.SplitterCorrection = new System.Drawing.Size(0, 7);
            this.splitPanel2.TabIndex = 1;
            this.splitPanel2.TabStop = false;
            this.splitPanel2.Text = "splitPanel2";
            // 
            // sqlServersWaitingBar
            // 
            this.sqlServersWaitingBar.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.sqlServersWaitingBar.Location = new System.Drawing.Point(380, 18);
            this.sqlServersWaitingBar.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.sqlServersWaitingBar.Name = "sqlServersWaitingBar";
            // 
            // 
            // 
            this.sqlServersWaitingBar.RootElement.AccessibleDescription = null;
            this.sqlServersWaitingBar.RootElement.AccessibleName = null;
            this.sqlServersWaitingBar.RootElement.ControlBounds = new System.Drawing.Rectangle(380, 18, 195, 36);
            this.sqlServersWaitingBar.Size = new System.Drawing.Size(195, 26);
            this.sqlServersWaitingBar.TabIndex = 33;
            this.sqlServersWaitingBar.Text = "radWaitingBar1";
            this.sqlServersWaitingBar.Visible = false;
            this.sqlServersWaitingBar.WaitingStyle = Telerik.WinControls.Enumerations.WaitingBarStyles.FadingCells;
            // 
            // hostCheckSQLServersButton
            // 
            this.hostCheckSQLServersButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostCheckSQLServersButton.Location = new System.Drawing.Point(214, 17);
            this.hostCheckSQLServersButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostCheckSQLServersButton.Name = "hostCheckSQLServersButton";
            // 
            // 
            // 
            this.hostCheckSQLServersButton.RootElement.AccessibleDescription = null;
            this.hostCheckSQLServersButton.RootElement.AccessibleName = null;
            this.hostCheckSQLServersButton.RootElement.ControlBounds = new System.Drawing.Rectangle(214, 17, 165, 36);
            this.hostCheckSQLServersButton.Size = new System.Drawing.Size(150, 28);
            this.hostCheckSQLServersButton.TabIndex = 32;
            this.hostCheckSQLServersButton.Text = "re-check";
            this.hostCheckSQLServersButton.Click += new System.EventHandler(this.hostCheckSQLServersButton_Click);
            // 
            // radLabel7
            // 
            this.radLabel7.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel7.Location = new System.Drawing.Point(46, 17);
            this.radLabel7.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radLabel7.Name = "radLabel7";
            // 
            // 
            // 
            this.radLabel7.RootElement.AccessibleDescription = null;
            this.radLabel7.RootElement.AccessibleName = null;
            this.radLabel7.RootElement.ControlBounds = new System.Drawing.Rectangle(46, 17, 150, 27);
            this.radLabel7.Size = new System.Drawing.Size(143, 27);
            this.radLabel7.TabIndex = 30;
            this.radLabel7.Text = "SQL servers status";
            // 
            // SQLStatusPictureBox
            // 
            this.SQLStatusPictureBox.Image = global::ObdaDor.Configuration.App.Properties.Resources.no_status;
            this.SQLStatusPictureBox.Location = new System.Drawing.Point(15, 17);
            this.SQLStatusPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.SQLStatusPictureBox.Name = "SQLStatusPictureBox";
            this.SQLStatusPictureBox.Size = new System.Drawing.Size(22, 23);
            this.SQLStatusPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.SQLStatusPictureBox.TabIndex = 31;
            this.SQLStatusPictureBox.TabStop = false;
            // 
            // addNewDBButton
            // 
            this.addNewDBButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addNewDBButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.addNewDBButton.Location = new System.Drawing.Point(1101, 18);
            this.addNewDBButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.addNewDBButton.Name = "addNewDBButton";
            // 
            // 
            // 
            this.addNewDBButton.RootElement.AccessibleDescription = null;
            this.addNewDBButton.RootElement.AccessibleName = null;
            this.addNewDBButton.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 165, 36);
            this.addNewDBButton.Size = new System.Drawing.Size(165, 28);
            this.addNewDBButton.TabIndex = 3;
            this.addNewDBButton.Text = "Add New SQL";
            this.addNewDBButton.Click += new System.EventHandler(this.addNewDBButton_Click);
            // 
            // dbGridView
            // 
            this.dbGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dbGridView.AutoScroll = true;
            this.dbGridView.AutoSizeRows = true;
            this.dbGridView.BackColor = System.Drawing.SystemColors.Control;
            this.dbGridView.Cursor = System.Windows.Forms.Cursors.Default;
            this.dbGridView.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.dbGridView.ForeColor = System.Drawing.Color.Black;
            this.dbGridView.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.dbGridView.Location = new System.Drawing.Point(4, 66);
            this.dbGridView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.dbGridView.MasterTemplate.AllowAddNewRow = false;
            this.dbGridView.MasterTemplate.AllowDragToGroup = false;
            this.dbGridView.MasterTemplate.AllowEditRow = false;
            this.dbGridView.MasterTemplate.AllowRowReorder = true;
            this.dbGridView.MasterTemplate.AutoGenerateColumns = false;
            this.dbGridView.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
            gridViewImageColumn1.EnableExpressionEditor = false;
            gridViewImageColumn1.HeaderText = "";
            gridViewImageColumn1.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            gridViewImageColumn1.MaxWidth = 32;
            gridViewImageColumn1.Name = "statusImageColumn";
            gridViewImageColumn1.Width = 32;
            gridViewTextBoxColumn1.EnableExpressionEditor = false;
            gridViewTextBoxColumn1.HeaderText = "ID";
            gridViewTextBoxColumn1.Name = "IDColumn";
            gridViewTextBoxColumn1.Width = 1410;
            gridViewTextBoxColumn2.EnableExpressionEditor = false;
            gridViewTextBoxColumn2.HeaderText = "Name";
            gridViewTextBoxColumn2.Name = "displayNameColumn";
            gridViewTextBoxColumn2.Width = 1410;
            gridViewTextBoxColumn3.EnableExpressionEditor = false;
            gridViewTextBoxColumn3.HeaderText = "Server Name";
            gridViewTextBoxColumn3.Name = "serverNameColumn";
            gridViewTextBoxColumn3.Width = 1410;
            gridViewTextBoxColumn4.EnableExpressionEditor = false;
            gridViewTextBoxColumn4.HeaderText = "Authentication";
            gridViewTextBoxColumn4.Name = "authenticationColumn";
            gridViewTextBoxColumn4.Width = 1410;
            gridViewTextBoxColumn5.EnableExpressionEditor = false;
            gridViewTextBoxColumn5.HeaderText = "Connection String ";
            gridViewTextBoxColumn5.Name = "connectionStringColumn";
            gridViewTextBoxColumn5.Width = 4271;
            gridViewCommandColumn1.DefaultText = "Edit";
            gridViewCommandColumn1.EnableExpressionEditor = false;
            gridViewCommandColumn1.HeaderText = "";
            gridViewCommandColumn1.MaxWidth = 50;
            gridViewCommandColumn1.MinWidth = 50;
            gridViewCommandColumn1.Name = "editColumn";
            gridViewCommandColumn1.UseDefaultText = true;
            gridViewCommandColumn2.DefaultText = "Delete";
            gridViewCommandColumn2.EnableExpressionEditor = false;
            gridViewCommandColumn2.HeaderText = "";
            gridViewCommandColumn2.MaxWidth = 50;
            gridViewCommandColumn2.MinWidth = 50;
            gridViewCommandColumn2.Name = "deleteColumn";
            gridViewCommandColumn2.UseDefaultText = true;
            this.dbGridView.MasterTemplate.Columns.Add(gridViewImageColumn1);
            this.dbGridView.MasterTemplate.Columns.Add(gridViewTextBoxColumn1);
            this.dbGridView.MasterTemplate.Columns.Add(gridViewTextBoxColumn2);
            this.dbGridView.MasterTemplate.Columns.Add(gridViewTextBoxColumn3);
            this.dbGridView.MasterTemplate.Columns.Add(gridViewTextBoxColumn4);
            this.dbGridView.MasterTemplate.Columns.Add(gridViewTextBoxColumn5);
            this.dbGridView.MasterTemplate.Columns.Add(gridViewCommandColumn1);
            this.dbGridView.MasterTemplate.Columns.Add(gridViewCommandColumn2);
            this.dbGridView.Name = "dbGridView";
            this.dbGridView.ReadOnly = true;
            this.dbGridView.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // 
            // 
            this.dbGridView.RootElement.AccessibleDescription = null;
            this.dbGridView.RootElement.AccessibleName = null;
            this.dbGridView.RootElement.ControlBounds = new System.Drawing.Rectangle(4, 66, 360, 225);
            this.dbGridView.Size = new System.Drawing.Size(1262, 364);
            this.dbGridView.TabIndex = 2;
            this.dbGridView.Text = "radGridView1";
            this.dbGridView.CommandCellClick += new Telerik.WinControls.UI.CommandCellClickEventHandler(this.dbGridView_CommandCellClick);
            // 
            // WmiErrorDetailslinkLabel
            // 
            this.WmiErrorDetailslinkLabel.AutoSize = true;
            this.WmiErrorDetailslinkLabel.BackColor = System.Drawing.Color.White;
            this.WmiErrorDetailslinkLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.WmiErrorDetailslinkLabel.LinkColor = System.Drawing.Color.Black;
            this.WmiErrorDetailslinkLabel.Location = new System.Drawing.Point(378, 263);
            this.WmiErrorDetailslinkLabel.Name = "WmiErrorDetailslinkLabel";
            this.WmiErrorDetailslinkLabel.Size = new System.Drawing.Size(98, 20);
            this.WmiErrorDetailslinkLabel.TabIndex = 2;
            this.WmiErrorDetailslinkLabel.TabStop = true;
            this.WmiErrorDetailslinkLabel.Text = "More Details";
            this.WmiErrorDetailslinkLabel.Visible = false;
            this.WmiErrorDetailslinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.WmiErrorDetailslinkLabel_LinkClicked);
            // 
            // radLabel8
            // 
            this.radLabel8.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel8.Location = new System.Drawing.Point(46, 294);
            this.radLabel8.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.radLabel8.Name = "ApiStatusRadLabel";
            // 
            // 
            // 
            this.radLabel8.RootElement.AccessibleDescription = null;
            this.radLabel8.RootElement.AccessibleName = null;
            this.radLabel8.RootElement.ControlBounds = new System.Drawing.Rectangle(46, 294, 150, 27);
            this.radLabel8.Size = new System.Drawing.Size(92, 27);
            this.radLabel8.TabIndex = 31;
            this.radLabel8.Text = "Api status";
            // 
            // HostPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.Controls.Add(this.WmiErrorDetailslinkLabel);
            this.Controls.Add(this.hostMainPanel);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "HostPanel";
            this.Size = new System.Drawing.Size(1279, 840);
            this.Load += new System.EventHandler(this.HostPanel_Load);
            ((System.ComponentModel.ISupportInitialize)(this.hostMainPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostSplitContainer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.deleteHostButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wmiStatusPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pingStatusPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userNameTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userNameLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.credentialsTypeTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCheckWMIButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCheckPingButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostIDTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.editHostButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostIPTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostNameTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostSettingsLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wmiWaitingBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pingWaitingBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitPanel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sqlServersWaitingBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCheckSQLServersButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SQLStatusPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.addNewDBButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbGridView.MasterTemplate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel8)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Telerik.WinControls.UI.RadPanel hostMainPanel;
        private Telerik.WinControls.UI.RadSplitContainer hostSplitContainer;
        private Telerik.WinControls.UI.SplitPanel splitPanel1;
        private Telerik.WinControls.UI.SplitPanel splitPanel2;
        private Telerik.WinControls.UI.RadButton hostCheckWMIButton;
        private Telerik.WinControls.UI.RadButton hostCheckPingButton;
        private Telerik.WinControls.UI.RadWaitingBar wmiWaitingBar;
        private Telerik.WinControls.UI.RadWaitingBar pingWaitingBar;
        private Telerik.WinControls.UI.RadTextBox hostIDTextBox;
        private Telerik.WinControls.UI.RadLabel radLabel3;
        private Telerik.WinControls.UI.RadButton editHostButton;
        private Telerik.WinControls.UI.RadTextBox hostIPTextBox;
        private Telerik.WinControls.UI.RadTextBox hostNameTextBox;
        private Telerik.WinControls.UI.RadLabel radLabel1;
        private Telerik.WinControls.UI.RadLabel radLabel2;
        private Telerik.WinControls.UI.RadLabel hostSettingsLabel;
        private Telerik.WinControls.UI.RadButton addNewDBButton;
        private Telerik.WinControls.UI.RadGridView dbGridView;
        private Telerik.WinControls.UI.RadTextBox credentialsTypeTextBox;
        private Telerik.WinControls.UI.RadLabel radLabel4;
        private Telerik.WinControls.UI.RadTextBox passwordTextBox;
        private Telerik.WinControls.UI.RadTextBox userNameTextBox;
        private Telerik.WinControls.UI.RadLabel passwordLabel;
        private Telerik.WinControls.UI.RadLabel userNameLabel;
        private Telerik.WinControls.UI.RadLabel radLabel6;
        private System.Windows.Forms.PictureBox wmiStatusPictureBox;
        private Telerik.WinControls.UI.RadLabel radLabel5;
        private System.Windows.Forms.PictureBox pingStatusPictureBox;
        private Telerik.WinControls.UI.RadButton deleteHostButton;
        private Telerik.WinControls.UI.RadWaitingBar sqlServersWaitingBar;
        private Telerik.WinControls.UI.RadButton hostCheckSQLServersButton;
        private Telerik.WinControls.UI.RadLabel radLabel7;
        private System.Windows.Forms.PictureBox SQLStatusPictureBox;
        private System.Windows.Forms.LinkLabel WmiErrorDetailslinkLabel;
        private Telerik.WinControls.UI.RadLabel radLabel8;

    }
}
