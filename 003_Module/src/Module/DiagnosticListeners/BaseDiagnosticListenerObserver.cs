using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Module.DiagnosticListeners
{
    /// <summary>
    /// Base of every observer: the request being served where the event was raised, and the
    /// queues the sender thread drains.
    /// </summary>
    public abstract class BaseDiagnosticListenerObserver : IObserver<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Filled from request threads and drained by the sender thread.
        /// </summary>
        public static readonly RequestQueue RequestDatas = new RequestQueue();

        public static readonly List<IISRequestData> FinishedRequestDatas = new List<IISRequestData>();

        /// <summary>
        /// Set when a request begins; it flows with the request's own calls, awaits included.
        /// </summary>
        internal static readonly AsyncLocal<IISRequestData> Current = new AsyncLocal<IISRequestData>();

        public IISRequestData CurrentRequest
        {
            get { return Current.Value; }
            protected set { Current.Value = value; }
        }

        public abstract void OnNext(KeyValuePair<string, object> value);

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        /// <summary>
        /// No type check is made, so the caller must know the layout of what it passes.
        /// </summary>
        protected static T GetValueAs<T>(object value) where T : class
        {
            return Unsafe.As<T>(value);
        }
    }

    public class RequestQueue : ConcurrentQueue<IISRequestData>
    {
        /// <summary>
        /// Null when the queue is empty.
        /// </summary>
        public IISRequestData Dequeue()
        {
            return TryDequeue(out IISRequestData request) ? request : null;
        }
    }
}
