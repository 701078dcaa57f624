/*
 * Hooks request monitoring into the process at startup. Initialize creates the logger, subscribes
 * the diagnostic listeners, starts instrumentation and launches one background worker. The worker
 * and the listener observers share two static collections on BaseDiagnosticListenerObserver: a
 * queue of request records and a list of finished ones. The worker repeatedly drains the queue,
 * keeps a small sample of finished requests plus slow, failed or still-running ones, requeues
 * unfinished ones and passes the batch to PipeClient.SendRequest. When sending stops it waits,
 * probing the pipe if failures are old enough, then starts its whole cycle again.
 */
using Module.DiagnosticListeners;
using Module.Reflection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

internal class StartupHook
{
    /// <summary>
    /// The lock together with InitAPMAgent ensures the worker thread is started at most once, even
    /// if Initialize runs again.
    /// </summary>
    private static readonly object InitializationLock = new object();
    private static bool InitAPMAgent = true;
    private static int ClearRequest = 0;
    private static bool firsttime = true;
    private static bool run = true;
    /// <summary>
    /// False while the worker is waiting for the pipe to come back after long failures, true
    /// otherwise.
    /// </summary>
    private static bool AgentIsUp = true;
    
    private static Thread checkRequestThread = null;
    /// <summary>
    /// Assigned by Initialize before the worker starts. PipeClient also logs through it, so
    /// Initialize must run before any send.
    /// </summary>
    public static SoltaRen.StartupHookLogger Logger;

    public static void Initialize()
    {
        Logger = SoltaRen.StartupHookLogger.Create();
        Logger.WriteLine($"Renbera AspNetCore module start  {Assembly.GetExecutingAssembly().GetName().Version}");
        
        try
        {
            // Run instrumentation code for IIS
            Module.DiagnosticListeners.DiagnosticListeners diagnosticListeners = new Module.DiagnosticListeners.DiagnosticListeners();
            // The completion handler is attached before subscribing, so it is already in place
            // when listeners start reporting.
            diagnosticListeners.OnRequestCompleted += onRequestCompleted;

            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(diagnosticListeners);
            // Instrumentation messages go to the same logger with a fixed prefix.
            Module.DiagnosticListeners.InstrumentationBridge.TryStart(message => Logger.WriteLine("Renbera instrumentation: " + message));

            lock (InitializationLock)
            {
                if (InitAPMAgent)
                {
                    checkRequestThread = new Thread(new ThreadStart(CheckRequestDictionary));
                    checkRequestThread.Priority= System.Threading.ThreadPriority.Highest;
                    // A foreground thread would keep the app's process alive after it stops.
                    checkRequestThread.IsBackground = true;
                    checkRequestThread.Start();
                }
                // The flag is cleared after the first attempt whether or not a thread was started.
                InitAPMAgent = false;
            }
        }
        catch (System.Exception ex)
        {
            Logger.WriteLine($"Renbera AspNetCore module start failed: {ex.Message}");
            checkRequestThread = null;
        }
        finally
        {
            // The field is cleared on every path, so after Initialize the running worker is held
            // by no field here.
            checkRequestThread = null;
        }
    }

    /// <summary>
    /// Serializes the finished request with the same IScopedAction converters that SendRequest
    /// uses. Any error is swallowed so the event source never sees it.
    /// </summary>
    private static void onRequestCompleted(IISRequestData requestData)
    {
        try
        {
            var json = JsonSerializer.Serialize(requestData, typeof(IISRequestData), new JsonSerializerOptions()
            {
                Converters = {
                                new StaticTypeMapConverter<IScopedAction, DatabaseAction>(),
                                new StaticTypeMapConverter<IScopedAction, HttpRequestAction>()
                            },
                WriteIndented = true
            });
        }
        catch (System.Exception ex)
        {
        }
    }

