// Stand-in for the scan heads' own HTTP file service (http://js-50-<serial>.local:8080/files/...):
// each simulated head's files live in <root>/<serial>/, so a test or a person can write a head's
// server.log and let it grow while clients poll it.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs.HttpStandIns;

/// <summary>Serves the files of each simulated head from one folder per serial number.</summary>
public class HeadFileStandIn
{
    private readonly string root;

    /// <summary>Serves the heads' files from <paramref name="root"/>.</summary>
    public HeadFileStandIn(string root) => this.root = root;

    /// <summary>Maps <c>/files/{name}</c>; the head is named by the request's host.</summary>
    public void Map(WebApplication app)
    {
        app.MapGet("/files/{name}", (HttpContext context, string name) =>
        {
            string host = context.Request.Host.Host;
            if (!host.StartsWith("js-50-", StringComparison.Ordinal) || !host.EndsWith(".local", StringComparison.Ordinal))
            {
                return Results.NotFound();
            }
            string serial = host["js-50-".Length..^".local".Length];
            string path = Path.Combine(root, serial, Path.GetFileName(name));
            if (!File.Exists(path)) return Results.NotFound();
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return Results.Text(new StreamReader(stream).ReadToEnd(), "text/plain");
        });
    }
}
