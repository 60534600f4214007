using System.ComponentModel;
using System.Diagnostics;
using CyreTo.Pinchot;
using CyreTo.Tooling;
using CyreTo.Tooling.Extensions;
using CyreTo.Tooling.Logging;
using CyreTo.Tooling.Services;
using NLog;
using Xunit;

namespace CyreTo.Tests;

/// <summary>T1, T2, T7, T11, T13: logging, head images and hardware data, discovery and the helpers.</summary>
public class ToolingTests
{
    /// <summary>
    /// Flushes NLog first so buffered lines reach the disk. The stream allows ReadWrite and Delete
    /// sharing because the logger still holds the file open for writing, which a read with default
    /// sharing would refuse.
    /// </summary>
    private static string ReadShared(string path)
    {
        LogManager.Flush();
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(stream).ReadToEnd();
    }

    [Fact]
    public void AppLoggerServiceWritesMainAndExtraFilesUntilCleared()
    {
        using var logger = new AppLoggerService();
        string sub = "t1-" + Guid.NewGuid().ToString("N");
        logger.CreateLogFile("extra", sub);
        logger.LogInfo("first line");
        string extra = Path.Combine(logger.LocalLogDirectory.FullName, sub, "extra.log");
        Assert.Contains("[INFO]: first line", ReadShared(extra));
        // The folder can hold MainLog files from earlier runs, so the newest by write time is
        // taken as this run's.
        string main = logger.LocalLogDirectory.GetFiles("MainLog_*.log").OrderBy(f => f.LastWriteTime).Last().FullName;
        Assert.Contains("first line", ReadShared(main));

        // Once the targets are cleared, the extra file stops receiving lines while the main log
        // keeps them.
        logger.ClearLogTargets();
        logger.LogError("second line");
        Assert.DoesNotContain("second line", ReadShared(extra));
        Assert.Contains("[ERROR]: second line", ReadShared(main));
    }

    [Fact]
    public void JSLoggerWritesMainAndExtraFilesUntilCleared()
    {
        JSLogger.SetupLogging(backUpToNimbus: false);
        string sub = "t2-" + Guid.NewGuid().ToString("N");
        JSLogger.CreateLogFile("extra", sub);
        JSLogger.LogWarning("warned");
        // The test expects JSLogger's files under LocalApplicationData, in JS50Logs and a folder
        // named CyreTo.Tests.
        var folder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JS50Logs", "CyreTo.Tests"));
        Assert.Contains("[WARN]: warned", ReadShared(Path.Combine(folder.FullName, sub, "extra.log")));
        JSLogger.ClearLogTargets();
        JSLogger.LogInfo("after clear");
        Assert.DoesNotContain("after clear", ReadShared(Path.Combine(folder.FullName, sub, "extra.log")));
        Assert.Contains("after clear", ReadShared(folder.GetFiles("MainLog_*.log").OrderBy(f => f.LastWriteTime).Last().FullName));
        JSLogger.Cleanup();
    }

    [Fact]
    public void ImagesComeFromEveryCameraAndCountedCaptureHonoursCancel()
    {
        var (system, head) = Heads.Connected(2001);
        // Without a laser, one image comes back per camera, in the order A then B.
        Assert.Equal(new[] { Camera.A, Camera.B }, head.GetImages(500).Select(i => i.Camera));
        var lit = head.GetImages(500, Laser.Laser1, 400);
        Assert.All(lit, i => Assert.True(i.PeaksLength > 0 && i.GetPeak(0) != null));

        int seen = 0;
        // Three images per camera on a two-camera head gives 2 camera keys, 3 images under each
        // key and 2 × 3 = 6 callback calls.
        var counted = head.GetImages(3, 500, Laser.Laser1, 400, CancellationToken.None, _ => seen++);
        Assert.Equal((2, 3, 3, 6), (counted.Count, counted[Camera.A].Count, counted[Camera.B].Count, seen));

        using var cts = new CancellationTokenSource();
        // The callback cancels the token after the first image, so the call throws rather than
        // going on to collect five images per camera.
        Assert.Throws<OperationCanceledException>(() => head.GetImages(5, 500, Laser.Laser1, 400, cts.Token, _ => cts.Cancel()));
        system.Dispose();

        // A head with several lasers: every camera gives an image, only the one that sees the laser its line.
        var (x6System, x6) = Heads.Connected(2004, "JS50X6B20", "17.0.0");
        Assert.Equal(new[] { (Camera.A, false), (Camera.B, true) }, x6.GetImages(500, Laser.Laser1, 400).Select(i => (i.Camera, i.GetPeak(0) != null)));
        x6System.Dispose();
    }

