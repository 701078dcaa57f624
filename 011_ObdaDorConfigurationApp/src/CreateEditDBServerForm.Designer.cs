namespace ObdaDor.Configuration.App
{
    partial class CreateEditDBServerForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Telerik.WinControls.UI.RadListDataItem radListDataItem1 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem2 = new Telerik.WinControls.UI.RadListDataItem();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateEditDBServerForm));
            this.mainPanel = new Telerik.WinControls.UI.RadPanel();
            this.dbIPDropDownList = new Telerik.WinControls.UI.RadDropDownList();
            this.dbCancelButton = new Telerik.WinControls.UI.RadButton();
            this.dbOKButton = new Telerik.WinControls.UI.RadButton();
            this.dbPasswordLabel = new Telerik.WinControls.UI.RadLabel();
            this.dbPasswordTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.dbUserNameLabel = new Telerik.WinControls.UI.RadLabel();
            this.dbUserNameTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.dbCredentialsTypeDropDownList = new Telerik.WinControls.UI.RadDropDownList();
            this.dbAuthenticationTypeLabel = new Telerik.WinControls.UI.RadLabel();
            this.dbIPLabel = new Telerik.WinControls.UI.RadLabel();
            this.dbNameLabel = new Telerik.WinControls.UI.RadLabel();
            this.dbNameTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.dbFormErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbIPDropDownList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbCancelButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbOKButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbPasswordLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbPasswordTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbUserNameLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbUserNameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbCredentialsTypeDropDownList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbAuthenticationTypeLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbIPLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbNameLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbNameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbFormErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.mainPanel.Controls.Add(this.dbIPDropDownList);
            this.mainPanel.Controls.Add(this.dbCancelButton);
            this.mainPanel.Controls.Add(this.dbOKButton);
            this.mainPanel.Controls.Add(this.dbPasswordLabel);
            this.mainPanel.Controls.Add(this.dbPasswordTextBox);
            this.mainPanel.Controls.Add(this.dbUserNameLabel);
            this.mainPanel.Controls.Add(this.dbUserNameTextBox);
            this.mainPanel.Controls.Add(this.dbCredentialsTypeDropDownList);
            this.mainPanel.Controls.Add(this.dbAuthenticationTypeLabel);
            this.mainPanel.Controls.Add(this.dbIPLabel);
            this.mainPanel.Controls.Add(this.dbNameLabel);
            this.mainPanel.Controls.Add(this.dbNameTextBox);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            // 
            // 
            // 
            this.mainPanel.RootElement.AccessibleDescription = null;
            this.mainPanel.RootElement.AccessibleName = null;
            this.mainPanel.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 200, 100);
            this.mainPanel.Size = new System.Drawing.Size(297, 208);
            this.mainPanel.TabIndex = 0;
            this.mainPanel.ThemeName = "Office2010Blue";
            // 
            // dbIPDropDownList
            // 
            this.dbIPDropDownList.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbIPDropDownList.Location = new System.Drawing.Point(115, 60);
            this.dbIPDropDownList.Margin = new System.Windows.Forms.Padding(2);
            this.dbIPDropDownList.Name = "dbIPDropDownList";
            this.dbIPDropDownList.NullText = "Select SQL";
            // 
            // 
            // 
            this.dbIPDropDownList.RootElement.AccessibleDescription = null;
            this.dbIPDropDownList.RootElement.AccessibleName = null;
            this.dbIPDropDownList.RootElement.ControlBounds = new System.Drawing.Rectangle(115, 60, 125, 20);
            this.dbIPDropDownList.RootElement.StretchVertically = true;
            this.dbIPDropDownList.Size = new System.Drawing.Size(157, 18);
            this.dbIPDropDownList.TabIndex = 12;
            this.dbIPDropDownList.PopupOpening += new System.ComponentModel.CancelEventHandler(this.dbIPDropDownList_PopupOpening);
            this.dbIPDropDownList.Validating += new System.ComponentModel.CancelEventHandler(this.dbIPDropDownList_Validating);
            // 
            // dbCancelButton
            // 
            this.dbCancelButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.dbCancelButton.Location = new System.Drawing.Point(47, 165);
            this.dbCancelButton.Name = "dbCancelButton";
            // 
            // 
            // 
            this.dbCancelButton.RootElement.AccessibleDescription = null;
            this.dbCancelButton.RootElement.AccessibleName = null;
            this.dbCancelButton.RootElement.ControlBounds = new System.Drawing.Rectangle(47, 165, 110, 24);
            this.dbCancelButton.Size = new System.Drawing.Size(85, 24);
            this.dbCancelButton.TabIndex = 11;
            this.dbCancelButton.Text = "Cancel";
            this.dbCancelButton.ThemeName = "Office2010Blue";
            // 
            // dbOKButton
            // 
            this.dbOKButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbOKButton.Location = new System.Drawing.Point(156, 165);
            this.dbOKButton.Name = "dbOKButton";
            // 
            // 
            // 
            this.dbOKButton.RootElement.AccessibleDescription = null;
            this.dbOKButton.RootElement.AccessibleName = null;
            this.dbOKButton.RootElement.ControlBounds = new System.Drawing.Rectangle(156, 165, 110, 24);
            this.dbOKButton.Size = new System.Drawing.Size(85, 24);
            this.dbOKButton.TabIndex = 10;
            this.dbOKButton.Text = "Save";
            this.dbOKButton.ThemeName = "Office2010Blue";
            this.dbOKButton.Click += new System.EventHandler(this.dbOKButton_Click);
            // 
            // dbPasswordLabel
            // 
            this.dbPasswordLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbPasswordLabel.Location = new System.Drawing.Point(25, 135);
            this.dbPasswordLabel.Name = "dbPasswordLabel";
            // 
            // 
            // 
            this.dbPasswordLabel.RootElement.AccessibleDescription = null;
            this.dbPasswordLabel.RootElement.AccessibleName = null;
            this.dbPasswordLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(25, 135, 100, 18);
            this.dbPasswordLabel.Size = new System.Drawing.Size(54, 18);
            this.dbPasswordLabel.TabIndex = 9;
            this.dbPasswordLabel.Text = "Password:";
            // 
            // dbPasswordTextBox
            // 
            this.dbPasswordTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbPasswordTextBox.Location = new System.Drawing.Point(129, 135);
            this.dbPasswordTextBox.Name = "dbPasswordTextBox";
            this.dbPasswordTextBox.PasswordChar = '*';
            this.dbPasswordTextBox.ReadOnly = true;
            // 
            // 
            // 
            this.dbPasswordTextBox.RootElement.AccessibleDescription = null;
            this.dbPasswordTextBox.RootElement.AccessibleName = null;
            this.dbPasswordTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(129, 135, 100, 20);
            this.dbPasswordTextBox.RootElement.StretchVertically = true;
            this.dbPasswordTextBox.Size = new System.Drawing.Size(143, 20);
            this.dbPasswordTextBox.TabIndex = 8;
            this.dbPasswordTextBox.ThemeName = "Office2010Blue";
            this.dbPasswordTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.dbPasswordTextBox_Validating);
            // 
            // dbUserNameLabel
            // 
            this.dbUserNameLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbUserNameLabel.Location = new System.Drawing.Point(25, 110);
            this.dbUserNameLabel.Name = "dbUserNameLabel";
            // 
            // 
            // 
            this.dbUserNameLabel.RootElement.AccessibleDescription = null;
            this.dbUserNameLabel.RootElement.AccessibleName = null;
            this.dbUserNameLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(25, 110, 100, 18);
            this.dbUserNameLabel.Size = new System.Drawing.Size(63, 18);
            this.dbUserNameLabel.TabIndex = 7;
            this.dbUserNameLabel.Text = "User Name:";
            // 
            // dbUserNameTextBox
            // 
            this.dbUserNameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbUserNameTextBox.Location = new System.Drawing.Point(129, 110);
            this.dbUserNameTextBox.Name = "dbUserNameTextBox";
            this.dbUserNameTextBox.ReadOnly = true;
            // 
            // 
            // 
            this.dbUserNameTextBox.RootElement.AccessibleDescription = null;
            this.dbUserNameTextBox.RootElement.AccessibleName = null;
            this.dbUserNameTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(129, 110, 100, 20);
            this.dbUserNameTextBox.RootElement.StretchVertically = true;
            this.dbUserNameTextBox.Size = new System.Drawing.Size(143, 20);
            this.dbUserNameTextBox.TabIndex = 6;
            this.dbUserNameTextBox.ThemeName = "Office2010Blue";
            this.dbUserNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.dbUserNameTextBox_Validating);
            // 
            // dbCredentialsTypeDropDownList
            // 
            this.dbCredentialsTypeDropDownList.BackColor = System.Drawing.SystemColors.ControlLightLight;
            radListDataItem1.Text = "Windows Authentication";
            radListDataItem1.TextWrap = true;
            radListDataItem2.Text = "SQL Server Authentication";
            radListDataItem2.TextWrap = true;
            this.dbCredentialsTypeDropDownList.Items.Add(radListDataItem1);
            this.dbCredentialsTypeDropDownList.Items.Add(radListDataItem2);
            this.dbCredentialsTypeDropDownList.Location = new System.Drawing.Point(115, 85);
            this.dbCredentialsTypeDropDownList.Name = "dbCredentialsTypeDropDownList";
            // 
            // 
            // 
            this.dbCredentialsTypeDropDownList.RootElement.AccessibleDescription = null;
            this.dbCredentialsTypeDropDownList.RootElement.AccessibleName = null;
            this.dbCredentialsTypeDropDownList.RootElement.ControlBounds = new System.Drawing.Rectangle(115, 85, 125, 20);
            this.dbCredentialsTypeDropDownList.RootElement.StretchVertically = true;
            this.dbCredentialsTypeDropDownList.Size = new System.Drawing.Size(157, 20);
            this.dbCredentialsTypeDropDownList.TabIndex = 5;
            this.dbCredentialsTypeDropDownList.Text = "Windows Authentication";
            this.dbCredentialsTypeDropDownList.ThemeName = "Office2010Blue";
            this.dbCredentialsTypeDropDownList.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.dbCredentialsTypeDropDownList_SelectedIndexChanged);
            // 
            // dbAuthenticationTypeLabel
            // 
            this.dbAuthenticationTypeLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbAuthenticationTypeLabel.Location = new System.Drawing.Point(12, 85);
            this.dbAuthenticationTypeLabel.Name = "dbAuthenticationTypeLabel";
            // 
            // 
            // 
            this.dbAuthenticationTypeLabel.RootElement.AccessibleDescription = null;
            this.dbAuthenticationTypeLabel.RootElement.AccessibleName = null;
            this.dbAuthenticationTypeLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(12, 85, 100, 18);
            this.dbAuthenticationTypeLabel.Size = new System.Drawing.Size(81, 18);
            this.dbAuthenticationTypeLabel.TabIndex = 4;
            this.dbAuthenticationTypeLabel.Text = "Authentication:";
            // 
            // dbIPLabel
            // 
            this.dbIPLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbIPLabel.Location = new System.Drawing.Point(12, 60);
            this.dbIPLabel.Name = "dbIPLabel";
            // 
            // 
            // 
            this.dbIPLabel.RootElement.AccessibleDescription = null;
            this.dbIPLabel.RootElement.AccessibleName = null;
            this.dbIPLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(12, 60, 100, 18);
            this.dbIPLabel.Size = new System.Drawing.Size(38, 18);
            this.dbIPLabel.TabIndex = 3;
            this.dbIPLabel.Text = "Server:";
            // 
            // dbNameLabel
            // 
            this.dbNameLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbNameLabel.Location = new System.Drawing.Point(12, 35);
            this.dbNameLabel.Name = "dbNameLabel";
            // 
            // 
            // 
            this.dbNameLabel.RootElement.AccessibleDescription = null;
            this.dbNameLabel.RootElement.AccessibleName = null;
            this.dbNameLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(12, 35, 100, 18);
            this.dbNameLabel.Size = new System.Drawing.Size(38, 18);
            this.dbNameLabel.TabIndex = 1;
            this.dbNameLabel.Text = "Name:";
            // 
            // dbNameTextBox
            // 
            this.dbNameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.dbNameTextBox.Location = new System.Drawing.Point(115, 35);
            this.dbNameTextBox.Name = "dbNameTextBox";
            // 
            // 
            // 
            this.dbNameTextBox.RootElement.AccessibleDescription = null;
            this.dbNameTextBox.RootElement.AccessibleName = null;
            this.dbNameTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(115, 35, 100, 20);
            this.dbNameTextBox.RootElement.StretchVertically = true;
            this.dbNameTextBox.Size = new System.Drawing.Size(157, 20);
            this.dbNameTextBox.TabIndex = 0;
            this.dbNameTextBox.ThemeName = "Office2010Blue";
            this.dbNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.dbNameTextBox_Validating);
            // 
            // dbFormErrorProvider
            // 
            this.dbFormErrorProvider.ContainerControl = this;
            // 
            // CreateEditDBServerForm
            // 
            this.AcceptButton = this.dbOKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.dbCancelButton;
            this.ClientSize = new System.Drawing.Size(297, 208);
            this.Controls.Add(this.mainPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateEditDBServerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New SQL";
            this.Load += new System.EventHandler(this.CreateEditDBServerForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbIPDropDownList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbCancelButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbOKButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbPasswordLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbPasswordTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbUserNameLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbUserNameTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbCredentialsTypeDropDownList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbAuthenticationTypeLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbIPLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbNameLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbNameTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dbFormErrorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Telerik.WinControls.UI.RadPanel mainPanel;
        private Telerik.WinControls.UI.RadLabel dbNameLabel;
        private Telerik.WinControls.UI.RadTextBox dbNameTextBox;
        private Telerik.WinControls.UI.RadLabel dbIPLabel;
        private Telerik.WinControls.UI.RadDropDownList dbCredentialsTypeDropDownList;
        private Telerik.WinControls.UI.RadLabel dbAuthenticationTypeLabel;
        private Telerik.WinControls.UI.RadLabel dbUserNameLabel;
        private Telerik.WinControls.UI.RadTextBox dbUserNameTextBox;
        private Telerik.WinControls.UI.RadLabel dbPasswordLabel;
        private Telerik.WinControls.UI.RadTextBox dbPasswordTextBox;
        private Telerik.WinControls.UI.RadButton dbCancelButton;
        private Telerik.WinControls.UI.RadButton dbOKButton;
        private System.Windows.Forms.ErrorProvider dbFormErrorProvider;
        private Telerik.WinControls.UI.RadDropDownList dbIPDropDownList;
    }
}
