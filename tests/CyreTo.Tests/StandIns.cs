using System.Net;
using Stubs.HttpStandIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyreTo.Tests;

/// <summary>Starts the HTTP stand-ins once for all tests and points the process's HTTP proxy at them.</summary>
public static class StandIns
{
    /// <summary>The key the Nani stand-in accepts.</summary>
    public const string NaniKey = "test-nani-key";

    /// <summary>The folder that holds each simulated head's files, one folder per serial.</summary>
    public static readonly string HeadFiles = Directory.CreateTempSubdirectory("head-files").FullName;

    private static readonly Lazy<string> address = new(() =>
    {
        var app = StandInHost.Build(0, NaniKey, HeadFiles, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2));
        string url = StandInHost.Start(app);
        HttpClient.DefaultProxy = new WebProxy(url);
        return url;
    });

    /// <summary>The stand-ins' base address, once they are started.</summary>
    public static string Address => address.Value;

    /// <summary>Polls <paramref name="condition"/> until it holds or <paramref name="seconds"/> pass.</summary>
    public static async Task<T> Eventually<T>(Func<Task<T>> probe, Func<T, bool> condition, int seconds = 15)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        T value = await probe();
        while (!condition(value) && DateTime.Now < until)
        {
            await Task.Delay(100);
            value = await probe();
        }
        Assert.True(condition(value), "condition not met in time");
        return value;
    }
}