    [Fact]
    public async Task HardwareDataOfConnectedHeadAndErrorsOfDisconnectedOne()
    {
        var (system, head) = Heads.Connected(2002);
        var data = await head.GetHardwareData();
        // An empty error string marks a fetch in which every request succeeded.
        Assert.Equal(string.Empty, data.HardwareFetchErrors);
        Assert.Equal((ProductType.JS50WX, 2002u, "16.2.3"), (data.Model, data.SerialNumber, data.FwRevision));
        Assert.Equal(2, data.SensorTemperatures.Count);
        Assert.Contains("°C", data.MainboardTemp);
        Assert.True(data.IsEligibleForIntrinsicCorrection);
        Assert.Contains("2002_A_Laser1.mapple", data.MappleFileList);
        string text = head.HwInfoToText(data);
        Assert.Contains("Serial Number: 2002\n", text);
        Assert.Contains("Head Type: JS-50 WX\n", text);
        Assert.Contains("Mapple Correction Shift Enabled: False\n", text);
        // The shift is off at first; it is switched on here and back off afterwards, so this
        // head's files under the shared head folder end in their starting state.
        head.SetIntrinsicCorrectionShift(true);
        Assert.Contains("Mapple Correction Shift Enabled: True\n", head.HwInfoToText(await head.GetHardwareData()));
        head.SetIntrinsicCorrectionShift(false);

        // Once the head is disconnected, the fetch still returns the serial and model, but it
        // collects one failure message per request, five lines joined by newlines, and leaves
        // Power empty.
        system.Disconnect();
        var failed = await head.GetHardwareData();
        Assert.Equal((2002u, ProductType.JS50WX), (failed.SerialNumber, failed.Model));
        var errors = failed.HardwareFetchErrors.Split('\n');
        Assert.Equal(5, errors.Length);
        Assert.StartsWith("REST call to get power data", errors[0]);
        Assert.StartsWith("REST call to get UUIDs", errors[2]);
        Assert.Equal(string.Empty, failed.Power);
    }

    [Fact]
    public async Task DiscoveryListsConfiguredDevicesFilteredByOptions()
    {
        // Sets up the discovery answers: two scan heads and one ScanSync. Results come back in the
        // order configured, default options include both kinds, and each flag removes its own
        // kind.
        Heads.UseNetwork((3001, "JS50WX", "16.2.3"), (3002, "JS50X6B20", "17.0.1"), (3003, "ScanSync", "2.1.0"));
        var all = (await JSDeviceFinder.FindDevicesOnNetworkAsync(new DeviceFinderOptions())).ToList();
        Assert.Equal(new[] { "3001", "3002", "3003" }, all.Select(d => d.SerialNumber));
        Assert.Equal((ProductType.JS50X6B20, "17.0.1", ResponseDeviceType.ScanHead), (all[1].Product, all[1].FwRevision, all[1].DeviceType));
        Assert.Equal(ResponseDeviceType.ScanSync, all[2].DeviceType);
        var heads = await JSDeviceFinder.FindDevicesOnNetworkAsync(new DeviceFinderOptions { ShowScanSyncs = false });
        Assert.Equal(new[] { "3001", "3002" }, heads.Select(d => d.SerialNumber));
        var syncs = await JSDeviceFinder.FindDevicesOnNetworkAsync(new DeviceFinderOptions { ShowScanHeads = false });
        Assert.Equal("3003", Assert.Single(syncs).SerialNumber);
    }

    private enum Plain { [Description("Described")] WithText, Bare }

    [Fact]
    public async Task HelpersDoWhatTheyNameAsync()
    {
        // GetDescription returns the Description attribute if one is present and the member name
        // if not.
        Assert.Equal(("Described", "Bare", "JS-50 WSC"), (Plain.WithText.GetDescription(), Plain.Bare.GetDescription(), ProductType.JS50WSC.GetDescription()));
        Assert.Equal(new[] { ("a", 0), ("b", 1) }, new[] { "a", "b" }.WithIndex());

        // dst is only a path; the copy has to create it.
        string src = Directory.CreateTempSubdirectory().FullName, dst = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        File.WriteAllText(Path.Combine(src, "one.txt"), "1");
        Directory.CreateDirectory(Path.Combine(src, "sub"));
        File.WriteAllText(Path.Combine(src, "sub", "two.txt"), "2");
        JSDirectoryExtensions.CopyToNetworkDrive(src, dst);
        Assert.Equal("1", File.ReadAllText(Path.Combine(dst, "one.txt")));
        JSDirectoryExtensions.MoveToNetworkDrive(src, dst + "2");
        Assert.False(Directory.Exists(src));
        Assert.True(File.Exists(Path.Combine(dst + "2", "one.txt")));
        Assert.Equal("2", File.ReadAllText(Path.Combine(dst + "2", "sub", "two.txt")));
        // The test expects the copy to leave out the subfolder's file, while the move above
        // carried it over.
        Assert.False(File.Exists(Path.Combine(dst, "sub", "two.txt")));

        var lines = new List<string>();
        // Needs sh on the machine. The script prints two lines and exits with 3;
        // StartWithStatusCallback is expected to pass each stdout line to the callback and return
        // the exit code.
        var proc = new Process { StartInfo = new ProcessStartInfo("sh", "-c \"echo one; echo two; exit 3\"") { RedirectStandardOutput = true } };
        Assert.Equal(3, await proc.StartWithStatusCallback(lines.Add, CancellationToken.None));
        Assert.Equal(new[] { "one", "two" }, lines);
    }
}
