namespace ObdaDor.Configuration.App
{
    partial class ServiceSettingsForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceSettingsForm));
            this.mainPanel = new Telerik.WinControls.UI.RadPanel();
            this.cancelButton = new Telerik.WinControls.UI.RadButton();
            this.okButton = new Telerik.WinControls.UI.RadButton();
            this.passwordTextBoxControl = new Telerik.WinControls.UI.RadTextBoxControl();
            this.userNameTextBoxControl = new Telerik.WinControls.UI.RadTextBoxControl();
            this.startStopToggleButton = new Telerik.WinControls.UI.RadToggleButton();
            this.serviceStatusLabel = new Telerik.WinControls.UI.RadLabel();
            this.serviceDisplayNameLabel = new Telerik.WinControls.UI.RadLabel();
            this.passwordLabel = new Telerik.WinControls.UI.RadLabel();
            this.userAccountRadioButton = new Telerik.WinControls.UI.RadRadioButton();
            this.localSystemRadioButton = new Telerik.WinControls.UI.RadRadioButton();
            this.logOnLabel = new Telerik.WinControls.UI.RadLabel();
            this.serviceNameLabel = new Telerik.WinControls.UI.RadLabel();
            this.serviceLabel = new Telerik.WinControls.UI.RadLabel();
            this.summaryLabel = new Telerik.WinControls.UI.RadLabel();
            this.statusPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.okButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordTextBoxControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userNameTextBoxControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.startStopToggleButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceStatusLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceDisplayNameLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userAccountRadioButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localSystemRadioButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.logOnLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceNameLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.summaryLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.mainPanel.Controls.Add(this.cancelButton);
            this.mainPanel.Controls.Add(this.okButton);
            this.mainPanel.Controls.Add(this.passwordTextBoxControl);
            this.mainPanel.Controls.Add(this.userNameTextBoxControl);
            this.mainPanel.Controls.Add(this.startStopToggleButton);
            this.mainPanel.Controls.Add(this.serviceStatusLabel);
            this.mainPanel.Controls.Add(this.serviceDisplayNameLabel);
            this.mainPanel.Controls.Add(this.passwordLabel);
            this.mainPanel.Controls.Add(this.userAccountRadioButton);
            this.mainPanel.Controls.Add(this.localSystemRadioButton);
            this.mainPanel.Controls.Add(this.logOnLabel);
            this.mainPanel.Controls.Add(this.serviceNameLabel);
            this.mainPanel.Controls.Add(this.serviceLabel);
            this.mainPanel.Controls.Add(this.summaryLabel);
            this.mainPanel.Controls.Add(this.statusPictureBox);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.RootElement.AccessibleDescription = null;
            this.mainPanel.RootElement.AccessibleName = null;
            this.mainPanel.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 200, 100);
            this.mainPanel.Size = new System.Drawing.Size(294, 308);
            this.mainPanel.TabIndex = 0;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.cancelButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(20, 271);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.RootElement.AccessibleDescription = null;
            this.cancelButton.RootElement.AccessibleName = null;
            this.cancelButton.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 110, 24);
            this.cancelButton.Size = new System.Drawing.Size(110, 25);
            this.cancelButton.TabIndex = 40;
            this.cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.okButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.okButton.Location = new System.Drawing.Point(148, 271);
            this.okButton.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.okButton.Name = "okButton";
            this.okButton.RootElement.AccessibleDescription = null;
            this.okButton.RootElement.AccessibleName = null;
            this.okButton.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 110, 24);
            this.okButton.Size = new System.Drawing.Size(110, 25);
            this.okButton.TabIndex = 39;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // passwordTextBoxControl
            // 
            this.passwordTextBoxControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.passwordTextBoxControl.Location = new System.Drawing.Point(106, 231);
            this.passwordTextBoxControl.Name = "passwordTextBoxControl";
            this.passwordTextBoxControl.PasswordChar = '*';
            this.passwordTextBoxControl.RootElement.AccessibleDescription = null;
            this.passwordTextBoxControl.RootElement.AccessibleName = null;
            this.passwordTextBoxControl.RootElement.ControlBounds = new System.Drawing.Rectangle(213, 445, 125, 20);
            this.passwordTextBoxControl.Size = new System.Drawing.Size(134, 18);
            this.passwordTextBoxControl.TabIndex = 38;
            this.passwordTextBoxControl.UseSystemPasswordChar = true;
            // 
            // userNameTextBoxControl
            // 
            this.userNameTextBoxControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.userNameTextBoxControl.Location = new System.Drawing.Point(106, 207);
            this.userNameTextBoxControl.Name = "userNameTextBoxControl";
            this.userNameTextBoxControl.RootElement.AccessibleDescription = null;
            this.userNameTextBoxControl.RootElement.AccessibleName = null;
            this.userNameTextBoxControl.RootElement.ControlBounds = new System.Drawing.Rectangle(213, 398, 125, 20);
            this.userNameTextBoxControl.Size = new System.Drawing.Size(134, 18);
            this.userNameTextBoxControl.TabIndex = 37;
            // 
            // startStopToggleButton
            // 
            this.startStopToggleButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.startStopToggleButton.Location = new System.Drawing.Point(16, 88);
            this.startStopToggleButton.Name = "startStopToggleButton";
            this.startStopToggleButton.RootElement.AccessibleDescription = null;
            this.startStopToggleButton.RootElement.AccessibleName = null;
            this.startStopToggleButton.RootElement.ControlBounds = new System.Drawing.Rectangle(32, 169, 110, 24);
            this.startStopToggleButton.Size = new System.Drawing.Size(83, 21);
            this.startStopToggleButton.TabIndex = 32;
            this.startStopToggleButton.Text = "Start";
            this.startStopToggleButton.ToggleStateChanging += new Telerik.WinControls.UI.StateChangingEventHandler(this.startStopToggleButton_ToggleStateChanging);
            // 
            // serviceStatusLabel
            // 
            this.serviceStatusLabel.BackColor = System.Drawing.Color.Transparent;
            this.serviceStatusLabel.Location = new System.Drawing.Point(106, 64);
            this.serviceStatusLabel.Name = "serviceStatusLabel";
            this.serviceStatusLabel.RootElement.AccessibleDescription = null;
            this.serviceStatusLabel.RootElement.AccessibleName = null;
            this.serviceStatusLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(213, 123, 100, 18);
            this.serviceStatusLabel.Size = new System.Drawing.Size(47, 18);
            this.serviceStatusLabel.TabIndex = 34;
            this.serviceStatusLabel.Text = "Running";
            // 
            // serviceDisplayNameLabel
            // 
            this.serviceDisplayNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.serviceDisplayNameLabel.Location = new System.Drawing.Point(16, 40);
            this.serviceDisplayNameLabel.Name = "serviceDisplayNameLabel";
            this.serviceDisplayNameLabel.RootElement.AccessibleDescription = null;
            this.serviceDisplayNameLabel.RootElement.AccessibleName = null;
            this.serviceDisplayNameLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(32, 77, 100, 18);
            this.serviceDisplayNameLabel.Size = new System.Drawing.Size(112, 18);
            this.serviceDisplayNameLabel.TabIndex = 31;
            this.serviceDisplayNameLabel.Text = "Service display name:";
            // 
            // passwordLabel
            // 
            this.passwordLabel.BackColor = System.Drawing.Color.Transparent;
            this.passwordLabel.Location = new System.Drawing.Point(38, 231);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.RootElement.AccessibleDescription = null;
            this.passwordLabel.RootElement.AccessibleName = null;
            this.passwordLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(75, 445, 100, 18);
            this.passwordLabel.Size = new System.Drawing.Size(52, 18);
            this.passwordLabel.TabIndex = 27;
            this.passwordLabel.Text = "Password";
            // 
            // userAccountRadioButton
            // 
            this.userAccountRadioButton.BackColor = System.Drawing.Color.Transparent;
            this.userAccountRadioButton.Location = new System.Drawing.Point(16, 207);
            this.userAccountRadioButton.Name = "userAccountRadioButton";
            this.userAccountRadioButton.RootElement.AccessibleDescription = null;
            this.userAccountRadioButton.RootElement.AccessibleName = null;
            this.userAccountRadioButton.RootElement.ControlBounds = new System.Drawing.Rectangle(32, 398, 110, 18);
            this.userAccountRadioButton.RootElement.StretchHorizontally = true;
            this.userAccountRadioButton.RootElement.StretchVertically = true;
            this.userAccountRadioButton.Size = new System.Drawing.Size(83, 18);
            this.userAccountRadioButton.TabIndex = 30;
            this.userAccountRadioButton.Text = "This account";
            this.userAccountRadioButton.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.userAccountRadioButton_ToggleStateChanged);
            // 
            // localSystemRadioButton
            // 
            this.localSystemRadioButton.BackColor = System.Drawing.Color.Transparent;
            this.localSystemRadioButton.Location = new System.Drawing.Point(16, 183);
            this.localSystemRadioButton.Name = "localSystemRadioButton";
            this.localSystemRadioButton.RootElement.AccessibleDescription = null;
            this.localSystemRadioButton.RootElement.AccessibleName = null;
            this.localSystemRadioButton.RootElement.ControlBounds = new System.Drawing.Rectangle(32, 351, 110, 18);
            this.localSystemRadioButton.RootElement.StretchHorizontally = true;
            this.localSystemRadioButton.RootElement.StretchVertically = true;
            this.localSystemRadioButton.Size = new System.Drawing.Size(126, 18);
            this.localSystemRadioButton.TabIndex = 29;
            this.localSystemRadioButton.Text = "Local system account";
            this.localSystemRadioButton.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.localSystemRadioButton_ToggleStateChanged);
            // 
            // logOnLabel
            // 
            this.logOnLabel.BackColor = System.Drawing.Color.Transparent;
            this.logOnLabel.Location = new System.Drawing.Point(16, 159);
            this.logOnLabel.Name = "logOnLabel";
            this.logOnLabel.RootElement.AccessibleDescription = null;
            this.logOnLabel.RootElement.AccessibleName = null;
            this.logOnLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(32, 305, 100, 18);
            this.logOnLabel.Size = new System.Drawing.Size(56, 18);
            this.logOnLabel.TabIndex = 28;
            this.logOnLabel.Text = "Log on as:";
            // 
            // serviceNameLabel
            // 
            this.serviceNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.serviceNameLabel.Location = new System.Drawing.Point(16, 16);
            this.serviceNameLabel.Name = "serviceNameLabel";
            this.serviceNameLabel.RootElement.AccessibleDescription = null;
            this.serviceNameLabel.RootElement.AccessibleName = null;
            this.serviceNameLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(32, 31, 100, 18);
            this.serviceNameLabel.Size = new System.Drawing.Size(74, 18);
            this.serviceNameLabel.TabIndex = 26;
            this.serviceNameLabel.Text = "Service name:";
            // 
            // serviceLabel
            // 
            this.serviceLabel.BackColor = System.Drawing.Color.Transparent;
            this.serviceLabel.Location = new System.Drawing.Point(16, 64);
            this.serviceLabel.Name = "serviceLabel";
            this.serviceLabel.RootElement.AccessibleDescription = null;
            this.serviceLabel.RootElement.AccessibleName = null;
            this.serviceLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(32, 123, 100, 18);
            this.serviceLabel.Size = new System.Drawing.Size(75, 18);
            this.serviceLabel.TabIndex = 33;
            this.serviceLabel.Text = "Service status:";
            // 
            // summaryLabel
            // 
            this.summaryLabel.BackColor = System.Drawing.Color.Transparent;
            this.summaryLabel.Location = new System.Drawing.Point(16, 125);
            this.summaryLabel.Name = "summaryLabel";
            this.summaryLabel.RootElement.AccessibleDescription = null;
            this.summaryLabel.RootElement.AccessibleName = null;
            this.summaryLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(32, 241, 100, 18);
            this.summaryLabel.Size = new System.Drawing.Size(51, 18);
            this.summaryLabel.TabIndex = 36;
            this.summaryLabel.Text = "summary";
            // 
            // statusPictureBox
            // 
            this.statusPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.statusPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.statusPictureBox.ErrorImage = global::ObdaDor.Configuration.App.Properties.Resources.no_status;
            this.statusPictureBox.Image = global::ObdaDor.Configuration.App.Properties.Resources.no_status;
            this.statusPictureBox.InitialImage = global::ObdaDor.Configuration.App.Properties.Resources.no_status;
            this.statusPictureBox.Location = new System.Drawing.Point(264, 16);
            this.statusPictureBox.Name = "statusPictureBox";
            this.statusPictureBox.Size = new System.Drawing.Size(18, 18);
            this.statusPictureBox.TabIndex = 35;
            this.statusPictureBox.TabStop = false;
            // 
            // ServiceSettingsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(294, 308);
            this.Controls.Add(this.mainPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServiceSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Service settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServiceSettingsForm_FormClosing);
            this.Load += new System.EventHandler(this.ServiceSettingsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cancelButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.okButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordTextBoxControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userNameTextBoxControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.startStopToggleButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceStatusLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceDisplayNameLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userAccountRadioButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localSystemRadioButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.logOnLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceNameLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.summaryLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Telerik.WinControls.UI.RadPanel mainPanel;
        private Telerik.WinControls.UI.RadToggleButton startStopToggleButton;
        private Telerik.WinControls.UI.RadLabel serviceStatusLabel;
        private Telerik.WinControls.UI.RadLabel serviceDisplayNameLabel;
        private Telerik.WinControls.UI.RadLabel passwordLabel;
        private Telerik.WinControls.UI.RadRadioButton userAccountRadioButton;
        private Telerik.WinControls.UI.RadRadioButton localSystemRadioButton;
        private Telerik.WinControls.UI.RadLabel logOnLabel;
        private Telerik.WinControls.UI.RadLabel serviceNameLabel;
        private Telerik.WinControls.UI.RadLabel serviceLabel;
        private Telerik.WinControls.UI.RadLabel summaryLabel;
        private System.Windows.Forms.PictureBox statusPictureBox;
        private Telerik.WinControls.UI.RadButton cancelButton;
        private Telerik.WinControls.UI.RadButton okButton;
        private Telerik.WinControls.UI.RadTextBoxControl passwordTextBoxControl;
        private Telerik.WinControls.UI.RadTextBoxControl userNameTextBoxControl;
    }
}
