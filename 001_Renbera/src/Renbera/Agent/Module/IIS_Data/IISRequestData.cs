/*
 * Defines the per-request record that the module queues, the list wrapper that carries one batch
 * of records, and a plain exception holder. Request threads create and update IISRequestData while
 * the drain thread reads and serialises it with Json.NET. For that reason the action list is
 * guarded by a lock and handed out as copies, and the response headers are read from a stored
 * copy. Child timing actions are attached through AddAction, which stamps them with the request's
 * UniqueId.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Web;

namespace Renbera.Agent.Module.IIS_Data
{
    /// <summary>
    /// Carries one batch of records as a single object whose List property holds the entries.
    /// </summary>
    public class IISRequestDataList
    {
        public List<IISRequestData> List { get; set; }
    }

    /// <summary>
    /// One monitored request. It is shared between request threads and the drain thread, and
    /// serialised with Json.NET. The HttpRequest, HttpResponse, ResponseHeaderValues and Watcher
    /// properties are marked JsonIgnore; RequestHeaders is read from the live request, and
    /// ResponseHeaders from the copy in ResponseHeaderValues.
    /// </summary>
    public class IISRequestData
    {
        public string UniqueId { get; set; }
        public DateTime StartTime { get; set; }
        public string StartTimeString { get; set; }

        /// <summary>
        /// This property is rebuilt from the live request each time it is read, and is empty when
        /// HttpRequest is null, as for synthetic entries. A header with several values arrives as
        /// one comma-separated string, because that is how the NameValueCollection indexer returns
        /// them.
        /// </summary>
        public Dictionary<string, string> RequestHeaders
        {
            get
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                if (HttpRequest != null)
                {
                    foreach (var k in HttpRequest.Headers.Keys)
                    {
                        headers.Add(k.ToString(), HttpRequest.Headers[k.ToString()]);
                    }
                }

                return headers;

            }


        }


        /// <summary>
        /// This property is built from the stored copy of the headers and is empty until an end
        /// handler sets ResponseHeaderValues.
        /// </summary>
        public Dictionary<string, string> ResponseHeaders
        {
            get
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                if (ResponseHeaderValues != null)
                {
                    foreach (var k in ResponseHeaderValues.Keys)
                    {
                        headers.Add(k.ToString(), ResponseHeaderValues[k.ToString()]);
                    }

                }
                return headers;

            }
        }





        public string Body { get; set; }

        public string Url
        {
            get; set;
        }

        public string WebSiteName
        {
            get; set;
        }
        public string Method { get; set; }

        public string ResponseMessage
        {
            get;set;
        }

        public string ClientIp
        {
            get; set;
        }

        public string ServerIp
        {
            get; set;
        }


        /// <summary>
        /// Example: with StartTime at 10:00:00 and no EndTime yet, a read at 10:00:05 gives 5. Once
        /// EndTime is 10:00:02, the value stays 2. An unset StartTime gives 0.
        /// </summary>
        public double Duration
        {
            get
            {
                if (StartTime != DateTime.MinValue)
                {
                    if (EndTime != DateTime.MinValue)
                        return (EndTime - StartTime).TotalSeconds;
                    else
                        return (DateTime.UtcNow - StartTime).TotalSeconds;

                }
                else
                    return 0;
            }
            // The empty setter discards any assigned value, so Duration is always computed from
            // the two times.
            set { }
        }

        public DateTime EndTime
        {
            get; set;
        }

        public string EndTimeString
        {
            get; set;
        }

        public string Port { get; set; }

        public string ContentType
        {
            get; set;
        } = string.Empty;

        public string Status
        {
            get; set;
        } 
        
        /// <summary>
        /// StatusCode is 0 until an end handler copies the response status. The drain loop treats 0
        /// as a request that has not finished.
        /// </summary>
        public int StatusCode
        {
            get;set;
        }
        
        public int SubStatusCode
        {
            get;set;
        }

        public bool End { get; set; }
        public ExceptionObject Exception
        {
            get; set;
        }

        /// <summary>
        /// Each new record takes InstrumentationBridge.OffReason as it is at construction time.
        /// </summary>
        public string InstrumentationOff
        {
            get; set;
        } = InstrumentationBridge.OffReason;


        private readonly List<IScopedAction> _actions = new List<IScopedAction>();

        private readonly object _actionsLock = new object();


        /// <summary>
        /// Each read returns a new list taken under the lock, so callers can enumerate it while
        /// other threads keep adding actions.
        /// </summary>
        public List<IScopedAction> Actions
        {
            get
            {
                lock (_actionsLock)
                {
                    return new List<IScopedAction>(_actions);
                }
            }
        }

        /// <summary>
        /// This allows 100 ms of slack, in ticks, for an action stamped slightly before the
        /// request's own StartTime.
        /// </summary>
        private static readonly long StartToleranceTicks = TimeSpan.FromMilliseconds(100).Ticks;

        /// <summary>
        /// Rejects null actions and actions that start more than 100 ms before the request. For a
        /// request starting at tick T, an action at T minus 50 ms is accepted and one at T minus
        /// 150 ms returns false. Accepted actions get this record's UniqueId as their RequestId.
        /// </summary>
        public bool AddAction(IScopedAction action)
        {
            if (action == null || action.StartTime < this.StartTime.Ticks - StartToleranceTicks)
                return false;

           
            
            action.RequestId = UniqueId;

            lock (_actionsLock)
            {
                _actions.Add(action);
            }

            return true;
        }

        /// <summary>
        /// Returns the first action of type T that matches, or null. The search runs under the lock
        /// against the live list.
        /// </summary>
        public T FindAction<T>(Func<T,bool> match) where T : class, IScopedAction
        {
            lock (_actionsLock)
            {
                return _actions.OfType<T>().FirstOrDefault(match);
            }
        }
        
        /// <summary>
        /// Returns the last action of type T that matches, which is the most recently added one, or
        /// null.
        /// </summary>
        public T FindLastAction<T>(Func<T,bool> match) where T : class, IScopedAction
        {
            lock (_actionsLock)
            {
                return _actions.OfType<T>().LastOrDefault(match);
            }
        }

        public void RemoveAction(IScopedAction action) { lock(_actionsLock) { _actions.Remove(action); } }









        [Newtonsoft.Json.JsonIgnore]
        public HttpRequest HttpRequest
        {
            get; set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public HttpResponse HttpResponse
        {
            get; set;
        }

        /// <summary>
        /// The response's headers, copied by the end handlers on the request's own thread: the drain
        /// thread serialises the request later, while that thread may still write the live
        /// collection or the request has completed and released it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NameValueCollection ResponseHeaderValues
        {
            get; set;
        }

        [Newtonsoft.Json.JsonIgnore]
        public StreamWatcher Watcher
        {
            get; set;
        }


        public IISRequestData()
        {

            End = false;
        }


    }





    /// <summary>
    /// Holds an exception's message and stack trace as plain strings, so the record can be
    /// serialised without the exception object.
    /// </summary>
    public class ExceptionObject
    {
        public ExceptionObject()
        {

        }
        public ExceptionObject(string message)
        {
            Message = message;
        }
     
        public ExceptionObject(string message, string stackTrace)
        {
            StackTrace = stackTrace;
            Message = message;
        }

        public string StackTrace
        {
            get; set;
        }


        public string Message
        {
            get; set;
        }
    }

}
