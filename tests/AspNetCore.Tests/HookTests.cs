/*
 * Each test starts an in-process web app and sends it one request. It then reads what the
 * diagnostic listeners recorded for that path from the shared static RequestDatas. One test also
 * sends that record through PipeClient to a named-pipe server it opens itself and checks the JSON
 * it receives. The other checks how a throwing endpoint is recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Module.DiagnosticListeners;
using RenbeRa.Agent.Module.AspNetCore;
using Xunit;

namespace AspNetCore.Tests
{
    /// <summary>
    /// Runs a small ASP.NET Core app in this process with the hook's listeners subscribed, as
    /// StartupHook.Initialize does, but without its sender thread.
    /// </summary>
    public class HookTests
    {
        /// <summary>
        /// The subscription is held for the whole process, so every app started in this class
        /// reports to the same listeners and fills the same RequestDatas.
        /// </summary>
        private static readonly IDisposable Subscription = DiagnosticListener.AllListeners.Subscribe(new DiagnosticListeners());
        private static readonly HttpClient Client = new HttpClient();

        static HookTests()
        {
            StartupHook.Logger = SoltaRen.StartupHookLogger.Create();
        }

        private static async Task<IISRequestData> Serve(string path)
        {
            var app = WebApplication.Create();
            app.MapGet("/target", () => "target");
            app.MapGet("/call", async (HttpContext c) => await Client.GetStringAsync($"http://{c.Request.Host}/target"));
            app.MapGet("/fail", string () => throw new InvalidOperationException("failing on purpose"));
            // Port 0 lets the OS pick a free port, and after StartAsync the bound address is read
            // back from app.Urls.
            app.Urls.Add("http://127.0.0.1:0");
            await app.StartAsync();
            try
            {
                // The response is not checked: for /fail it is a 500, which GetAsync returns
                // without throwing.
                await Client.GetAsync(app.Urls.First() + path);
            }
            finally
            {
                await app.StopAsync();
            }
            // Single throws if no record, or more than one, has this path, so each path may be
            // served only once per test run.
            return BaseDiagnosticListenerObserver.RequestDatas.Single(r => r.Url == path);
        }

        [Fact]
        public async Task RequestWithOutboundCallIsRecordedAndSentAsTheReceiverReadsIt()
        {
            IISRequestData request = await Serve("/call");

            // The pipe's name is fixed: on Unix its socket goes in TMPDIR, so a folder of its own
            // keeps this exchange apart from an agent or another test serving that name.
            string json, tmpDir = Environment.GetEnvironmentVariable("TMPDIR");
            DirectoryInfo pipeDir = Directory.CreateTempSubdirectory();
            Environment.SetEnvironmentVariable("TMPDIR", pipeDir.FullName);
            try
            {
                using (var server = new NamedPipeServerStream("aim_iispipe_v2", PipeDirection.In))
                {
                    Task<bool> send = Task.Run(() => PipeClient.SendRequest(new IISRequestDataList { List = new List<IISRequestData> { request } }));
                    // Waits at most 10 seconds for the client, so a send that never connects fails
                    // the test instead of hanging it.
                    await server.WaitForConnectionAsync(new CancellationTokenSource(10000).Token);
                    // ReadToEndAsync finishes only when the client closes its end, so json holds
                    // the whole message.
                    json = await new StreamReader(server).ReadToEndAsync();
                    Assert.True(await send);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TMPDIR", tmpDir);
                pipeDir.Delete(true);
            }

            JsonElement sent = JsonDocument.Parse(json).RootElement.GetProperty("List")[0];
            Assert.Equal("/call", sent.GetProperty("Url").GetString());
            Assert.Equal(200, sent.GetProperty("StatusCode").GetInt32());
            Assert.True(sent.GetProperty("End").GetBoolean());
            JsonElement action = Assert.Single(sent.GetProperty("Actions").EnumerateArray());
            Assert.Equal(1, action.GetProperty("ScopeType").GetInt32());
            Assert.EndsWith("/target", action.GetProperty("RequestUrl").GetString());
            Assert.Equal(200, action.GetProperty("StatusCode").GetInt32());
            Assert.True(action.GetProperty("Duration").GetInt64() > 0);
        }

        [Fact]
        public async Task FailingRequestIsEndedWithItsException()
        {
            IISRequestData request = await Serve("/fail");

            Assert.True(request.End);
            Assert.Equal(500, request.StatusCode);
            Assert.Equal("failing on purpose", request.Exception.Message);
        }
    }
}
