using System.Collections.Generic;
using System.Windows.Forms;
using ObdaDor.Agent.BO;

namespace ObdaDor.Configuration.App
{
    /// <summary>
    /// Lists the WMI tests that failed in the last check of a host, one row per test.
    /// </summary>
    public partial class WmiErrorsDetailsForm : Form
    {
        private DataGridView errorsGridView;

        public WmiErrorsDetailsForm(List<WmiResultData> results)
        {
            InitializeComponent();

            foreach (WmiResultData result in results)
            {
                // Null entries are skipped; a result without TestDetails still gets a row with the
                // first three cells empty.
                if (result == null)
                    continue;
                WmiTestDetails test = result.TestDetails;
                // Cell order must match the four columns added in InitializeComponent.
                errorsGridView.Rows.Add(test != null ? test.MoudleName : "", test != null ? test.TestName : "", test != null ? test.Command : "", result.ErrorMessage);
            }
        }

        private void InitializeComponent()
        {
            this.errorsGridView = new System.Windows.Forms.DataGridView();
            this.SuspendLayout();
            // 
            // errorsGridView
            // 
            this.errorsGridView.AllowUserToAddRows = false;
            this.errorsGridView.AllowUserToDeleteRows = false;
            this.errorsGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.errorsGridView.Columns.Add("moduleColumn", "Module");
            this.errorsGridView.Columns.Add("testColumn", "Test");
            this.errorsGridView.Columns.Add("commandColumn", "Command");
            this.errorsGridView.Columns.Add("errorColumn", "Error");
            this.errorsGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.errorsGridView.Name = "errorsGridView";
            this.errorsGridView.ReadOnly = true;
            this.errorsGridView.RowHeadersVisible = false;
            // 
            // WmiErrorsDetailsForm
            // 
            this.ClientSize = new System.Drawing.Size(760, 320);
            this.Controls.Add(this.errorsGridView);
            this.MinimizeBox = false;
            this.Name = "WmiErrorsDetailsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "WMI errors details";
            this.ResumeLayout(false);
        }
    }
}
