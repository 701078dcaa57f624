/*
 * Records each outbound HTTP request as an action on the request currently being tracked, when the
 * "System.Net.Http.Request" diagnostic event arrives. The event payload is viewed through
 * TypedData to reach the HttpRequestMessage. A new Guid is written into the message's Properties
 * under "requestId", so the same message is recorded at most once. Headers, URL, method and, for
 * byte-array content, the body are captured, and any exception is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Module.DiagnosticListeners;

namespace Module.HttpListener
{
    internal sealed class OutboundHttpRequestObserver : BaseDiagnosticListenerObserver, OutboundDiagnosticListener.IOutboundHttpObserver
    {
        public override void OnNext(KeyValuePair<string, object> value)
        {
            // Any failure while reading the message, such as a null RequestUri, drops the action
            // without a trace.
            try
            {
                if (value.Key == "System.Net.Http.Request")
                {
                    var data = GetValueAs<TypedData>(value.Value);
                    if (data != null && data.Request != null && data.Request.Properties != null &&
                        CurrentRequest != null)
                    {
                        // The "requestId" marker is both the duplicate guard and the action's Id,
                        // so a message seen a second time adds nothing.
                        if (!data.Request.Properties.ContainsKey("requestId"))
                        {
                            var requestId = Guid.NewGuid();
                            data.Request.Properties["requestId"] = requestId;
                            var actions = CurrentRequest.Actions;
                            // RequestBody is read only for ByteArrayContent (StringContent
                            // included), blocking on ReadAsStringAsync; other content records "".
                            // HeaderSize counts characters of the header text, not bytes.
                            actions.Add(new HttpRequestAction
                            {
                                StartTime = DateTime.UtcNow.Ticks,
                                Headers = data.Request.Headers.ToDictionary(e => e.Key, e => e.Value),
                                RequestBody = data.Request.Content is ByteArrayContent
                                    ? data.Request.Content.ReadAsStringAsync().Result
                                    : "",
                                HeaderSize = data.Request.Headers.ToString().Length,
                                RequestUrl = data.Request.RequestUri.ToString(),
                                Method = data.Request.Method.Method,
                                Id = requestId.ToString()
                            });
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private class TypedData
        {
            public HttpRequestMessage Request;
            public long Timestamp;
        }
    }
}
