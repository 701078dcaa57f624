using System.ComponentModel;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace ObdaDor.Configuration.App
{
    partial class LoadingPanel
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

        private void InitializeComponent()
        {
            this.mainPanel = new Telerik.WinControls.UI.RadPanel();
            this.loadingWaitingBar = new Telerik.WinControls.UI.RadWaitingBar();
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.loadingWaitingBar)).BeginInit();
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.mainPanel.Controls.Add(this.loadingWaitingBar);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(1028, 594);
            this.mainPanel.Text = "Loading...";
            // 
            // loadingWaitingBar
            // 
            this.loadingWaitingBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.loadingWaitingBar.Location = new System.Drawing.Point(364, 330);
            this.loadingWaitingBar.Name = "loadingWaitingBar";
            this.loadingWaitingBar.Size = new System.Drawing.Size(300, 24);
            this.loadingWaitingBar.WaitingStyle = Telerik.WinControls.Enumerations.WaitingBarStyles.FadingCells;
            // 
            // LoadingPanel
            // 
            this.Controls.Add(this.mainPanel);
            this.Name = "LoadingPanel";
            this.Size = new System.Drawing.Size(1028, 594);
            this.Load += new System.EventHandler(this.LoadingPanel_Load);
            ((System.ComponentModel.ISupportInitialize)(this.mainPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.loadingWaitingBar)).EndInit();
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private RadPanel mainPanel;
        private RadWaitingBar loadingWaitingBar;

        public string LoadingText
        {
            get { return mainPanel.Text; }
            set { mainPanel.Text = value; }
        }
    }
}
