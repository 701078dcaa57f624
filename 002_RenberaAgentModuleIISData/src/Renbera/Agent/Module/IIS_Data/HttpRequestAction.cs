/*
 * Holds one outgoing HTTP call recorded inside a request: its identity and parent links, URL,
 * method, status and timing in DateTime ticks. InstrumentationBridge.BeginAction creates it with
 * Id, ParentId, RequestUrl, Method and StartTime. EndAction sets StatusCode and Status only when
 * the reported code is an int, then sets EndTime and Exception.
 */
namespace Renbera.Agent.Module.IIS_Data
{
    using System;
    using System.Linq;

    public class HttpRequestAction : IScopedAction
    {
        #region IScopedAction Members

        public string Id
        {
            get;

            set;
        }


        public DerivedType ScopeType
        {
            get
            {
                return DerivedType.HttpRequestAction;
            }
        }

        #endregion

        #region Derived Properties

        public string RequestId
        {
            get;

            set;
        }


        public string ParentId
        {
            get;

            set;
        }


        public long StartTime
        {
            get;

            set;
        }


        /// <summary>
        /// While running, this reads the current UTC ticks; otherwise it reads the stored end. It
        /// is never less than StartTime, so Duration is never negative.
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

        public string RequestUrl
        {
            get;

            set;
        }


        public string Method
        {
            get;

            set;
        }


        public string Status
        {
            get;

            set;
        }

        public int StatusCode
        {
            get;

            set;
        }

        public string Response
        {
            get;

            set;
        }

        public string Exception
        {
            get;

            set;
        }

        private long _endtime = long.MinValue;

        #endregion

        #region Computed Properties

        public long Duration => this.EndTime - this.StartTime;


        /// <summary>
        /// Stays true until EndTime is assigned any value other than long.MinValue.
        /// </summary>
        public bool Running => this._endtime == long.MinValue;

        #endregion
    }
}
