/*
 * Defines three timed actions that can be attached to a request: a method call, a database command
 * and an outbound HTTP call. Each records StartTime and EndTime as tick counts and uses
 * long.MinValue as the end value that means still open. EndTime reports the current UtcNow ticks
 * while open and never less than StartTime. Duration is EndTime minus StartTime, so it keeps
 * growing until the action is closed, and StartTime has to be a UtcNow tick count for that to make
 * sense.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using static System.Net.Mime.MediaTypeNames;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using System.Data;

namespace Renbera.Agent.Module.IIS_Data
{
    public class MethodAction:IScopedAction
    {

        public string Id
        {
            get; set;
        }

        /// <summary>
        /// The type is fixed per class, so serialised actions can be told apart by this value.
        /// </summary>
        public DerivedType ScopeType  { get => DerivedType.Method; }

        public string RequestId { get; set; }

        public string ParentId { get; set; }


        public string Name { get; set; }
        /// <summary>
        /// The internal setter means only code in this assembly can start or close the timing.
        /// </summary>
        public long StartTime { get; internal set; }

        public long EndTime {
            // Example: with StartTime 1000 and a stored end of 900, EndTime reads 1000, so
            // Duration is 0 rather than negative.
            get
            {
                return _endtime == long.MinValue ?   Math.Max(StartTime, DateTime.UtcNow.Ticks) : Math.Max(StartTime, _endtime );
            }
            internal set
            {
                _endtime = value;
            }
        }
        
        public string Exception { get; internal set; }

        /// <summary>
        /// The result is in ticks, 10,000 per millisecond.
        /// </summary>
        public long Duration { get => EndTime - StartTime; }

        public bool Running { get => _endtime == long.MinValue; }


        /// <summary>
        /// The private close time tick count
        /// </summary>
        private long _endtime = long.MinValue;
    }
}

namespace Renbera.Agent.Module.IIS_Data
{
    public class DatabaseAction : IScopedAction
    {
        /// <summary>
        /// These are string values for the Type and DbProvider properties.
        /// </summary>
        public const string TypeAim = "renbera";
        public const string TypeSql = "sql";

        public const string ProviderMssql = "MSSQL";
        public const string ProviderOracle = "Oracle";
        public const string ProviderMySql = "MySQL";

        /// <summary>
        /// These strings match the names of the System.Data.CommandType values.
        /// </summary>
        public const string CommandTypeText = "Text";
        public const string CommandTypeStoredProcedure = "StoredProcedure";
        public const string CommandTypeTableDirect = "TableDirect";



        public string ParentId { get; set; }



        /// <summary>
        /// Gets the identifier for the current span.
        /// </summary>
        public string Id { get; set; }
        public DerivedType ScopeType  { get => DerivedType.Database; }



        /// <summary>
        /// Gets the identifier for the scope containing this span.
        /// </summary>
        public string RequestId { get; set; }


        public string Instance { get; set; }

        /// <summary>
        /// The attribute declares a 10000-character limit as metadata only. The setter stores
        /// longer text as given.
        /// </summary>
        [MaxLength(10000)]
         public string Statement { get; set; }

        
        public string Type { get; set; }
        public string DataSource { get; internal set; }
        public long StartTime { get; internal set; }

        public long EndTime
        {
            get
            {

                if (_endtime == long.MinValue)
                {

                    return Math.Max(StartTime, DateTime.UtcNow.Ticks);
                }
                else
                {

                    return Math.Max(StartTime, _endtime);

                }
            }
            internal set
            {
                _endtime = value;
            }
        }
        
        public string Exception { get; internal set; }

        public long Duration { get => EndTime - StartTime; }

        public bool Running { get => _endtime == long.MinValue; }
        /// <summary>
        /// IsOpen gives the same result as Running, for internal callers.
        /// </summary>
        internal bool IsOpen() => _endtime == long.MinValue;

        public string CommandType { get; set; }



        /// <summary>
        /// The private close time tick count
        /// </summary>
        private long _endtime = long.MinValue;

        public string Caller { get; set; }
        public string Source { get; set; }
        public string DbProvider { get; set; }


    }
}

namespace Renbera.Agent.Module.IIS_Data
{
    public class HttpRequestAction : IScopedAction
    {
        public string Id { get; set; }

        public string RequestId { get; set; }
        public DerivedType ScopeType { get => DerivedType.HttpRequestAction; }

        /// <summary>
        /// Gets the identifier for the parent span of this span.
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Unlike the other two action types, this StartTime has a public setter.
        /// </summary>
        public long StartTime { get; set; }
        public long EndTime
        {
            get
            {
                return _endtime == long.MinValue ? Math.Max(StartTime, DateTime.UtcNow.Ticks) : Math.Max(StartTime, _endtime);
            }
            internal set
            {
                _endtime = value;
            }
        }

        public string RequestUrl { get; set; }

        public string Method { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }

        public string RequestBody { get; set; }
        public string Response { get; set; }

        public long ResponseSize { get; set; }

        public string Exception { get; set; }

        public long Duration { get => EndTime - StartTime; }

        public bool Running { get => _endtime == long.MinValue; }

        private long _endtime = long.MinValue;
    }
}
