/*
 * Exercises the IIS monitoring pipe end to end. A batch goes in either through PipeClient or as
 * raw UTF-8 JSON written by the Write helper. It comes out through Pipe.WaitFor, or through
 * IIS_Request.Run as REQUEST XML. One test drives StreamString directly over a private pipe to
 * check that a length-prefixed frame split across writes is read whole. The other tests first call
 * Pipe.UseTestPipe, and Write targets a pipe name made unique by this process's id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ObdaDor.Agent.BO;
using ObdaDor.Agent.Module.Basic;
using Renbera.Agent.Module.IIS_Data;
using Renbera.Agent.Module.IIS_Request;
using Xunit;

namespace IIS.Tests
{
    public class PipeTests
    {
        [Fact]
        public void BatchSentByPipeClientIsReadBackWithItsActions()
        {
            Pipe.UseTestPipe();
            var request = new IISRequestData { UniqueId = Guid.NewGuid().ToString(), StartTime = DateTime.UtcNow, Url = "/orders", StatusCode = 500, End = true };
            var sql = new DatabaseAction { Id = "1", Statement = "SELECT ?", DbProvider = "MSSQL" };
            var http = new HttpRequestAction { Id = "2", RequestUrl = "http://127.0.0.1/x", StatusCode = 404, StartTime = DateTime.UtcNow.Ticks };
            var method = new MethodAction { Id = "3", Name = "Shop.OrderService.Get" };
            Pipe.Set(sql, "StartTime", DateTime.UtcNow.Ticks);
            Pipe.Set(method, "StartTime", DateTime.UtcNow.Ticks);
            // && short-circuits, so a rejected action stops the later ones from being added; all
            // three must be accepted for the batch to carry three actions.
            Assert.True(request.AddAction(sql) && request.AddAction(http) && request.AddAction(method));

            Assert.True(PipeClient.SendRequest(new IISRequestDataList { List = new List<IISRequestData> { request } }));

            // WaitFor returns a dictionary keyed by UniqueId, so the request is looked up by the
            // id it was sent with.
            var received = Pipe.WaitFor(request.UniqueId)[request.UniqueId];
            Assert.Equal("/orders", received.Url);
            Assert.Equal(500, received.StatusCode);
            // The actions come back in the order they were added, and the test expects ScopeType
            // to mark the kind: 0 for the database action, 1 for the HTTP call, 2 for the method.
            Assert.Equal(new[] { 0, 1, 2 }, received.Actions.Select(a => a.ScopeType).ToArray());
            Assert.Equal("SELECT ?", received.Actions[0].Statement);
            Assert.Equal(404, received.Actions[1].StatusCode);
            Assert.Equal("Shop.OrderService.Get", received.Actions[2].Name);
            // None of the actions was given a RequestId above, so each must have been filled from
            // the request it was added to.
            Assert.All(received.Actions, a => Assert.Equal(request.UniqueId, a.RequestId));
        }

        /// <summary>
        /// The .NET Core hook's batch (its hand-written JSON, after a liveness probe) becomes the
        /// module's report, with this host's address as ServerIp.
        /// </summary>
        [Fact]
        public void RunTurnsTheCurrentRequestsIntoItsReport()
        {
            Pipe.UseTestPipe();
            string id = Guid.NewGuid().ToString();
            // The probe goes on its own connection, before and apart from the batch.
            Write("Test_RenbeRa");
            Write("{\"List\":[{\"UniqueId\":\"" + id + "\",\"StartTimeString\":\"2025-01-01 10:00:00\",\"Url\":\"/api/x\",\"Method\":\"GET\",\"ServerIp\":null," +
                  "\"Duration\":4.5,\"Status\":\"Running\",\"StatusCode\":0,\"End\":false,\"Exception\":null,\"RequestHeaders\":{\"Host\":\"a\"},\"ResponseHeaders\":{}," +
                  "\"Actions\":[{\"Id\":\"d1\",\"Instance\":\"shop\",\"Statement\":\"SELECT 1\",\"Type\":\"sql\",\"DataSource\":\"db\",\"StartTime\":1,\"EndTime\":2," +
                  "\"Exception\":null,\"Duration\":1,\"ScopeType\":0}],\"ResponseSize\":0,\"BodySize\":0}]}");
            // Each Run reports what arrived since the one before; the batch may take a moment.
            var module = new IIS_Request();
            var server = new HostServer(1, "web", "web", null, "127.0.0.1");
            IData data = null;
            // Polls every 100 ms for up to 15 seconds; if the request never shows, data keeps the
            // last Run's result and the Single below throws.
            for (DateTime until = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < until; System.Threading.Thread.Sleep(100))
            {
                data = module.Run(server, DateTime.Now, new Dictionary<string, string>(), null);
                if (data.XmElements.Any(e => (string)e.Attribute("uniqueid") == id)) break;
            }

            Assert.True(data.SendData);
            XElement node = data.XmElements.Single(e => (string)e.Attribute("uniqueid") == id);
            Assert.Equal("REQUEST", node.Name.LocalName);
            Assert.Equal("/api/x", (string)node.Attribute("url"));
            Assert.Equal(IIS_Request.GetLocalIPAddress(), (string)node.Attribute("serverip"));
            // An action of Type "sql" is expected under ACTIONS as a DATABASE element carrying its
            // statement.
            Assert.Equal("SELECT 1", (string)node.Element("ACTIONS").Element("DATABASE").Element("STATEMENT"));
        }

        /// <summary>Batches sent back to back, each on a connection of its own, all arrive.</summary>
        [Fact]
        public void BatchesSentBackToBackAllArrive()
        {
            Pipe.UseTestPipe();
            string[] ids = Enumerable.Range(0, 1000).Select(i => Guid.NewGuid().ToString()).ToArray();
            // Each Write opens, writes and closes its own connection, so this sends 1000 separate
            // batches in quick succession.
            foreach (string id in ids) Write("{\"List\":[{\"UniqueId\":\"" + id + "\"}]}");

            var received = Pipe.WaitFor(ids);
            // Asserting that the list of missing ids is empty makes a failure name exactly which
            // batches were lost.
            Assert.Empty(ids.Where(id => !received.ContainsKey(id)));
        }

        /// <summary>A StreamString frame that arrives on a pipe in two pieces is read whole.</summary>
        [Fact]
        public void StreamStringReadsAFrameThatArrivesInPieces()
        {
            string name = "streamstring_test_" + System.Diagnostics.Process.GetCurrentProcess().Id;
            using (var server = new NamedPipeServerStream(name, PipeDirection.InOut))
            using (var client = new NamedPipeClientStream(".", name, PipeDirection.InOut))
            {
                var connected = server.WaitForConnectionAsync();
                client.Connect(5000);
                connected.Wait();
                byte[] text = new UnicodeEncoding().GetBytes("orders");
                // The header is two bytes, high byte first; "orders" in UTF-16 is 12 bytes, so the
                // header is {0, 12}, and this form only fits payloads under 256 bytes.
                client.Write(new byte[] { 0, (byte)text.Length }, 0, 2);
                client.Write(text, 0, 4);
                // ReadString blocks, so it runs on a task; the 200 ms pause lets it reach the
                // partial frame, the characters "or", before the remaining 8 bytes arrive.
                var read = System.Threading.Tasks.Task.Run(() => new StreamString(server).ReadString());
                System.Threading.Thread.Sleep(200);
                client.Write(text, 4, text.Length - 4);

                Assert.Equal("orders", read.Result);
            }
        }

        /// <summary>
        /// Sends the text as bare UTF-8 with no length prefix, one connection per call; Connect
        /// throws a TimeoutException if no server accepts within 5 seconds.
        /// </summary>
        private static void Write(string text)
        {
            using (var client = new NamedPipeClientStream(".", "aim_iispipe_test_" + System.Diagnostics.Process.GetCurrentProcess().Id, PipeDirection.InOut))
            {
                client.Connect(5000);
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                client.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
