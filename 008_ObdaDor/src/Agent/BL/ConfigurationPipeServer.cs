/*
 * Answers configuration-check requests on the local named pipe "AimConfiguration" with a pool of
 * server threads, each owning one pipe instance. Every connection follows one exchange: the server
 * writes its greeting, the client sends "action|argument", and the server replies with a
 * serialized ServerActionResult, all framed by StreamString, which ConfigurationPipeClient also
 * uses. Actions run a fixed list of WMI queries, check that a SQL connection string has sysadmin
 * rights, or probe the configured API address. Start fills the shared query list before any thread
 * runs; Stop clears the running flag and connects throwaway clients so blocked threads see it.
 */
using ObdaDor.Agent.BO;
using ObdaDor.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Management;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ObdaDor.Agent.BL
{
    public class ConfigurationPipeServer
    {
        //This determines how many client threads the server can support, 
        //the number can be increased to support more clients
        private static int numThreads = 10;
        /// <summary>
        /// Checked by each server thread only between connections, so clearing it takes effect
        /// after a thread's current or next client.
        /// </summary>
        private static bool running = true;
        /// <summary>
        /// Filled once by Start before the threads exist and afterwards only read, by WMI requests
        /// in parallel.
        /// </summary>
        private static List<WmiTestDetails> WmiTestDetailsList = new List<WmiTestDetails>();
        /// <summary>
        /// Frames each string as a two-byte big-endian byte count followed by UTF-16 bytes; e.g.
        /// the 25-character greeting is 50 bytes, sent as header bytes 0 and 50.
        /// </summary>
        public class StreamString
        {
            private Stream ioStream;
            private UnicodeEncoding streamEncoding;

            public StreamString(Stream ioStream)
            {
                this.ioStream = ioStream;
                streamEncoding = new UnicodeEncoding();
            }

            public string ReadString()
            {
                int len = 0;

                // ReadByte returns -1 at end of stream, so a missing first byte gives -256 plus at
                // most 255, a negative length.
                len = ioStream.ReadByte() * 256;
                len += ioStream.ReadByte();
                if (len < 0)
                    throw new EndOfStreamException();
                byte[] inBuffer = new byte[len];
                // Read may return fewer bytes than asked, so this loops until len bytes have
                // arrived; a zero-byte read means the peer closed mid-message.
                for (int read = 0, count; read < len; read += count)
                    if ((count = ioStream.Read(inBuffer, read, len - read)) == 0)
                        throw new EndOfStreamException();

                return streamEncoding.GetString(inBuffer);
            }

            public int WriteString(string outString)
            {
                // e.g. a 300-byte buffer is sent as header bytes 1 and 44 (1 × 256 + 44 = 300),
                // then the bytes themselves.
                byte[] outBuffer = streamEncoding.GetBytes(outString);
                int len = outBuffer.Length;
                // Only the first 65534 bytes (32767 characters) of longer text are sent, so the
                // reader gets a cut string.
                if (len > UInt16.MaxValue)
                {
                    // 65534: the cut text keeps whole UTF-16 code units.
                    len = UInt16.MaxValue - 1;
                }
                ioStream.WriteByte((byte)(len / 256));
                ioStream.WriteByte((byte)(len & 255));
                ioStream.Write(outBuffer, 0, len);
                ioStream.Flush();

                // Bytes written, the two header bytes included.
                return len + 2;
            }
        }

        /// <summary>
        /// Sends a whole text file as one StreamString message, so files over 32767 characters
        /// arrive cut.
        /// </summary>
        public class ReadFileToStream
        {
            private string fn;
            private StreamString ss;

            public ReadFileToStream(StreamString str, string filename)
            {
                fn = filename;
                ss = str;
            }

            public void Start()
            {
                string contents = File.ReadAllText(fn);
                ss.WriteString(contents);
            }
        }

        /// <summary>
        /// Meant to run once per process: a second call would append the queries again, and its new
        /// instances would go past the numThreads maximum each pipe is created with.
        /// </summary>
        public static void Start()
        {
            Thread[] servers = new Thread[numThreads];

            Logger.WriteInfo("ConfigurationPipeServer", 0, "\n*** Named pipe server stream with impersonation example ***\n");
            Logger.WriteInfo("ConfigurationPipeServer", 0, "Waiting for client connect...\n");
            // The list must be complete before the threads start, since they read it without
            // locking.
            InitializeWmiTestDetailsList();
            for (int i = 0; i < numThreads; i++)
            {
                servers[i] = new Thread(ServerThread);
                servers[i].Start();
            }

            Logger.WriteInfo("ConfigurationPipeServer", 0, "\nServer running.");
        }

        private static void InitializeWmiTestDetailsList()
        {
            // The current UTC time in DMTF form, fixed when the list is built, so the event-log
            // query only asks for error events (EventType 1) logged after Start.
            string futureDate = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.UtcNow);
            // Each entry pairs a WQL query with two further strings that travel with it into any
            // failure record; the server only checks whether each query runs.
            WmiTestDetailsList.Add(new WmiTestDetails("Select PercentProcessorTime FROM Win32_PerfRawData_PerfProc_Process  WHERE IDProcess = 0",
                                                                "OSInfo",
                                                                "Processes"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT ProcessId FROM Win32_Process",
                                                                "OSInfo",
                                                                "Processes"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT EventCode FROM Win32_NTLogEvent where EventType = '1' AND TimeGenerated > '" + futureDate + "'",
                                                                "OSEventLog",
                                                                "OSEventLog"));
            WmiTestDetailsList.Add(new WmiTestDetails("Select ProcessorQueueLength FROM Win32_PerfRawData_PerfOS_System",
                                                                    "OSInfo",
                                                                    "Cpu"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Name FROM Win32_LogicalDisk",
                                                                "OSInfo",
                                                                "Disk"));
            WmiTestDetailsList.Add(new WmiTestDetails("Select Name FROM Win32_PerfRawData_PerfDisk_LogicalDisk",
                                                                "OSInfo",
                                                                "Disk"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Caption FROM Win32_OperatingSystem",
                                                                "OSInfo",
                                                                "Memory"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT TimeStamp_PerfTime FROM Win32_PerfRawData_PerfOS_Memory",
                                                                "OSInfo",
                                                                "Memory"));
            WmiTestDetailsList.Add(new WmiTestDetails("Select Description from Win32_NetworkAdapterConfiguration",
                    "OSInfo",
                    "Network"));
            WmiTestDetailsList.Add(new WmiTestDetails("Select Description from Win32_NetworkAdapter",
                    "OSInfo",
                    "Network"));
            WmiTestDetailsList.Add(new WmiTestDetails("Select Name FROM Win32_PerfRawData_Tcpip_NetworkInterface",
                    "OSInfo",
                    "Network"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Name FROM Win32_PageFileUsage",
                                                                "OSInfo",
                                                                "Paging"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Name FROM Win32_PageFile",
                                                                "OSInfo",
                                                                "Paging"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Name FROM Win32_Service",
                                                                "OSInfo",
                                                                "Services"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Bias FROM  Win32_TimeZone",
                    "OSInfo",
                    "TimeZone"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Month FROM  Win32_UTCTime",
                    "OSInfo",
                    "TimeZone"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Name FROM  Win32_ComputerSystem",
                    "OSInfo",
                    "Cpu"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT Name FROM  Win32_Processor",
                    "OSInfo",
                    "Cpu"));
            WmiTestDetailsList.Add(new WmiTestDetails("SELECT InterruptsPerSec FROM  Win32_PerfRawData_PerfOS_Processor",
                                                                "OSInfo",
                                                                "Cpu"));
        }

        public static void Stop()
        {
            // Trace of a stop: each throwaway client below wakes one waiting thread; once that
            // client is disposed the thread's greeting or read fails, the catch and finally run,
            // and the loop sees running false and exits. With no waiting instance the 100 ms
            // connect times out and is ignored.
            running = false;
            // A thread waiting for a client sees the flag only once a client connects.
            for (int i = 0; i < numThreads; i++)
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", "AimConfiguration"))
                    try { client.Connect(100); } catch (TimeoutException) { }
        }

        //This is the server thread responsible for processing connections on the server side
        private static void ServerThread(object data)
        {
            NamedPipeServerStream pipeServer = null;
            ServerActionResult returnDataObject = null;

            // Each thread creates its own instance of the same pipe name; numThreads is also the
            // instance maximum, so all ten fit.
            pipeServer = new NamedPipeServerStream("AimConfiguration", PipeDirection.InOut, numThreads);

            int threadId = Thread.CurrentThread.ManagedThreadId;

            StreamString ss = new StreamString(pipeServer);


            while (running)
            {
                // A fresh result per connection keeps one client's message and DataList entries
                // from reaching the next client.
                returnDataObject = new ServerActionResult();
                // Wait for a client to connect
                pipeServer.WaitForConnection();

                Logger.WriteInfo("ConfigurationPipeServer", 0, "Client connected on thread[" + threadId + "].");
                try
                {
                    // Read the request from the client.
                    ss = new StreamString(pipeServer);
                    // Verify our identity to the connected client using a
                    // string that the client anticipates.

                    ss.WriteString("I am the one true server!");
                    string request = ss.ReadString();
                    // words[1] holds only the text up to the next '|'; a WMI or SQL request with
                    // no '|' makes words[1] throw IndexOutOfRangeException, which the catch below
                    // turns into an error reply.
                    string[] words = request.Split('|');
                    switch (words[0])
                    {
                        case "WMI":
                            Logger.WriteInfo("step 1", 0, "");
                            ConnectionOptions conOption = new ConnectionOptions();
                            conOption.Impersonation = ImpersonationLevel.Impersonate;

                            ObdaDor.Utils.WMI wmi = new WMI(conOption, words[1], string.Empty, -1);
                            // Queries run concurrently; a success adds nothing and each failure
                            // adds one WmiResultData with the exception message, under a lock
                            // because List<T> does not support concurrent Add. An empty DataList
                            // therefore means every query ran.
                            Parallel.ForEach(WmiTestDetailsList, (testDetails) =>
                            {
                                ManagementObjectCollection queryCollection = null;
                                try
                                {

                                    wmi.QueryWMI_CIMV2(testDetails.Command, out queryCollection, string.Empty, "CIMV2");
                                }catch (Exception e){
                                   lock (returnDataObject.DataList)
                                   {
                                       returnDataObject.DataList.Add(new WmiResultData(testDetails, e.Message));
                                   }
                                }
                                finally
                                {
                                    // Successful results are disposed at once, since only whether
                                    // the query ran is reported.
                                    if (queryCollection != null) queryCollection.Dispose();
                                }
                            });
                                                  
                            break;
                        case "SQL":
                            bool hasAdmin = false;
                            try 
                            {
                                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(words[1]))
                                {
                                    conn.Open();
                                    // IS_SRVROLEMEMBER reports 1 when the connected login is in
                                    // the sysadmin role; any other value leaves hasAdmin false.
                                    string query = "SELECT IS_SRVROLEMEMBER ('sysadmin') as 'admin'";
                                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(query, conn);
                                    command.CommandType = CommandType.Text;
                                    using (System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            hasAdmin = DAL.DataRecordHelper.GetInt32(reader, "admin") == 1;
                                        }
                                    }
                                    conn.Close();
                                }
                                if (!hasAdmin)
                                    returnDataObject.Result = "no admin permission";
                            }
                            catch (Exception e) {
                                // A failed open or query returns "no connection|" followed by the
                                // whole exception text, stack trace included.
                                returnDataObject.Result = "no connection|" + e;
                            }
                            break;
                        case "ApiHttpRequest":
                            try
                            {
                                returnDataObject.Result = AgentUtils.CheckHttpRequest(ObdaDor.Agent.BL.Properties.Settings.Default.ApiAddress);
                            }
                            catch (Exception e) {
                                // += on the fresh object's null Result gives just "Error: " plus
                                // the message.
                                returnDataObject.Result += "Error: " + e.Message;
                            }
                            break;
                        // An unknown action still gets a reply: an empty ServerActionResult.
                        default:
                            break;
                    }

                    // The client blocks in ReadString until this reply arrives; WaitForPipeDrain
                    // then holds the thread until the client has read it, before the disconnect.
                    ss.WriteString(ObdaDor.Utils.Serialize.DataContractSerializer<ServerActionResult>(returnDataObject));
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT) pipeServer.WaitForPipeDrain();
                }
                catch (Exception e)
                {
                    Logger.WriteInfo("ConfigurationPipeServer", 0, "ERROR: " + e.Message);
                    // The error text is sent back so a waiting client gets an answer instead of a
                    // broken read.
                    returnDataObject.Result = e.Message;
                    // The client may have gone without the pipe knowing it yet.
                    if (pipeServer != null && pipeServer.IsConnected)
                        try { ss.WriteString(ObdaDor.Utils.Serialize.DataContractSerializer<ServerActionResult>(returnDataObject)); } catch (IOException) { }
                }
                finally
                {
                    // A broken pipe must be disconnected too before it can wait for the next client.
                    if (pipeServer.IsConnected && Environment.OSVersion.Platform == PlatformID.Win32NT) pipeServer.WaitForPipeDrain();
                    pipeServer.Disconnect();
                }
            }
            // Reached only after Stop has cleared running and this thread has finished its last
            // connection.
            if (pipeServer != null)
                pipeServer.Close();
        }
    }
}
