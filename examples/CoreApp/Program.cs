// Example ASP.NET Core app for trying the startup hook (RenbeRa.Agent.Module.AspNetCore.dll):
// start it with DOTNET_STARTUP_HOOKS pointing at the hook. Listens on 127.0.0.1:5080 unless
// ASPNETCORE_URLS says otherwise.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.CreateBuilder(args).Build();
var client = new HttpClient();

app.MapGet("/", () => "Hello");
// Calls this same app over HTTP, so the request has an outbound action.
app.MapGet("/outbound", async (HttpContext context) =>
    "Outbound: " + await client.GetStringAsync($"{context.Request.Scheme}://{context.Request.Host}/"));
app.MapGet("/slow", async () =>
{
    await Task.Delay(4000);
    return "Slow";
});
app.MapGet("/fail", string () => throw new InvalidOperationException("Failing on purpose"));

app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:5080");
