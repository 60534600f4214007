// Stand-in for TeamCity's REST API, as far as FennoRo's TCClient uses it: a build queue and one
// build agent that runs the oldest queued build, all in memory.
using System.Globalization;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs.HttpStandIns;

/// <summary>Queues builds, runs them one at a time and answers the build lists.</summary>
public class TeamCityStandIn
{
    private readonly TimeSpan queueTime;
    private readonly TimeSpan runTime;
    private readonly List<Build> builds = new();
    private readonly Dictionary<string, int> numbers = new();

    private class Build
    {
        public int Id;
        public string Type, Branch, Number, Status, StatusText;
        public Dictionary<string, string> Properties;
        public DateTimeOffset Queued;
        public DateTimeOffset? Started, Finished;
    }

    /// <summary>A build waits <paramref name="queueTime"/> in the queue at least and runs <paramref name="runTime"/>.</summary>
    public TeamCityStandIn(TimeSpan queueTime, TimeSpan runTime)
    {
        this.queueTime = queueTime;
        this.runTime = runTime;
    }

    /// <summary>Maps the REST calls onto the program.</summary>
    public void Map(WebApplication app)
    {
        app.MapPost("/app/rest/buildQueue", async (HttpContext context) =>
        {
            if (!Authorized(context)) return Results.Unauthorized();
            XElement request;
            try { request = XElement.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()); }
            catch (System.Xml.XmlException e) { return Results.BadRequest(e.Message); }
            string type = request.Element("buildType")?.Attribute("id")?.Value;
            if (type == null) return Results.BadRequest("buildType id missing");
            lock (builds)
            {
                var build = new Build
                {
                    Id = builds.Count + 1, Type = type, Branch = request.Attribute("branchName")?.Value ?? "master",
                    Properties = request.Element("properties")?.Elements("property")
                        .ToDictionary(p => (string)p.Attribute("name"), p => (string)p.Attribute("value")) ?? new(),
                    Queued = DateTimeOffset.Now
                };
                builds.Add(build);
                return Xml(ToXml(build, DateTimeOffset.Now));
            }
        });
        app.MapGet("/app/rest/buildQueue", (HttpContext context) => List(context, queued: true));
        app.MapGet("/app/rest/builds", (HttpContext context) => List(context, queued: false));
    }

    /// <summary>
    /// Any token after "Bearer " is accepted here, whatever its value, unlike TeamCity, which
    /// accepts only a valid access token.
    /// </summary>
    private static bool Authorized(HttpContext context) =>
        context.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.Ordinal);

    private static IResult Xml(XElement element) => Results.Content(element.ToString(), "application/xml");

    /// <summary>Answers the builds that match the locator: queued ones, or running and finished ones since a date.</summary>
    private IResult List(HttpContext context, bool queued)
    {
        if (!Authorized(context)) return Results.Unauthorized();
        // '+' of a time zone stays as it is: read the raw query, not the form-decoded one.
        string query = Uri.UnescapeDataString(context.Request.QueryString.Value ?? "");
        int start = query.IndexOf("locator=", StringComparison.Ordinal);
        string locatorText = start < 0 ? "" : query[(start + 8)..].Split('&')[0];
        var locator = locatorText.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(part => part.Split(':', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
        DateTimeOffset since = DateTimeOffset.MinValue;
        if (locator.TryGetValue("sinceDate", out string sinceText)
            && !DateTimeOffset.TryParseExact(sinceText, "yyyyMMdd'T'HHmmsszzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out since)
            && !DateTimeOffset.TryParseExact(sinceText.Insert(sinceText.Length - 2, ":"), "yyyyMMdd'T'HHmmsszzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out since))
        {
            return Results.BadRequest("sinceDate: " + sinceText);
        }
        locator.TryGetValue("buildType", out string type);
        var now = DateTimeOffset.Now;
        lock (builds)
        {
            Advance(now);
            var found = builds.Where(b => type == null || b.Type == type)
                .Where(b => queued ? b.Started == null : b.Started != null && (b.Finished ?? now) >= since);
            return Xml(new XElement("builds", new XAttribute("count", found.Count()), found.Select(b => ToXml(b, now))));
        }
    }

    /// <summary>The one agent finishes its build when its time is up, then starts the oldest build that has waited long enough.</summary>
    private void Advance(DateTimeOffset now)
    {
        foreach (var running in builds.Where(b => b.Started != null && b.Finished == null && now - b.Started >= runTime))
        {
            running.Finished = running.Started + runTime;
            // A build's outcome here rests only on whether env.date_of_mapple, or else
            // mapman_date, parses as yyyyMMdd: a date such as 20240131 gives SUCCESS, and a
            // missing or malformed one gives FAILURE. TeamCity instead takes the outcome from
            // running the build configuration's own steps.
            string date = running.Properties.GetValueOrDefault("env.date_of_mapple") ?? running.Properties.GetValueOrDefault("mapman_date");
            bool dateValid = DateTime.TryParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
            running.Status = dateValid ? "SUCCESS" : "FAILURE";
            running.StatusText = dateValid ? "Success" : $"Invalid date; '{date}' is not yyyyMMdd";
        }
        // Only one build runs at a time here, whatever its build type, as if a single agent served
        // every configuration; TeamCity runs as many builds as it has compatible free agents.
        if (builds.Any(b => b.Started != null && b.Finished == null)) return;
        var next = builds.Where(b => b.Started == null && now - b.Queued >= queueTime).OrderBy(b => b.Queued).FirstOrDefault();
        if (next == null) return;
        next.Started = now;
        numbers[next.Type] = numbers.GetValueOrDefault(next.Type) + 1;
        next.Number = $"{numbers[next.Type]}-{next.Branch}";
    }

    private XElement ToXml(Build build, DateTimeOffset now)
    {
        var element = new XElement("build", new XAttribute("id", build.Id), new XAttribute("buildTypeId", build.Type));
        if (build.Started == null)
        {
            element.Add(new XAttribute("state", "queued"));
            return element;
        }
        element.Add(new XAttribute("number", build.Number));
        if (build.Finished == null)
        {
            int percent = (int)Math.Min(99, (now - build.Started.Value).TotalMilliseconds * 100 / runTime.TotalMilliseconds);
            element.Add(new XAttribute("state", "running"), new XAttribute("status", "SUCCESS"), new XAttribute("percentageComplete", percent));
            return element;
        }
        element.Add(new XAttribute("state", "finished"), new XAttribute("status", build.Status),
            new XElement("statusText", build.StatusText), new XElement("finishDate", build.Finished.Value.ToString("yyyyMMdd'T'HHmmsszzz").Remove(18, 1)));
        return element;
    }
}