    /// <summary>
    /// Every 3 seconds this drains the shared queue, picks requests to report, requeues unfinished
    /// ones and sends the batch. The loop ends when a send fails or the pipe has been failing for 7
    /// days. Then it waits and starts again from the top (restart), on the same stack frame.
    /// </summary>
    private static void CheckRequestDictionary()
    {
        // Jumped back to from the recovery block at the end. Each pass rebuilds the culture, the
        // test record, the sample quota and its refill time.
        restart:
        List<IISRequestData> requestData = new List<IISRequestData>();
        // SendRequest later switches this thread to en-US, so this setting holds only until the
        // first send of each pass.
        var culture = System.Globalization.CultureInfo.CreateSpecificCulture("pt-PT");
        System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        try
        {
            DateTime start = DateTime.UtcNow.AddMinutes(-1);
            // The test record starts one minute ago and is already ended with status 200. With a
            // full quota it is taken as a sample on the first drain, so the first batch always
            // carries it.
            IISRequestData testRequest = new IISRequestData()
            {
                Body = "RenbeRa Test",
                RequestHeaders = new Dictionary<string, string>() { ["RenbeRa"] = "RenbeRa Test" },
                UniqueId = "99999",
                StartTime = start,
                StartTimeString = start.ToString("yyyy-MM-dd HH:mm:ss"),
                ClientIp = "1.0.0.0",
                Url = "/RenbeRa/Test",
                Port = "443",
                ContentType = "Json",
                WebSiteName = "Local",
                Method = "Post",
                End = true,
                EndTime = DateTime.UtcNow,
                EndTimeString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                Status = System.Net.HttpStatusCode.OK.ToString(),
                StatusCode = 200
            };

            testRequest.End = true;

            BaseDiagnosticListenerObserver.RequestDatas.Enqueue(testRequest);
            // Up to 5 finished requests are sampled in the first window. Once quotaRefillTime
            // passes, the quota is reset to 3 and the next refill is 5 minutes later.
            var sampleQuota = 5;

            DateTime quotaRefillTime = DateTime.UtcNow.AddMinutes(5);
            do
            {
                // Envia os pedidos ao final de 3s
                try
                {
                    // Requests whose StartTime is more than 3 seconds in the future end the drain
                    // and wait for a later pass.
                    DateTime drainCutoff = DateTime.UtcNow.AddSeconds(3);
                    requestData = new List<IISRequestData>();
                    IISRequestData currentRequest = null;
                    bool draining = true;
                    List<IISRequestData> newRequests = new List<IISRequestData>();
                    while (draining && BaseDiagnosticListenerObserver.RequestDatas != null && BaseDiagnosticListenerObserver.RequestDatas.Count > 0)
                    {
                        try
                        {
                            // If Dequeue throws, the record is treated as null and the loop checks
                            // Count again.
                            currentRequest = BaseDiagnosticListenerObserver.RequestDatas.Dequeue();
                        }
                        catch
                        {
                            currentRequest = null;
                        }
                        if (currentRequest != null)
                        {
                            // The record that ends the drain is requeued after the loop. Any
                            // records behind it stay in the queue untouched.
                            if (currentRequest.StartTime > drainCutoff)
                            {
                                draining = false;
                                newRequests.Add(currentRequest);
                                break;
                            }

                            if (DateTime.UtcNow > quotaRefillTime)
                            {
                                quotaRefillTime = DateTime.UtcNow.AddMinutes(5);
                                sampleQuota = 3;
                            }

                            #region check if Title
                            // A finished request with quota left is reported whatever its status.
                            // With a quota of 1, a finished 200 takes the slot, and the next
                            // finished 200 falls through and is dropped unless it is slow.
                            if (sampleQuota > 0 && currentRequest.End)
                            {
                                sampleQuota--;
                                requestData.Add(currentRequest);
                            }
                            else
                            #endregion check if Title
                            {

                                #region Request

                                //Send Request if is diferent from 200 or 304
                                if (currentRequest.Duration >= 3 || (currentRequest.End && (currentRequest.StatusCode != 200 && currentRequest.StatusCode != 304)))
                                {
                                    // StatusCode 0 marks a request with no response yet. At
                                    // Duration 720 or more, the label "Long Request" replaces
                                    // "Running".
                                    if (currentRequest.StatusCode == 0)
                                        currentRequest.Status = "Running";

                                    if (currentRequest.Duration >= 720 && currentRequest.StatusCode == 0)
                                        currentRequest.Status = "Long Request";


                                    requestData.Add(currentRequest);
                                }

                                // Se não acabou coloca na lista de request para depois não estar a conferir os que perdurarem que sejam requests normal durante muito tempo
                                if (!currentRequest.End && currentRequest.Duration <= 720)
                                {
                                    // Unfinished requests with Duration up to 720 go back to the
                                    // queue to be checked on the next pass.
                                    newRequests.Add(currentRequest);
                                }
                                // Se acabou remove da lista de request terminados antes de 10 minutos
                                else
                                {
                                    // Finished requests, and unfinished ones past 720, leave the
                                    // queue here. FinishedRequestDatas loses this id and every
                                    // entry that started more than 13 minutes ago. Sampled
                                    // requests skip this cleanup.
                                    BaseDiagnosticListenerObserver.FinishedRequestDatas.RemoveAll(e => e.UniqueId == currentRequest.UniqueId);
                                    BaseDiagnosticListenerObserver.FinishedRequestDatas.RemoveAll(e => e.StartTime < DateTime.UtcNow.AddMinutes(-13));
                                }



                                #endregion Request
                            }
                        }
                    }

                    //Coloca no dicionario os requestsdatas que é para ficar para a proxima iteração
                    foreach (var item in newRequests)
                        BaseDiagnosticListenerObserver.RequestDatas.Enqueue(item);

                    // An empty batch sends nothing. A failed send breaks out of the loop: the
                    // finally sleep still runs, and the batch is not requeued.
                    if (requestData != null && requestData.Count > 0)
                    {
                        if (RenbeRa.Agent.Module.AspNetCore.PipeClient.SendRequest(new IISRequestDataList() { List = requestData }) == false)
                        {
                            break;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // clear dic
                    try
                    {
                        // Any error in a pass discards all pending and finished records. The
                        // nested catch repeats the clear if the check itself throws.
                        if (BaseDiagnosticListenerObserver.RequestDatas != null && BaseDiagnosticListenerObserver.RequestDatas.Count > 0)
                        {
                            BaseDiagnosticListenerObserver.RequestDatas.Clear();
                            BaseDiagnosticListenerObserver.FinishedRequestDatas.Clear();
                        }
                    }
                    catch (System.Exception exc)
                    {
                        BaseDiagnosticListenerObserver.RequestDatas.Clear();
                        BaseDiagnosticListenerObserver.FinishedRequestDatas.Clear();
                    }
                }
                finally
                {
                    // This sleep sets the 3-second cadence between passes.
                    System.Threading.Thread.Sleep(3000);
                }

            } while (run && (!RenbeRa.Agent.Module.AspNetCore.PipeClient.lastTimeFailedToConnect.HasValue || (System.DateTime.Now - RenbeRa.Agent.Module.AspNetCore.PipeClient.lastTimeFailedToConnect.Value).TotalDays < 7));
        }
        catch
        {
        }

        try 
        {
            // Reached after a failed send or the 7-day limit. If failures began at least an hour
            // ago, the worker clears all records and probes the pipe once a minute until a probe
            // succeeds. Otherwise it waits 10 seconds. Either way it restarts, queueing a new test
            // record.
            if (RenbeRa.Agent.Module.AspNetCore.PipeClient.lastTimeFailedToConnect.HasValue && (System.DateTime.Now - RenbeRa.Agent.Module.AspNetCore.PipeClient.lastTimeFailedToConnect.Value).TotalHours >= 1)
            {
                AgentIsUp = false;
                if (BaseDiagnosticListenerObserver.RequestDatas != null)
                {
                    BaseDiagnosticListenerObserver.RequestDatas.Clear();
                    BaseDiagnosticListenerObserver.FinishedRequestDatas.Clear();
                }

                do
                {
                    System.Threading.Thread.Sleep(1 * 60 * 1000); // 1 minuto
                    // A successful probe leaves lastTimeFailedToConnect set; only a successful
                    // SendRequest write clears it.
                    if (RenbeRa.Agent.Module.AspNetCore.PipeClient.CheckConnection())
                    {
                        AgentIsUp = true;
                        break;
                    }
                }
                while (true);

                // The restart jumps within the same method call, so no extra stack frame builds
                // up.
                goto restart;
            }
            else
            {
                System.Threading.Thread.Sleep(10 * 1000); // 10seg
                Logger.WriteLine("Renbera Clear Request");
                goto restart;
            }
        }
        catch
        {
        }
    }
}
