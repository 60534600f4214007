using System.Net;
using FennoRo;
using FennoRo.TeamCity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using OxyPlot;
using Xunit;

namespace CyreTo.Tests;

/// <summary>F1..F5: the TeamCity client against the TeamCity stand-in, and the plot palette.</summary>
public class FennoRoTests
{
    public FennoRoTests() => _ = StandIns.Address;

    [Fact]
    public async Task RequestedBuildsAreQueuedThenRunThenSucceed()
    {
        using var client = new TCClient();
        uint serial = (uint)Random.Shared.Next(100000, 999999);
        await client.RequestMappleGeneration(serial, DateTime.Today.ToString("yyyyMMdd"), "tag");
        await client.RequestMapManMappleGeneration(serial, DateTime.Today.ToString("yyyyMMdd"));

        var queued = await StandIns.Eventually(client.GetQueuedMappleBuildsAsync, q => q.Count() >= 2);
        Assert.All(queued, b => Assert.Equal(("?", TCBuildState.Queued, "Queued"), (b.Number, b.State, b.StatusText)));
        var ids = queued.Select(b => b.Id).ToList();

        var running = await StandIns.Eventually(client.GetMappleBuildsAsync, l => l.Any(b => ids.Contains(b.Id) && b.State == TCBuildState.Running));
        var run = running.First(b => ids.Contains(b.Id) && b.State == TCBuildState.Running);
        Assert.EndsWith("%", run.StatusText);
        Assert.DoesNotContain("-", run.Number);

        var done = await StandIns.Eventually(client.GetMappleBuildsAsync, l => l.Count(b => ids.Contains(b.Id) && b.State == TCBuildState.Succeeded) == 2);
        Assert.All(done.Where(b => ids.Contains(b.Id)), b => Assert.Equal(DateTime.Today, b.Date.Date));
        Assert.DoesNotContain(await client.GetQueuedMappleBuildsAsync(), b => ids.Contains(b.Id));
    }

    [Fact]
    public async Task BuildWithBadDateFailsWithItsStatusTextCutAtSemicolon()
    {
        using var client = new TCClient();
        await client.RequestMapManMappleGeneration(1, "2026-13-45");
        var builds = await StandIns.Eventually(client.GetMappleBuildsAsync, l => l.Any(b => b.State == TCBuildState.Failed));
        Assert.Equal("Invalid date", builds.First(b => b.State == TCBuildState.Failed).StatusText);
    }

    [Fact]
    public async Task NonOkAnswerRaisesTCException()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var down = builder.Build();
        down.Run(context => { context.Response.StatusCode = 503; return Task.CompletedTask; });
        await down.StartAsync();
        var previous = HttpClient.DefaultProxy;
        HttpClient.DefaultProxy = new WebProxy(down.Urls.First());
        try
        {
            using var client = new TCClient();
            await Assert.ThrowsAsync<TCException>(client.GetQueuedMappleBuildsAsync);
            // A refused build request reaches the caller, which awaits it.
            await Assert.ThrowsAsync<TCException>(() => client.RequestMappleGeneration(1, "20261214", "tag"));
            await Assert.ThrowsAsync<TCException>(() => client.RequestMapManMappleGeneration(1, "20261214"));
        }
        finally
        {
            HttpClient.DefaultProxy = previous;
        }
    }

    [Fact]
    public void BuildInfoEqualityAndParseRules()
    {
        var queued = new TCBuildInfo { Id = "7", Number = "?", State = TCBuildState.Queued };
        var done = new TCBuildInfo { Id = "7", Number = "3", State = TCBuildState.Succeeded };
        Assert.True(queued == done);
        Assert.Equal(queued.GetHashCode(), done.GetHashCode());
        Assert.Single(new HashSet<TCBuildInfo> { queued, done });

        var parse = typeof(TCClient).GetMethod("ParseBuildInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        var failed = (TCBuildInfo)parse.Invoke(null, new object[] { System.Xml.Linq.XElement.Parse(
            "<build id=\"9\" number=\"4-master\" state=\"finished\" status=\"FAILURE\"><finishDate>20261214T101500+0000</finishDate></build>") });
        Assert.Equal(("4", TCBuildState.Failed, null), (failed.Number, failed.State, failed.StatusText));
    }

    [Fact]
    public void PaletteWrapsColourAndShadeIndexes()
    {
        Assert.Equal(OxyColorGenerator.GetColor(0), OxyColorGenerator.GetColor(0, 0));
        Assert.NotEqual(OxyColorGenerator.GetColor(0, 0), OxyColorGenerator.GetColor(0, 1));
        Assert.NotEqual(OxyColorGenerator.GetColor(0), OxyColorGenerator.GetColor(1));
        int colours = Enumerable.Range(1, 100).First(i => OxyColorGenerator.GetColor(i) == OxyColorGenerator.GetColor(0));
        Assert.Equal(OxyColorGenerator.GetColor(3, 1), OxyColorGenerator.GetColor(3 + colours, 1));
        int shades = Enumerable.Range(1, 100).First(i => OxyColorGenerator.GetColor(2, i) == OxyColorGenerator.GetColor(2, 0));
        Assert.Equal(OxyColorGenerator.GetColor(2, 1), OxyColorGenerator.GetColor(2 + colours, 1 + shades));
    }
}
