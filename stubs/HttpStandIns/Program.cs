// Stand-in: one small web program that plays the HTTP servers this product talks to and that
// cannot be had here (TeamCity's REST API, the Nani report API, the scan heads' file service,
// the scan syncs' firmware upload).
// It listens on 127.0.0.1 only; clients reach it through the standard HTTP proxy setting, so
// requests arrive in absolute form with the original host name.
namespace Stubs.HttpStandIns;

/// <summary>Starts the stand-ins: <c>dotnet run --project stubs/HttpStandIns -- [port] [nani key] [head files folder]</c>.</summary>
public static class Program
{
    /// <summary>Runs the stand-ins until stopped.</summary>
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        string naniKey = args.Length > 1 ? args[1] : "nani-key";
        string headFiles = args.Length > 2 ? args[2] : "head-files";
        var app = StandInHost.Build(port, naniKey, headFiles, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(20));
        Console.WriteLine($"Stand-ins listening on http://127.0.0.1:{port}/ (use it as http_proxy and https_proxy)");
        app.Run();
    }
}
