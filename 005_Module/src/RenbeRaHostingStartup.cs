/*
 * Registers as an ASP.NET Core hosting startup so StartupHook.Initialize runs while the web host
 * is configured.
 */
using Microsoft.AspNetCore.Hosting;
using Module.DiagnosticListeners;

[assembly: HostingStartup(typeof(RenbeRaHostingStartup))]

public class RenbeRaHostingStartup : IHostingStartup
{
    public void Configure(IWebHostBuilder builder)
    {
        try
        {
        }
        catch
        {
        }

        StartupHook.Initialize();
    }
}
