using System;
using System.Collections.Generic;
using System.Linq;

namespace Module.DiagnosticListeners
{
    public class IISRequestDataList
    {
        public List<IISRequestData> List { get; set; }
    }

    /// <summary>
    /// One ASP.NET Core request. It is queued when the request begins and completed in place when
    /// it ends, so the sender thread can report it while it runs. Times are UTC.
    /// </summary>
    public class IISRequestData
    {
        private readonly List<IScopedAction> _actions = new List<IScopedAction>();

        public string UniqueId { get; set; }
        public DateTime StartTime { get; set; }
        public string StartTimeString { get; set; }
        public DateTime EndTime { get; set; }
        public string EndTimeString { get; set; }
        public Dictionary<string, string> RequestHeaders { get; set; }
        public Dictionary<string, string> ResponseHeaders { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public string WebSiteName { get; set; }
        public string Method { get; set; }
        public string ResponseMessage { get; set; }
        public string ClientIp { get; set; }
        public string ServerIp { get; set; }
        public string Port { get; set; }
        public string ContentType { get; set; } = string.Empty;
        public string Status { get; set; }
        public int StatusCode { get; set; }
        public int SubStatusCode { get; set; }
        public bool End { get; set; }
        public ExceptionObject Exception { get; set; }
        public long ResponseSize { get; set; }
        public long BodySize { get; set; }

        /// <summary>
        /// Seconds. While EndTime is unset it is measured against the current time.
        /// </summary>
        public double Duration
        {
            get
            {
                if (StartTime == DateTime.MinValue)
                    return 0;
                return ((EndTime != DateTime.MinValue ? EndTime : DateTime.UtcNow) - StartTime).TotalSeconds;
            }
        }

        /// <summary>
        /// A copy taken under the lock, so the sender can walk it while observers add actions.
        /// </summary>
        public List<IScopedAction> Actions
        {
            get { lock (_actions) return new List<IScopedAction>(_actions); }
        }

        public void AddAction(IScopedAction action)
        {
            lock (_actions) _actions.Add(action);
        }

        public void RemoveAction(IScopedAction action)
        {
            lock (_actions) _actions.Remove(action);
        }

        public T FindAction<T>(Func<T, bool> match) where T : class, IScopedAction
        {
            lock (_actions) return _actions.OfType<T>().FirstOrDefault(match);
        }
    }

    public class ExceptionObject
    {
        public ExceptionObject(string message, string stackTrace)
        {
            Message = message;
            StackTrace = stackTrace;
        }

        public string StackTrace { get; set; }
        public string Message { get; set; }
    }
}
