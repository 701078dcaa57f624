using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Renbera.Agent.Module.IIS_Data;
using Renbera.Agent.Module.IIS_Request;
using Xunit;

// The pipe tests share the receiver (one per process): they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IIS.Tests
{
    /// <summary>
    /// Points the IIS module's sender and the agent's receiver at a pipe of this test process
    /// instead of aim_iispipe_v2, which a running agent or another test project may hold.
    /// </summary>
    internal static class Pipe
    {
        private static readonly object Lock = new object();
        private static bool set;

        internal static void UseTestPipe()
        {
            lock (Lock)
            {
                if (set) return;
                string name = "aim_iispipe_test_" + Process.GetCurrentProcess().Id;
                typeof(AimModule).GetField("PipeName", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, @"\\.\pipe\" + name);
                typeof(IISRequestManager).GetField("PipeName", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, name);
                IISRequestManager.GetCurrentRequests();
                set = true;
            }
        }

        /// <summary>
        /// Collects what the receiver hands on until every wanted UniqueId is there (latest state
        /// of each), or 15 s have passed.
        /// </summary>
        internal static Dictionary<string, Renbera.Agent.Module.IIS_Request.Models.IISRequestData> WaitFor(params string[] uniqueIds)
        {
            var seen = new Dictionary<string, Renbera.Agent.Module.IIS_Request.Models.IISRequestData>();
            DateTime until = DateTime.UtcNow.AddSeconds(15);
            while (DateTime.UtcNow < until && !uniqueIds.All(seen.ContainsKey))
            {
                foreach (var request in IISRequestManager.GetCurrentRequests()) seen[request.UniqueId] = request;
                Thread.Sleep(100);
            }
            return seen;
        }

        internal static void Set(object target, string property, object value) =>
            target.GetType().GetProperty(property).SetValue(target, value);
    }
}
