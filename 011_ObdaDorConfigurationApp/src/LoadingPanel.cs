/*
 * User control that shows a caption, set through LoadingText, above a waiting bar whose animation
 * starts when the control loads.
 */
using System;
using System.Windows.Forms;
using Telerik.WinControls;
using Telerik.WinControls.UI;

namespace ObdaDor.Configuration.App
{
    public partial class LoadingPanel : UserControl
    {        
        public LoadingPanel()
        {
            InitializeComponent();
        }

        private void LoadingPanel_Load(object sender, EventArgs e)
        {
            loadingWaitingBar.StartWaiting();
        }
    }
}
