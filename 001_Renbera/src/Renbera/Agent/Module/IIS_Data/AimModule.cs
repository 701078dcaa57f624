/*
 * Records each monitored HTTP request as an IISRequestData in one static queue, and a single
 * background thread sends batches of those records over a named pipe. OnBeginRequest creates the
 * record, stores it in Items["Current"] and queues it. OnEndRequest and context_EndRequest later
 * fill in the status, body, headers and End flag on that same object, and Application_Error
 * attaches the unhandled exception. The queue is shared by every HttpApplication instance and the
 * drain thread, and every access to it takes lockrequestsDictionary. When the pipe stays
 * unreachable, the drain thread clears AgentIsUp, so the begin and error handlers stop recording
 * until a connection check succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Threading;
using System.Diagnostics;
using Renbera.Agent.Module.IIS_Data_V4.OutboundListener;
using System.Net;
using WindowsIdentity = System.Security.Principal.WindowsIdentity;

namespace Renbera.Agent.Module.IIS_Data
{
    public class AimModule : IHttpModule
    {

        /// <summary>
        /// The drain loop reads this after each pass and keeps looping only while it is true.
        /// </summary>
        private static bool run = true;

        /// <summary>
        /// The drain thread clears this flag after a pipe failure that is an hour or more old and
        /// sets it again once a connection check succeeds. While it is false, OnBeginRequest and
        /// Application_Error record nothing.
        /// </summary>
        private static bool AgentIsUp = true;

        /// <summary>
        /// Use a static instance instead of an instance per HttpApplication
        /// </summary>
        private static EventLog _eventLog = null;


        /// <summary>
        /// Created once per AppDomain by the first successful Init, along with the three listeners
        /// below.
        /// </summary>
        private static SqlEventListener sqlListner = null;

        private static OracleEventListener oracleListener = null;

        private static MySqlEventListener mysqlListener = null;

        private static Renbera.Agent.Module.IIS_Data_V4.OutboundListener.HttpEventListener httpeventListener = null;

        public static EventLog EventLog
        {

           get
           {

                if (_eventLog == null)
                {




                 }

                return _eventLog;

           }

        }


        /// <summary>
        /// Shared by all module instances and the drain thread, and guarded by
        /// lockrequestsDictionary. The drain thread may replace it with a new Queue if Clear
        /// throws, so code must reach it through this field each time.
        /// </summary>
        static Queue<IISRequestData> requestsQueue = new Queue<IISRequestData>();

        /// <summary>
        /// Serialises the one-time setup in Init, because ASP.NET calls Init once for every
        /// HttpApplication instance it creates.
        /// </summary>
        private static readonly object InitializationLock = new object();

        /// <summary>
        /// Stays true until a setup run in Init completes without throwing.
        /// </summary>
        private static bool InitAPMAgent = true;

        /// <summary>
        /// The drain loop sets this to null when a batch send fails.
        /// </summary>
        private static NamedPipeStream pipeClient = null;

        /// <summary>
        /// Windows local named-pipe path. It is internal, so other classes in the assembly can use
        /// it.
        /// </summary>
        internal static readonly string PipeName = @"\\.\pipe\aim_iispipe_v2";

        private static Thread checkRequestThread = null;

        /// <summary>
        /// Despite its name, this lock guards requestsQueue.
        /// </summary>
        private static object lockrequestsDictionary = new Object();

        /// <summary>
        /// Key used to mark already seen requests
        /// </summary>
        private const string ALREADY_PROCESSED_KEY = "YourModule_AlreadyProcessed";


        /// <summary>
        /// CheckRequestDictionary declares its own local ClearRequest, so this static field is not
        /// changed by the drain loop.
        /// </summary>
        private static int ClearRequest = 0;

        private static bool firsttime = true;

        private StreamWatcher _watcher;


        public void Dispose()
        {

        }





        /// <summary>
        /// Runs for each HttpApplication instance. It wires the per-instance event handlers first,
        /// then does the static setup only on the first call that gets through the lock.
        /// </summary>
        public void Init(HttpApplication context)
        {


            try
            {

                // BeginRequest creates the record. PostRequestHandlerExecute and EndRequest both
                // complete it, and EndRequest also covers requests where an error or an early
                // completion skips the handler stage.
                context.BeginRequest += new EventHandler(this.OnBeginRequest);
                context.Error += new EventHandler(Application_Error);
                context.PostRequestHandlerExecute += new EventHandler(OnEndRequest);
                context.EndRequest += new EventHandler(context_EndRequest);

            }
            catch (Exception ex)
            {

                WriteToEventLog("Renbera module Init " + ex.Message);
            }



            try
            {


                lock (InitializationLock)
                {
                    // If any step in this block throws, InitAPMAgent is not cleared, so the next
                    // Init runs the whole setup again.
                    if (InitAPMAgent)
                    {

                        WriteToEventLog("Renbera V4 module Init 3.4.5.3");
                        InstrumentationBridge.TryStart();

                        sqlListner = new SqlEventListener();
                        oracleListener = new OracleEventListener();
                        mysqlListener = new MySqlEventListener();
                        httpeventListener = new Renbera.Agent.Module.IIS_Data_V4.OutboundListener.HttpEventListener();
                        ReflectionDiagnosticSubscriber.TrySubscribe();

                        // The thread runs CheckRequestDictionary on this module instance. It is
                        // started only once, because later calls skip this block.
                        checkRequestThread = new Thread(CheckRequestDictionary);
                        checkRequestThread.Priority = ThreadPriority.Highest;
                        checkRequestThread.Start();
                    }

                    InitAPMAgent = false;
                }

            }
            catch (Exception ex)
            {
                checkRequestThread = null;
            }
            finally
            {
                // This only drops the reference: the thread that was started keeps running.
                checkRequestThread = null;
            }





        }


        /// <summary>
        /// Runs at EndRequest, after OnEndRequest when both fire, so its status and end-time values
        /// overwrite those set earlier.
        /// </summary>
        private void context_EndRequest(object sender, EventArgs e)
        {

       
            try
            {


                HttpApplication application = (HttpApplication)sender;

                HttpResponse response = application.Context.Response;


                // Only OnBeginRequest stores Items["Current"]. A request that ValidRequest
                // filtered out, or that began while AgentIsUp was false, has no entry and is
                // skipped here.
                var requestData = (IISRequestData)application.Context?.Items["Current"];

                if (requestData != null)
                {
                    // Capture body if not already captured (e.g., for GET requests)
                    if (string.IsNullOrEmpty(requestData.Body))
                    {
                        // The body is read again only while it is still empty. Unlike
                        // OnEndRequest, this handler keeps an earlier "[Error reading body"
                        // placeholder.
                        string requestBody = ReadRequestBody(application.Context.Request);
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            requestData.Body = HttpUtility.HtmlEncode(requestBody);
                        }
                    }
                    
                    // The live response is stored too, but it is marked JsonIgnore and is not
                    // serialised.
                    requestData.HttpResponse = response;
                    requestData.StatusCode = response.StatusCode;
                    requestData.Status = response.Status;
                    // Mono's System.Web sets the status of an unhandled error only after EndRequest:
                    // an HttpException's own code (404 for a missing page), 500 for any other error.
                    if (application.Context.Error != null && requestData.StatusCode == 200)
                    {
                        HttpException httpError = application.Context.Error as HttpException;
                        requestData.StatusCode = httpError != null ? httpError.GetHttpCode() : 500;
                        requestData.Status = requestData.StatusCode + " " + HttpWorkerRequest.GetStatusDescription(requestData.StatusCode);
                    }
                    // End is the flag the drain loop uses to tell finished requests from running
                    // ones.
                    requestData.End = true;
                    requestData.EndTime = DateTime.UtcNow ;
                    requestData.EndTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                    // The copy is taken on the request's own thread, so serialisation on the drain
                    // thread later does not touch the live header collection.
                    requestData.ResponseHeaderValues = new System.Collections.Specialized.NameValueCollection(response.Headers);
                    try
                    {
                        // Any failure here leaves ResponseMessage unchanged.
                        requestData.ResponseMessage = response.Output.ToString();
                    }
                    catch { }

                }


            }
            catch (Exception ex)
            {


                WriteToEventLog("Renbera module context_EndRequest " + ex.Message);
            }
        }

        private void context_EndRequestOLD(object sender, EventArgs e)
        {


            try
            {


                HttpApplication application = (HttpApplication)sender;

                HttpResponse response = application.Context.Response;


                    var requestData = (IISRequestData)application.Context?.Items["Current"];

                if (requestData != null)
                {
                    requestData.HttpResponse = response;
                    requestData.StatusCode = response.StatusCode;
                    requestData.Status = response.Status;
                    requestData.End = true;
                    requestData.EndTime = DateTime.UtcNow;
                    requestData.EndTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                    try
                    {

                        requestData.ResponseMessage = response.Output.ToString();
                    }
                    catch { }

                }
            
            
             }
            catch (Exception ex)
            {
  

                WriteToEventLog("Renbera module context_EndRequest " + ex.Message);
            }




        }

        /// <summary>
        /// Runs on an unhandled error. A request that already has an entry in Items["Current"] was
        /// queued at begin-request, so only an entry built here is queued.
        /// </summary>
        protected void Application_Error(Object sender, EventArgs e)
        {
            try
            {


                if (AgentIsUp == false)
                    return;

                HttpApplication httpApplication = (HttpApplication)sender;

                HttpRequest request = httpApplication.Context.Request;
                if (!ValidRequest(request))
                    return;

                {




                    {
                        // The new id is used only when no entry from begin-request exists.
                        string uniqueid = Guid.NewGuid().ToString();


                        // The body, or the query fallback below, is used only for an entry built
                        // here. An existing entry keeps the body it already has.
                        string requestEnc = ReadRequestBody(request);
                        // When there is no body, the raw query string is used, or else the decoded
                        // query collection joined with "&". For "?a=1" that gives "?a=1".
                        if (string.IsNullOrEmpty(requestEnc))
                        {
                            if (string.IsNullOrEmpty(request.Url.Query) == false)
                                requestEnc = request.Url.Query;

                            string paramBody = request.QueryString.ToString();
                            if (string.IsNullOrEmpty(paramBody) == false && string.IsNullOrEmpty(requestEnc))
                                requestEnc = requestEnc + (string.IsNullOrEmpty(requestEnc) ? "" : "&") + paramBody;



                        }


                   

                        IISRequestData context = (IISRequestData)httpApplication.Context?.Items["Current"];
                        // An entry found in Items was already queued by OnBeginRequest, so queuing
                        // it again would make the drain loop see it twice.
                        bool queued = context != null;
                        if (context == null)
                        {
                            // StartTime and EndTime are both set to now, so this entry's Duration
                            // is close to zero. End is left false, as the constructor sets it.
                            context = new IISRequestData
                            {
                                Body = HttpUtility.HtmlEncode(requestEnc),
                                HttpRequest = request,
                                UniqueId = uniqueid,
                                StartTime = DateTime.UtcNow,
                                StartTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                                ClientIp = request.ServerVariables["REMOTE_ADDR"],
                                Url = request.Url.AbsolutePath,
                                Port = request.Url.Port.ToString(),
                                ContentType = request.ContentType.ToString(),
                                WebSiteName = request.Url.Host,
                                Method = request.HttpMethod,
                                EndTime = DateTime.UtcNow,
                                EndTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),

                            };



                        }

                        // The unhandled exception goes onto the request, unless it already has one.
                        Exception lastError = httpApplication.Server.GetLastError()?.GetBaseException();
                        if (lastError != null && context.Exception == null)
                            context.Exception = new ExceptionObject(lastError.Message, lastError.StackTrace);

                        if (!queued)
                            lock (lockrequestsDictionary)
                            {
                                requestsQueue.Enqueue(context);
                            }

                    }




                }




            }
            catch (Exception ex)
            {


                WriteToEventLog("Renbera module Application_Error " + ex.Message);
            }
        }



        /// <summary>
        /// Background loop: about every 3 seconds it drains the queue, puts requests that are still
        /// running back, and sends the selected batch over the pipe. When the loop ends it starts
        /// again from the top (restart), on the same stack frame.
        /// </summary>
        private void CheckRequestDictionary()
        {

            // Each jump back here rebuilds the pass state: a five-entry allowance, a new
            // five-minute mark and a fresh test entry.
            restart:
            List<IISRequestData> requestDatas = new List<IISRequestData>();
            try
            {

                // This local shadows the static field of the same name. While it is above zero,
                // each finished entry that is drained is sent whatever its status or duration,
                // starting with the test entry queued below.
                int ClearRequest = 5;

                // This marks when the allowance is refilled: five minutes after the loop
                // (re)starts, and five minutes after each refill.
                DateTime mintime = DateTime.UtcNow.AddMinutes(5);
                DateTime starttime = DateTime.UtcNow.AddMinutes(-1);
                // This synthetic finished entry is queued at every (re)start. With StartTime a
                // minute back and End true, it is sent on the first pass through the allowance.
                IISRequestData context = new IISRequestData
                {
                    Body = "RenbeRa Test",
                    HttpRequest = null,
                    UniqueId = "99999",
                    StartTime = starttime,
                    StartTimeString = starttime.ToString("yyyy-MM-dd HH:mm:ss"),
                    ClientIp = "1.0.0.0",
                    Url = "/RenbeRa/Test",
                    Port = "443",
                    ContentType = "Json",
                    WebSiteName = "Local",
                    Method = "Post",
                    EndTime = DateTime.UtcNow,
                    EndTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    Status = HttpStatusCode.OK.ToString(),
                    StatusCode = 200,

                };

                context.End = true;

                lock (lockrequestsDictionary)
                {
                    requestsQueue.Enqueue(context);
                }

                bool success;

                do
                {
                    try
                    {
                        try
                        {

                            // A pass stops draining at any entry that started more than 3 s after
                            // the pass itself began. That bounds how long one pass can chase
                            // requests arriving during it.
                            DateTime delaytime = DateTime.UtcNow.AddSeconds(3);

                            requestDatas = new List<IISRequestData>();

                            IISRequestData dequeRequest = null;

                            string reqId = string.Empty;

                            bool breakLoop = true;

                            // Entries collected here go back only after the drain loop ends, so
                            // one pass never dequeues them twice.
                            List<IISRequestData> reenqueRequests = new List<IISRequestData>();

                            while (breakLoop == true)
                            {
                                dequeRequest = null;

                                lock (lockrequestsDictionary)
                                {
                                    if (requestsQueue.Count > 0)
                                    {

                                        try
                                        {
                                            // The dequeue runs under the lock, but selection and
                                            // sending happen outside it, so request threads are
                                            // blocked only briefly.
                                            dequeRequest = requestsQueue.Dequeue();
                                        }
                                        catch
                                        {

                                            dequeRequest = null;
                                        }

                                    }


                                }

                                if (dequeRequest == null)
                                {
                                    break;
                                }

                                if (dequeRequest != null)
                                {

                                    // Example: a pass starting at 12:00:00 has delaytime 12:00:03,
                                    // so an entry started at 12:00:04 ends the drain. That entry
                                    // goes behind whatever is still queued.
                                    if (dequeRequest.StartTime > delaytime)
                                    {
                                        breakLoop = false;
                                        reenqueRequests.Add(dequeRequest);
                                        break;
                                    }

                                    // Once five minutes have passed, three more finished entries
                                    // are let through unconditionally. A pass refills the
                                    // allowance at most once.
                                    if (DateTime.UtcNow > mintime)
                                    {
                                        mintime = DateTime.UtcNow.AddMinutes(5);
                                        ClearRequest = 3;   // every 5 mins make sure old exist queue be remoce
                                    }

                                    if (ClearRequest > 0)                                      // make sure no probelem with queue, clear 3 request if queue file exist
                                    {
                                        if (dequeRequest.End)
                                        {
                                            ClearRequest--;
                                            requestDatas.Add(dequeRequest);
                                            continue;
                                        }
                                    }



                                    // Example, with the allowance spent: a finished 200 taking 1.2
                                    // s is dropped, and a finished 500 taking 0.4 s is sent. An
                                    // unfinished request at 4 s is sent with Status "Running" and
                                    // also re-queued. An unfinished one at 730 s is sent as "Long
                                    // Request" and not re-queued.
                                    if (dequeRequest.Duration >= 3 || (dequeRequest.End && (dequeRequest.StatusCode != 200 && dequeRequest.StatusCode != 304)))
                                    {
                                        // StatusCode stays 0 until an end handler copies the
                                        // response status, so 0 means the request has not
                                        // finished.
                                        if(dequeRequest.StatusCode == 0)
                                             dequeRequest.Status = "Running";

                                        if(dequeRequest.Duration >= 720)
                                            dequeRequest.Status = "Long Request";

                                        requestDatas.Add(dequeRequest);
                                    }



                                    {

                                        // Unfinished requests up to 720 s go back into the queue
                                        // and are reported again on each pass while they last 3 s
                                        // or more. After 720 s they are sent one last time and
                                        // then dropped.
                                        if (dequeRequest.End == false)
                                        {
                                            if (dequeRequest.Duration <= 720)
                                            {
                                                reenqueRequests.Add(dequeRequest);
                                            }
                                        }

                                    }

                                }
                            }


                            // Re-queued entries go behind any that arrived during the pass, so the
                            // order of the queue is by last visit, not by start time.
                            lock (lockrequestsDictionary)
                            {
                                foreach (var req in reenqueRequests)
                                    requestsQueue.Enqueue(req);


                            }


                            if (requestDatas != null)
                            {
                                if (requestDatas.Count > 0)
                                {
                                    // When the send reports false, the batch is not re-queued and
                                    // the do-loop is left once the finally sleep has run. Control
                                    // then passes to the recovery code below.
                                    if (!PipeClient.SendRequest(new IISRequestDataList { List = requestDatas }))
                                    {
                                        pipeClient = null;
                                        break;
                                    }
                                }
                            }



                        }
                        catch (Exception innerex)
                        {

                            // Any failure inside a pass throws away the whole queue, so one bad
                            // entry cannot fail every later pass.
                            try
                            {
                                lock (lockrequestsDictionary)
                                {
                                    if (requestsQueue.Count > 0)
                                        requestsQueue.Clear();
                                }
                            }
                            catch (Exception ee)
                            {

                                WriteToEventLog("Renbera module Cannot dequue data ," + ee.Message);
                                lock (lockrequestsDictionary)
                                {
                                    // If Clear itself throws, a new empty queue takes the old
                                    // one's place under the same lock.
                                    requestsQueue = new Queue<IISRequestData>();
                                }

                            }
                        }

                    }
                    finally
                    {
                        // This 3 s sleep is the pause between passes, and it also runs after a
                        // failed send.
                        Thread.Sleep(3000);
                    }



                    // The loop continues while run is true and there is either no recorded pipe
                    // failure or the last one is less than 7 days old by local time. For example,
                    // a failure 2 days ago continues, and one 8 days ago ends the loop.
                    success = run && (PipeClient.lastTimeFailedToConnect == null || (DateTime.Now - PipeClient.lastTimeFailedToConnect.Value).TotalDays < 7);

                } while (success);

            }
            catch (Exception ex)
            {


            }





            try
            {
                // we need to start the module a new is the client restarted.
                if (PipeClient.lastTimeFailedToConnect != null && (DateTime.Now - PipeClient.lastTimeFailedToConnect.Value).TotalHours >= 1)
                {

                    // Clearing AgentIsUp stops new requests from being queued while the pipe is
                    // down.
                    AgentIsUp = false;
                    lock (lockrequestsDictionary)
                    {
                        requestsQueue.Clear();
                    }
                    WriteToEventLog("Renbera module stopped running because it can't connect to the client");

                    // The connection is checked once a minute, and the module stays paused until a
                    // check succeeds.
                    while (true)
                    {
                        Thread.Sleep(1000 * 60);
                        if (PipeClient.CheckConnection())
                        {
                            WriteToEventLog("Renbera module start running connection success");
                            AgentIsUp = true;
                            break;

                        }

                    }

                    // The jump back to restart reuses this stack frame, so repeated restarts do
                    // not deepen the stack.
                    goto restart;
                }
                else
                {


                    // This branch covers no recorded failure, or one less than an hour old. The
                    // queued data is discarded and the loop starts over after 3 s.
                    WriteToEventLog("Renbera Clear Request");

                    lock (lockrequestsDictionary)
                    {
                        requestsQueue.Clear();
                    }
                    Thread.Sleep(3000);
                    goto restart;
                }
            }
            catch { }

        }






        /// <summary>
        /// Returns the request body as text, an empty string, or a bracketed placeholder. The
        /// placeholder gives the size for bodies over maxSizeBytes (1048576 bytes, 1 MiB) and the
        /// message when reading fails. Callers HtmlEncode the result before storing it.
        /// </summary>
        private string ReadRequestBody(HttpRequest request, int maxSizeBytes = 1048576)
        {
            try
            {
                // Check content length
                if (request.ContentLength <= 0)
                    return string.Empty;
                
                // Example: a 2,000,000-byte upload returns "[Request body too large: 2000000
                // bytes]" without reading the stream.
                if (request.ContentLength > maxSizeBytes)
                {
                    return $"[Request body too large: {request.ContentLength} bytes]";
                }

                // Check if we can read the input stream
                if (!EntityBodyReadable(request))
                    return string.Empty;

                // Safely read without consuming the stream
                if (request.InputStream != null && request.InputStream.CanSeek)
                {
                    // The stream's position is restored in the finally block, so the handler or
                    // model binding reads the body from where it was.
                    long originalPosition = request.InputStream.Position;
                    try
                    {
                        request.InputStream.Position = 0;
                        // leaveOpen keeps the request stream usable after the reader is disposed.
                        // BOM detection overrides the UTF-8 default when a byte order mark is
                        // present.
                        using (var reader = new StreamReader(request.InputStream, System.Text.Encoding.UTF8, 
                            detectEncodingFromByteOrderMarks: true, bufferSize: 4096, leaveOpen: true))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                    finally
                    {
                        // Reset position for downstream processing
                        request.InputStream.Position = originalPosition;
                    }
                }

                // A stream that cannot seek is not read, because reading it would consume the body
                // that downstream code needs.
                return string.Empty;
            }
            catch (Exception ex)
            {
                WriteToEventLog("Error reading request body safely: " + ex.Message);
                // OnEndRequest looks for this prefix and tries the read again.
                return "[Error reading body: " + ex.Message + "]";
            }
        }

        /// <summary>
        /// Kept out of ReadRequestBody: Mono's System.Web has no ReadEntityBodyMode, and a method
        /// that uses it fails as a whole (outside its own try) when it is compiled.
        /// </summary>
        private static bool EntityBodyReadable(HttpRequest request)
        {
            // Classic and None are the modes in which InputStream can still be read. Buffered and
            // Bufferless mean the body was taken through GetBufferedInputStream or
            // GetBufferlessInputStream.
            return request.ReadEntityBodyMode == ReadEntityBodyMode.Classic ||
                   request.ReadEntityBodyMode == ReadEntityBodyMode.None;
        }

        private string ReadRequestBodyOLD(HttpRequest request, int maxSizeBytes = 1048576)
        {
            if (request.ContentLength <= 0)
                return string.Empty;

            if (request.ContentLength > maxSizeBytes)
            {
                WriteToEventLog($"Request body too large: {request.ContentLength} bytes, limit: {maxSizeBytes}");
                return $"[Request body too large: {request.ContentLength} bytes]";
            }

            Stream inputStream = null;
            try
            {
                inputStream = request.GetBufferedInputStream();

                if (inputStream == null)
                    return string.Empty;

                inputStream.Position = 0;
                using (var reader = new StreamReader(inputStream, System.Text.Encoding.UTF8, false, 4096, leaveOpen: true))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                WriteToEventLog("Error reading request body: " + ex.Message);
                return "[Error reading body: " + ex.Message + "]";
            }
            finally
            {
                if (inputStream != null)
                {
                    try
                    {
                        if (inputStream.CanSeek) inputStream.Position = 0;
                        byte[] buffer = new byte[8192];
                        while (inputStream.Read(buffer, 0, buffer.Length) > 0) ;
                        if (inputStream.CanSeek) inputStream.Position = 0;
                    }
                    catch { }
                }
            }
        }




        public static void WriteToEventLog(string message)
        {

            try
            {

            }
            catch { }
        }

        /// <summary>
        /// Builds the request's record at BeginRequest, links it to the request through
        /// Items["Current"] and queues it at once, so the drain loop can report the request while
        /// it is still running.
        /// </summary>
        public void OnBeginRequest(object source, EventArgs e)
        {
            int line = 0;

            try
            {
                if (AgentIsUp == false)
                    return;

                HttpApplication httpApplication = (HttpApplication)source;

                HttpRequest request = httpApplication.Context.Request;
                if (!ValidRequest(request))
                    return;

                // Prevent duplicate processing if module is registered twice
                if (httpApplication.Context.Items.Contains(ALREADY_PROCESSED_KEY))
                {
                    // Already seen, skip to prevent hanging
                    return;
                }
                // The marker lives in the request's Items, so it covers only this request and is
                // gone when the request completes.
                httpApplication.Context.Items[ALREADY_PROCESSED_KEY] = true;


                // NOTE: We do NOT read the body here in OnBeginRequest because it can cause
                // request stream locking issues in IIS Classic Pipeline mode.
                // The body is read in OnEndRequest instead after model binding has completed.

                string uniqueid = Guid.NewGuid().ToString();
                string requestEnc = string.Empty;

                try
                {

                    // No EndTime is set, so Duration measures up to the current time until an end
                    // handler closes the entry.
                    IISRequestData context = new IISRequestData
                    {
                        Body = HttpUtility.HtmlEncode(requestEnc),
                        HttpRequest = request,
                        UniqueId = uniqueid,
                        StartTime = DateTime.UtcNow,
                        StartTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                        ClientIp = request.ServerVariables["REMOTE_ADDR"],
                        Url = request.RawUrl,
                        Port = request.Url.Port.ToString(),
                        ContentType = request.ContentType ?? string.Empty,
                        WebSiteName = request.Url.Host,
                        Method = request.HttpMethod,

                    };
                   
                    // The end and error handlers find this same object through Items["Current"];
                    // it is the only link between them.
                    httpApplication.Context.Items["Current"] = context;

                    lock (lockrequestsDictionary)
                    {
                        requestsQueue.Enqueue(context);
                    }

                }
                catch (Exception ex)
                {
                    
                    // If building the entry fails, a synthetic finished 500 entry carrying the
                    // error text is queued instead. It is dated a minute back so the next pass
                    // picks it up.
                    DateTime starttime = DateTime.UtcNow.AddMinutes(-1);

                    IISRequestData context = new IISRequestData
                    {
                        Body = "RenbeRa Error - " + ex.Message,
                        HttpRequest = null,
                        UniqueId = "99999",
                        StartTime = starttime,
                        StartTimeString = starttime.ToString("yyyy-MM-dd HH:mm:ss"),
                        ClientIp = "0.0.0.0",
                        Url = "/RenbeRa/Test",
                        Port = "443",
                        ContentType = "Json",
                        WebSiteName = "Local",
                        Method = "Post",
                        EndTime = DateTime.UtcNow,
                        EndTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                        Status = HttpStatusCode.InternalServerError.ToString(),
                        StatusCode = 500,

                    };

                    context.End = true;

                    lock (lockrequestsDictionary)
                    {
                        requestsQueue.Enqueue(context);
                    }
                }


            }
            catch (Exception ex)
            {

                WriteToEventLog(string.Format("Renbera module OnBeginRequest line-{0}: {1} {2}", line, ex.Message, ex.StackTrace));
            }
        }
        /// <summary>
        /// Runs at PostRequestHandlerExecute. It fills in the record created at begin-request, once
        /// the handler has run and model binding has read the body.
        /// </summary>
        public void OnEndRequest(object source, EventArgs e)
        {
            try
            {


                HttpApplication httpApplication = (HttpApplication)source;

                HttpResponse response = httpApplication.Context.Response;

                var requestData = (IISRequestData)httpApplication.Context?.Items["Current"];

                if (requestData != null)
                {
                    // Capture body if not already captured (e.g., for GET requests)
                    if (string.IsNullOrEmpty(requestData.Body) || requestData.Body.StartsWith("[Error reading body"))
                    {
                        // The read is tried again when the body is empty or when an earlier read
                        // left the error placeholder.
                        string requestBody = ReadRequestBody(httpApplication.Context.Request);
                        if (!string.IsNullOrEmpty(requestBody))
                        {
                            requestData.Body = HttpUtility.HtmlEncode(requestBody);
                        }
                    }
                    
                    requestData.HttpResponse = response;
                    requestData.StatusCode = response.StatusCode;
                    requestData.Status = response.Status;
                    // Only this handler records SubStatusCode. If the handler stage is skipped,
                    // the value stays 0.
                    requestData.SubStatusCode = response.SubStatusCode;
                    requestData.End = true;
                    requestData.EndTime = DateTime.UtcNow;
                    requestData.EndTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                    // The headers are copied here for the same reason as in context_EndRequest:
                    // the drain thread serialises the entry later.
                    requestData.ResponseHeaderValues = new System.Collections.Specialized.NameValueCollection(response.Headers);
                    try
                    {
                        requestData.ResponseMessage = response.Output.ToString();
                    }
                    catch  { }

                }
            }
            catch (Exception ex)
            {

                WriteToEventLog("Renbera module OnEndRequest " + ex.Message);
            }
        }



        public void OnEndRequestOLD(object source, EventArgs e)
        {
            try
            {


                HttpApplication httpApplication = (HttpApplication)source;

                HttpResponse response = httpApplication.Context.Response;

                var requestData = (IISRequestData)httpApplication.Context?.Items["Current"];

                if (requestData != null)
                {
                    requestData.HttpResponse = response;
                    requestData.StatusCode = response.StatusCode;
                    requestData.Status = response.Status;
                    requestData.SubStatusCode = response.SubStatusCode;
                    requestData.End = true;
                    requestData.EndTime = DateTime.UtcNow;
                    requestData.EndTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
                    try
                    {
                        requestData.ResponseMessage = response.Output.ToString();
                    }
                    catch { }

                }


            }
            catch (Exception ex)
            {


                WriteToEventLog("Renbera module OnEndRequest " + ex.Message);
            }
        }




        /// <summary>
        /// Returns false for WebSocket upgrades, server-sent event streams and any path containing
        /// "signalr" in any case, such as "/SignalR/negotiate". These connections stay open, so the
        /// drain loop would otherwise report them as running on every pass.
        /// </summary>
        private bool ValidRequest(HttpRequest request)
        {

            if ((request.Headers["Upgrade"] ?? string.Empty).IndexOf("websocket", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    (request.Headers["Accept"] ?? string.Empty).IndexOf("text/event-stream", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    request.Url.AbsolutePath.ToLower().Contains("signalr"))

            {
                return false;
            }


            return true;


        }








    }
}
