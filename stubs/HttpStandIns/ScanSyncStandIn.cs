// Stand-in for a scan sync's firmware upload (http://<scan sync address>/upload). The device is
// not rebuilt: each received file is kept as <root>/<host>/upload.bin, so one can see what reached
// which scan sync.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Stubs.HttpStandIns;

/// <summary>Takes the firmware uploads of scan syncs, one folder per host.</summary>
public class ScanSyncStandIn
{
    private readonly string root;

    /// <summary>Stores the uploads under <paramref name="root"/>.</summary>
    public ScanSyncStandIn(string root) => this.root = root;

    /// <summary>Maps <c>POST /upload</c> on every host that the other stand-ins do not play.</summary>
    public void Map(WebApplication app)
    {
        app.MapPost("/upload", async (HttpContext context) =>
        {
            string host = context.Request.Host.Host;
            if (host is "build-server.example" or "reports.example" || host.StartsWith("js-50-", StringComparison.Ordinal))
            {
                return Results.NotFound();
            }
            if (!MediaTypeHeaderValue.TryParse(context.Request.ContentType, out var type) || type.MediaType != "multipart/form-data")
            {
                return Results.BadRequest("The body must be multipart form data.");
            }
            try
            {
                var section = await new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value, context.Request.Body).ReadNextSectionAsync();
                if (section == null) return Results.BadRequest("The form holds no file.");
                Directory.CreateDirectory(Path.Combine(root, host));
                await using var file = File.Create(Path.Combine(root, host, "upload.bin"));
                await section.Body.CopyToAsync(file);
                return Results.Ok();
            }
            catch (Exception e) when (e is IOException or InvalidDataException)
            {
                return Results.BadRequest(e.Message);
            }
        });
    }
}
