namespace Renbera.Agent.Instrumentation
{
    using System.Threading;

    /// <summary>
    /// A node in the per-thread method call tree of a trace: the request root and
    /// every instrumented project method executing under it. Project method segments
    /// parent their OUT requests and SQL queries, so the call tree can nest "which method
    /// issued this query" instead of attributing everything to the whole request.
    /// </summary>
    internal sealed class TraceNode
    {
        public readonly object Request;
        public readonly string SegmentId;
        public readonly TraceNode Parent; // null for the request root
        /// <summary>
        /// Changed only through Interlocked, since async continuations may add children from other
        /// threads.
        /// </summary>
        private int _children;

        public TraceNode(object request, string segmentId, TraceNode parent)
        {
            Request = request;
            SegmentId = segmentId;
            Parent = parent;
        }

        /// <summary>
        /// Volatile.Read makes sure a count added on another thread is seen.
        /// </summary>
        public int Children { get { return Volatile.Read(ref _children); } }

        public void AddChild()
        {
            Interlocked.Increment(ref _children);
        }
    }
}
