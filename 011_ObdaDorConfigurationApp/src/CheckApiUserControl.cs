using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using ObdaDor.Agent.BL;

namespace ObdaDor.Configuration.App
{
    /// <summary>
    /// Shows whether the central server's API can be reached: from the agent service (asked over
    /// its configuration pipe) or from this computer (at the app's auth_service_address).
    /// </summary>
    public partial class CheckApiUserControl : UserControl
    {
        public enum ApiCheckedTypeEnum
        {
            CurrentComputer,
            Service
        }

        private Telerik.WinControls.UI.RadLabel apiStatusLabel;

        public CheckApiUserControl()
        {
            InitializeComponent();
        }

        public CheckApiUserControl(AutoScaleMode autoScaleMode)
            : this()
        {
            this.AutoScaleMode = autoScaleMode;
        }

        public ApiCheckedTypeEnum ApiCheckedType { get; set; }

        /// <summary>
        /// The last check's answer: empty when the API answered, otherwise the error.
        /// </summary>
        public string Response { get; set; }

        private void InitializeComponent()
        {
            this.apiStatusLabel = new Telerik.WinControls.UI.RadLabel();
            this.SuspendLayout();
            // 
            // apiStatusLabel
            // 
            this.apiStatusLabel.AutoSize = false;
            this.apiStatusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.apiStatusLabel.Name = "apiStatusLabel";
            this.apiStatusLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CheckApiUserControl
            // 
            this.Controls.Add(this.apiStatusLabel);
            this.Name = "CheckApiUserControl";
            this.Size = new System.Drawing.Size(414, 38);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs the check in the background and shows its outcome when it ends.
        /// </summary>
        public void CheckApi()
        {
            ApiCheckedTypeEnum type = ApiCheckedType;
            apiStatusLabel.ForeColor = SystemColors.ControlText;
            apiStatusLabel.Text = "Checking API access...";

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                if (type == ApiCheckedTypeEnum.Service)
                    e.Result = AppManager.CheckRemoteApiAccess();
                else
                    e.Result = AgentUtils.CheckHttpRequest(ConfigurationManager.AppSettings["auth_service_address"] ?? "http://localhost:19036/WebSiteService.svc");
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                Response = e.Error != null ? e.Error.Message : (string)e.Result;
                bool ok = string.IsNullOrWhiteSpace(Response);
                string source = type == ApiCheckedTypeEnum.Service ? "Agent service" : "This computer";
                apiStatusLabel.ForeColor = ok ? Color.DarkGreen : Color.DarkRed;
                apiStatusLabel.Text = ok ? source + ": API access OK" : source + ": no API access (" + Response + ")";
            };
            worker.RunWorkerAsync();
        }
    }
}
