/*
 * Holds one timed method call recorded inside a request. InstrumentationBridge.BeginAction builds
 * it for the "Method" kind, and EndAction completes it by setting EndTime and any exception text.
 */
namespace Renbera.Agent.Module.IIS_Data
{
    using System;

    public class MethodAction : IScopedAction
    {
        #region IScopedAction Members

        public string Id
        {
            get;

            set;
        }


        public string ParentId
        {
            get;

            set;
        }


        public DerivedType ScopeType
        {
            get
            {
                return DerivedType.MethodAction;
            }
        }

        #endregion

        #region Derived Properties

        public string Name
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
        /// Uses the same rule as the other actions: the current UTC ticks while _endtime holds
        /// long.MinValue, or else the stored end clamped up to StartTime. A start of 500 and an end
        /// of 450 give a Duration of 0.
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

            set;
        }

        private long _endtime = long.MinValue;

        #endregion

        #region Computed Properties

        public long Duration => this.EndTime - this.StartTime;


        public bool Running => this._endtime == long.MinValue;

        #endregion
    }
}
