// Stand-in host: builds the web program that serves every HTTP stand-in on 127.0.0.1.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;

namespace Stubs.HttpStandIns;

/// <summary>Builds and starts the web program of the HTTP stand-ins.</summary>
public static class StandInHost
{
    /// <summary>Builds the program on 127.0.0.1:<paramref name="port"/> (0 picks a free port), with an HTTPS port of its own for the hosts reached over HTTPS; heads' files and scan sync uploads are under <paramref name="headFiles"/>.</summary>
    public static WebApplication Build(int port, string naniKey, string headFiles, TimeSpan queueTime, TimeSpan runTime)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var certificate = TlsTunnel.TrustedCertificate("reports.example");
        WebApplication app = null;
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, port, listen => listen.Use(next => connection =>
                TlsTunnel.Handle(connection, next, () => new Uri(app.Urls.First(u => u.StartsWith("https:", StringComparison.Ordinal))).Port)));
            kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate));
        });
        app = builder.Build();
        new TeamCityStandIn(queueTime, runTime).Map(app);
        new HeadFileStandIn(headFiles).Map(app);
        new NaniStandIn(naniKey).Map(app);
        new ScanSyncStandIn(headFiles).Map(app);
        return app;
    }

    /// <summary>Starts the program and answers its proxy address.</summary>
    public static string Start(WebApplication app)
    {
        app.StartAsync().GetAwaiter().GetResult();
        return app.Urls.First(u => u.StartsWith("http:", StringComparison.Ordinal));
    }
}
