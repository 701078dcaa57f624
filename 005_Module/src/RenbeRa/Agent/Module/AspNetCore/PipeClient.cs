/*
 * Sends batches of captured request data as hand-built JSON over a Windows named pipe to a local
 * listening process, and offers a probe that only checks whether that pipe accepts a write.
 * SendRequest opens a fresh pipe connection per batch and serializes the batch with
 * SerializeRequest and its Append helpers. It tracks connection failures in the static
 * lastTimeFailedToConnect, which the background loop in StartupHook also reads to decide whether
 * to keep sending. The static fields are shared by all callers in the process. StreamString is a
 * separate helper that frames UTF-16 strings with a two-byte length prefix.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics;
using Module.DiagnosticListeners;

namespace RenbeRa.Agent.Module.AspNetCore
{
    public class PipeClient
    {
        /// <summary>
        /// Instance pipe used by Connect and Disconnect; the static SendRequest and CheckConnection
        /// open their own connections instead.
        /// </summary>
        NamedPipeStream pipeClient;
        private StreamString writer;
        /// <summary>
        /// Time the current run of connection failures began, or null while sends succeed. Only the
        /// first failure of a run sets it, and a successful write clears it. Once it is 7 or more
        /// days old, SendRequest refuses to send and the StartupHook loop stops; StartupHook also
        /// reads it to enter its one-hour reconnect probe.
        /// </summary>
        public static DateTime? lastTimeFailedToConnect;
        /// <summary>
        /// Full local pipe path; the \\.\pipe\ prefix addresses a pipe on this machine.
        /// </summary>
        internal static readonly string PipeName = "\\\\.\\pipe\\aim_iispipe_v2";

        /// <summary>
        /// Website names already announced in the log, so the version line is written once per site
        /// per process.
        /// </summary>
        static List<string> loggedSites = new List<string>();

        public PipeClient(string pipeName) : this(pipeName, 1000) { }

        /// <summary>
        /// Opens the instance pipe immediately and clears the shared failure timestamp, so
        /// constructing any PipeClient also re-enables SendRequest after a long failure run.
        /// </summary>
        public PipeClient(string pipeName, int timeOut)
        {
            this.pipeClient = new NamedPipeStream(pipeName, FileAccess.ReadWrite);
            lastTimeFailedToConnect = null;
        }

        /// <summary>
        /// Set after a write error is logged so repeated write failures are logged once; a
        /// successful send clears it.
        /// </summary>
        static bool writeErrorLogged = false;

        /// <summary>
        /// Returns true when the batch was written, and also when nothing was attempted (null
        /// request or a stream that cannot write). Returns false when connecting or writing failed,
        /// or when failures have lasted 7 days. Failures are logged, not rethrown.
        /// </summary>
        public static bool SendRequest(IISRequestDataList request)
        {
            var result = true;
            try
            {
                // The en-US culture stays on the caller's thread after return, so the worker's
                // pt-PT setting is replaced from the first send until its next restart.
                var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                Thread.CurrentThread.CurrentCulture = culture;

                // The connection is opened per call; if it cannot be opened, the constructor
                // throws into the outer catch, which records the failure time.
                using (var client = new NamedPipeStream(PipeName, FileAccess.ReadWrite))
                {
                    // Example: a failure run that began 8 days ago gives TotalDays 8, so the else
                    // branch logs and returns false without writing.
                    if (lastTimeFailedToConnect == null || (DateTime.Now - lastTimeFailedToConnect.Value).TotalDays < 7)
                    {
                        if (request != null)
                        {
                            if (client.CanWrite)
                            {
                                try
                                {
                                    string json = SerializeRequest(request);
                                    using (new MemoryStream())
                                    {
                                        byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);
                                        // The JSON goes out as raw UTF-8 bytes with no length
                                        // prefix, unlike StreamString framing.
                                        client.Write(jsonBytes, 0, jsonBytes.Length);
                                    }

                                    // A non-null timestamp here means this write ends a failure
                                    // run, so the recovery is logged before the timestamp is
                                    // cleared below.
                                    if (lastTimeFailedToConnect != null)
                                        StartupHook.Logger.WriteLine($"Renbera module success send data to client");

                                    // Reads the first item only; StartupHook calls this only with
                                    // a non-empty list.
                                    if (!loggedSites.Contains(request.List[0].WebSiteName))
                                    {
                                        StartupHook.Logger.WriteLine($"RenbeRa Module iis {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}" + " - " + request.List[0].WebSiteName);
                                        loggedSites.Add(request.List[0].WebSiteName);

                                    }

                                    lastTimeFailedToConnect = null;
                                    writeErrorLogged = false;
                                }
                                catch (Exception e)
                                {
                                    // A write failure does not set lastTimeFailedToConnect; only a
                                    // failure to open the pipe, caught by the outer catch, starts
                                    // the 7-day and one-hour clocks.
                                    result = false;
                                    if (client != null)
                                    {
                                        client.Close();
                                        client.Dispose();
                                    }

                                    if (!writeErrorLogged)
                                        StartupHook.Logger.WriteLine($"Error on server communication.\r\nDetails:\r\n{e.Message}");
                                    writeErrorLogged = true;
                                }

                            }
                        }
                    }
                    else
                    {
                        StartupHook.Logger.WriteLine($"Renbera module stopped running because it can't connect to the client");
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the first failure of a run is logged and timestamped, so the timestamp
                // marks when the run began and later failures do not push it forward.
                if (lastTimeFailedToConnect == null)
                {
                    StartupHook.Logger.WriteLine($"SendRequest error\r\nDetails:\r\n{ex.Message}");
                    lastTimeFailedToConnect = DateTime.Now;
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns true only if the pipe opens and accepts a short probe write; any exception
        /// counts as offline. It leaves lastTimeFailedToConnect unchanged.
        /// </summary>
        internal static bool CheckConnection()
        {
            var isOnline = true;
            try
            {
                using (var client = new NamedPipeStream(PipeName, FileAccess.ReadWrite))
                {
                    using (new MemoryStream())
                    {
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes("Test_RenbeRa");
                        client.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch 
            {
                isOnline = false;
            }

            return isOnline;
        }

        /// <summary>
        /// Closes the instance pipe opened in the constructor.
        /// </summary>
        public void Disconnect()
        {
            this.pipeClient.Close();
            this.pipeClient.Dispose();
        }

        /// <summary>
        /// Opens the instance pipe with the given name and access.
        /// </summary>
        private void Connect(string name, FileAccess access)
        {
            this.pipeClient.Open(name, access);
        }

        /// <summary>
        /// Builds {"List":[...]} by hand with commas only between items, so two items give
        /// {"List":[{...},{...}]} and a null List gives {"List":[]}.
        /// </summary>
        static string SerializeRequest(IISRequestDataList request)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("{\"List\":[");
            if (request.List != null)
            {
                for (int i = 0; i < request.List.Count; i++)
                {
                    if (i > 0) sb.Append(",");
                    AppendIISRequestData(sb, request.List[i]);
                }
            }
            sb.Append("]}");
            return sb.ToString();
        }

        /// <summary>
        /// Writes one request as a JSON object with a fixed property order. String properties go
        /// through AppendStrProp, so a null string becomes JSON null. Duration, ResponseSize and
        /// BodySize use the invariant culture so their text does not depend on the thread's
        /// culture.
        /// </summary>
        static void AppendIISRequestData(System.Text.StringBuilder sb, IISRequestData d)
        {
            sb.Append("{");
            AppendStrProp(sb, "UniqueId", d.UniqueId); sb.Append(",");
            AppendStrProp(sb, "StartTimeString", d.StartTimeString); sb.Append(",");
            AppendStrProp(sb, "Body", d.Body); sb.Append(",");
            AppendStrProp(sb, "Url", d.Url); sb.Append(",");
            AppendStrProp(sb, "WebSiteName", d.WebSiteName); sb.Append(",");
            AppendStrProp(sb, "Method", d.Method); sb.Append(",");
            AppendStrProp(sb, "ResponseMessage", d.ResponseMessage); sb.Append(",");
            AppendStrProp(sb, "ClientIp", d.ClientIp); sb.Append(",");
            AppendStrProp(sb, "ServerIp", d.ServerIp); sb.Append(",");
            sb.Append("\"Duration\":"); sb.Append(d.Duration.ToString(System.Globalization.CultureInfo.InvariantCulture)); sb.Append(",");
            AppendStrProp(sb, "EndTimeString", d.EndTimeString); sb.Append(",");
            AppendStrProp(sb, "Port", d.Port); sb.Append(",");
            AppendStrProp(sb, "Status", d.Status); sb.Append(",");
            sb.Append("\"StatusCode\":"); sb.Append(d.StatusCode); sb.Append(",");
            sb.Append("\"SubStatusCode\":"); sb.Append(d.SubStatusCode); sb.Append(",");
            AppendStrProp(sb, "ContentType", d.ContentType); sb.Append(",");
            sb.Append("\"End\":"); sb.Append(d.End ? "true" : "false"); sb.Append(",");
            sb.Append("\"Exception\":");
            // A null Exception becomes null; otherwise only its StackTrace and Message are
            // written.
            if (d.Exception == null) { sb.Append("null"); }
            else { sb.Append("{"); AppendStrProp(sb, "StackTrace", d.Exception.StackTrace); sb.Append(","); AppendStrProp(sb, "Message", d.Exception.Message); sb.Append("}"); }
            sb.Append(",");
            sb.Append("\"RequestHeaders\":"); AppendStrDict(sb, d.RequestHeaders); sb.Append(",");
            sb.Append("\"ResponseHeaders\":"); AppendStrDict(sb, d.ResponseHeaders); sb.Append(",");
            sb.Append("\"Actions\":[");
            if (d.Actions != null)
            {
                bool first = true;
                // Each action is written according to its runtime type; the flag puts commas only
                // between elements.
                foreach (var a in d.Actions)
                {
                    if (!first) sb.Append(",");
                    first = false;
                    if (a is DatabaseAction db) AppendDatabaseAction(sb, db);
                    else if (a is HttpRequestAction http) AppendHttpRequestAction(sb, http);
                }
            }
            sb.Append("],");
            sb.Append("\"ResponseSize\":"); sb.Append(d.ResponseSize.ToString(System.Globalization.CultureInfo.InvariantCulture)); sb.Append(",");
            sb.Append("\"BodySize\":"); sb.Append(d.BodySize.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append("}");
        }

        /// <summary>
        /// Writes a database action as a flat object; ScopeType is written as its numeric enum
        /// value.
        /// </summary>
        static void AppendDatabaseAction(System.Text.StringBuilder sb, DatabaseAction db)
        {
            sb.Append("{");
            AppendStrProp(sb, "Id", db.Id); sb.Append(",");
            AppendStrProp(sb, "Instance", db.Instance); sb.Append(",");
            AppendStrProp(sb, "Statement", db.Statement); sb.Append(",");
            AppendStrProp(sb, "Type", db.Type); sb.Append(",");
            AppendStrProp(sb, "DataSource", db.DataSource); sb.Append(",");
            sb.Append("\"StartTime\":"); sb.Append(db.StartTime); sb.Append(",");
            sb.Append("\"EndTime\":"); sb.Append(db.EndTime); sb.Append(",");
            AppendStrProp(sb, "Exception", db.Exception); sb.Append(",");
            sb.Append("\"Duration\":"); sb.Append(db.Duration); sb.Append(",");
            sb.Append("\"ScopeType\":"); sb.Append((int)db.ScopeType);
            sb.Append("}");
        }

        /// <summary>
        /// Same shape as AppendDatabaseAction, for outgoing HTTP calls with their sizes and status;
        /// ScopeType is again written as a number.
        /// </summary>
        static void AppendHttpRequestAction(System.Text.StringBuilder sb, HttpRequestAction http)
        {
            sb.Append("{");
            AppendStrProp(sb, "Id", http.Id); sb.Append(",");
            sb.Append("\"StartTime\":"); sb.Append(http.StartTime); sb.Append(",");
            sb.Append("\"EndTime\":"); sb.Append(http.EndTime); sb.Append(",");
            AppendStrProp(sb, "RequestUrl", http.RequestUrl); sb.Append(",");
            AppendStrProp(sb, "Method", http.Method); sb.Append(",");
            AppendStrProp(sb, "Status", http.Status); sb.Append(",");
            sb.Append("\"StatusCode\":"); sb.Append(http.StatusCode); sb.Append(",");
            sb.Append("\"ResponseSize\":"); sb.Append(http.ResponseSize); sb.Append(",");
            sb.Append("\"RequestSize\":"); sb.Append(http.RequestSize); sb.Append(",");
            sb.Append("\"HeaderSize\":"); sb.Append(http.HeaderSize); sb.Append(",");
            AppendStrProp(sb, "RequestBody", http.RequestBody); sb.Append(",");
            sb.Append("\"ResponseHeaderSize\":"); sb.Append(http.ResponseHeaderSize); sb.Append(",");
            AppendStrProp(sb, "Exception", http.Exception); sb.Append(",");
            sb.Append("\"Duration\":"); sb.Append(http.Duration); sb.Append(",");
            sb.Append("\"ScopeType\":"); sb.Append((int)http.ScopeType);
            sb.Append("}");
        }

        /// <summary>
        /// Writes a string map as a JSON object with escaped keys and values; a null map yields {},
        /// and a null value becomes null.
        /// </summary>
        static void AppendStrDict(System.Text.StringBuilder sb, Dictionary<string, string> dict)
        {
            sb.Append("{");
            if (dict != null)
            {
                bool first = true;
                foreach (var kv in dict)
                {
                    if (!first) sb.Append(",");
                    first = false;
                    sb.Append(JsonEscape(kv.Key));
                    sb.Append(":");
                    sb.Append(JsonEscape(kv.Value));
                }
            }
            sb.Append("}");
        }

        /// <summary>
        /// The key is appended without escaping, so callers pass fixed property names that contain
        /// no quotes or backslashes.
        /// </summary>
        static void AppendStrProp(System.Text.StringBuilder sb, string key, string value)
        {
            sb.Append("\"")
              .Append(key)
              .Append("\":")
              .Append(JsonEscape(value));
        }

        static string JsonEscape(string value)
        {
            if (value == null) return "null";
            // Initial capacity reserves room for the two quotes.
            var sb = new System.Text.StringBuilder(value.Length + 2);
            sb.Append('"');
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 32) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }
    }
    /// <summary>
    /// Frames strings on a stream as a two-byte big-endian byte count followed by UTF-16
    /// little-endian bytes.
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
            // High byte first: bytes 0x01 and 0x02 give 1*256 + 2 = 258.
            len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            // The peer closed the stream before a length arrived: no more strings.
            if (len < 0)
                return null;
            byte[] inBuffer = new byte[len];
            // A frame may arrive in several pieces: read until all of it is in, or the stream ends.
            int read = 0, count;
            while (read < len && (count = ioStream.Read(inBuffer, read, len - read)) > 0)
                read += count;

            return streamEncoding.GetString(inBuffer);
        }

        /// <summary>
        /// Returns the bytes written including the prefix: "AB" encodes to 4 bytes, so prefix 0x00
        /// 0x04 is written and 6 is returned.
        /// </summary>
        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // The two-byte prefix cannot express more than 65535, so longer encodings are cut to
            // 65534 bytes, a whole number of UTF-16 code units.
            if (len > UInt16.MaxValue)
            {
                len = (int)UInt16.MaxValue - 1;
            }
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            // Flushes after each frame so nothing stays buffered between calls.
            ioStream.Flush();

            return len + 2;
        }
    }
}
