using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DeviceDiscovery.Tests
{
    /// <summary>Debian's snmpd answering SNMP v1/v2c/v3 on 127.0.0.1:161 with the given sysDescr.</summary>
    internal sealed class Snmpd : IDisposable
    {
        /// <summary>
        /// A new folder per instance, so separate runs never share config, log or persistent state.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "snmpd-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public Snmpd(string sysDescr)
        {
            Directory.CreateDirectory(folder);
            string config = Path.Combine(folder, "snmpd.conf");
            string log = Path.Combine(folder, "snmpd.log");
            File.WriteAllText(config, "agentAddress udp:127.0.0.1:161\nrocommunity public 127.0.0.1\nsysDescr " + sysDescr +
                "\n[snmp] persistentDir " + folder + "\n");
            // -f keeps snmpd in the foreground as this child process, so it can be killed. -C
            // skips the default config files, and -Lf writes the log that the wait loop reads.
            ProcessStartInfo start = new ProcessStartInfo("/usr/sbin/snmpd", "-f -C -c " + config + " -Lf " + log) { UseShellExecute = false };
            // No MIBs are named, and MIBDIRS points at the empty folder, so no MIB files are
            // loaded.
            start.EnvironmentVariables["MIBS"] = "";
            start.EnvironmentVariables["MIBDIRS"] = folder;
            process = Process.Start(start);
            // snmpd logs its version once it listens.
            for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains("NET-SNMP version")); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            // Waits even after Kill, so the folder is deleted only once the process has ended.
            process.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
