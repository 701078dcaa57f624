/*
 * Console logger that is switched on only when the app's web.config enables stdout logging; Create
 * decides once, and WriteLine then prints timestamped lines to standard output or does nothing.
 */
using System;
using System.IO;

namespace SoltaRen
{
    public class StartupHookLogger
    {
        private readonly bool _enabled;
        private readonly string _logPath;

        private StartupHookLogger(string logPath, bool enabled)
        {
            _logPath = logPath;
            _enabled = enabled;
        }

        /// <summary>
        /// A missing web.config or any read error gives a disabled logger; the check is a
        /// case-insensitive text search for the attribute set to true.
        /// </summary>
        public static StartupHookLogger Create()
        {
            try
            {
                var webConfigPath = Path.Combine(AppContext.BaseDirectory, "web.config");
                if (File.Exists(webConfigPath))
                {
                    var content = File.ReadAllText(webConfigPath);
                    if (content.IndexOf("stdoutLogEnabled=\"true\"", StringComparison.OrdinalIgnoreCase) >= 0)
                        return new StartupHookLogger("", true);
                }
                return new StartupHookLogger("", false);
            }
            catch
            {
                return new StartupHookLogger("", false);
            }
        }

        /// <summary>
        /// Output and flush errors are swallowed so logging cannot break the caller.
        /// </summary>
        public void WriteLine(string message)
        {
            if (!_enabled)
                return;
            try
            {
                var line = $"[{DateTime.Now:u}] {message}";
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
            catch
            {
            }
        }
    }
}
