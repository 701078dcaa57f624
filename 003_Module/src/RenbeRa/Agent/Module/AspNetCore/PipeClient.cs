/*
 * Serializes batches of request records to JSON and writes them as UTF-8 to a local named pipe,
 * opening a new pipe stream for every send or probe. SendRequest and CheckConnection share static
 * state with their callers: the time of the first failed connection, which stops sending once it
 * is seven days old and is cleared by a successful write. Other static flags keep repeated log
 * lines down. The instance members wrap a single pipe stream for explicit disconnect and connect.
 * StreamString frames strings on any stream as a 2-byte big-endian length followed by UTF-16
 * bytes.
 */
using Module.DiagnosticListeners;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace RenbeRa.Agent.Module.AspNetCore
{
    public class PipeClient
    {
        /// <summary>
        /// Site names that already produced the one-time "content" log line in SendRequest; it
        /// grows by one entry per distinct site and is never cleared.
        /// </summary>
        static List<string> loggedSites = new List<string>();
        private NamedPipeStream pipeClient;
        private StreamString writer;
        static bool writeErrorLogged = false;
        /// <summary>
        /// The fixed pipe that the static SendRequest and CheckConnection open; instances instead
        /// use the name passed to their constructor.
        /// </summary>
        internal static readonly string PipeName = @"\\.\pipe\aim_iispipe_v2";
        /// <summary>
        /// Time of the first failure caught by SendRequest's outer handler; null means no failure
        /// is pending. StartupHook reads it to decide when to stop, wait or probe.
        /// </summary>
        public static DateTime? lastTimeFailedToConnect;

        public PipeClient(string pipeName) : this(pipeName, 1000)
        {
        }

        public PipeClient(string pipeName, int timeOut)
        {
            // Creating an instance also clears the shared failure time, so later static sends are
            // no longer held back by an old failure.
            this.pipeClient = new NamedPipeStream(pipeName, System.IO.FileAccess.ReadWrite);
            lastTimeFailedToConnect = null;
        }

        /// <summary>
        /// Returns true when the batch was written or the request was null, and false on any write
        /// or connection error or when sending is stopped. Callers treat false as the signal to
        /// stop their send loop.
        /// </summary>
        public static bool SendRequest(IISRequestDataList request)
        {
            bool result = true;
            try
            {
                // This changes the culture of the calling thread for good, so on StartupHook's
                // worker every send leaves that thread in en-US.
                System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;

                using (NamedPipeStream pipeClient = new NamedPipeStream(PipeName, System.IO.FileAccess.ReadWrite))
                {
                    // Once the first recorded failure is 7 days old, every call takes the else
                    // branch: it logs and returns false without writing. A write only clears the
                    // time if the code gets this far.
                    if (!lastTimeFailedToConnect.HasValue || (DateTime.Now - lastTimeFailedToConnect.Value).TotalDays < 7)
                    {
                        if (request != null)
                        {
                            if (pipeClient.CanWrite)
                            {
                                try
                                {
                                    // The two converters map the IScopedAction interface to the
                                    // concrete action types, so actions held under that interface
                                    // serialize with their full set of fields.
                                    var json = JsonSerializer.Serialize(request, new JsonSerializerOptions()
                                    {
                                        Converters = {
                                            new StaticTypeMapConverter<IScopedAction, DatabaseAction>(),
                                            new StaticTypeMapConverter<IScopedAction, HttpRequestAction>()
                                        },
                                        WriteIndented = true
                                    });

                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        byte[] bytes = Encoding.UTF8.GetBytes(json);
                                        pipeClient.Write(bytes, 0, bytes.Length);
                                    }
                                    if (lastTimeFailedToConnect.HasValue) StartupHook.Logger.WriteLine($"Renbera module success send data to client");
                                    // The site name comes from the first record only, so a batch
                                    // that mixes sites is logged under its first site. An empty
                                    // List throws here, and the catch below handles that as a
                                    // write error.
                                    if (!loggedSites.Contains(request.List[0].WebSiteName))
                                    {
                                        StartupHook.Logger.WriteLine($"RenbeRa Module iis {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version} - " + request.List[0].WebSiteName + "_ content -" + request.List.Count + " requests");

                                        loggedSites.Add(request.List[0].WebSiteName);
                                    }
                                    // A successful write clears the failure time, which restarts
                                    // the 7-day window from zero.
                                    lastTimeFailedToConnect = null;

                                    // writeErrorLogged limits the write-error message to one until a
                                    // send succeeds again.
                                    writeErrorLogged = false;
                                }
                                catch (Exception ex)
                                {
                                    // Write errors do not set lastTimeFailedToConnect; only
                                    // exceptions that reach the outer catch do.
                                    result = false;
                                    if (pipeClient != null)
                                    {
                                        pipeClient.Close();
                                        pipeClient.Dispose();
                                    }
                                    if (!writeErrorLogged) StartupHook.Logger.WriteLine($"Error on server communication.\r\nDetails:\r\n{ex.Message}");

                                    writeErrorLogged = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        StartupHook.Logger.WriteLine("Renbera module stopped running because it can't connect to the client");
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the first failure is timestamped, so the 7-day and 1-hour limits are
                // measured from when failures began, not from the latest one.
                if (!lastTimeFailedToConnect.HasValue)
                {
                    StartupHook.Logger.WriteLine($"SendRequest error\r\nDetails:\r\n{ex.Message}");
                    lastTimeFailedToConnect = DateTime.Now;
                }
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Opens the fixed pipe and writes a short probe string. It returns false if opening or
        /// writing throws. It does not touch lastTimeFailedToConnect.
        /// </summary>
        internal static bool CheckConnection()
        {
            bool result = true;

            try
            {
                using (NamedPipeStream pipeClient = new NamedPipeStream(PipeName, System.IO.FileAccess.ReadWrite))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes("Test_RenbeRa");
                        pipeClient.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        public void Disconnect()
        {
            pipeClient.Close();
            pipeClient.Dispose();

        }

        private void Connect(string name, FileAccess access)
        {
            pipeClient.Open(name, access);
        }
    }

    /// <summary>
    /// Frames strings on a caller-owned stream and never closes that stream.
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

            // The length is big-endian: bytes 01 02 give 1*256 + 2 = 258. ReadByte returns -1 at
            // end of stream, which makes the sum negative in the check below.
            len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            // The peer closed the stream before a length arrived: no more strings.
            if (len < 0)
                return null;
            var inBuffer = new byte[len];
            // A frame may arrive in several pieces: read until all of it is in, or the stream ends.
            int read = 0, count;
            while (read < len && (count = ioStream.Read(inBuffer, read, len - read)) > 0)
                read += count;

            return streamEncoding.GetString(inBuffer);
        }

        /// <summary>
        /// Writes a 2-byte big-endian length and the UTF-16 bytes, capped at 65534 (whole code
        /// units). The return value counts the bytes written plus 2. Example: "hi" is 4 bytes,
        /// written as 00 04 plus the bytes, and returns 6.
        /// </summary>
        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            if (len > UInt16.MaxValue)
            {
                len = (int)UInt16.MaxValue - 1;
            }
            // High byte first, then low byte: a 300-byte payload writes 01 2C.
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            return len + 2;
        }
    }

}
