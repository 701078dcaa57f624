/*
 * Records outbound HTTP calls as actions on the current request by pairing two diagnostic events.
 * The request observer handles "System.Net.Http.Request": it tags the message's Properties with a
 * new Guid under "requestId" and adds an HttpRequestAction with that id. The response observer
 * handles "System.Net.Http.Response": it reads the same key back from the response's
 * RequestMessage, finds the matching action and fills in end time, status and sizes. A response
 * whose request was never tagged is ignored, and exceptions in either observer are discarded.
 */
using System;
using System.Collections.Generic;
using Module.DiagnosticListeners;
using Module.DiagnosticListeners.OutboundDiagnosticListener;
using System.Net.Http;
using System.Linq;

namespace Module.HttpListener
{
    internal sealed class OutboundHttpRequestObserver : BaseDiagnosticListenerObserver, IOutboundHttpObserver
    {
        /// <summary>
        /// Fields are read by position after reinterpretation, so their order must match the
        /// payload's layout.
        /// </summary>
        class TypedData
        {
            public HttpRequestMessage Request;
            public long Timestamp;
        }
        public override void OnNext(KeyValuePair<string, object> value)
        {
            try
            {
                if (value.Key == "System.Net.Http.Request")
                {
                    // The payload is reinterpreted as TypedData with no type check; its first field
                    // must be the request message for this to read correctly.
                    var data = GetValueAs<TypedData>(value.Value);
                    var request = base.CurrentRequest;
                    // gRPC calls are skipped only when the bridge reports it covers "grpc";
                    // otherwise they are recorded as ordinary HTTP actions.
                    if (IsGrpc(data?.Request) && InstrumentationBridge.Covers("grpc"))
                        return;
                    // The ContainsKey check keeps a message that is raised again from getting a
                    // second action, and without a current request there is nothing to attach the
                    // action to.
                    if (data?.Request?.Properties != null && request != null && !data.Request.Properties.ContainsKey("requestId"))
                    {
                        var requestId = Guid.NewGuid();
                        data.Request.Properties["requestId"] = requestId;
                        request.AddAction(new HttpRequestAction
                        {
                            ParentId = InstrumentationBridge.CurrentSegmentId(request),
                            StartTime = DateTime.UtcNow.Ticks,
                            Headers = data.Request.Headers.ToDictionary(e => e.Key, e => e.Value),
                            RequestBody = data.Request.Content is ByteArrayContent rc ? rc.ReadAsStringAsync().Result : "",
                            HeaderSize = data.Request.Headers.ToString().Length,
                            RequestUrl = data.Request.RequestUri.ToString(),
                            Method = data.Request.Method.Method,
                            Id = requestId.ToString(),
                        });
                    }                        
                }
            }
            catch
            {
            }
        }

        private static bool IsGrpc(HttpRequestMessage message) => message?.Content?.Headers.ContentType?.MediaType?.StartsWith("application/grpc", StringComparison.OrdinalIgnoreCase) == true;
    }

    internal sealed class OutboundHttpResponseObserver : BaseDiagnosticListenerObserver, IOutboundHttpObserver
    {
        class TypedData
        {
            public HttpResponseMessage Response;
            public long TimeStamp;
        }
        public override void OnNext(KeyValuePair<string, object> value)
        {
            try
            {
                if (value.Key == "System.Net.Http.Response")
                {
                    // The payload is reinterpreted the same way as in the request observer, with no
                    // type check.
                    var data = GetValueAs<TypedData>(value.Value);
                    object requestId = null;
                    // Comparing with true turns any null in the chain into "not found" rather than
                    // an exception.
                    if (data?.Response?.RequestMessage?.Properties?.TryGetValue("requestId", out requestId) == true)
                    {
                        // The stored value is the Guid set by the request observer, and it is
                        // matched by its string form because action ids are strings.
                        var action = base.CurrentRequest?.FindAction<HttpRequestAction>(((e) => e.Id == ((Guid)requestId).ToString()));
                        if (action != null)
                        {
                            action.ResponseHeaderSize = data.Response.Headers.ToString().Length;
                            // The size comes from the Content-Length header, so a response without
                            // that header records 0.
                            action.ResponseSize = data.Response.Content != null ? data.Response.Content.Headers.ContentLength.GetValueOrDefault() : 0;
                            action.EndTime = DateTime.UtcNow.Ticks;
                            action.StatusCode = (int) data.Response.StatusCode;
                            action.Status = data.Response.StatusCode.ToString();
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
