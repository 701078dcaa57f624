/*
 * Holds one database call recorded inside a request: its identity and parent links, the statement,
 * its target and its timing in DateTime ticks, plus fixed string values for its type, provider and
 * command type. InstrumentationBridge.BeginAction fills it in when a patched call starts, with
 * Type set to TypeSql and Source set to "Harmony". EndAction later sets EndTime and Exception, and
 * until then the record reports itself as running.
 */
namespace Renbera.Agent.Module.IIS_Data
{
    using System;

    public class DatabaseAction: IScopedAction
    {
        #region IScopedAction Members

        public string ParentId
        {
            get;

            set;
        }

        public string Id
        {
            get;

            set;
        }


        public DerivedType ScopeType
        {
            get
            {
                return DerivedType.Database;
            }
        }

        #endregion

        #region Derived Properties

        public string RequestId
        {
            get;

            set;
        }


        public string Instance
        {
            get;

            set;
        }


        public string Statement
        {
            get;

            set;
        }


        public string Type
        {
            get;

            set;
        }


        public string DataSource
        {
            get;

            internal set;
        }


        public long StartTime
        {
            get;

            internal set;
        }


        /// <summary>
        /// Until EndTime is set, this reads the current UTC ticks, so a running call's Duration
        /// keeps growing. Once set, the value is clamped to at least StartTime: a StartTime of 1000
        /// and a stored end of 900 read as 1000, giving a Duration of 0.
        /// </summary>
        public long EndTime
        {
            get
            {
                return this._endtime == long.MinValue ? Math.Max(this.StartTime, DateTime.UtcNow.Ticks) : Math.Max(this.StartTime, this._endtime);
            }

            internal set
            {
                this._endtime = value;
            }
        }

        public string Exception
        {
            get;

            internal set;
        }


        /// <summary>
        /// long.MinValue marks "not ended", and Running tests for it, so assigning long.MinValue to
        /// EndTime leaves the action running.
        /// </summary>
        private long _endtime = long.MinValue;


        #endregion

        #region Computed Properties

        public long Duration => this.EndTime - this.StartTime;


        public bool Running => this._endtime == long.MinValue;

        #endregion

        #region IIS 2.0

        public string CommandType
        {
            get;

            set;
        } // "Text", "StoredProcedure", "TableDirect"

        public string Caller { get; set; }

        /// <summary>Collection method, such as "Harmony".</summary>
        public string Source
        {
            get;
            set;
        }

        /// <summary>Raw provider kind: "MSSQL", "Oracle" or "MySQL".</summary>
        public string DbProvider
        {
            get;
            set;
        }

        /// <summary>
        /// These are the values for Type; BeginAction always assigns TypeSql.
        /// </summary>
        public const string TypeAim = "renbera";

        public const string TypeSql = "sql";


        public const string ProviderMssql = "MSSQL";

        public const string ProviderOracle = "Oracle";

        public const string ProviderMySql = "MySQL";


        public const string CommandTypeText = "Text";

        public const string CommandTypeStoredProcedure = "StoredProcedure";

        public const string CommandTypeTableDirect = "TableDirect";


        #endregion
    }
}
