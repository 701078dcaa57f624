using System;
using System.Windows.Forms;

namespace ObdaDor.Configuration.App
{
    /// <summary>
    /// Shown in place of the host pages while no host is configured; its button adds one.
    /// </summary>
    public partial class NoHostPanel : UserControl
    {
        public event EventHandler NewHostClicked;
        private Telerik.WinControls.UI.RadLabel noHostLabel;
        private Telerik.WinControls.UI.RadButton newHostButton;

        public NoHostPanel()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.noHostLabel = new Telerik.WinControls.UI.RadLabel();
            this.newHostButton = new Telerik.WinControls.UI.RadButton();
            this.SuspendLayout();
            // 
            // noHostLabel
            // 
            this.noHostLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.noHostLabel.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.noHostLabel.Location = new System.Drawing.Point(300, 180);
            this.noHostLabel.Name = "noHostLabel";
            this.noHostLabel.Text = "No host is configured yet, click to add your first host";
            // 
            // newHostButton
            // 
            this.newHostButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.newHostButton.Location = new System.Drawing.Point(420, 230);
            this.newHostButton.Name = "newHostButton";
            this.newHostButton.Size = new System.Drawing.Size(165, 36);
            this.newHostButton.Text = "Add Host";
            this.newHostButton.Click += new System.EventHandler(this.newHostButton_Click);
            // 
            // NoHostPanel
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.newHostButton);
            this.Controls.Add(this.noHostLabel);
            this.Name = "NoHostPanel";
            this.Size = new System.Drawing.Size(1010, 480);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void newHostButton_Click(object sender, EventArgs e)
        {
            // Raised only when a handler is attached; the sender is the button, not the panel.
            if (NewHostClicked != null)
                NewHostClicked(sender, e);
        }
    }
}
