using System;

namespace ObdaDor.Utils
{
    /// <summary>
    /// The log of the agent, its modules and the configuration app: one line per entry on the
    /// standard error stream, with the source, the event id and the exception when there is one.
    /// </summary>
    public static class Logger
    {
        private static readonly object sync = new object();

        public static void WriteInfo(string source, int id, string msg, Exception ex = null)
        {
            Write("INFO", source, id, msg, ex);
        }

        public static void WriteWarning(string source, int id, string msg, Exception ex = null)
        {
            Write("WARN", source, id, msg, ex);
        }

        public static void WriteError(string source, int id, string msg, Exception ex = null)
        {
            Write("ERROR", source, id, msg, ex);
        }

        private static void Write(string level, string source, int id, string msg, Exception ex)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + source + " [" + id + "] " + msg;
            if (ex != null)
                line += Environment.NewLine + ex;
            lock (sync)
            {
                Console.Error.WriteLine(line);
            }
        }
    }
}
