/*
 * Exercises the agent worker run as a separate mono process against a local central server, and
 * the configuration pipe server run inside the test process. StartWorker copies the built agent
 * into a new folder, points its config at the test server and starts it with a pipe name. The
 * first test waits for the worker's Configuration report, then talks to both of its pipes, and its
 * finally block kills the worker before stopping the server. The second test starts and stops
 * ConfigurationPipeServer in-process and checks that the pipe then refuses connections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.BO;
using ObdaDor.Utils;
using Stubs.CentralServer;
using Xunit;

namespace ObdaDor.Tests
{
    /// <summary>
    /// xUnit runs tests that share the "Agent" collection one at a time, so the two tests never
    /// hold the fixed AimConfiguration pipe name at once.
    /// </summary>
    [Collection("Agent")]
    public class WorkerTests
    {
        /// <summary>
        /// Starts a copy of out/Agent as the README starts the agent, with its central server at
        /// this project's stand-in.
        /// </summary>
        private static Process StartWorker(string pipeName)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the repository root, the folder holding
            // ObdaDor.sln, where out/Agent is found.
            while (!File.Exists(Path.Combine(root, "ObdaDor.sln")))
                root = Path.GetDirectoryName(root);
            string agent = TestAgent.NewFolder();
            foreach (string file in Directory.GetFiles(Path.Combine(root, "out", "Agent")))
                File.Copy(file, Path.Combine(agent, Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(agent, "data"));

            string config = Path.Combine(agent, "Renbera.Agent.Worker.exe.config");
            XDocument doc = XDocument.Load(config);
            // Only the host-and-port prefix of each endpoint address is swapped, so the path after
            // it is kept.
            foreach (XAttribute address in doc.Descendants("endpoint").Attributes("address"))
                address.Value = address.Value.Replace("http://127.0.0.1:19036/", TestAgent.CentralServerPrefix);
            // The ApiAddress setting's value is replaced whole rather than by prefix.
            foreach (XElement value in doc.Descendants("setting").Where(s => (string)s.Attribute("name") == "ApiAddress").Elements("value"))
                value.Value = TestAgent.CentralServerPrefix;
            doc.Save(config);

            // The pipe name is the worker's only argument and is the name AskLastSend later
            // connects to.
            ProcessStartInfo start = new ProcessStartInfo("mono", "Renbera.Agent.Worker.exe " + pipeName)
            {
                WorkingDirectory = agent,
                UseShellExecute = false
            };
            // MONO_IOMAP=all has Mono match file paths case-insensitively and accept backslashes,
            // as the Windows-built agent expects.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        /// <summary>The worker's liveness pipe: the time of its last send.</summary>
        private static DateTime AskLastSend(string pipeName)
        {
            using (NamedPipeClientStream liveness = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                liveness.Connect(10000);
                StreamWriter writer = new StreamWriter(liveness);
                writer.WriteLine("alive?");
                writer.Flush();
                // Reading asynchronously lets the wait below give up after 10 seconds instead of
                // blocking the test forever.
                Task<string> answer = new StreamReader(liveness).ReadLineAsync();
                Assert.True(answer.Wait(10000), "the liveness pipe does not answer");
                // The reply is a tick count; 0 ticks gives DateTime.MinValue, which the loop in
                // the test reads as no send yet.
                return new DateTime(long.Parse(answer.Result));
            }
        }

        [Fact]
        public void WorkerSendsItsConfigurationAndAnswersBothPipes()
        {
            CentralServer central = new CentralServer(TestAgent.CentralServerPrefix, TestAgent.NewFolder());
            central.Start();
            // A new GUID per run keeps the liveness pipe from clashing with a worker left over
            // from another run.
            string pipeName = "obdador-test-" + Guid.NewGuid().ToString("N");
            Process worker = StartWorker(pipeName);
            try
            {
                XElement report = TestAgent.WaitForReport(central.ReportsFolder, "Configuration", 30);
                Assert.NotNull(report);
                Assert.Contains(Environment.MachineName, (string)report.Element("DATA").Attribute("cunique"));

                // A client that leaves without asking, and a request with no "|" in it, leave both
                // pipes answering.
                using (NamedPipeClientStream early = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                    early.Connect(10000);
                // The server writes a string first, which is read and dropped; the bare "WMI"
                // request must still get a non-empty Result.
                using (NamedPipeClientStream raw = new NamedPipeClientStream(".", "AimConfiguration", PipeDirection.InOut))
                {
                    raw.Connect(10000);
                    ConfigurationPipeServer.StreamString request = new ConfigurationPipeServer.StreamString(raw);
                    request.ReadString();
                    request.WriteString("WMI");
                    Assert.NotEmpty(Serialize.DataContractDeSerializer<ServerActionResult>(request.ReadString()).Result);
                }

                // The stand-in keeps the report before it answers, and the worker records its send
                // only once that answer is back: ask again until it has.
                DateTime lastSend = AskLastSend(pipeName);
                // At most 50 further tries 200 ms apart, about 10 seconds plus connect time.
                for (int i = 0; i < 50 && lastSend == DateTime.MinValue; i++)
                {
                    Thread.Sleep(200);
                    lastSend = AskLastSend(pipeName);
                }
                Assert.InRange(lastSend, DateTime.Now.AddMinutes(-1), DateTime.Now);

                ServerActionResult api = new ConfigurationPipeClient().Start(new[] { "ApiHttpRequest" });
                Assert.Equal(string.Empty, api.Result);
                // Port 1 with a 2-second connect timeout makes the SQL check fail fast.
                ServerActionResult sql = new ConfigurationPipeClient().Start(new[] { "SQL", "server=127.0.0.1,1;user id=sa;password=x;Connect Timeout=2" });
                Assert.StartsWith("no connection|", sql.Result);
            }
            finally
            {
                // WaitForExit makes sure the process is gone before the central server stops and
                // the next test starts.
                if (!worker.HasExited) worker.Kill();
                worker.WaitForExit();
                central.Stop();
            }
        }

        [Fact]
        public void ConfigurationPipeAnswersUntilStopped()
        {
            ConfigurationPipeServer.Start();
            // An unknown command comes back with a null Result.
            Assert.Null(new ConfigurationPipeClient().Start(new[] { "Nothing" }).Result);

            // Its threads end once Stop has woken them.
            ConfigurationPipeServer.Stop();
            // Gives the woken server threads a second to end.
            Thread.Sleep(1000);
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", "AimConfiguration", PipeDirection.InOut))
                Assert.Throws<TimeoutException>(() => client.Connect(1000));
        }
    }
}
