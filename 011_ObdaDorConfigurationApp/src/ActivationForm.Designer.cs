namespace ObdaDor.Configuration.App
{
    partial class ActivationForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationForm));
            this.accountActivationWizard = new Telerik.WinControls.UI.RadWizard();
            this.accountActivationCompletionPage = new Telerik.WinControls.UI.WizardCompletionPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.finishLabel = new Telerik.WinControls.UI.RadLabel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.CheckApiUserControl = new CheckApiUserControl();
            this.activateAccountButton = new Telerik.WinControls.UI.RadButton();
            this.radLabel3 = new Telerik.WinControls.UI.RadLabel();
            this.accountVerficationStatusLabel = new Telerik.WinControls.UI.RadLabel();
            this.accountValidationWaitingBar = new Telerik.WinControls.UI.RadWaitingBar();
            this.identifierTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel2 = new Telerik.WinControls.UI.RadLabel();
            this.publicKeyTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.radLabel1 = new Telerik.WinControls.UI.RadLabel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.setAccountStatusLabel = new Telerik.WinControls.UI.RadLabel();
            this.radLabel4 = new Telerik.WinControls.UI.RadLabel();
            this.serviceAccountSaveButton = new Telerik.WinControls.UI.RadButton();
            this.passwordLabel = new Telerik.WinControls.UI.RadLabel();
            this.passwordTextBoxControl = new Telerik.WinControls.UI.RadTextBoxControl();
            this.userNameTextBoxControl = new Telerik.WinControls.UI.RadTextBoxControl();
            this.userAccountRadioButton = new Telerik.WinControls.UI.RadRadioButton();
            this.localSystemRadioButton = new Telerik.WinControls.UI.RadRadioButton();
            this.logOnLabel = new Telerik.WinControls.UI.RadLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radLabel5 = new Telerik.WinControls.UI.RadLabel();
            this.accountActivationWelcomePage = new Telerik.WinControls.UI.WizardWelcomePage();
            this.wizardPage1 = new Telerik.WinControls.UI.WizardPage();
            this.wizardPage2 = new Telerik.WinControls.UI.WizardPage();
            this.wizardErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.accountActivationWizard)).BeginInit();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.finishLabel)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.activateAccountButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.accountVerficationStatusLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.accountValidationWaitingBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.identifierTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.publicKeyTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).BeginInit();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.setAccountStatusLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceAccountSaveButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordTextBoxControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userNameTextBoxControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.userAccountRadioButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localSystemRadioButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.logOnLabel)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizardErrorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // accountActivationWizard
            // 
            this.accountActivationWizard.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.accountActivationWizard.CompletionPage = this.accountActivationCompletionPage;
            this.accountActivationWizard.Controls.Add(this.panel2);
            this.accountActivationWizard.Controls.Add(this.panel3);
            this.accountActivationWizard.Controls.Add(this.panel4);
            this.accountActivationWizard.Controls.Add(this.panel1);
            this.accountActivationWizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.accountActivationWizard.Location = new System.Drawing.Point(0, 0);
            this.accountActivationWizard.Name = "accountActivationWizard";
            this.accountActivationWizard.PageHeaderIcon = ((System.Drawing.Image)(resources.GetObject("accountActivationWizard.PageHeaderIcon")));
            this.accountActivationWizard.Pages.AddRange(new Telerik.WinControls.UI.WizardPage[] {
            this.accountActivationWelcomePage,
            this.wizardPage1,
            this.wizardPage2,
            this.accountActivationCompletionPage});
            // 
            // accountActivationWizard.RootElement
            // 
            this.accountActivationWizard.RootElement.AccessibleDescription = null;
            this.accountActivationWizard.RootElement.AccessibleName = null;
            this.accountActivationWizard.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 829, 575);
            this.accountActivationWizard.Size = new System.Drawing.Size(829, 575);
            this.accountActivationWizard.TabIndex = 0;
            this.accountActivationWizard.Text = "radWizard1";
            this.accountActivationWizard.WelcomePage = this.accountActivationWelcomePage;
            this.accountActivationWizard.Next += new Telerik.WinControls.UI.WizardCancelEventHandler(this.accountActivationWizard_Next);
            this.accountActivationWizard.Finish += new System.EventHandler(this.accountActivationWizard_Finish);
            this.accountActivationWizard.Cancel += new System.EventHandler(this.accountActivationWizard_Cancel);
            this.accountActivationWizard.SelectedPageChanged += new Telerik.WinControls.UI.SelectedPageChangedEventHandler(this.accountActivationWizard_SelectedPageChanged);
            // 
            // accountActivationCompletionPage
            // 
            this.accountActivationCompletionPage.ContentArea = this.panel3;
            this.accountActivationCompletionPage.Header = "Page header";
            this.accountActivationCompletionPage.HeaderVisibility = Telerik.WinControls.ElementVisibility.Hidden;
            this.accountActivationCompletionPage.Name = "accountActivationCompletionPage";
            this.accountActivationCompletionPage.Title = "Thank You";
            this.accountActivationCompletionPage.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.Controls.Add(this.finishLabel);
            this.panel3.Location = new System.Drawing.Point(150, 82);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(679, 435);
            this.panel3.TabIndex = 2;
            // 
            // finishLabel
            // 
            this.finishLabel.AutoSize = false;
            this.finishLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.finishLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.finishLabel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.finishLabel.Location = new System.Drawing.Point(0, 0);
            this.finishLabel.Name = "finishLabel";
            // 
            // finishLabel.RootElement
            // 
            this.finishLabel.RootElement.AccessibleDescription = null;
            this.finishLabel.RootElement.AccessibleName = null;
            this.finishLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 679, 435);
            this.finishLabel.Size = new System.Drawing.Size(679, 435);
            this.finishLabel.TabIndex = 0;
            this.finishLabel.Text = "You have completed your account activation successfully";
            this.finishLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.Controls.Add(this.CheckApiUserControl);
            this.panel2.Controls.Add(this.activateAccountButton);
            this.panel2.Controls.Add(this.radLabel3);
            this.panel2.Controls.Add(this.accountVerficationStatusLabel);
            this.panel2.Controls.Add(this.accountValidationWaitingBar);
            this.panel2.Controls.Add(this.identifierTextBox);
            this.panel2.Controls.Add(this.radLabel2);
            this.panel2.Controls.Add(this.publicKeyTextBox);
            this.panel2.Controls.Add(this.radLabel1);
            this.panel2.Location = new System.Drawing.Point(0, 90);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(829, 427);
            this.panel2.TabIndex = 1;
            // 
            // activateAccountButton
            // 
            this.activateAccountButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.activateAccountButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.activateAccountButton.Location = new System.Drawing.Point(183, 198);
            this.activateAccountButton.Name = "activateAccountButton";
            // 
            // activateAccountButton.RootElement
            // 
            this.activateAccountButton.RootElement.AccessibleDescription = null;
            this.activateAccountButton.RootElement.AccessibleName = null;
            this.activateAccountButton.RootElement.ControlBounds = new System.Drawing.Rectangle(183, 208, 441, 44);
            this.activateAccountButton.Size = new System.Drawing.Size(441, 44);
            this.activateAccountButton.TabIndex = 3;
            this.activateAccountButton.Text = "Activate my account";
            this.activateAccountButton.Click += new System.EventHandler(this.activateAccountButton_Click);
            // 
            // radLabel3
            // 
            this.radLabel3.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel3.Location = new System.Drawing.Point(50, 25);
            this.radLabel3.Name = "radLabel3";
            // 
            // radLabel3.RootElement
            // 
            this.radLabel3.RootElement.AccessibleDescription = null;
            this.radLabel3.RootElement.AccessibleName = null;
            this.radLabel3.RootElement.ControlBounds = new System.Drawing.Rectangle(50, 25, 333, 34);
            this.radLabel3.Size = new System.Drawing.Size(333, 34);
            this.radLabel3.TabIndex = 6;
            this.radLabel3.Text = "Please enter your account info";
            // 
            // accountVerficationStatusLabel
            // 
            this.accountVerficationStatusLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.accountVerficationStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.accountVerficationStatusLabel.Location = new System.Drawing.Point(50, 302);
            this.accountVerficationStatusLabel.Name = "accountVerficationStatusLabel";
            // 
            // accountVerficationStatusLabel.RootElement
            // 
            this.accountVerficationStatusLabel.RootElement.AccessibleDescription = null;
            this.accountVerficationStatusLabel.RootElement.AccessibleName = null;
            this.accountVerficationStatusLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(50, 302, 255, 34);
            this.accountVerficationStatusLabel.Size = new System.Drawing.Size(255, 34);
            this.accountVerficationStatusLabel.TabIndex = 5;
            this.accountVerficationStatusLabel.Text = "Verifiying your account...";
            this.accountVerficationStatusLabel.Visible = false;
            // 
            // accountValidationWaitingBar
            // 
            this.accountValidationWaitingBar.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.accountValidationWaitingBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.accountValidationWaitingBar.Location = new System.Drawing.Point(50, 332);
            this.accountValidationWaitingBar.Name = "accountValidationWaitingBar";
            // 
            // accountValidationWaitingBar.RootElement
            // 
            this.accountValidationWaitingBar.RootElement.AccessibleDescription = null;
            this.accountValidationWaitingBar.RootElement.AccessibleName = null;
            this.accountValidationWaitingBar.RootElement.ControlBounds = new System.Drawing.Rectangle(50, 332, 700, 31);
            this.accountValidationWaitingBar.Size = new System.Drawing.Size(700, 31);
            this.accountValidationWaitingBar.TabIndex = 4;
            this.accountValidationWaitingBar.Text = "radWaitingBar1";
            this.accountValidationWaitingBar.Visible = false;
            // 
            // identifierTextBox
            // 
            this.identifierTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.identifierTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.identifierTextBox.Location = new System.Drawing.Point(183, 145);
            this.identifierTextBox.Name = "identifierTextBox";
            // 
            // identifierTextBox.RootElement
            // 
            this.identifierTextBox.RootElement.AccessibleDescription = null;
            this.identifierTextBox.RootElement.AccessibleName = null;
            this.identifierTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(183, 145, 441, 35);
            this.identifierTextBox.RootElement.StretchVertically = true;
            this.identifierTextBox.Size = new System.Drawing.Size(441, 35);
            this.identifierTextBox.TabIndex = 2;
            this.identifierTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.identifierTextBox_Validating);
            // 
            // radLabel2
            // 
            this.radLabel2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel2.Location = new System.Drawing.Point(50, 145);
            this.radLabel2.Name = "radLabel2";
            // 
            // radLabel2.RootElement
            // 
            this.radLabel2.RootElement.AccessibleDescription = null;
            this.radLabel2.RootElement.AccessibleName = null;
            this.radLabel2.RootElement.ControlBounds = new System.Drawing.Rectangle(50, 145, 99, 34);
            this.radLabel2.Size = new System.Drawing.Size(99, 34);
            this.radLabel2.TabIndex = 1;
            this.radLabel2.Text = "Identifier";
            // 
            // publicKeyTextBox
            // 
            this.publicKeyTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.publicKeyTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.publicKeyTextBox.Location = new System.Drawing.Point(183, 100);
            this.publicKeyTextBox.Name = "publicKeyTextBox";
            // 
            // publicKeyTextBox.RootElement
            // 
            this.publicKeyTextBox.RootElement.AccessibleDescription = null;
            this.publicKeyTextBox.RootElement.AccessibleName = null;
            this.publicKeyTextBox.RootElement.ControlBounds = new System.Drawing.Rectangle(183, 100, 441, 35);
            this.publicKeyTextBox.RootElement.StretchVertically = true;
            this.publicKeyTextBox.Size = new System.Drawing.Size(441, 35);
            this.publicKeyTextBox.TabIndex = 1;
            this.publicKeyTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.publicKeyTextBox_Validating);
            // 
            // radLabel1
            // 
            this.radLabel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radLabel1.Location = new System.Drawing.Point(50, 100);
            this.radLabel1.Name = "radLabel1";
            // 
            // radLabel1.RootElement
            // 
            this.radLabel1.RootElement.AccessibleDescription = null;
            this.radLabel1.RootElement.AccessibleName = null;
            this.radLabel1.RootElement.ControlBounds = new System.Drawing.Rectangle(50, 100, 112, 34);
            this.radLabel1.Size = new System.Drawing.Size(112, 34);
            this.radLabel1.TabIndex = 0;
            this.radLabel1.Text = "License Key";
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.White;
            this.panel4.Controls.Add(this.setAccountStatusLabel);
            this.panel4.Controls.Add(this.radLabel4);
            this.panel4.Controls.Add(this.serviceAccountSaveButton);
            this.panel4.Controls.Add(this.passwordLabel);
            this.panel4.Controls.Add(this.passwordTextBoxControl);
            this.panel4.Controls.Add(this.userNameTextBoxControl);
            this.panel4.Controls.Add(this.userAccountRadioButton);
            this.panel4.Controls.Add(this.localSystemRadioButton);
            this.panel4.Controls.Add(this.logOnLabel);
            this.panel4.Location = new System.Drawing.Point(0, 90);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(829, 427);
            this.panel4.TabIndex = 3;
            // 
            // setAccountStatusLabel
            // 
            this.setAccountStatusLabel.AutoSize = false;
            this.setAccountStatusLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.setAccountStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.setAccountStatusLabel.Location = new System.Drawing.Point(50, 270);
            this.setAccountStatusLabel.Name = "setAccountStatusLabel";
            // 
            // setAccountStatusLabel.RootElement
            // 
            this.setAccountStatusLabel.RootElement.AccessibleDescription = null;
            this.setAccountStatusLabel.RootElement.AccessibleName = null;
            this.setAccountStatusLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(50, 270, 725, 166);
            this.setAccountStatusLabel.Size = new System.Drawing.Size(725, 166);
            this.setAccountStatusLabel.TabIndex = 28;
            this.setAccountStatusLabel.Text = "Click save to set service account";
            this.setAccountStatusLabel.Visible = false;
            // 
            // radLabel4
            // 
            this.radLabel4.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel4.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel4.Location = new System.Drawing.Point(50, 25);
            this.radLabel4.Name = "radLabel4";
            // 
            // radLabel4.RootElement
            // 
            this.radLabel4.RootElement.AccessibleDescription = null;
            this.radLabel4.RootElement.AccessibleName = null;
            this.radLabel4.RootElement.ControlBounds = new System.Drawing.Rectangle(50, 25, 310, 34);
            this.radLabel4.Size = new System.Drawing.Size(310, 34);
            this.radLabel4.TabIndex = 27;
            this.radLabel4.Text = "Set service runtime account ";
            // 
            // serviceAccountSaveButton
            // 
            this.serviceAccountSaveButton.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.serviceAccountSaveButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.serviceAccountSaveButton.Location = new System.Drawing.Point(391, 210);
            this.serviceAccountSaveButton.Margin = new System.Windows.Forms.Padding(6);
            this.serviceAccountSaveButton.Name = "serviceAccountSaveButton";
            // 
            // serviceAccountSaveButton.RootElement
            // 
            this.serviceAccountSaveButton.RootElement.AccessibleDescription = null;
            this.serviceAccountSaveButton.RootElement.AccessibleName = null;
            this.serviceAccountSaveButton.RootElement.ControlBounds = new System.Drawing.Rectangle(391, 210, 250, 40);
            this.serviceAccountSaveButton.Size = new System.Drawing.Size(250, 40);
            this.serviceAccountSaveButton.TabIndex = 26;
            this.serviceAccountSaveButton.Text = "Save";
            this.serviceAccountSaveButton.Click += new System.EventHandler(this.serviceAccountSaveButton_Click);
            // 
            // passwordLabel
            // 
            this.passwordLabel.BackColor = System.Drawing.Color.Transparent;
            this.passwordLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.passwordLabel.Location = new System.Drawing.Point(236, 160);
            this.passwordLabel.Margin = new System.Windows.Forms.Padding(6);
            this.passwordLabel.Name = "passwordLabel";
            // 
            // passwordLabel.RootElement
            // 
            this.passwordLabel.RootElement.AccessibleDescription = null;
            this.passwordLabel.RootElement.AccessibleName = null;
            this.passwordLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(236, 160, 104, 34);
            this.passwordLabel.Size = new System.Drawing.Size(104, 34);
            this.passwordLabel.TabIndex = 20;
            this.passwordLabel.Text = "Password";
            // 
            // passwordTextBoxControl
            // 
            this.passwordTextBoxControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.passwordTextBoxControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.passwordTextBoxControl.Location = new System.Drawing.Point(391, 160);
            this.passwordTextBoxControl.Margin = new System.Windows.Forms.Padding(6);
            this.passwordTextBoxControl.Name = "passwordTextBoxControl";
            this.passwordTextBoxControl.PasswordChar = '*';
            // 
            // passwordTextBoxControl.RootElement
            // 
            this.passwordTextBoxControl.RootElement.AccessibleDescription = null;
            this.passwordTextBoxControl.RootElement.AccessibleName = null;
            this.passwordTextBoxControl.RootElement.ControlBounds = new System.Drawing.Rectangle(391, 160, 250, 38);
            this.passwordTextBoxControl.Size = new System.Drawing.Size(250, 38);
            this.passwordTextBoxControl.TabIndex = 25;
            this.passwordTextBoxControl.UseSystemPasswordChar = true;
            this.passwordTextBoxControl.Validating += new System.ComponentModel.CancelEventHandler(this.passwordTextBoxControl_Validating);
            // 
            // userNameTextBoxControl
            // 
            this.userNameTextBoxControl.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.userNameTextBoxControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userNameTextBoxControl.Location = new System.Drawing.Point(391, 115);
            this.userNameTextBoxControl.Margin = new System.Windows.Forms.Padding(6);
            this.userNameTextBoxControl.Name = "userNameTextBoxControl";
            // 
            // userNameTextBoxControl.RootElement
            // 
            this.userNameTextBoxControl.RootElement.AccessibleDescription = null;
            this.userNameTextBoxControl.RootElement.AccessibleName = null;
            this.userNameTextBoxControl.RootElement.ControlBounds = new System.Drawing.Rectangle(391, 115, 250, 38);
            this.userNameTextBoxControl.Size = new System.Drawing.Size(250, 38);
            this.userNameTextBoxControl.TabIndex = 24;
            this.userNameTextBoxControl.Validating += new System.ComponentModel.CancelEventHandler(this.userNameTextBoxControl_Validating);
            // 
            // userAccountRadioButton
            // 
            this.userAccountRadioButton.BackColor = System.Drawing.Color.Transparent;
            this.userAccountRadioButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.userAccountRadioButton.Location = new System.Drawing.Point(198, 115);
            this.userAccountRadioButton.Margin = new System.Windows.Forms.Padding(6);
            this.userAccountRadioButton.Name = "userAccountRadioButton";
            // 
            // userAccountRadioButton.RootElement
            // 
            this.userAccountRadioButton.RootElement.AccessibleDescription = null;
            this.userAccountRadioButton.RootElement.AccessibleName = null;
            this.userAccountRadioButton.RootElement.ControlBounds = new System.Drawing.Rectangle(198, 115, 166, 35);
            this.userAccountRadioButton.RootElement.StretchHorizontally = true;
            this.userAccountRadioButton.RootElement.StretchVertically = true;
            this.userAccountRadioButton.Size = new System.Drawing.Size(166, 35);
            this.userAccountRadioButton.TabIndex = 23;
            this.userAccountRadioButton.Text = "This account";
            this.userAccountRadioButton.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.userAccountRadioButton_ToggleStateChanged);
            this.userAccountRadioButton.Validating += new System.ComponentModel.CancelEventHandler(this.userAccountRadioButton_Validating);
            // 
            // localSystemRadioButton
            // 
            this.localSystemRadioButton.BackColor = System.Drawing.Color.Transparent;
            this.localSystemRadioButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.localSystemRadioButton.Location = new System.Drawing.Point(198, 70);
            this.localSystemRadioButton.Margin = new System.Windows.Forms.Padding(6);
            this.localSystemRadioButton.Name = "localSystemRadioButton";
            // 
            // localSystemRadioButton.RootElement
            // 
            this.localSystemRadioButton.RootElement.AccessibleDescription = null;
            this.localSystemRadioButton.RootElement.AccessibleName = null;
            this.localSystemRadioButton.RootElement.ControlBounds = new System.Drawing.Rectangle(198, 70, 252, 35);
            this.localSystemRadioButton.RootElement.StretchHorizontally = true;
            this.localSystemRadioButton.RootElement.StretchVertically = true;
            this.localSystemRadioButton.Size = new System.Drawing.Size(252, 35);
            this.localSystemRadioButton.TabIndex = 22;
            this.localSystemRadioButton.Text = "Local system account";
            this.localSystemRadioButton.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.localSystemRadioButton_ToggleStateChanged);
            this.localSystemRadioButton.Validating += new System.ComponentModel.CancelEventHandler(this.localSystemRadioButton_Validating);
            // 
            // logOnLabel
            // 
            this.logOnLabel.BackColor = System.Drawing.Color.Transparent;
            this.logOnLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logOnLabel.Location = new System.Drawing.Point(50, 70);
            this.logOnLabel.Margin = new System.Windows.Forms.Padding(6);
            this.logOnLabel.Name = "logOnLabel";
            // 
            // logOnLabel.RootElement
            // 
            this.logOnLabel.RootElement.AccessibleDescription = null;
            this.logOnLabel.RootElement.AccessibleName = null;
            this.logOnLabel.RootElement.ControlBounds = new System.Drawing.Rectangle(50, 70, 112, 34);
            this.logOnLabel.Size = new System.Drawing.Size(112, 34);
            this.logOnLabel.TabIndex = 21;
            this.logOnLabel.Text = "Log on as:";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.radLabel5);
            this.panel1.Location = new System.Drawing.Point(150, 69);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(679, 456);
            this.panel1.TabIndex = 0;
            this.panel1.Visible = false;
            // 
            // radLabel5
            // 
            this.radLabel5.AutoSize = false;
            this.radLabel5.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radLabel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radLabel5.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold);
            this.radLabel5.Location = new System.Drawing.Point(0, 0);
            this.radLabel5.Name = "radLabel5";
            // 
            // radLabel5.RootElement
            // 
            this.radLabel5.RootElement.AccessibleDescription = null;
            this.radLabel5.RootElement.AccessibleName = null;
            this.radLabel5.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 679, 456);
            this.radLabel5.Size = new System.Drawing.Size(679, 456);
            this.radLabel5.TabIndex = 0;
            this.radLabel5.Text = "Welcome to RenbeRa service configuration wizard";
            this.radLabel5.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // accountActivationWelcomePage
            // 
            this.accountActivationWelcomePage.ContentArea = this.panel1;
            this.accountActivationWelcomePage.CustomizePageHeader = false;
            this.accountActivationWelcomePage.Header = "Page header";
            this.accountActivationWelcomePage.HeaderVisibility = Telerik.WinControls.ElementVisibility.Hidden;
            this.accountActivationWelcomePage.Icon = ((System.Drawing.Image)(resources.GetObject("accountActivationWelcomePage.Icon")));
            this.accountActivationWelcomePage.Name = "accountActivationWelcomePage";
            this.accountActivationWelcomePage.Title = "RenbeRa account activation wizard";
            this.accountActivationWelcomePage.TitleVisibility = Telerik.WinControls.ElementVisibility.Visible;
            this.accountActivationWelcomePage.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // wizardPage1
            // 
            this.wizardPage1.ContentArea = this.panel2;
            this.wizardPage1.Header = "";
            this.wizardPage1.HeaderVisibility = Telerik.WinControls.ElementVisibility.Hidden;
            this.wizardPage1.Name = "wizardPage1";
            this.wizardPage1.Title = "Account verification";
            this.wizardPage1.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // wizardPage2
            // 
            this.wizardPage2.ContentArea = this.panel4;
            this.wizardPage2.Header = "";
            this.wizardPage2.HeaderVisibility = Telerik.WinControls.ElementVisibility.Hidden;
            this.wizardPage2.Name = "wizardPage2";
            this.wizardPage2.Title = "Service Settings";
            this.wizardPage2.Visibility = Telerik.WinControls.ElementVisibility.Visible;
            // 
            // wizardErrorProvider
            // 
            this.wizardErrorProvider.ContainerControl = this;
            // 
            // CheckApiUserControl
            // 
            this.CheckApiUserControl.ApiCheckedType = CheckApiUserControl.ApiCheckedTypeEnum.CurrentComputer;
            this.CheckApiUserControl.BackColor = System.Drawing.Color.Transparent;
            this.CheckApiUserControl.Location = new System.Drawing.Point(385, 15);
            this.CheckApiUserControl.Name = "CheckApiUserControl";
            this.CheckApiUserControl.Response = null;
            this.CheckApiUserControl.TabIndex = 1;
            // 
            // ActivationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(829, 575);
            this.Controls.Add(this.accountActivationWizard);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ActivationForm";
            this.RootElement.ApplyShapeToControl = true;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Account Activation";
            this.ThemeName = "ControlDefault";
            this.Load += new System.EventHandler(this.ActivationForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.accountActivationWizard)).EndInit();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.finishLabel)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.activateAccountButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.accountVerficationStatusLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.accountValidationWaitingBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.identifierTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.publicKeyTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel1)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.setAccountStatusLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radLabel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceAccountSaveButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.passwordTextBoxControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userNameTextBoxControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.userAccountRadioButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localSystemRadioButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.logOnLabel)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radLabel5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizardErrorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Telerik.WinControls.UI.RadWizard accountActivationWizard;
        private Telerik.WinControls.UI.WizardCompletionPage accountActivationCompletionPage;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private Telerik.WinControls.UI.WizardWelcomePage accountActivationWelcomePage;
        private Telerik.WinControls.UI.WizardPage wizardPage1;
        private Telerik.WinControls.UI.RadTextBox identifierTextBox;
        private Telerik.WinControls.UI.RadLabel radLabel2;
        private Telerik.WinControls.UI.RadTextBox publicKeyTextBox;
        private Telerik.WinControls.UI.RadLabel radLabel1;
        private Telerik.WinControls.UI.RadButton activateAccountButton;
        private System.Windows.Forms.Panel panel4;
        private Telerik.WinControls.UI.WizardPage wizardPage2;
        private Telerik.WinControls.UI.RadButton serviceAccountSaveButton;
        private Telerik.WinControls.UI.RadLabel passwordLabel;
        private Telerik.WinControls.UI.RadTextBoxControl passwordTextBoxControl;
        private Telerik.WinControls.UI.RadTextBoxControl userNameTextBoxControl;
        private Telerik.WinControls.UI.RadRadioButton userAccountRadioButton;
        private Telerik.WinControls.UI.RadRadioButton localSystemRadioButton;
        private Telerik.WinControls.UI.RadLabel logOnLabel;
        private Telerik.WinControls.UI.RadWaitingBar accountValidationWaitingBar;
        private Telerik.WinControls.UI.RadLabel accountVerficationStatusLabel;
        private Telerik.WinControls.UI.RadLabel finishLabel;
        private Telerik.WinControls.UI.RadLabel radLabel3;
        private Telerik.WinControls.UI.RadLabel radLabel4;
        private System.Windows.Forms.ErrorProvider wizardErrorProvider;
        private Telerik.WinControls.UI.RadLabel setAccountStatusLabel;
        private System.Windows.Forms.Panel panel1;
        private Telerik.WinControls.UI.RadLabel radLabel5;
        private CheckApiUserControl CheckApiUserControl;
    }
}
