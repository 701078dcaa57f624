using System.IO;
using System.Net;
using System.Net.Sockets;

namespace MSSQL.Tests
{
    /// <summary>
    /// Starts the MSSQL stand-in on a free port with a sysadmin login "sa" and a plain login
    /// "monitor", each on its own SQLite file in a temporary folder.
    /// </summary>
    public static class StandIn
    {
        private static int port;

        public static string ConnectionString(string user, string password)
        {
            lock (typeof(StandIn))
            {
                if (port == 0)
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    int free = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                    string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(folder);
                    string config = Path.Combine(folder, "mssql.conf");
                    File.WriteAllLines(config, new[] { "port " + free, "login sa Sa.Pass1 yes sa.db", "login monitor Mon.Pass1 no monitor.db" });
                    new TdsServer(config).Start();
                    port = free;
                }
            }
            return "Server=127.0.0.1," + port + ";Database=tempdb;User Id=" + user + ";Password=" + password + ";Pooling=False";
        }
    }
}
