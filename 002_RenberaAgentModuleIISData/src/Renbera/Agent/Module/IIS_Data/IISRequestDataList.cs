using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using System.Reflection;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    ///  Class that serializes a list of IIS request objects
    /// </summary>
    public class IISRequestDataList
    {
        #region Properties

        /// <summary>
        /// A list of request objects
        /// </summary>
        public List<IISRequestData> List
        {
            get;
            set;
        }

        #endregion
    }

    /// <summary>
    /// Class that serializes the Exception object 
    /// </summary>
    public class ExceptionObject
    {
        #region Constuctors

        /// <summary>
        /// Initializes a new instance of the ExceptionObject class
        /// </summary>
        public ExceptionObject()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ExceptionObject class
        /// </summary>
        /// <param name="message">The exception message</param>
        public ExceptionObject(string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the ExceptionObject class
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="stackTrace">The exception stack trace</param>
        public ExceptionObject(string message, string stackTrace)
        {
            this.StackTrace = stackTrace;
            this.Message = message;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the stack trace of the exceptions
        /// </summary>
        public string StackTrace
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the message of the exception
        /// </summary>
        public string Message
        {
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Class that serializes the Method Action object 
    /// </summary>
    public class MethodAction : IScopedAction
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Id of the current method action
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the scope type of the current method action
        /// </summary>
        public DerivedType ScopeType
        {
            get
            {
                // Fixed for every instance, so method actions can be told apart from other scoped
                // actions without a stored field.
                return DerivedType.Method;
            }
        }
        /// <summary>
        /// Gets or sets the RequestId of the parent actions
        /// </summary>
        public string RequestId
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the id of the direct parent's action, either a request or a method action
        /// </summary>
        public string ParentId
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the name of the current method action, represented by the method name
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Gets the start time in ticks of the current method action
        /// </summary>
        public long StartTime
        {
            get;
            // Only code in this assembly sets the timing and exception fields; outside callers can
            // read them but not change them.
            internal set;
        }

        /// <summary>
        /// Gets the end time in ticks of the current method action
        /// </summary>
        public long EndTime
        {
            get
            {
                // While running, the end time is the current UTC time, so Duration grows on each
                // read. Clamping to StartTime keeps Duration non-negative even if an end earlier
                // than the start was set; e.g. start 1000, end 900 gives EndTime 1000 and Duration
                // 0.
                return _endtime == long.MinValue ? Math.Max(StartTime, DateTime.UtcNow.Ticks) : Math.Max(StartTime, _endtime);
            }
            internal set
            {
                // Setting long.MinValue marks the action as running again.
                _endtime = value;
            }
        }
        /// <summary>
        /// Gets the exception content associated with the current method action, null if no exception present or Method completed correctly.
        /// </summary>
        public string Exception
        {
            get;
            internal set;
        }
        /// <summary>
        /// Gets the duration of the current method action
        /// </summary>
        public long Duration
        {
            get
            {
                // Ticks are 100 ns units, so a Duration of 10,000,000 is one second.
                return EndTime - StartTime;
            }
        }

        /// <summary>
        /// Returns true if the method is still running
        /// </summary>
        public bool Running
        {
            get
            {
                // Running depends only on the stored end time, not on the clamped value EndTime
                // returns.
                return _endtime == long.MinValue;
            }
        }

        #endregion

        /// <summary>
        /// long.MinValue is the "not finished" sentinel that EndTime and Running check; a real tick
        /// count is never negative.
        /// </summary>
        private long _endtime = long.MinValue;
    }
}
