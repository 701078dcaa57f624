using System;
using System.Windows.Forms;

namespace ObdaDor.Configuration.App
{
    static class Program
    {
        /// <summary>
        /// Opens the main window; every other form is opened from it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ConfigurationFormV2());
        }
    }
}
