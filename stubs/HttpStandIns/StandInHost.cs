// Stand-in host: builds the web program that serves every HTTP stand-in on 127.0.0.1.
using Microsoft.AspNetCore.Builder;

namespace Stubs.HttpStandIns;

/// <summary>Builds and starts the web program of the HTTP stand-ins.</summary>
public static class StandInHost
{
    /// <summary>Builds the program on 127.0.0.1:<paramref name="port"/> (0 picks a free port); heads' files and scan sync uploads are under <paramref name="headFiles"/>.</summary>
    public static WebApplication Build(int port, string naniKey, string headFiles, TimeSpan queueTime, TimeSpan runTime)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        new TeamCityStandIn(queueTime, runTime).Map(app);
        new HeadFileStandIn(headFiles).Map(app);
        new NaniStandIn(naniKey).Map(app);
        new ScanSyncStandIn(headFiles).Map(app);
        return app;
    }

    /// <summary>Starts the program and answers its base address.</summary>
    public static string Start(WebApplication app)
    {
        app.StartAsync().GetAwaiter().GetResult();
        return app.Urls.First();
    }
}
