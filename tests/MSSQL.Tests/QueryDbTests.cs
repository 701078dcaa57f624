using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ObdaDor.Agent.BL;
using ObdaDor.Agent.DAL;
using ObdaDor.Tests;
using Stubs.CentralServer;
using Xunit;

namespace MSSQL.Tests
{
    [Collection("Agent")]
    public class QueryDbTests
    {
        // A query_db message from the central server runs its query on the DB server, and the
        // rows reach the central server.
        [Fact]
        public void QueuedQueryRowsReachCentralServer()
        {
            string db = TestAgent.UseNewDatabase();
            Repository.Instance.CreateDBVersionOneOfOne(Guid.Empty.ToString(), string.Empty);
            TestAgent.UseNewBackUpFolder();
            // The account's key, in this test's own database: the agent polls only behind it.
            Repository.Instance.UpdateSetting("account_public_key", Guid.NewGuid().ToString());
            TestAgent.Execute(db, "insert into HOST_SERVER (id, display_name, ip, win_credential_type) values (1, 'web01', '127.0.0.1', 2);" +
                "insert into DB_SERVER (id, host_id, display_name, connection_string, connection_string_type) values (7, 1, 'nanny', '" + StandIn.ConnectionString("sa", "Sa.Pass1") + "', 1)");
            CentralServer central = new CentralServer("http://127.0.0.1:19109/", TestAgent.NewFolder());
            central.Start();
            // serverid takes the form of the id plus "DBServer". The query text holds &lt; and
            // &amp;, which the XML parser turns into < and &, so the row's text attribute checks
            // that those characters survive the trip back as XML.
            File.WriteAllText(Path.Combine(central.MessagesFolder("agent-1"), "1.xml"),
                "<MESSAGE action='query_db' serverid='7DBServer'><PROPERTY name='query'>SELECT 'orders' AS name, 42 AS total, 'WHERE a &lt; 3 AND b = \"x\" &amp; c' AS text</PROPERTY></MESSAGE>");
            MessagePollingBusinessLogic polling = new MessagePollingBusinessLogic();
            Thread loop = new Thread(polling.StartPollingLoop);
            try
            {
                loop.Start("agent-1");

                XElement report = TestAgent.WaitForReport(central.ReportsFolder, "query_db", 15);
                Assert.NotNull(report);
                XElement row = report.Descendants("QUERY").Elements("row").Single();
                Assert.Equal("orders", (string)row.Attribute("name"));
                Assert.Equal("42", (string)row.Attribute("total"));
                Assert.Equal("WHERE a < 3 AND b = \"x\" & c", (string)row.Attribute("text"));
                // The report gives the bare numeric id, without the DBServer suffix the message
                // used.
                Assert.Equal("7", (string)report.Element("DATA").Attribute("serverid"));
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
