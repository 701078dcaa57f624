/*
 * Checks that, once InstrumentationBridge has started, a call to a method matching the
 * instrumentation patterns is recorded on the request stored in
 * HttpContext.Current.Items["Current"]. The test walks up from the output folder to the solution
 * root, points RENBERA_INSTALL_DIR at out/Agent, sets up the current request, and starts the
 * bridge by reflection. It then calls SampleService.Work and expects exactly one finished
 * MethodAction of at least 15 ms.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web;
using Renbera.Agent.Module.IIS_Data;
using Xunit;

namespace IIS.Tests
{
    /// <summary>Matches the shipped ini's codeFlowPatterns (*Service.*).</summary>
    public class SampleService
    {
        /// <summary>
        /// NoInlining keeps Work a real call, so the patched method body runs rather than being
        /// inlined into the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Work() => Thread.Sleep(20);
    }

    public class InstrumentationTests
    {
        /// <summary>
        /// The module's bridge loads the instrumentation from the agent folder (out/Agent), and a
        /// patched application method becomes a MethodAction of the current request.
        /// </summary>
        [Fact]
        public void PatchedMethodIsRecordedAsASegmentOfTheCurrentRequest()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "ObdaDor.sln"))) root = Path.GetDirectoryName(root);
            Environment.SetEnvironmentVariable("RENBERA_INSTALL_DIR", Path.Combine(root, "out", "Agent"));
            var request = new IISRequestData { UniqueId = Guid.NewGuid().ToString(), StartTime = DateTime.UtcNow };
            // The request is put in the context before Work runs, since the recorded action is
            // expected on that request.
            HttpContext.Current = new HttpContext(new HttpRequest("x", "http://localhost/x", ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current.Items["Current"] = request;

            var bridge = typeof(AimModule).Assembly.GetType("Renbera.Agent.Module.IIS_Data.InstrumentationBridge");
            bridge.GetMethod("TryStart").Invoke(null, null);
            // A null OffReason means the bridge started.
            Assert.Null(bridge.GetProperty("OffReason").GetValue(null));

            new SampleService().Work();

            MethodAction segment = request.Actions.OfType<MethodAction>().Single();
            Assert.Equal("IIS.Tests.SampleService.Work", segment.Name);
            Assert.False(segment.Running);
            // The lower bound of 15 ms against the 20 ms sleep leaves room for timer granularity.
            Assert.True(TimeSpan.FromTicks(segment.Duration).TotalMilliseconds >= 15);
        }
    }
}
