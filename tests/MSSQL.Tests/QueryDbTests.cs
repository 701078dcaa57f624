using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ObdaDor.Agent.BL.Actions;
using ObdaDor.Agent.BO;
using Stubs.CentralServer;
using Xunit;

namespace MSSQL.Tests
{
    public class QueryDbTests
    {
        // query_db runs the message's query on the DB server and its rows reach the central server.
        [Fact]
        public void QueryRowsReachCentralServer()
        {
            ObdaDor.Tests.TestAgent.UseNewDatabase();
            ObdaDor.Tests.TestAgent.UseNewBackUpFolder();
            string sa = StandIn.ConnectionString("sa", "Sa.Pass1");
            CentralServer central = new CentralServer("http://127.0.0.1:19109/", ObdaDor.Tests.TestAgent.NewFolder());
            central.Start();
            try
            {
                DBServer server = new DBServer(7, "nanny", null, new DBConnection(0, sa, DBConnection.ConnectionType.DBUser)) { DisplayName = "nanny" };
                Dictionary<string, object> message = new Dictionary<string, object> { { "query", "SELECT 'orders' AS name, 42 AS total" } };

                Assert.True(new RunQueryAction().Execute(message, server, "agent-1"));

                XElement report = ObdaDor.Tests.TestAgent.WaitForReport(central.ReportsFolder, "query_db", 10);
                Assert.NotNull(report);
                XElement row = report.Descendants("QUERY").Elements("row").Single();
                Assert.Equal("orders", (string)row.Attribute("name"));
                Assert.Equal("42", (string)row.Attribute("total"));
                Assert.Equal("7", (string)report.Element("DATA").Attribute("serverid"));
            }
            finally
            {
                central.Stop();
            }
        }
    }
}
