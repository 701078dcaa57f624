using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.DAL;
using Stubs.CentralServer;
using Xunit;

namespace ObdaDor.Tests
{
    [Collection("Agent")]
    public class AgentTests
    {
        /// <summary>
        /// Passed as the agent key: it comes back as each report's cunique and names the polling
        /// test's messages folder.
        /// </summary>
        private const string AgentKey = "127.0.0.1_test";

        private static string NewAgentDatabase()
        {
            string db = TestAgent.UseNewDatabase();
            Repository.Instance.CreateDBVersionOneOfOne(Guid.Empty.ToString(), string.Empty);
            TestAgent.Execute(db, "insert into HOST_SERVER (id, display_name, ip, win_credential_type) values (1, 'web01', '127.0.0.1', 2)");
            return db;
        }

        private static CentralServer StartCentralServer()
        {
            CentralServer server = new CentralServer(TestAgent.CentralServerPrefix, TestAgent.NewFolder());
            server.Start();
            return server;
        }

        [Fact]
        public void ModuleBoundToServerRunsOnItsScheduleAndItsResultReachesCentralServer()
        {
            string db = NewAgentDatabase();
            // The module's name is the type name of a module in this test assembly. The binding
            // ties it to server type 1, server 1 and schedule 1 with options mode=2, which
            // reappears as the report's mode attribute.
            TestAgent.Execute(db, @"insert into MODULE (id, name, is_active) values (100, 'ObdaDor.Tests.EchoModule', 1);
                insert into SERVER_MODULE (server_type, server_id, schedule_id, module_id, is_active, options) values (1, 1, 1, 100, 1, 'mode=2');");
            CentralServer central = StartCentralServer();
            // RunModules keeps running until StopModules is called, so it gets its own thread,
            // which the finally block joins.
            Thread agent = new Thread(() => ServerModulesManage.Instance.RunModules(AgentKey));
            try
            {
                agent.Start();
                XElement report = TestAgent.WaitForReport(central.ReportsFolder, "ObdaDor.Tests.EchoModule", 75);

                Assert.NotNull(report);
                XElement data = report.Element("DATA");
                Assert.Equal(AgentKey, (string)data.Attribute("cunique"));
                Assert.Equal("1", (string)data.Attribute("serverid"));
                XElement server = data.Element("SERVER");
                Assert.Equal("web01", (string)server.Attribute("name"));
                Assert.Equal("30000", (string)server.Attribute("cycle"));
                Assert.Equal("2", (string)server.Attribute("mode"));
            }
            finally
            {
                ServerModulesManage.Instance.StopModules();
                agent.Join();
                central.Stop();
            }
        }

        [Fact]
        public void ReportIsKeptWhileCentralServerIsDownAndSentWhenItIsBack()
        {
            NewAgentDatabase();
            Repository.Instance.UpdateSetting("account_public_key", Guid.NewGuid().ToString());
            TestAgent.UseNewBackUpFolder();

            ServerModulesManage.Instance.SendConfigurationToServer(AgentKey);
            Assert.True(ObdaDor.Utils.FileBackUp.Instance.FileExists);

            CentralServer central = StartCentralServer();
            try
            {
                // Once sent, the backed-up file is expected to be removed, leaving the folder
                // empty.
                ServerModulesManage.Instance.CreateSendBackUpThread(true);
                XElement report = TestAgent.WaitForReport(central.ReportsFolder, "Configuration", 20);
                Assert.NotNull(report);
                Assert.Equal(AgentKey, (string)report.Element("DATA").Attribute("cunique"));
                Assert.Equal("web01", (string)report.Element("DATA").Element("HOSTSERVER").Attribute("displayname"));
                Assert.Empty(ObdaDor.Utils.FileBackUp.Instance.GetFiles());
            }
            finally
            {
                central.Stop();
            }
        }

        [Fact]
        public void PollingRunsTheQueuedActionsOnlyOnceTheAccountHasAKey()
        {
            string db = NewAgentDatabase();
            TestAgent.UseNewBackUpFolder();
            CentralServer central = StartCentralServer();
            string queue = central.MessagesFolder(AgentKey);
            // Five messages: a configuration request, a suspension, a reconfiguration with an
            // update query, an unknown action, and a configuration request for host 99, which does
            // not exist.
            File.WriteAllText(Path.Combine(queue, "1.xml"), "<MESSAGE action='get_agent_configuration' serverid='1Host' />");
            File.WriteAllText(Path.Combine(queue, "2.xml"), "<MESSAGE action='suspand_monitoring' serverid='1Host' />");
            File.WriteAllText(Path.Combine(queue, "3.xml"), "<MESSAGE action='reconfigure' serverid='1Host'><PROPERTY name='query'>update HOST_SERVER set display_name = 'web02'</PROPERTY></MESSAGE>");
            File.WriteAllText(Path.Combine(queue, "4.xml"), "<MESSAGE action='no_such_action' serverid='1Host' />");
            File.WriteAllText(Path.Combine(queue, "5.xml"), "<MESSAGE action='get_agent_configuration' serverid='99Host' />");
            MessagePollingBusinessLogic polling = new MessagePollingBusinessLogic();
            Thread loop = new Thread(polling.StartPollingLoop);
            try
            {
                loop.Start(AgentKey);
                Thread.Sleep(1500);
                // No account key is stored yet, so after 1.5 seconds all five messages are still
                // queued.
                Assert.Equal(5, Directory.GetFiles(queue).Length);

                Repository.Instance.UpdateSetting("account_public_key", Guid.NewGuid().ToString());
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                // Waits up to 20 seconds for a report and for the reconfigure query to rename the
                // host. The extra second afterwards gives any further report time to appear, so
                // the Single assertion can catch it.
                while ((Directory.GetFiles(central.ReportsFolder).Length < 1 || Repository.Instance.GetServersList()["1Host"].DisplayName != "web02") && DateTime.UtcNow < end)
                    Thread.Sleep(200);
                Thread.Sleep(1000);

                // Every message, the unknown action and the unknown host included, is taken from
                // the queue, yet only one report results.
                Assert.Empty(Directory.GetFiles(queue));
                Assert.Single(Directory.GetFiles(central.ReportsFolder));
                Assert.Equal("0", Repository.Instance.GetSystemSettings()["agent_status"]);
                Assert.Equal("web02", Repository.Instance.GetServersList()["1Host"].DisplayName);
            }
            finally
            {
                polling.StopPollingLoop();
                loop.Join();
                central.Stop();
            }
        }
    }
}
