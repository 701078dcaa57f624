using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObdaDor.Agent.BO;
using ObdaDor.Configuration.App;
using Xunit;

namespace WindowsStandIns.Tests
{
    /// <summary>
    /// The configuration app's service settings (AppManager) and the agent's WMI pipe command, on
    /// the System.Management and AccountManagement stand-ins. Their state is in the Windows folder
    /// next to this project's output folder, as out/Windows is next to out/Configurator.
    /// </summary>
    public class ServiceSettingsTests
    {
        private static readonly string WindowsFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Windows"));

        private static void RegisterAgentService(string pathName)
        {
            Directory.CreateDirectory(WindowsFolder);
            File.WriteAllText(Path.Combine(WindowsFolder, "services.txt"),
                "Name=RenbeRaAgentService\nDisplayName=RenbeRa Agent Service\nPathName=" + pathName + "\nStartName=LocalSystem\n");
        }

        /// <summary>A copy of out/Agent with a new database, reporting to a port where no one listens.</summary>
        private static string CopyAgent()
        {
            string source = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "out", "Agent"));
            string agent = Path.Combine(Path.GetTempPath(), "obdador-tests", Guid.NewGuid().ToString("N"), "Agent");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(source.Length + 1);
                if (relative.StartsWith("data") || relative.StartsWith("_data"))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(agent, relative)));
                File.Copy(file, Path.Combine(agent, relative));
            }
            Directory.CreateDirectory(Path.Combine(agent, "data"));
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string config = Path.Combine(agent, "Renbera.Agent.Worker.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:19036", "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port));
            probe.Stop();
            return agent;
        }

        [Fact]
        public void StartStopRunsTheWorker_WhichAnswersTheWmiCheck()
        {
            string livenessPipe = "WindowsStandInsTests" + Guid.NewGuid().ToString("N");
            string agent = CopyAgent();
            RegisterAgentService("/usr/bin/env MONO_IOMAP=all mono " + Path.Combine(agent, "Renbera.Agent.Worker.exe") + " " + livenessPipe);
            AppManager.LoadLocalAgent();
            Assert.Equal("Stopped", AppManager.LocalAgent.State);

            string error;
            Assert.True(AppManager.StartStopService(true, out error), error);
            string livenessSocket = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + livenessPipe);
            try
            {
                Assert.Equal("Running", AppManager.LocalAgent.State);
                // The worker opens its liveness pipe once the AimConfiguration server has its probes.
                for (int i = 0; i < 300 && !File.Exists(livenessSocket); i++)
                    Thread.Sleep(100);

                // The agent's WMI command on the AimConfiguration pipe: this machine answers
                // every probe; another host (to the stand-in, an address this machine's interfaces
                // do not hold) is unreachable, so each of the 19 probes fails.
                ServerActionResult local = AppManager.CheckRemoteWMI("127.0.0.1", "", "");
                Assert.True(string.IsNullOrEmpty(local.Result), local.Result);
                Assert.Empty(local.DataList);
                ServerActionResult other = AppManager.CheckRemoteWMI("127.0.0.5", "", "");
                Assert.Equal(19, other.DataList.Count);
                Assert.Contains("RPC server is unavailable", ((WmiResultData)other.DataList[0]).ErrorMessage);
            }
            finally
            {
                Assert.True(AppManager.StartStopService(false, out error), error);
                File.Delete(livenessSocket);
                Directory.Delete(Path.GetDirectoryName(agent), true);
            }
            Assert.Equal("Stopped", AppManager.LocalAgent.State);

            // Stopping a stopped service fails with Win32_Service's code 5.
            Assert.False(AppManager.StartStopService(false, out error));
            Assert.Contains("error code: 5", error);
        }

        [Fact]
        public void LogOnAccountChangeTakesOnlyAListedAccount()
        {
            RegisterAgentService("/bin/true");
            File.WriteAllText(Path.Combine(WindowsFolder, "accounts.txt"), "agentuser:Agent.Pass1\n");

            Assert.Equal(-2, AppManager.ChangeServiceSettings("nobody", "Agent.Pass1"));
            Assert.Equal(-2, AppManager.ChangeServiceSettings("agentuser", "wrong"));
            Assert.Equal("LocalSystem", AppManager.LocalAgent.StartName);

            Assert.Equal(0, AppManager.ChangeServiceSettings("agentuser", "Agent.Pass1"));
            Assert.Equal(@".\agentuser", AppManager.LocalAgent.StartName);
        }
    }
}
