using System.Runtime.CompilerServices;
using IxvaTra.Entities;
using IxvaTra.ViewModels;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvaTra.Tests;

/// <summary>The stand-ins the tests start, and a home folder of their own.</summary>
public static class StandIns
{
    private static WebApplication server;

    [ModuleInitializer]
    internal static void UseTemporaryHome()
    {
        var home = Directory.CreateTempSubdirectory("IxvaTra.Tests-").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
        AppConfig.BrowserPath = "/usr/bin/chromium";
    }

    /// <summary>stubs/InvoiceServer on a free port, which AppConfig.ApiUrl points at.</summary>
    public static async Task<string> ServerUrl()
    {
        if (server == null)
        {
            server = InvoiceServer.StandInServer.Create("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "data"));
            await server.StartAsync();
        }
        return AppConfig.ApiUrl = server.Urls.First();
    }

    /// <summary>The sample account's companies, Anadolu Gıda (EDM) and Ege Tekstil (İzibiz), as the login gives them.</summary>
    public static async Task<List<InvoiceDownloaderUser>> Login()
    {
        await ServerUrl();
        return await new LoginPageViewModel().Login("demo", "Demo.2026");
    }
}
