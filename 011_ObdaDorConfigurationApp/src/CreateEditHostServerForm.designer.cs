using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls;
using Telerik.WinControls.Primitives;

namespace ObdaDor.Configuration.App
{
    public partial class CreateEditHostServerForm : Form
    {
        #region Windows Form Designer generated code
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Telerik.WinControls.UI.RadListDataItem radListDataItem1 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem2 = new Telerik.WinControls.UI.RadListDataItem();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateEditHostServerForm));
            this.mainPanel = new Telerik.WinControls.UI.RadPanel();
            this.hostCancelButton = new Telerik.WinControls.UI.RadButton();
            this.hostOKButton = new Telerik.WinControls.UI.RadButton();
            this.hostPasswordLabel = new Telerik.WinControls.UI.RadLabel();
            this.hostPasswordTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.hostUserNameLabel = new Telerik.WinControls.UI.RadLabel();
            this.hostUserNameTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.hostCredentialsTypeDropDownList = new Telerik.WinControls.UI.RadDropDownList();
            this.hostCredentialsTypeLabel = new Telerik.WinControls.UI.RadLabel();
            this.hostIPLabel = new Telerik.WinControls.UI.RadLabel();
            this.hostNameLabel = new Telerik.WinControls.UI.RadLabel();
            this.hostIPTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.hostNameTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.hostFormErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCancelButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostOKButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostPasswordLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostPasswordTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostUserNameLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostUserNameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCredentialsTypeDropDownList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCredentialsTypeLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostIPLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostNameLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostIPTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostNameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostFormErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.mainPanel.Controls.Add(this.hostCancelButton);
            this.mainPanel.Controls.Add(this.hostOKButton);
            this.mainPanel.Controls.Add(this.hostPasswordLabel);
            this.mainPanel.Controls.Add(this.hostPasswordTextBox);
            this.mainPanel.Controls.Add(this.hostUserNameLabel);
            this.mainPanel.Controls.Add(this.hostUserNameTextBox);
            this.mainPanel.Controls.Add(this.hostCredentialsTypeDropDownList);
            this.mainPanel.Controls.Add(this.hostCredentialsTypeLabel);
            this.mainPanel.Controls.Add(this.hostIPLabel);
            this.mainPanel.Controls.Add(this.hostNameLabel);
            this.mainPanel.Controls.Add(this.hostIPTextBox);
            this.mainPanel.Controls.Add(this.hostNameTextBox);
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
            // hostCancelButton
            // 
            this.hostCancelButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.hostCancelButton.Location = new System.Drawing.Point(47, 165);
            this.hostCancelButton.Name = "hostCancelButton";
            // 
            // 
            // 
            this.hostCancelButton.RootElement.AccessibleDescription = null;
            this.hostCancelButton.RootElement.AccessibleName = null;
            this.hostCancelButton.RootElement.ControlBounds = new System.Drawing.Rectangle(47, 165, 110, 24);
            this.hostCancelButton.Size = new System.Drawing.Size(85, 24);
            this.hostCancelButton.TabIndex = 11;
            this.hostCancelButton.Text = "Cancel";
            this.hostCancelButton.ThemeName = "Office2010Blue";
            // 
            // hostOKButton
            // 
            this.hostOKButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostOKButton.Location = new System.Drawing.Point(156, 165);
            this.hostOKButton.Name = "hostOKButton";
            // 
            // 
            // 
            this.hostOKButton.RootElement.AccessibleDescription = null;
            this.hostOKButton.RootElement.AccessibleName = null;
            this.hostOKButton.RootElement.ControlBounds = new System.Drawing.Rectangle(156, 165, 110, 24);
            this.hostOKButton.Size = new System.Drawing.Size(85, 24);
            this.hostOKButton.TabIndex = 10;
            this.hostOKButton.Text = "Save";
            this.hostOKButton.ThemeName = "Office2010Blue";
            this.hostOKButton.Click += new System.EventHandler(this.hostOKButton_Click);
            // 
            // hostPasswordLabel
            // 
            this.hostPasswordLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostPasswordLabel.Location = new System.Drawing.Point(25, 135);
            this.hostPasswordLabel.Name = "hostPasswordLabel";
            // 
            // 
            // 
            this.hostPasswordLabel.RootElement.AccessibleDescription = null;
            this.hostPasswordLabel.RootElement.AccessibleName = null;
            this.hostPasswordLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(25, 135, 100, 18);
            this.hostPasswordLabel.Size = new System.Drawing.Size(54, 18);
            this.hostPasswordLabel.TabIndex = 9;
            this.hostPasswordLabel.Text = "Password:";
            // 
            // hostPasswordTextBox
            // 
            this.hostPasswordTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostPasswordTextBox.Location = new System.Drawing.Point(129, 135);
            this.hostPasswordTextBox.Name = "hostPasswordTextBox";
            // 
            // 
            // 
            this.hostPasswordTextBox.RootElement.AccessibleDescription = null;
            this.hostPasswordTextBox.RootElement.AccessibleName = null;
            this.hostPasswordTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(129, 135, 100, 20);
            this.hostPasswordTextBox.RootElement.StretchVertically = true;
            this.hostPasswordTextBox.PasswordChar = '*';
            this.hostPasswordTextBox.ReadOnly = true;
            this.hostPasswordTextBox.Size = new System.Drawing.Size(143, 18);
            this.hostPasswordTextBox.TabIndex = 8;
            this.hostPasswordTextBox.ThemeName = "Office2010Blue";
            this.hostPasswordTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.hostPasswordTextBox_Validating);
            // 
            // hostUserNameLabel
            // 
            this.hostUserNameLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostUserNameLabel.Location = new System.Drawing.Point(25, 110);
            this.hostUserNameLabel.Name = "hostUserNameLabel";
            // 
            // 
            // 
            this.hostUserNameLabel.RootElement.AccessibleDescription = null;
            this.hostUserNameLabel.RootElement.AccessibleName = null;
            this.hostUserNameLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(25, 110, 100, 18);
            this.hostUserNameLabel.Size = new System.Drawing.Size(61, 18);
            this.hostUserNameLabel.TabIndex = 7;
            this.hostUserNameLabel.Text = "User name:";
            // 
            // hostUserNameTextBox
            // 
            this.hostUserNameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostUserNameTextBox.Location = new System.Drawing.Point(129, 110);
            this.hostUserNameTextBox.Name = "hostUserNameTextBox";
            // 
            // 
            // 
            this.hostUserNameTextBox.RootElement.AccessibleDescription = null;
            this.hostUserNameTextBox.RootElement.AccessibleName = null;
            this.hostUserNameTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(129, 110, 100, 20);
            this.hostUserNameTextBox.RootElement.StretchVertically = true;
            this.hostUserNameTextBox.ReadOnly = true;
            this.hostUserNameTextBox.Size = new System.Drawing.Size(143, 18);
            this.hostUserNameTextBox.TabIndex = 6;
            this.hostUserNameTextBox.ThemeName = "Office2010Blue";
            this.hostUserNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.hostUserNameTextBox_Validating);
            // 
            // hostCredentialsTypeDropDownList
            // 
            this.hostCredentialsTypeDropDownList.BackColor = System.Drawing.SystemColors.ControlLightLight;
            radListDataItem1.Text = "Windows Authentication";
            radListDataItem1.TextWrap = true;
            radListDataItem2.Enabled = false;
            radListDataItem2.Text = "Custom";
            radListDataItem2.TextWrap = true;
            this.hostCredentialsTypeDropDownList.Items.Add(radListDataItem1);
            this.hostCredentialsTypeDropDownList.Items.Add(radListDataItem2);
            this.hostCredentialsTypeDropDownList.Location = new System.Drawing.Point(115, 85);
            this.hostCredentialsTypeDropDownList.Name = "hostCredentialsTypeDropDownList";
            // 
            // 
            // 
            this.hostCredentialsTypeDropDownList.RootElement.AccessibleDescription = null;
            this.hostCredentialsTypeDropDownList.RootElement.AccessibleName = null;
            this.hostCredentialsTypeDropDownList.RootElement.ControlBounds = new System.Drawing.Rectangle(115, 85, 125, 20);
            this.hostCredentialsTypeDropDownList.RootElement.StretchVertically = true;
            this.hostCredentialsTypeDropDownList.Size = new System.Drawing.Size(157, 18);
            this.hostCredentialsTypeDropDownList.TabIndex = 5;
            this.hostCredentialsTypeDropDownList.ThemeName = "Office2010Blue";
            this.hostCredentialsTypeDropDownList.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.hostCredentialsTypeDropDownList_SelectedIndexChanged);
            // 
            // hostCredentialsTypeLabel
            // 
            this.hostCredentialsTypeLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostCredentialsTypeLabel.Location = new System.Drawing.Point(12, 85);
            this.hostCredentialsTypeLabel.Name = "hostCredentialsTypeLabel";
            // 
            // 
            // 
            this.hostCredentialsTypeLabel.RootElement.AccessibleDescription = null;
            this.hostCredentialsTypeLabel.RootElement.AccessibleName = null;
            this.hostCredentialsTypeLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(12, 85, 100, 18);
            this.hostCredentialsTypeLabel.Size = new System.Drawing.Size(88, 18);
            this.hostCredentialsTypeLabel.TabIndex = 4;
            this.hostCredentialsTypeLabel.Text = "Credentials type:";
            // 
            // hostIPLabel
            // 
            this.hostIPLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostIPLabel.Location = new System.Drawing.Point(12, 60);
            this.hostIPLabel.Name = "hostIPLabel";
            // 
            // 
            // 
            this.hostIPLabel.RootElement.AccessibleDescription = null;
            this.hostIPLabel.RootElement.AccessibleName = null;
            this.hostIPLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(12, 60, 100, 18);
            this.hostIPLabel.Size = new System.Drawing.Size(16, 18);
            this.hostIPLabel.TabIndex = 3;
            this.hostIPLabel.Text = "IP / Name:";
            // 
            // hostNameLabel
            // 
            this.hostNameLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostNameLabel.Location = new System.Drawing.Point(12, 35);
            this.hostNameLabel.Name = "hostNameLabel";
            // 
            // 
            // 
            this.hostNameLabel.RootElement.AccessibleDescription = null;
            this.hostNameLabel.RootElement.AccessibleName = null;
            this.hostNameLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(12, 35, 100, 18);
            this.hostNameLabel.Size = new System.Drawing.Size(38, 18);
            this.hostNameLabel.TabIndex = 1;
            this.hostNameLabel.Text = "Name:";
            // 
            // hostIPTextBox
            // 
            this.hostIPTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostIPTextBox.Location = new System.Drawing.Point(115, 60);
            this.hostIPTextBox.Name = "hostIPTextBox";
            // 
            // 
            // 
            this.hostIPTextBox.RootElement.AccessibleDescription = null;
            this.hostIPTextBox.RootElement.AccessibleName = null;
            this.hostIPTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(115, 60, 100, 20);
            this.hostIPTextBox.RootElement.StretchVertically = true;
            this.hostIPTextBox.Size = new System.Drawing.Size(157, 18);
            this.hostIPTextBox.TabIndex = 2;
            this.hostIPTextBox.ThemeName = "Office2010Blue";
            this.hostIPTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.hostIPTextBox_Validating);
            // 
            // hostNameTextBox
            // 
            this.hostNameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostNameTextBox.Location = new System.Drawing.Point(115, 35);
            this.hostNameTextBox.Name = "hostNameTextBox";
            // 
            // 
            // 
            this.hostNameTextBox.RootElement.AccessibleDescription = null;
            this.hostNameTextBox.RootElement.AccessibleName = null;
            this.hostNameTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(115, 35, 100, 20);
            this.hostNameTextBox.RootElement.StretchVertically = true;
            this.hostNameTextBox.Size = new System.Drawing.Size(157, 18);
            this.hostNameTextBox.TabIndex = 0;
            this.hostNameTextBox.ThemeName = "Office2010Blue";
            this.hostNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.hostNameTextBox_Validating);
            // 
            // hostFormErrorProvider
            // 
            this.hostFormErrorProvider.ContainerControl = this;
            // 
            // CreateEditHostServerForm
            // 
            this.AcceptButton = this.hostOKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.hostCancelButton;
            this.ClientSize = new System.Drawing.Size(297, 208);
            this.Controls.Add(this.mainPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CreateEditHostServerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Server";
            this.Load += new System.EventHandler(this.CreateEditHostServerForm_Load);
            this.Validating += new System.ComponentModel.CancelEventHandler(this.NewHostForm_Validating);
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCancelButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostOKButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostPasswordLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostPasswordTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostUserNameLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostUserNameTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCredentialsTypeDropDownList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostCredentialsTypeLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostIPLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostNameLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostIPTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostNameTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hostFormErrorProvider)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private RadPanel mainPanel;
        private RadLabel hostNameLabel;
        private RadTextBox hostNameTextBox;
        private RadLabel hostIPLabel;
        private RadTextBox hostIPTextBox;
        private RadDropDownList hostCredentialsTypeDropDownList;
        private RadLabel hostCredentialsTypeLabel;
        private RadLabel hostUserNameLabel;
        private RadTextBox hostUserNameTextBox;
        private RadLabel hostPasswordLabel;
        private RadTextBox hostPasswordTextBox;
        private RadButton hostCancelButton;
        private RadButton hostOKButton;
        private ErrorProvider hostFormErrorProvider;                   
    }
}
