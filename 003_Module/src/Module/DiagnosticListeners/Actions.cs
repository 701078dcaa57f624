using System;
using System.Collections.Generic;

namespace Module.DiagnosticListeners
{
    public enum DerivedType
    {
        Database = 0,
        HttpRequestAction = 1
    }

    /// <summary>
    /// One timed piece of work inside a request. ScopeType tells the receiver which kind it is.
    /// </summary>
    public interface IScopedAction
    {
        string Id { get; set; }

        DerivedType ScopeType { get; }
    }

    /// <summary>
    /// One database command. Times are DateTime ticks (UTC); until EndTime is set it follows the
    /// current time, so the Duration of a running command keeps growing.
    /// </summary>
    public class DatabaseAction : IScopedAction
    {
        private long _endtime = long.MinValue;

        public string Id { get; set; }
        public DerivedType ScopeType => DerivedType.Database;
        public string DataSource { get; set; }
        public string Instance { get; set; }
        public string Statement { get; set; }
        public string Type { get; set; }
        public string DbProvider { get; set; }
        public string CommandType { get; set; }
        public long StartTime { get; set; }

        public long EndTime
        {
            get { return _endtime == long.MinValue ? Math.Max(StartTime, DateTime.UtcNow.Ticks) : Math.Max(StartTime, _endtime); }
            set { _endtime = value; }
        }

        public string Exception { get; set; }
        public long Duration => EndTime - StartTime;
    }

    /// <summary>
    /// One outbound HTTP call made while the request was served, timed like DatabaseAction.
    /// </summary>
    public class HttpRequestAction : IScopedAction
    {
        private long _endtime = long.MinValue;

        public string Id { get; set; }
        public DerivedType ScopeType => DerivedType.HttpRequestAction;
        public string ParentId { get; set; }
        public long StartTime { get; set; }

        public long EndTime
        {
            get { return _endtime == long.MinValue ? Math.Max(StartTime, DateTime.UtcNow.Ticks) : Math.Max(StartTime, _endtime); }
            set { _endtime = value; }
        }

        public string RequestUrl { get; set; }
        public string Method { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }
        public string RequestBody { get; set; }
        public Dictionary<string, IEnumerable<string>> Headers { get; set; }
        public int HeaderSize { get; set; }
        public int ResponseHeaderSize { get; set; }
        public long RequestSize { get; set; }
        public long ResponseSize { get; set; }
        public string Exception { get; set; }
        public long Duration => EndTime - StartTime;
    }
}
