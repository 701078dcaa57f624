using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace ConfigurationApp.Tests
{
    /// <summary>Tests that share the app's singletons and the X display run one at a time.</summary>
    [Xunit.CollectionDefinition("ConfigurationApp")]
    public class ConfigurationAppCollection
    {
    }

    /// <summary>
    /// Runs the app's forms in tests: an X display (a private Xvfb when DISPLAY is not set), the
    /// forms' private members, and a driver for the modal dialogs a handler opens.
    /// </summary>
    internal static class Screens
    {
        private static Process xvfb;

        /// <summary>
        /// The private Xvfb is ended once this process is gone.
        /// </summary>
        public static void EnsureDisplay()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || xvfb != null)
                return;
            int display = 140 + Process.GetCurrentProcess().Id % 100;
            string watch = string.Format("Xvfb :{0} -screen 0 1280x800x24 & x=$!; while kill -0 {1} 2>/dev/null; do sleep 1; done; kill $x", display, Process.GetCurrentProcess().Id);
            xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"" + watch + "\"") { UseShellExecute = false });
            for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display); i++)
                Thread.Sleep(100);
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>
        /// Runs action, which opens modal dialogs; each dialog that shows up is handed to onDialog,
        /// which fills and closes it.
        /// </summary>
        public static void WithDialogs(Action action, Action<Form> onDialog)
        {
            Form handled = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Modal && form.Visible && form != handled)
                    {
                        handled = form;
                        onDialog(form);
                        return;
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
        }
    }
}
