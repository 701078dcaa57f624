/*
 * Models the JSON batches read from the request pipe and turns each request into XML for the
 * module's report. IISRequestData.CreateXMLNode builds a REQUEST element from its own fields, adds
 * header lists through CreateHeaders, and asks each ActionData for its own child element; both
 * classes share AddAttribute, which skips null values. Value-typed fields are boxed and so never
 * null, which means their attributes always appear, with 0 or false when the sender left them out.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Renbera.Agent.Module.IIS_Request.Models
{
    /// <summary>
    /// A batch as the IIS module and the .NET Core hook write it to the pipe: {"List":[...]}.
    /// </summary>
    public class IISRequestDataList
    {
        /// <summary>
        /// Null when the JSON has no List member; IISRequestManager.Receive checks for that before
        /// iterating.
        /// </summary>
        public List<IISRequestData> List { get; set; }
    }

    /// <summary>
    /// One web request as the senders report it, bound by name: fields a sender leaves out stay
    /// empty. Duration is in seconds; the actions' times are UTC ticks.
    /// </summary>
    public class IISRequestData
    {
        /// <summary>
        /// Key under which IISRequestManager keeps the latest state of a request; a request whose
        /// id is null is dropped there.
        /// </summary>
        public string UniqueId { get; set; }
        public string StartTimeString { get; set; }
        public string EndTimeString { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public string WebSiteName { get; set; }
        public string Method { get; set; }
        public string ResponseMessage { get; set; }
        public string ClientIp { get; set; }
        public string ServerIp { get; set; }
        public double Duration { get; set; }
        public string Port { get; set; }
        public string ContentType { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }
        public int SubStatusCode { get; set; }
        public bool End { get; set; }
        public string InstrumentationOff { get; set; }
        public long ResponseSize { get; set; }
        public long BodySize { get; set; }
        public ExceptionObject Exception { get; set; }
        public Dictionary<string, string> RequestHeaders { get; set; }
        public Dictionary<string, string> ResponseHeaders { get; set; }
        public List<ActionData> Actions { get; set; }

        /// <summary>The request as a REQUEST element of the module's report.</summary>
        public XElement CreateXMLNode()
        {
            XElement xElementSelf = new XElement("REQUEST");
            AddAttribute(xElementSelf, "uniqueid", UniqueId);
            AddAttribute(xElementSelf, "url", Url);
            AddAttribute(xElementSelf, "method", Method);
            AddAttribute(xElementSelf, "website", WebSiteName);
            AddAttribute(xElementSelf, "port", Port);
            AddAttribute(xElementSelf, "clientip", ClientIp);
            AddAttribute(xElementSelf, "serverip", ServerIp);
            AddAttribute(xElementSelf, "starttime", StartTimeString);
            AddAttribute(xElementSelf, "endtime", EndTimeString);
            // A double is formatted through XmlConvert, so a Duration of 1.5 is written as 1.5
            // whatever the current culture.
            AddAttribute(xElementSelf, "duration", Duration);
            AddAttribute(xElementSelf, "status", Status);
            AddAttribute(xElementSelf, "statuscode", StatusCode);
            AddAttribute(xElementSelf, "substatuscode", SubStatusCode);
            AddAttribute(xElementSelf, "contenttype", ContentType);
            // A bool is written as lowercase true or false, as XmlConvert writes it.
            AddAttribute(xElementSelf, "end", End);
            AddAttribute(xElementSelf, "responsesize", ResponseSize);
            AddAttribute(xElementSelf, "bodysize", BodySize);
            AddAttribute(xElementSelf, "instrumentationoff", InstrumentationOff);

            // Body and response text become child elements rather than attributes; an empty string
            // is treated like a missing one and adds nothing.
            if (!string.IsNullOrEmpty(Body)) xElementSelf.Add(new XElement("BODY", Body));
            if (!string.IsNullOrEmpty(ResponseMessage)) xElementSelf.Add(new XElement("RESPONSE", ResponseMessage));
            if (Exception != null)
            {
                // Either part of the exception that is null is left out, so an EXCEPTION element
                // may carry no attributes at all.
                XElement exception = new XElement("EXCEPTION");
                AddAttribute(exception, "message", Exception.Message);
                AddAttribute(exception, "stacktrace", Exception.StackTrace);
                xElementSelf.Add(exception);
            }
            // Both header containers are always added, empty when the sender gave no headers, so a
            // consumer finds REQUESTHEADERS and RESPONSEHEADERS on every request.
            xElementSelf.Add(CreateHeaders("REQUESTHEADERS", RequestHeaders));
            xElementSelf.Add(CreateHeaders("RESPONSEHEADERS", ResponseHeaders));

            // ACTIONS is always present too; null entries in the list are skipped rather than
            // failing the whole request.
            XElement actions = new XElement("ACTIONS");
            if (Actions != null)
                foreach (ActionData action in Actions)
                    if (action != null) actions.Add(action.CreateXMLNode());
            xElementSelf.Add(actions);
            return xElementSelf;
        }

        /// <summary>
        /// Each header becomes a HEADER child with name and value attributes; a null value drops
        /// only the value attribute.
        /// </summary>
        private static XElement CreateHeaders(string name, Dictionary<string, string> headers)
        {
            XElement xElement = new XElement(name);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    XElement item = new XElement("HEADER");
                    AddAttribute(item, "name", header.Key);
                    AddAttribute(item, "value", header.Value);
                    xElement.Add(item);
                }
            }
            return xElement;
        }

        /// <summary>A value the sender left out (null) gives no attribute.</summary>
        internal static void AddAttribute(XElement xElement, string name, object value)
        {
            // XAttribute converts the value to text itself, so callers pass numbers and booleans
            // without formatting them.
            if (value != null) xElement.Add(new XAttribute(name, value));
        }
    }

    public class ExceptionObject
    {
        public string StackTrace { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// One action of a request: ScopeType 0 is a database command, 1 an outbound HTTP call, 2 a
    /// method. Each kind fills its own fields.
    /// </summary>
    public class ActionData
    {
        private static readonly string[] ScopeNames = { "DATABASE", "HTTP", "METHOD" };

        public int ScopeType { get; set; }
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string RequestId { get; set; }
        public long StartTime { get; set; }
        public long EndTime { get; set; }
        public long Duration { get; set; }
        public bool Running { get; set; }
        public string Exception { get; set; }
        // Database
        public string Statement { get; set; }
        public string Instance { get; set; }
        public string Type { get; set; }
        public string DataSource { get; set; }
        public string DbProvider { get; set; }
        public string CommandType { get; set; }
        public string Caller { get; set; }
        public string Source { get; set; }
        // Http
        public string RequestUrl { get; set; }
        public string Method { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }
        public string RequestBody { get; set; }
        public long ResponseSize { get; set; }
        // Method
        public string Name { get; set; }

        public XElement CreateXMLNode()
        {
            // ScopeType picks the element name from ScopeNames, e.g. 1 gives HTTP; a negative or
            // out-of-range value such as 3 falls back to ACTION instead of throwing.
            XElement xElementSelf = new XElement(ScopeType >= 0 && ScopeType < ScopeNames.Length ? ScopeNames[ScopeType] : "ACTION");
            IISRequestData.AddAttribute(xElementSelf, "id", Id);
            IISRequestData.AddAttribute(xElementSelf, "parentid", ParentId);
            // StartTime, EndTime, Duration and Running are value types and always appear, e.g.
            // running="false" and endtime="0" for an action the sender left without an end.
            IISRequestData.AddAttribute(xElementSelf, "starttime", StartTime);
            IISRequestData.AddAttribute(xElementSelf, "endtime", EndTime);
            IISRequestData.AddAttribute(xElementSelf, "duration", Duration);
            IISRequestData.AddAttribute(xElementSelf, "running", Running);
            IISRequestData.AddAttribute(xElementSelf, "exception", Exception);
            // Attributes of every kind are written for every action; those a kind does not fill
            // are null strings and so drop out, e.g. a METHOD action carries no provider or url.
            IISRequestData.AddAttribute(xElementSelf, "provider", DbProvider);
            IISRequestData.AddAttribute(xElementSelf, "instance", Instance);
            IISRequestData.AddAttribute(xElementSelf, "datasource", DataSource);
            IISRequestData.AddAttribute(xElementSelf, "type", Type);
            IISRequestData.AddAttribute(xElementSelf, "commandtype", CommandType);
            IISRequestData.AddAttribute(xElementSelf, "caller", Caller);
            IISRequestData.AddAttribute(xElementSelf, "source", Source);
            IISRequestData.AddAttribute(xElementSelf, "url", RequestUrl);
            IISRequestData.AddAttribute(xElementSelf, "method", Method);
            IISRequestData.AddAttribute(xElementSelf, "status", Status);
            // The HTTP status code and response size are numbers that can never be null, so they
            // are gated on ScopeType 1 explicitly; otherwise every database or method action would
            // carry statuscode="0" and responsesize="0".
            if (ScopeType == 1) IISRequestData.AddAttribute(xElementSelf, "statuscode", StatusCode);
            IISRequestData.AddAttribute(xElementSelf, "responsesize", ScopeType == 1 ? (object)ResponseSize : null);
            IISRequestData.AddAttribute(xElementSelf, "name", Name);
            // Unlike the request's body, an empty statement or request body still adds an element,
            // because only null is checked here.
            if (Statement != null) xElementSelf.Add(new XElement("STATEMENT", Statement));
            if (RequestBody != null) xElementSelf.Add(new XElement("BODY", RequestBody));
            return xElementSelf;
        }
    }
}
