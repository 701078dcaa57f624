using System;
using System.Diagnostics.Tracing;
using System.Web;
using Renbera.Agent.Module.IIS_Data;

namespace Renbera.Agent.Module.IIS_Data_V4.OutboundListener
{
    /// <summary>
    /// Records outbound HttpWebRequest calls of the current request from the .NET Framework's
    /// FrameworkEventSource (NetClient keyword): GetResponseStart opens an HttpRequestAction,
    /// GetResponseStop closes it with its status code. Steps aside while the instrumentation
    /// patches HttpWebRequest itself.
    /// </summary>
    public class HttpEventListener : EventListener
    {
        private const string FrameworkEventSourceName = "System.Diagnostics.Eventing.FrameworkEventSource";
        private const EventKeywords NetClientKeyword = (EventKeywords)0x4;
        private const int GetResponseStartEventId = 140;
        private const int GetResponseStopEventId = 141;

        public HttpEventListener()
        {
            AimModule.WriteToEventLog("Renbera V4 module HttpEventListener Start");
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource != null && eventSource.Name == FrameworkEventSourceName)
                EnableEvents(eventSource, EventLevel.Informational, NetClientKeyword);
            base.OnEventSourceCreated(eventSource);
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            if (eventData?.Payload == null || eventData.Payload.Count == 0) return;
            if (InstrumentationBridge.Covers("Http")) return;
            try
            {
                var request = HttpContext.Current?.Items["Current"] as IISRequestData;
                if (request == null) return;
                // The first payload value is the id of the HttpWebRequest; start and stop pair on it.
                string id = Convert.ToString(eventData.Payload[0]);
                if (eventData.EventId == GetResponseStartEventId)
                {
                    request.AddAction(new HttpRequestAction
                    {
                        Id = id,
                        RequestUrl = eventData.Payload.Count > 1 ? Convert.ToString(eventData.Payload[1]) : string.Empty,
                        StartTime = DateTime.UtcNow.Ticks
                    });
                }
                else if (eventData.EventId == GetResponseStopEventId)
                {
                    var action = request.FindLastAction<HttpRequestAction>(a => a.Id == id && a.Running);
                    if (action == null) return;
                    action.EndTime = DateTime.UtcNow.Ticks;
                    // Payload: id, success, synchronous, statusCode.
                    if (eventData.Payload.Count > 3)
                    {
                        action.StatusCode = Convert.ToInt32(eventData.Payload[3]);
                        action.Status = ((System.Net.HttpStatusCode)action.StatusCode).ToString();
                    }
                }
            }
            catch { /* Never let event parsing break the request */ }
        }
    }
}
