/*
 * Helpers shared by modules: a per-host clock estimate kept in a static map, a shared-read line
 * reader used for the state files, and a fixed date format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaDor.Agent.BO;
using ObdaDor.Utils;
using ObdaDor.Utils.Cache;
using System.Web;
using ObdaDor.Agent.DAL;
using System.Data.SqlClient;
using ObdaDor.Agent.Module.Basic.Properties;
using System.Collections.Concurrent;
using System.IO;

namespace ObdaDor.Agent.Module.Basic
{
    public class Utilites
    {
        protected static  ConcurrentDictionary<int, HostUTC > utcHosts = new ConcurrentDictionary<int,HostUTC>();

        /// <summary>
        /// utcTime is the latest estimated host time. diffSecFromAgent is agent time minus host
        /// time at the moment it was set.
        /// </summary>
        public class HostUTC
        {
            public DateTime? utcTime;
            public double diffSecFromAgent;
        }
        /// <summary>
        /// Moves the stored host time forward by the time elapsed since it was last set or read,
        /// and stores the result. Example: set with agent 12:00:00 and host 11:59:50 (diff 10). At
        /// 12:05:00, runtime is 310 and elapsed is 300, giving 12:04:50. At 12:06:00, runtime is 70
        /// and elapsed is 60, giving 12:05:50. Returns null for an unknown host, or once 1800
        /// seconds pass between updates.
        /// </summary>
        public static DateTime? GetHostUtc(int hostId)
        {
            DateTime? hostUtc = null;
            if (utcHosts.ContainsKey(hostId) )
            {
                var runtimeSec = DateTime.UtcNow.Subtract(utcHosts[hostId].utcTime.Value).TotalSeconds;
                var currentDiffSec = runtimeSec - utcHosts[hostId].diffSecFromAgent;
                if( currentDiffSec < 1800 ) //30 min
                    hostUtc = utcHosts[hostId].utcTime = utcHosts[hostId].utcTime.Value.AddSeconds(currentDiffSec);
            }
            return hostUtc;
        }

        /// <summary>
        /// Always returns true. GetHostUtc compares against DateTime.UtcNow, so agentDateTime must
        /// be UTC for the estimate to hold.
        /// </summary>
        public static bool SetHostUtc(DateTime dateTime, int hostId, DateTime agentDateTime)
        {
            if (utcHosts.ContainsKey(hostId))
            {
                utcHosts[hostId].diffSecFromAgent = agentDateTime.Subtract(dateTime).TotalSeconds;
                utcHosts[hostId].utcTime = dateTime;
            }
            else
            {
                HostUTC h = new HostUTC();
                h.utcTime = dateTime;
                h.diffSecFromAgent = agentDateTime.Subtract(dateTime).TotalSeconds;

                utcHosts[hostId] = h;
            }

            return true;
        }

        /// <summary>
        /// Reads all lines from a file, whilst allowing other processes to access it
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>Lines from the file</returns>
        public static string[] ReadAllLines(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                string line;
                // Stops after 2000 lines read, blank ones included, so a larger file yields only
                // its start. Blank lines are dropped, and a missing file throws.
                int maxLines = 2000;
                var lines = new List<string>();

                while (!reader.EndOfStream && maxLines > 0)
                {
                    line = reader.ReadLine();
                    if (!string.IsNullOrEmpty(line))
                        lines.Add(line);
                    maxLines--;
                }

                return lines.ToArray();
            }
        }

        /// <summary>
        /// Format DateTime into string for SQL or any ither application
        /// </summary>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public static string FormatDateTimeToString(DateTime datetime)
        {
            // Gives year, month and day, a space, then 24-hour time. In a custom format, ':' is
            // the current culture's time separator.
            return datetime.ToString("yyyyMMdd HH:mm:ss");
        }
    }
}
