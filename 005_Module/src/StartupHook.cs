/*
 * Hooks the app's diagnostic events and runs one background worker that forwards selected request
 * records to the local pipe through PipeClient. Initialize builds the shared Logger, subscribes a
 * DiagnosticListeners observer to all DiagnosticListener instances, and starts
 * CheckRequestDictionary. The worker seeds the shared queue
 * BaseDiagnosticListenerObserver.RequestDatas with a test request, then about every three seconds
 * drains it, picks requests to send, puts still-running ones back and sends the batch. When a send
 * fails, it either waits and restarts or, after an hour of failures, clears the queues and probes
 * the pipe every minute until it answers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;
using SoltaRen;
using RenbeRa.Agent.Module.AspNetCore;
using Module.DiagnosticListeners;

internal class StartupHook
{
    /// <summary>
    /// Shared with PipeClient, which writes through it, so Initialize must assign it before any
    /// send.
    /// </summary>
    public static StartupHookLogger Logger;
    private static readonly object InitializationLock = new object();
    private static bool InitAPMAgent = true;
    private static int ClearRequest = 0;
    private static bool firsttime = true;
    private static bool run = true;
    private static bool AgentIsUp = true;

    static Thread checkRequestThread = null;

    public static void Initialize()
    {
        Logger = StartupHookLogger.Create();
        Logger.WriteLine($"Renbera AspNetCore module start  {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}");

        try
        {
            var diagnosticListeners = new DiagnosticListeners();
            diagnosticListeners.OnRequestCompleted += onRequestCompleted;

            DiagnosticListener.AllListeners.Subscribe(diagnosticListeners);

            // The lock and the InitAPMAgent flag let the worker start only once, even if
            // Initialize runs repeatedly or concurrently.
            lock (InitializationLock)
            {
                if (InitAPMAgent)
                {
                    checkRequestThread = new Thread(CheckRequestDictionary);
                    checkRequestThread.Priority = ThreadPriority.Highest;
                    // A foreground thread would keep the app's process alive after it stops.
                    checkRequestThread.IsBackground = true;
                    checkRequestThread.Start();
                }
                InitAPMAgent = false;
            }

        }
        catch (Exception ex)
        {
            Logger.WriteLine($"Renbera AspNetCore module start failed: {ex.Message}");
            checkRequestThread = null;
        }
        finally
        {
            checkRequestThread = null;
        }
    }

    private static void onRequestCompleted(IISRequestData requestData)
    {
    }

    private static void CheckRequestDictionary()
    {
        // Each restart seeds a new test request and resets the sampling quota.
        restart:
        List<IISRequestData> requestData = new List<IISRequestData>();
        System.Globalization.CultureInfo info = System.Globalization.CultureInfo.CreateSpecificCulture("pt-PT");
        Thread.CurrentThread.CurrentCulture = info;

        try
        {
            var start = DateTime.UtcNow.AddMinutes(-1);
            // The test request is dated one minute back and has already ended, so it passes the
            // drain cutoff and is taken by the sampling quota on the first pass. This sends
            // something through the pipe right away, and a successful send also clears a recorded
            // failure timestamp.
            var diagnostic = new IISRequestData
            {
                Body = "RenbeRa Test",
                RequestHeaders = new Dictionary<string, string> { ["RenbeRa"] = "RenbeRa Test" },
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
                Status = HttpStatusCode.OK.ToString(),
                StatusCode = 200
            };
            diagnostic.End = true;
            BaseDiagnosticListenerObserver.RequestDatas.Enqueue(diagnostic);

            // The first window allows 5 ended requests to be sent regardless of status; after each
            // five-minute window the quota is reset to 3. The refill is checked only when a
            // request is dequeued.
            int sampleQuota = 5;
            DateTime quotaRefillTime = DateTime.UtcNow.AddMinutes(5);

            do
            {
                try
                {
                    // Requests starting after this cutoff, three seconds past the start of the
                    // pass, end the drain and are put back for a later pass.
                    DateTime drainCutoff = DateTime.UtcNow.AddSeconds(3);
                    requestData = new List<IISRequestData>();
                    IISRequestData currentRequest = null;
                    bool draining = true;
                    // Put-back requests are held aside and re-enqueued after the drain; enqueuing
                    // them inside the loop would let it dequeue them again and never finish.
                    var requestsReadd = new List<IISRequestData>();

                    while (draining && BaseDiagnosticListenerObserver.RequestDatas != null && BaseDiagnosticListenerObserver.RequestDatas.Count > 0)
                    {
                        try
                        {
                            currentRequest = BaseDiagnosticListenerObserver.RequestDatas.Dequeue();
                        }
                        catch
                        {
                            currentRequest = null;
                        }

                        if (currentRequest != null)
                        {
                            if (currentRequest.StartTime > drainCutoff)
                            {
                                draining = false;
                                requestsReadd.Add(currentRequest);
                                break;
                            }

                            if (DateTime.UtcNow > quotaRefillTime)
                            {
                                quotaRefillTime = DateTime.UtcNow.AddMinutes(5);
                                sampleQuota = 3;
                            }

                            // Sampled requests skip the filters and the cleanup below.
                            if (sampleQuota > 0 && currentRequest.End)
                            {
                                sampleQuota--;
                                requestData.Add(currentRequest);
                                continue;
                            }

                            // Otherwise a request is sent only if Duration is 3 or more, or if it
                            // ended with a status other than 200 or 304. Example: an ended 500
                            // with Duration 1 is sent; an ended 200 with Duration 1 is dropped.
                            if (currentRequest.Duration >= 3 || (currentRequest.End &&
                                                                 (currentRequest.StatusCode != 200 && currentRequest.StatusCode != 304)))
                            {
                                // Requests with StatusCode 0 are labelled Running, or Long Request
                                // when Duration is 720 or more.
                                if (currentRequest.StatusCode == 0) currentRequest.Status = "Running";
                                if (currentRequest.Duration >= 720 && currentRequest.StatusCode == 0) currentRequest.Status = "Long Request";
                                requestData.Add(currentRequest);
                            }

                            // Unfinished requests with Duration up to 720 are put back, so one
                            // with Duration 5 is sent as Running on each pass until it ends. One
                            // past 720 is sent once as Long Request and not put back.
                            if (!currentRequest.End && currentRequest.Duration <= 720)
                            {
                                requestsReadd.Add(currentRequest);
                                continue;
                            }

                            // Drops this request's entries from the finished list, and any entry
                            // that started more than 13 minutes ago.
                            BaseDiagnosticListenerObserver.FinishedRequestDatas.RemoveAll(e => e.UniqueId == currentRequest.UniqueId);
                            BaseDiagnosticListenerObserver.FinishedRequestDatas.RemoveAll(e => e.StartTime < DateTime.UtcNow.AddMinutes(-13));
                        }
                    }

                    // Readd os metricos que nao foram efetuados no tempo definido.
                    foreach (var dRequest in requestsReadd)
                        BaseDiagnosticListenerObserver.RequestDatas.Enqueue(dRequest);

                    if (requestData != null && requestData.Count > 0)
                    {
                        // A failed send leaves the loop; the code after the loop then decides how
                        // to recover.
                        if (!RenbeRa.Agent.Module.AspNetCore.PipeClient.SendRequest(new IISRequestDataList { List = requestData }))
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error during a pass drops all queued and finished records instead of
                    // retrying them.
                    try
                    {
                        if (BaseDiagnosticListenerObserver.RequestDatas != null && BaseDiagnosticListenerObserver.RequestDatas.Count > 0)
                        {
                            BaseDiagnosticListenerObserver.RequestDatas.Clear();
                            BaseDiagnosticListenerObserver.FinishedRequestDatas.Clear();
                        }
                    }
                    catch (Exception exx)
                    {
                        BaseDiagnosticListenerObserver.RequestDatas.Clear();
                        BaseDiagnosticListenerObserver.FinishedRequestDatas.Clear();
                    }
                }
                finally
                {
                    // Paces passes about three seconds apart; it also runs when a failed send
                    // breaks the loop.
                    Thread.Sleep(3000);
                }
            } while (run &&
                    (RenbeRa.Agent.Module.AspNetCore.PipeClient.lastTimeFailedToConnect == null ||
                    (DateTime.Now - RenbeRa.Agent.Module.AspNetCore.PipeClient.lastTimeFailedToConnect.Value).TotalDays < 7));
        }
        catch
        {
        }

        try
        {
            // Se o agente ficar em baixo por 1h limpa requests e monitoriza se ele sobe.
            if (RenbeRa.Agent.Module.AspNetCore.PipeClient.lastTimeFailedToConnect != null
                && (DateTime.Now - RenbeRa.Agent.Module.AspNetCore.PipeClient.lastTimeFailedToConnect.Value).TotalHours >= 1)
            {
                AgentIsUp = false;
                if (BaseDiagnosticListenerObserver.RequestDatas != null)
                {
                    BaseDiagnosticListenerObserver.RequestDatas.Clear();
                    BaseDiagnosticListenerObserver.FinishedRequestDatas.Clear();
                }
                // Probes every minute. CheckConnection leaves lastTimeFailedToConnect set; it is
                // cleared only when the seeded test request is sent successfully after the
                // restart.
                while (true)
                {
                    Thread.Sleep(60000);
                    var isOnline = RenbeRa.Agent.Module.AspNetCore.PipeClient.CheckConnection();

                    if (isOnline == true)
                    {
                        AgentIsUp = true;
                        break;
                    }
                }

                goto restart;
            }
            else
            {
                // A send failure with no recorded connect failure, or with one under an hour old,
                // waits 10 s and restarts with a new test request.
                Thread.Sleep(10000);
                Logger.WriteLine("Renbera Clear Request");
                goto restart;
            }
        }
        catch
        {
        }
    }
}
