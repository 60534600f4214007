// Stand-in for the Nani report API (https://reports.example/api/...), as far as NaniService uses
// it: report posts are stored in memory, a programmer report makes its unit known, and the units
// can be looked up by serial number. Every request needs "Authorization: Token <key>", over HTTPS.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs.HttpStandIns;

/// <summary>Stores Nani reports and units in memory.</summary>
public class NaniStandIn
{
    private static readonly string[] Endpoints =
    {
        "burn_in_reports", "burn_in_reports_status_updates", "js_programmer_reports", "js_test_exec_reports",
        "mapman_reports", "mappler_reports", "defect_mapper_reports", "defect_mapper_errored"
    };

    private readonly string key;
    private readonly Dictionary<string, List<JsonObject>> reports = Endpoints.ToDictionary(e => e, _ => new List<JsonObject>());
    private readonly Dictionary<string, JsonObject> units = new();

    /// <summary>Accepts requests that carry <paramref name="key"/>.</summary>
    public NaniStandIn(string key) => this.key = key;

    /// <summary>Maps the report and unit endpoints onto the program.</summary>
    public void Map(WebApplication app)
    {
        app.MapPost("/api/{endpoint}/", async (HttpContext context, string endpoint) =>
        {
            if (!Authorized(context)) return Results.Unauthorized();
            if (!reports.TryGetValue(endpoint, out var stored)) return Results.NotFound();
            JsonObject body;
            try
            {
                body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()) as JsonObject;
            }
            catch (JsonException)
            {
                body = null;
            }
            if (body == null) return Results.BadRequest("The body must be a JSON object.");
            lock (reports)
            {
                body["id"] = stored.Count + 1;
                stored.Add(body);
                if (endpoint == "js_programmer_reports" && body["serial_number"] != null)
                {
                    var unit = (JsonObject)body.DeepClone();
                    unit.Remove("id");
                    units[body["serial_number"].ToString()] = unit;
                }
                return Results.Json(body, statusCode: StatusCodes.Status201Created);
            }
        });
        app.MapGet("/api/units/", (HttpContext context) =>
        {
            if (!Authorized(context)) return Results.Unauthorized();
            string serial = context.Request.Query["serial_number"].ToString();
            lock (reports)
            {
                return Results.Json(units.TryGetValue(serial, out var unit) ? new[] { unit } : Array.Empty<JsonObject>());
            }
        });
    }

    private bool Authorized(HttpContext context) => context.Request.IsHttps && context.Request.Headers.Authorization.ToString() == "Token " + key;
}
