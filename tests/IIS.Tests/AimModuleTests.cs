using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using Renbera.Agent.Module.IIS_Data;
using Xunit;

namespace IIS.Tests
{
    public class AimModuleTests
    {
        /// <summary>
        /// One pass of the module's drain loop: the first five finished requests of a start go
        /// out whatever they are, then only slow, failed and long-running ones ("Running"). The
        /// failed ones end through the module's EndRequest with an unhandled error, which gives
        /// their status: an HttpException's own code (404), 500 for any other exception.
        /// </summary>
        [Fact]
        public void DrainLoopSendsTheFirstFiveThenSlowFailedAndRunningRequests()
        {
            Pipe.UseTestPipe();
            DateTime now = DateTime.UtcNow;
            var startBudget = Enumerable.Range(0, 5).Select(i => Request(now, now, 200, true)).ToList();
            var fast = Request(now.AddSeconds(-1), now, 200, true);
            var slow = Request(now.AddSeconds(-4), now, 200, true);
            var failed = EndedWithError(now, new InvalidOperationException("boom"));
            var missing = EndedWithError(now, new HttpException(404, "The resource cannot be found."));
            var running = Request(now.AddSeconds(-5), DateTime.MinValue, 0, false);

            var queue = (Queue<IISRequestData>)typeof(AimModule).GetField("requestsQueue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var loop = typeof(AimModule).GetMethod("CheckRequestDictionary", BindingFlags.Instance | BindingFlags.NonPublic);
            lock (typeof(AimModule).GetField("lockrequestsDictionary", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
                foreach (var request in startBudget.Concat(new[] { fast, slow, failed, missing, running })) queue.Enqueue(request);
            new Thread(() => loop.Invoke(new AimModule(), null)) { IsBackground = true }.Start();

            var sent = Pipe.WaitFor(startBudget.Select(r => r.UniqueId).Concat(new[] { slow.UniqueId, failed.UniqueId, missing.UniqueId, running.UniqueId, "99999" }).ToArray());

            Assert.All(startBudget, r => Assert.Contains(r.UniqueId, sent.Keys));
            Assert.Contains(slow.UniqueId, sent.Keys);
            Assert.Equal(500, sent[failed.UniqueId].StatusCode);
            Assert.Equal("500 Internal Server Error", sent[failed.UniqueId].Status);
            Assert.Equal(404, sent[missing.UniqueId].StatusCode);
            Assert.Equal("404 Not Found", sent[missing.UniqueId].Status);
            Assert.Equal("Running", sent[running.UniqueId].Status);
            Assert.Equal("/RenbeRa/Test", sent["99999"].Url);
            Assert.DoesNotContain(fast.UniqueId, sent.Keys);
        }

        private static IISRequestData Request(DateTime start, DateTime end, int statusCode, bool ended) => new IISRequestData
        {
            UniqueId = Guid.NewGuid().ToString(), StartTime = start, EndTime = end, StatusCode = statusCode, End = ended, Url = "/page"
        };

        /// <summary>
        /// A request that ASP.NET ends with an unhandled error; under Mono its response still says
        /// 200 when EndRequest runs.
        /// </summary>
        private static IISRequestData EndedWithError(DateTime start, Exception error)
        {
            var request = Request(start, DateTime.MinValue, 0, false);
            var context = new HttpContext(new HttpRequest("x", "http://localhost/page", ""), new HttpResponse(TextWriter.Null));
            context.Items["Current"] = request;
            context.AddError(error);
            var application = new HttpApplication();
            typeof(HttpApplication).GetField("context", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(application, context);
            typeof(AimModule).GetMethod("context_EndRequest", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new AimModule(), new object[] { application, EventArgs.Empty });
            return request;
        }
    }
}
