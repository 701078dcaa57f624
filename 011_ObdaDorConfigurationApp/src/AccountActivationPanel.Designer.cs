namespace ObdaDor.Configuration.App
{
    partial class AccountActivationPanel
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
            this.activationLabel = new Telerik.WinControls.UI.RadLabel();
            this.activateAccountButton = new Telerik.WinControls.UI.RadButton();
            ((System.ComponentModel.ISupportInitialize)(this.activationLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.activateAccountButton)).BeginInit();
            this.SuspendLayout();
            // 
            // activationLabel
            // 
            this.activationLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.activationLabel.Font = new System.Drawing.Font("Rockwell", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.activationLabel.Location = new System.Drawing.Point(376, 329);
            this.activationLabel.Margin = new System.Windows.Forms.Padding(6);
            this.activationLabel.Name = "activationLabel";
            this.activationLabel.Size = new System.Drawing.Size(1247, 57);
            this.activationLabel.TabIndex = 3;
            this.activationLabel.Text = "Your account is not activted yet, Click to activate your account";
            // 
            // activateAccountButton
            // 
            this.activateAccountButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.activateAccountButton.Location = new System.Drawing.Point(830, 417);
            this.activateAccountButton.Margin = new System.Windows.Forms.Padding(6);
            this.activateAccountButton.Name = "activateAccountButton";
            this.activateAccountButton.Size = new System.Drawing.Size(248, 100);
            this.activateAccountButton.TabIndex = 5;
            this.activateAccountButton.Text = "Activate your account";
            this.activateAccountButton.Click += new System.EventHandler(this.activateAccountButton_Click);
            // 
            // AccountActivationPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.activateAccountButton);
            this.Controls.Add(this.activationLabel);
            this.Name = "AccountActivationPanel";
            this.Size = new System.Drawing.Size(1909, 935);
            ((System.ComponentModel.ISupportInitialize)(this.activationLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.activateAccountButton)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public event System.EventHandler activateAccountClicked;
        private Telerik.WinControls.UI.RadLabel activationLabel;
        private Telerik.WinControls.UI.RadButton activateAccountButton;


    }
}
