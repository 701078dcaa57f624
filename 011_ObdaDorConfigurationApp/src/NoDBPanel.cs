/*
 * A placeholder panel with a label and an Add New SQL button. A click on the button is raised as
 * NewDBClicked, with the button as sender, for whoever has subscribed.
 */
using System;
using System.Windows.Forms;

namespace ObdaDor.Configuration.App
{
    /// <summary>
    /// Covers the SQL instance grid of a host that has none; its button adds one.
    /// </summary>
    public partial class NoDBPanel : UserControl
    {
        public event EventHandler NewDBClicked;
        private Telerik.WinControls.UI.RadLabel noDBLabel;
        private Telerik.WinControls.UI.RadButton newDBButton;

        public NoDBPanel()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.noDBLabel = new Telerik.WinControls.UI.RadLabel();
            this.newDBButton = new Telerik.WinControls.UI.RadButton();
            this.SuspendLayout();
            // 
            // noDBLabel
            // 
            this.noDBLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.noDBLabel.Location = new System.Drawing.Point(380, 120);
            this.noDBLabel.Name = "noDBLabel";
            this.noDBLabel.Text = "No SQL instance is configured on this host";
            // 
            // newDBButton
            // 
            this.newDBButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.newDBButton.Location = new System.Drawing.Point(420, 160);
            this.newDBButton.Name = "newDBButton";
            this.newDBButton.Size = new System.Drawing.Size(165, 28);
            this.newDBButton.Text = "Add New SQL";
            this.newDBButton.Click += new System.EventHandler(this.newDBButton_Click);
            // 
            // NoDBPanel
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.newDBButton);
            this.Controls.Add(this.noDBLabel);
            this.Name = "NoDBPanel";
            this.Size = new System.Drawing.Size(1010, 320);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void newDBButton_Click(object sender, EventArgs e)
        {
            // With no subscriber, the click is ignored.
            if (NewDBClicked != null)
                NewDBClicked(sender, e);
        }
    }
}
