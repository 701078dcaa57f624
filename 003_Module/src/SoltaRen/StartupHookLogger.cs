/*
 * Writes timestamped lines to the console and, when a path is set, appends them to that file. Any
 * failure is swallowed, so logging never throws to its caller.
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
        /// Both paths build an enabled logger with an empty path, so output goes to the console
        /// only.
        /// </summary>
        public static StartupHookLogger Create()
        {
            try
            {
                return new StartupHookLogger("", true);
            }
            catch
            {
                // NOTE: We don't want to throw exceptions from this code
                return new StartupHookLogger("", true);
            }
        }

        public void WriteLine(string message)
        {
            if (_enabled)
            {
                try
                {
                    // The "u" format writes local time in the universal sortable pattern
                    // yyyy-MM-dd HH:mm:ssZ without converting it to UTC.
                    string text = string.Format("[{0:u}] {1}", DateTime.Now, message);
                    System.Console.Out.WriteLine(text);
                    System.Console.Out.Flush();
                    // An empty or null path skips the file append.
                    if (!string.IsNullOrEmpty(_logPath))
                        File.AppendAllLines(_logPath, new[] { text });
                }
                catch
                {
                    // NOTE: We don't want to throw exceptions from this code
                }
            }
        }
    }
}
