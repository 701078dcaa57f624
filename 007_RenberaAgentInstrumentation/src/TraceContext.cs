/*
 * Keeps the current trace node per logical call flow. The static constructor tries to bind
 * delegates to the Value property of a single AsyncLocal<TraceNode> from the core library, and
 * Current uses them when they exist, otherwise a thread-static field. Resolve ties the ambient
 * node to the host's current request, replacing it with a fresh root node when the request
 * differs.
 */
using System;
using System.Reflection;

namespace Renbera.Agent.Instrumentation
{
    // The ambient trace node. AsyncLocal<T> is not available to this .NET Framework 4.5.2
    // assembly, so it is read reflectively, falling back to a thread field.
    internal static class TraceContext
    {
        /// <summary>
        /// Used only when the AsyncLocal delegates could not be built; then the node does not
        /// follow async continuations onto other threads.
        /// </summary>
        [ThreadStatic]
        private static TraceNode _threadNode;

        /// <summary>
        /// Both delegates are bound to the same AsyncLocal instance and are assigned together, so
        /// either both are set or neither is.
        /// </summary>
        private static readonly Func<TraceNode> _getAsyncLocal;
        private static readonly Action<TraceNode> _setAsyncLocal;

        static TraceContext()
        {
            // Any reflection failure here, or a missing AsyncLocal type, leaves both delegates
            // null, and Current then falls back to _threadNode.
            try
            {
                var asyncLocalType = typeof(object).Assembly.GetType(
                    "System.Threading.AsyncLocal`1", false)?.MakeGenericType(typeof(TraceNode));
                if (asyncLocalType == null) return;
                var instance = Activator.CreateInstance(asyncLocalType);
                var valueProperty = asyncLocalType.GetProperty("Value");
                var getter = (Func<TraceNode>)Delegate.CreateDelegate(
                    typeof(Func<TraceNode>), instance, valueProperty.GetGetMethod());
                var setter = (Action<TraceNode>)Delegate.CreateDelegate(
                    typeof(Action<TraceNode>), instance, valueProperty.GetSetMethod());
                _getAsyncLocal = getter;
                _setAsyncLocal = setter;
            }
            catch { }
        }

        public static TraceNode Current
        {
            get { return _getAsyncLocal != null ? _getAsyncLocal() : _threadNode; }
            set
            {
                if (_setAsyncLocal != null) _setAsyncLocal(value);
                else _threadNode = value;
            }
        }

        /// <summary>
        /// A null or throwing callback counts as no request, and the current node is returned
        /// unchanged. Example: the current node belongs to request A and the host reports B, so a
        /// new root node for B with no id or parent becomes Current and is returned.
        /// </summary>
        public static TraceNode Resolve(Func<object> hostCurrentRequest)
        {
            object request = null;
            try { request = hostCurrentRequest != null ? hostCurrentRequest() : null; }
            catch { }
            var node = Current;
            if (request == null) return node;
            if (node == null || node.Request != request)
            {
                node = new TraceNode(request, null, null);
                Current = node;
            }
            return node;
        }
    }
}
