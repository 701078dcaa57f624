using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using ObdaDor.Utils;
using Renbera.Agent.Module.IIS_Request.Models;

namespace Renbera.Agent.Module.IIS_Request
{
    /// <summary>
    /// Server of the pipe aim_iispipe_v2, to which the IIS module and the .NET Core hook send
    /// their request batches. Each connection carries one UTF-8 JSON batch ({"List":[...]}) and
    /// ends when the sender closes it; the liveness probe "Test_RenbeRa" is ignored. The latest
    /// state of each request is kept by UniqueId until GetCurrentRequests hands it on. The server
    /// starts on the first call of GetCurrentRequests.
    /// </summary>
    public static class IISRequestManager
    {
        private static string PipeName = "aim_iispipe_v2";
        private const string ProbeMessage = "Test_RenbeRa";

        private static readonly object SyncRoot = new object();
        private static Dictionary<string, IISRequestData> requests = new Dictionary<string, IISRequestData>();
        private static Thread listener;

        /// <summary>
        /// Members of a shape this model does not know are skipped, not the whole batch.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e) { e.ErrorContext.Handled = true; }
        };

        /// <summary>The requests received since the last call, each in its latest state.</summary>
        public static List<IISRequestData> GetCurrentRequests()
        {
            lock (SyncRoot)
            {
                if (listener == null)
                {
                    listener = new Thread(Listen) { IsBackground = true, Name = "IISRequestManager" };
                    listener.Start();
                }
                List<IISRequestData> current = new List<IISRequestData>(requests.Values);
                requests = new Dictionary<string, IISRequestData>();
                return current;
            }
        }

        private static void Listen()
        {
            NamedPipeServerStream server = null;
            while (true)
            {
                try
                {
                    if (server == null) server = CreateServer();
                    server.WaitForConnection();
                    // The next connection is accepted while this one is read. The next instance
                    // is made first: on Unix the pipe goes away with its last open instance, and
                    // a sender already connected to it would lose its batch.
                    NamedPipeServerStream connection = server;
                    server = CreateServer();
                    ThreadPool.QueueUserWorkItem(delegate { Read(connection); });
                }
                catch (Exception ex)
                {
                    Logger.WriteError("IIS_REQUEST", 0, "Pipe " + PipeName + " failed", ex);
                    if (server != null) server.Dispose();
                    server = null;
                    Thread.Sleep(1000);
                }
            }
        }

        private static NamedPipeServerStream CreateServer()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);

            // The web applications' identities (application pools) must be able to write.
            PipeSecurity security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            return new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, security);
        }

        private static void Read(NamedPipeServerStream connection)
        {
            try
            {
                using (connection)
                using (MemoryStream message = new MemoryStream())
                {
                    connection.CopyTo(message);
                    Receive(Encoding.UTF8.GetString(message.ToArray()));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError("IIS_REQUEST", 0, "Reading a request batch failed", ex);
            }
        }

        private static void Receive(string message)
        {
            message = message.Trim();
            if (message.Length == 0 || message == ProbeMessage) return;

            IISRequestDataList batch = JsonConvert.DeserializeObject<IISRequestDataList>(message, Settings);
            if (batch == null || batch.List == null) return;
            lock (SyncRoot)
            {
                foreach (IISRequestData request in batch.List)
                {
                    if (request != null && request.UniqueId != null)
                        requests[request.UniqueId] = request;
                }
            }
        }
    }
}
