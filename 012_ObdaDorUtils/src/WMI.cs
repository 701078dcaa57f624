using System;
using System.Collections.Concurrent;
using System.Management;

namespace ObdaDor.Utils
{
    /// <summary>
    /// WMI queries against one host. A query runs under the name of the module that asked for it,
    /// so that module can cancel it with KillQueryWMI.
    /// </summary>
    public class WMI
    {
        private readonly ConnectionOptions connectionOptions;
        private readonly string host;
        private readonly int timeoutSeconds;
        private readonly ConcurrentDictionary<string, ManagementObjectSearcher> runningQueries = new ConcurrentDictionary<string, ManagementObjectSearcher>();

        public WMI(ConnectionOptions connectionOptions, string host, string password)
            : this(connectionOptions, host, password, -1)
        {
        }

        /// <param name="password">the account's password, when the options do not carry it</param>
        /// <param name="timeoutSeconds">-1 for no time limit</param>
        public WMI(ConnectionOptions connectionOptions, string host, string password, int timeoutSeconds)
        {
            this.connectionOptions = connectionOptions ?? new ConnectionOptions();
            if (!string.IsNullOrEmpty(password))
                this.connectionOptions.Password = password;
            this.host = string.IsNullOrEmpty(host) ? "." : host;
            this.timeoutSeconds = timeoutSeconds;
            if (timeoutSeconds > 0)
                this.connectionOptions.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
        }

        /// <summary>
        /// Runs the WQL query in the namespace root\{ns} of the host. Returns true when it found
        /// at least one object; a failure to connect or query is thrown.
        /// </summary>
        public bool QueryWMI_CIMV2(string wql, out ManagementObjectCollection managementObjectCollection, string moduleName, string ns)
        {
            ManagementScope scope = new ManagementScope(@"\\" + host + @"\root\" + ns, connectionOptions);
            scope.Connect();
            EnumerationOptions enumerationOptions = new EnumerationOptions();
            if (timeoutSeconds > 0)
                enumerationOptions.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(wql), enumerationOptions);
            string key = moduleName ?? string.Empty;
            runningQueries[key] = searcher;
            try
            {
                managementObjectCollection = searcher.Get();
                return managementObjectCollection.Count > 0;
            }
            finally
            {
                ManagementObjectSearcher removed;
                runningQueries.TryRemove(key, out removed);
            }
        }

        /// <summary>
        /// Cancels the query that the named module is running.
        /// </summary>
        public void KillQueryWMI(string name)
        {
            ManagementObjectSearcher searcher;
            if (runningQueries.TryRemove(name ?? string.Empty, out searcher))
                searcher.Dispose();
        }
    }
}
