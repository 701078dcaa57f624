// Stand-in for the WMI provider of root\CIMV2 on Windows: the classes this project queries,
// answered from this machine. Win32_Service answers from the services file that a Windows
// machine's service manager would hold (out/Windows/services.txt, next to out/Agent and
// out/Configurator): blocks of Name=..., DisplayName=..., PathName=..., StartName=... lines,
// separated by blank lines. StartService runs PathName (a command line) and keeps the process id
// in the file, StopService ends that process, Change records the log-on account (StartName).
// Classes with nothing plain on this machine have no instances.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Answers WMI class queries from this machine's own state. Instances picks the property set by
    /// lower-cased class name. Win32_Service rows come from ReadServices under ServicesLock, and
    /// each row carries a callback into InvokeService. On each call InvokeService rereads the file
    /// under the same lock, starts or kills the process or records the account, and then writes
    /// every service back in the same Name=value block layout.
    /// </summary>
    internal static class Cimv2
    {
        private static readonly object ServicesLock = new object();

        internal static string ServicesFile
        {
            get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Windows", "services.txt")); }
        }

        /// <summary>
        /// This machine is ".", localhost, its name and the addresses its interfaces hold (127.0.0.1
        /// and ::1 on the loopback); any other address, 127.0.0.5 for one, is another host.
        /// </summary>
        internal static bool IsThisMachine(string host)
        {
            IPAddress address;
            if (host == "." || host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return true;
            return IPAddress.TryParse(host, out address)
                && NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(u => u.Address.Equals(address));
        }

        internal static IEnumerable<ManagementObject> Instances(string className)
        {
            DateTime now = DateTime.Now;
            switch (className.ToLowerInvariant())
            {
                case "win32_service":
                    lock (ServicesLock)
                        return ReadServices().Select(s => new ManagementObject(ServiceProperties(s), (method, args) => InvokeService(s["Name"], method, args))).ToList();
                case "win32_process":
                    // These instances carry only ProcessId and Name, where the WMI class has many
                    // more properties; reading any other property through the indexer throws Not
                    // found.
                    return Process.GetProcesses().Select(p => Instance("ProcessId", (uint)p.Id, "Name", p.ProcessName)).ToList();
                case "win32_operatingsystem":
                    string release = File.Exists("/etc/os-release") ? File.ReadAllLines("/etc/os-release").FirstOrDefault(l => l.StartsWith("PRETTY_NAME=")) : null;
                    double uptime = File.Exists("/proc/uptime") ? double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], Globalization.CultureInfo.InvariantCulture) : Environment.TickCount / 1000.0;
                    return new[] { Instance("Caption", release != null ? release.Substring(12).Trim('"') : Environment.OSVersion.VersionString,
                        "Version", Environment.OSVersion.Version.ToString(), "CSName", Environment.MachineName,
                        "LastBootUpTime", ManagementDateTimeConverter.ToDmtfDateTime(now.AddSeconds(-uptime)), "LocalDateTime", ManagementDateTimeConverter.ToDmtfDateTime(now)) };
                case "win32_computersystem":
                    return new[] { Instance("Name", Environment.MachineName, "NumberOfLogicalProcessors", (uint)Environment.ProcessorCount) };
                case "win32_timezone":
                    TimeZoneInfo zone = TimeZoneInfo.Local;
                    return new[] { Instance("Bias", (int)zone.BaseUtcOffset.TotalMinutes, "Caption", zone.DisplayName, "StandardName", zone.StandardName, "DaylightName", zone.DaylightName) };
                case "win32_utctime":
                    DateTime utc = now.ToUniversalTime();
                    return new[] { Instance("Year", (uint)utc.Year, "Month", (uint)utc.Month, "Day", (uint)utc.Day, "DayOfWeek", (uint)utc.DayOfWeek,
                        "Hour", (uint)utc.Hour, "Minute", (uint)utc.Minute, "Second", (uint)utc.Second) };
                default:
                    // An unknown class name gives an empty result here, whereas real WMI rejects a
                    // query on a class that does not exist with an Invalid class error.
                    return new ManagementObject[0];
            }
        }

        private static ManagementObject Instance(params object[] namesAndValues)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                properties[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return new ManagementObject(properties, null);
        }

        private static Process RunningProcess(Dictionary<string, string> service)
        {
            int id;
            string text;
            if (!service.TryGetValue("ProcessId", out text) || !int.TryParse(text, out id))
                return null;
            try
            {
                Process process = Process.GetProcessById(id);
                return process.HasExited ? null : process;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static Dictionary<string, object> ServiceProperties(Dictionary<string, string> service)
        {
            Process process = RunningProcess(service);
            Dictionary<string, object> properties = service.Where(p => p.Key != "ProcessId").ToDictionary(p => p.Key, p => (object)p.Value);
            properties["ProcessId"] = process == null ? 0u : (uint)process.Id;
            properties["State"] = process == null ? "Stopped" : "Running";
            properties["Started"] = process != null;
            return properties;
        }

        /// <summary>Win32_Service methods; the return values are those of Win32_Service.</summary>
        private static uint InvokeService(string name, string method, object[] args)
        {
            lock (ServicesLock)
            {
                List<Dictionary<string, string>> services = ReadServices();
                Dictionary<string, string> service = services.FirstOrDefault(s => s["Name"].Equals(name, StringComparison.OrdinalIgnoreCase));
                if (service == null)
                    throw new ManagementException("Not found");
                Process process = RunningProcess(service);
                switch (method)
                {
                    case "StartService":
                        if (process != null)
                            return 10; // Service Already Running
                        Match command = Regex.Match(service["PathName"], @"^\s*(?:""([^""]+)""|(\S+))\s*(.*)$");
                        try
                        {
                            process = Process.Start(new ProcessStartInfo(command.Groups[1].Success ? command.Groups[1].Value : command.Groups[2].Value, command.Groups[3].Value) { UseShellExecute = false });
                        }
                        catch (ComponentModel.Win32Exception)
                        {
                            return 9; // Path Not Found
                        }
                        service["ProcessId"] = process.Id.ToString();
                        break;
                    case "StopService":
                        if (process == null)
                            return 5; // Service Cannot Accept Control
                        process.Kill();
                        process.WaitForExit(10000);
                        service.Remove("ProcessId");
                        break;
                    case "Change":
                        // Only the seventh argument, StartName, is read. The other arguments of
                        // Win32_Service.Change, StartPassword among them, are ignored, and the
                        // call returns 0 whatever they hold.
                        if (args.Length > 6 && args[6] != null)
                            service["StartName"] = args[6].ToString();
                        break;
                    default:
                        throw new ManagementException("Invalid method");
                }
                File.WriteAllText(ServicesFile, string.Join(Environment.NewLine + Environment.NewLine,
                    services.Select(s => string.Join(Environment.NewLine, s.Select(p => p.Key + "=" + p.Value)))) + Environment.NewLine);
                return 0;
            }
        }

        private static List<Dictionary<string, string>> ReadServices()
        {
            List<Dictionary<string, string>> services = new List<Dictionary<string, string>>();
            Dictionary<string, string> service = null;
            if (File.Exists(ServicesFile))
                foreach (string line in File.ReadAllLines(ServicesFile))
                {
                    int equals = line.IndexOf('=');
                    if (equals < 0)
                    {
                        service = null; // a blank line ends a service
                        continue;
                    }
                    if (service == null)
                        services.Add(service = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
                    service[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            return services.Where(s => s.ContainsKey("Name")).ToList();
        }
    }
}
