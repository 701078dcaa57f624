// Stand-in for Microsoft SQL Server: starts the TDS listener of TdsServer.cs on 127.0.0.1.
// Usage: mono MSSQL.exe [config file]   (default: mssql.conf next to MSSQL.exe)
using System;
using System.IO;
using System.Threading;

namespace MSSQL
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string config = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mssql.conf");
            TdsServer server = new TdsServer(config);
            server.Start();
            Console.WriteLine("MSSQL stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
