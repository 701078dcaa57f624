/*
 * User control showing an account-activation prompt, whose button click is passed on to
 * activateAccountClicked subscribers.
 */
using System;
using System.Windows.Forms;

namespace ObdaDor.Configuration.App
{
    public partial class AccountActivationPanel : UserControl
    {
        public AccountActivationPanel()
        {
            InitializeComponent();
        }

        private void activateAccountButton_Click(object sender, EventArgs e)
        {
            // With no subscribers the click does nothing; sender is the button, not this panel.
            if (activateAccountClicked != null)
                activateAccountClicked(sender, e);
        }
    }
}
