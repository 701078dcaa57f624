namespace ObdaDor.Configuration.App
{
    partial class ConfigurationFormV2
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurationFormV2));
            this.mainPageView = new Telerik.WinControls.UI.RadPageView();
            this.hostPageViewPage = new Telerik.WinControls.UI.RadPageViewPage();
            this.hostsPageView = new Telerik.WinControls.UI.RadPageView();
            this.appMenu = new Telerik.WinControls.UI.RadMenu();
            this.addHostMenuButtonItem = new Telerik.WinControls.UI.RadMenuButtonItem();
            this.realodDataMenuButtonItem = new Telerik.WinControls.UI.RadMenuButtonItem();
            this.settingsMenuButtonItem = new Telerik.WinControls.UI.RadMenuButtonItem();
            this.h1Label = new Telerik.WinControls.UI.RadLabel();
            this.menuRootElement = new Telerik.WinControls.UI.RadMenu.RadMenuRootElement();
            this.checkApiUserControl1 = new CheckApiUserControl(System.Windows.Forms.AutoScaleMode.Font);
            ((System.ComponentModel.ISupportInitialize)(this.mainPageView)).BeginInit();
            this.hostPageViewPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hostsPageView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.appMenu)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.h1Label)).BeginInit();
            this.SuspendLayout();
            // 
            // mainPageView
            // 
            this.mainPageView.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.mainPageView.Controls.Add(this.hostPageViewPage);
            this.mainPageView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPageView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mainPageView.Location = new System.Drawing.Point(0, 0);
            this.mainPageView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.mainPageView.Name = "mainPageView";
            this.mainPageView.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.mainPageView.RootElement.AccessibleDescription = null;
            this.mainPageView.RootElement.AccessibleName = null;
            this.mainPageView.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 600, 450);
            this.mainPageView.SelectedPage = this.hostPageViewPage;
            this.mainPageView.Size = new System.Drawing.Size(1028, 594);
            this.mainPageView.TabIndex = 0;
            this.mainPageView.Text = "Main";
            this.mainPageView.ThemeName = "Office2010Blue";
            // 
            // hostPageViewPage
            // 
            this.hostPageViewPage.Controls.Add(this.hostsPageView);
            this.hostPageViewPage.Controls.Add(this.appMenu);
            this.hostPageViewPage.Location = new System.Drawing.Point(9, 41);
            this.hostPageViewPage.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostPageViewPage.Name = "hostPageViewPage";
            this.hostPageViewPage.Size = new System.Drawing.Size(1010, 543);
            this.hostPageViewPage.Text = "Hosts";
            // 
            // hostsPageView
            // 
            this.hostsPageView.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.hostsPageView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hostsPageView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hostsPageView.Location = new System.Drawing.Point(0, 2);
            this.hostsPageView.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostsPageView.Name = "hostsPageView";
            this.hostsPageView.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.hostsPageView.RootElement.AccessibleDescription = null;
            this.hostsPageView.RootElement.AccessibleName = null;
            this.hostsPageView.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 2, 600, 450);
            this.hostsPageView.Size = new System.Drawing.Size(1010, 541);
            this.hostsPageView.TabIndex = 0;
            this.hostsPageView.Text = "radPageView1";
            this.hostsPageView.ThemeName = "Office2010Blue";
            this.hostsPageView.ViewMode = Telerik.WinControls.UI.PageViewMode.Backstage;
            // 
            // appMenu
            // 
            this.appMenu.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.appMenu.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.appMenu.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.addHostMenuButtonItem,
            this.realodDataMenuButtonItem,
            this.settingsMenuButtonItem});
            this.appMenu.Location = new System.Drawing.Point(0, 0);
            this.appMenu.Name = "appMenu";
            this.appMenu.RootElement.AccessibleDescription = null;
            this.appMenu.RootElement.AccessibleName = null;
            this.appMenu.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 150, 36);
            this.appMenu.Size = new System.Drawing.Size(1010, 2);
            this.appMenu.TabIndex = 1;
            this.appMenu.Text = "radMenu1";
            // 
            // addHostMenuButtonItem
            // 
            this.addHostMenuButtonItem.AccessibleDescription = "addHostMenuButtonItem";
            this.addHostMenuButtonItem.AccessibleName = "addHostMenuButtonItem";
            this.addHostMenuButtonItem.AutoSize = true;
            this.addHostMenuButtonItem.AutoSizeMode = Telerik.WinControls.RadAutoSizeMode.WrapAroundChildren;
            this.addHostMenuButtonItem.ButtonElement.AccessibleDescription = "Add Host";
            this.addHostMenuButtonItem.ButtonElement.AccessibleName = "Add Host";
            this.addHostMenuButtonItem.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.addHostMenuButtonItem.Image = global::ObdaDor.Configuration.App.Properties.Resources.server_plus;
            this.addHostMenuButtonItem.ImageAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.addHostMenuButtonItem.Name = "addHostMenuButtonItem";
            this.addHostMenuButtonItem.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.addHostMenuButtonItem.Text = "Add Host";
            this.addHostMenuButtonItem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.addHostMenuButtonItem.ToolTipText = "click to add new server";
            this.addHostMenuButtonItem.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            this.addHostMenuButtonItem.Click += new System.EventHandler(this.addHostMenuButtonItem_Click_1);
            // 
            // realodDataMenuButtonItem
            // 
            this.realodDataMenuButtonItem.AccessibleDescription = "Reload data";
            this.realodDataMenuButtonItem.AccessibleName = "Reload data";
            this.realodDataMenuButtonItem.Alignment = System.Drawing.ContentAlignment.TopLeft;
            this.realodDataMenuButtonItem.ButtonElement.AccessibleDescription = "Reload data";
            this.realodDataMenuButtonItem.ButtonElement.AccessibleName = "Reload data";
            this.realodDataMenuButtonItem.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.realodDataMenuButtonItem.Image = global::ObdaDor.Configuration.App.Properties.Resources.reload_icon;
            this.realodDataMenuButtonItem.Name = "realodDataMenuButtonItem";
            this.realodDataMenuButtonItem.Text = "Reload data";
            this.realodDataMenuButtonItem.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            this.realodDataMenuButtonItem.Click += new System.EventHandler(this.realodDataMenuButtonItem_Click);
            // 
            // settingsMenuButtonItem
            // 
            this.settingsMenuButtonItem.AccessibleDescription = "Settings";
            this.settingsMenuButtonItem.AccessibleName = "Settings";
            this.settingsMenuButtonItem.ButtonElement.AccessibleDescription = "Settings";
            this.settingsMenuButtonItem.ButtonElement.AccessibleName = "Settings";
            this.settingsMenuButtonItem.Font = new System.Drawing.Font("Segoe UI", 9.755F);
            this.settingsMenuButtonItem.Image = global::ObdaDor.Configuration.App.Properties.Resources.settings;
            this.settingsMenuButtonItem.Name = "settingsMenuButtonItem";
            this.settingsMenuButtonItem.Text = "Settings";
            this.settingsMenuButtonItem.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            this.settingsMenuButtonItem.Click += new System.EventHandler(this.settingsMenuButtonItem_Click);
            // 
            // h1Label
            // 
            this.h1Label.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.h1Label.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.h1Label.Font = new System.Drawing.Font("Segoe UI", 15.25F);
            this.h1Label.Location = new System.Drawing.Point(360, 6);
            this.h1Label.Name = "h1Label";
            this.h1Label.RootElement.AccessibleDescription = null;
            this.h1Label.RootElement.AccessibleName = null;
            this.h1Label.RootElement.ControlBounds = new System.Drawing.Rectangle(360, 6, 150, 27);
            this.h1Label.Size = new System.Drawing.Size(292, 32);
            this.h1Label.TabIndex = 20;
            this.h1Label.Text = "ObdaDor Monitoring System";
            // 
            // checkApiUserControl1
            // 
            this.checkApiUserControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkApiUserControl1.ApiCheckedType = CheckApiUserControl.ApiCheckedTypeEnum.Service;
            this.checkApiUserControl1.BackColor = System.Drawing.Color.FromArgb(191, 219, 255);
            this.checkApiUserControl1.Location = new System.Drawing.Point(650, -1);
            this.checkApiUserControl1.Name = "checkApiUserControl1";
            this.checkApiUserControl1.Response = null;
            this.checkApiUserControl1.Size = new System.Drawing.Size(414, 38);
            this.checkApiUserControl1.TabIndex = 1;
            // 
            // ConfigurationFormV2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1028, 594);
            this.Controls.Add(this.checkApiUserControl1);
            this.Controls.Add(this.mainPageView);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MinimumSize = new System.Drawing.Size(1016, 554);
            this.Name = "ConfigurationFormV2";
            this.Text = "RenbeRa Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigurationFormV2_FormClosing);
            this.Load += new System.EventHandler(this.ConfigurationFormV2_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mainPageView)).EndInit();
            this.hostPageViewPage.ResumeLayout(false);
            this.hostPageViewPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hostsPageView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.appMenu)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.h1Label)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Telerik.WinControls.UI.RadPageView mainPageView;
        private Telerik.WinControls.UI.RadPageViewPage hostPageViewPage;
        private Telerik.WinControls.UI.RadPageView hostsPageView;
        private Telerik.WinControls.UI.RadLabel h1Label;
        private Telerik.WinControls.UI.RadMenu.RadMenuRootElement menuRootElement;
        private Telerik.WinControls.UI.RadMenuButtonItem addHostMenuButtonItem;
        private Telerik.WinControls.UI.RadMenu appMenu;
        private Telerik.WinControls.UI.RadMenuButtonItem realodDataMenuButtonItem;
        private Telerik.WinControls.UI.RadMenuButtonItem settingsMenuButtonItem;
        private CheckApiUserControl checkApiUserControl1;
    }
}
