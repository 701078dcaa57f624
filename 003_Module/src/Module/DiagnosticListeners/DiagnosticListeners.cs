/*
 * Routes each DiagnosticListener to observers by its name and turns ASP.NET Core hosting events
 * into IISRequestData records. A record is created and queued on BeginRequest and kept in the
 * AsyncLocal CurrentRequest, so later events in the same async flow find it. EndRequest, or a
 * hosting-level unhandled exception, fills in the response fields, marks the record as ended,
 * clears CurrentRequest and raises OnRequestCompleted through RequestCompleted.
 */
using Microsoft.AspNetCore.Http;
using Module.HttpListener;
using Module.OracleClient;
using Module.Reflection;
using Module.SqlClient;
using Module.SqlEntity;
using RenbeRa.Agent.Module.AspNetCore.DiagnosticListeners.ExceptionDiagnosticListener;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace Module.DiagnosticListeners
{
    /// <summary>
    /// Subscribed to DiagnosticListener.AllListeners: gives each listener the observers of its
    /// events.
    /// </summary>
    public class DiagnosticListeners : IObserver<DiagnosticListener>
    {
        /// <summary>
        /// Invoked synchronously on the request's flow from inside the observer's try block, so an
        /// exception from a handler is swallowed and stops any handlers after it.
        /// </summary>
        public event Action<IISRequestData> OnRequestCompleted;

        public void OnNext(DiagnosticListener listener)
        {
            // Four names match exactly; every other name falls to the Oracle check in the default
            // branch.
            switch (listener.Name)
            {
                case "Microsoft.AspNetCore":
                    listener.Subscribe(new AspNetCoreRequestObserver(this));
                    // Both observers receive every event of the listener.
                    listener.Subscribe(new ExceptionHandlingObserver());
                    break;
                case "HttpHandlerDiagnosticListener":
                    listener.Subscribe(new OutboundHttpRequestObserver());
                    listener.Subscribe(new OutboundHttpResponseObserver());
                    break;
                case "SqlClientDiagnosticListener":
                    listener.Subscribe(new SqlClientObserver());
                    break;
                case "Microsoft.EntityFrameworkCore":
                    listener.Subscribe(new SqlEntityObserver());
                    break;
                default:
                    // A case-insensitive substring test, so "Oracle" anywhere in the name matches.
                    if (listener.Name.IndexOf("Oracle", StringComparison.OrdinalIgnoreCase) >= 0)
                        listener.Subscribe(new OracleObserver());
                    break;
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        internal void RequestCompleted(IISRequestData request)
        {
            OnRequestCompleted?.Invoke(request);
        }
    }

    /// <summary>
    /// Records each incoming ASP.NET Core request. It is queued when it begins, so the sender
    /// thread can report it while it runs, and completed in place when it ends.
    /// </summary>
    internal sealed class AspNetCoreRequestObserver : BaseDiagnosticListenerObserver
    {
        private readonly DiagnosticListeners listeners;

        public AspNetCoreRequestObserver(DiagnosticListeners listeners)
        {
            this.listeners = listeners;
        }

        public override void OnNext(KeyValuePair<string, object> value)
        {
            try
            {
                // Any other event key is ignored.
                switch (value.Key)
                {
                    case "Microsoft.AspNetCore.Hosting.BeginRequest":
                        // A payload without an HttpContext gives null, so BeginRequest throws on
                        // context.Request, the catch below absorbs it, and no record is made.
                        BeginRequest(PropertyFetcher.Fetch(value.Value, "httpContext") as HttpContext);
                        break;
                    case "Microsoft.AspNetCore.Hosting.EndRequest":
                        EndRequest(PropertyFetcher.Fetch(value.Value, "httpContext") as HttpContext);
                        break;
                    case "Microsoft.AspNetCore.Diagnostics.UnhandledException":
                    case "Microsoft.AspNetCore.Hosting.UnhandledException":
                        var exception = PropertyFetcher.Fetch(value.Value, "exception") as Exception;
                        // The exception is recorded only when a request is current in this async
                        // flow.
                        if (CurrentRequest != null && exception != null)
                            CurrentRequest.Exception = new ExceptionObject(exception.Message, exception.StackTrace);
                        // The host raises no EndRequest for an exception that reached it.
                        if (value.Key == "Microsoft.AspNetCore.Hosting.UnhandledException")
                            EndRequest(PropertyFetcher.Fetch(value.Value, "httpContext") as HttpContext);
                        // Diagnostics.UnhandledException only records the exception; the request
                        // is still completed by the EndRequest the host raises later.
                        break;
                }
            }
            catch
            {
            }
        }

        private void BeginRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            // One timestamp feeds both StartTime and its string, so the two always agree.
            DateTime start = DateTime.UtcNow;
            var requestData = new IISRequestData
            {
                UniqueId = Guid.NewGuid().ToString(),
                StartTime = start,
                StartTimeString = start.ToString("yyyy-MM-dd HH:mm:ss"),
                ClientIp = context.Connection.RemoteIpAddress?.ToString(),
                Url = request.Path + request.QueryString,
                Port = (request.Host.Port ?? context.Connection.LocalPort).ToString(),
                ContentType = request.ContentType ?? string.Empty,
                WebSiteName = request.Host.Host,
                Method = request.Method,
                RequestHeaders = request.Headers.ToDictionary(e => e.Key, e => e.Value.ToString()),
                BodySize = request.ContentLength ?? 0
            };
            // This must be set before any later event in the flow; because AsyncLocal holds it,
            // awaited continuations of this request see the same record.
            CurrentRequest = requestData;
            // The record is queued at begin, not at end, so the sender can report it while it is
            // still running.
            RequestDatas.Enqueue(requestData);
        }

        private void EndRequest(HttpContext context)
        {
            IISRequestData requestData = CurrentRequest;
            // Null when the request already ended in this flow, so a second end event does
            // nothing.
            if (requestData == null || context == null)
                return;
            HttpResponse response = context.Response;
            requestData.StatusCode = response.StatusCode;
            // A known code gets its enum name (404 gives "NotFound"); an undefined code such as
            // 499 stays "499".
            requestData.Status = ((HttpStatusCode)response.StatusCode).ToString();
            requestData.ResponseHeaders = response.Headers.ToDictionary(e => e.Key, e => e.Value.ToString());
            // ContentLength is null when no length was set, for example on a chunked response, and
            // that is recorded as 0.
            requestData.ResponseSize = response.ContentLength ?? 0;
            requestData.EndTime = DateTime.UtcNow;
            requestData.EndTimeString = requestData.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
            // End is set last: the sender reads it before Duration and the status.
            requestData.End = true;
            // Cleared so that events raised later in this flow do not attach to a finished
            // request.
            CurrentRequest = null;
            listeners.RequestCompleted(requestData);
        }
    }
}
