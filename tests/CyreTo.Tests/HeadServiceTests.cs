using System.IO.Compression;
using System.Reflection;
using CyreTo.Pinchot;
using CyreTo.Tooling;
using CyreTo.Tooling.Extensions;
using CyreTo.Tooling.Logging;
using CyreTo.Tooling.Services;
using CyreTo.Tooling.Ssh;
using CyreTo.Tooling.Update;
using Xunit;

namespace CyreTo.Tests;

/// <summary>
/// T3, T4, T5, T6, T12: the head's HTTP file service (stand-in), its SSH service (the README test
/// command's sshd on 127.0.0.1, root's home as the head's login folder) and the firmware updater.
/// </summary>
public class HeadServiceTests
{
    /// <summary>Root's home, where the SSH service logs root in.</summary>
    private static readonly string LoginFolder = File.ReadLines("/etc/passwd").First(l => l.StartsWith("root:")).Split(':')[5];

    public HeadServiceTests()
    {
        _ = StandIns.Address;
        // The test assembly stands for the entry program, which embeds the error messages first.
        Assembly.SetEntryAssembly(typeof(HeadServiceTests).Assembly);
    }

    private static string HeadLog(string serial, string content)
    {
        string folder = Path.Combine(StandIns.HeadFiles, serial);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "server.log"), content);
        return Path.Combine(folder, "server.log");
    }

    private static JSDeviceInfo Device(string serial) =>
        new() { SerialNumber = serial, IpAddress = "127.0.0.1", FwRevisionMajor = 16, FwRevisionMinor = 2, FwRevisionPatch = 3, DeviceType = ResponseDeviceType.ScanHead };

    [Fact]
    public async Task ServerLogDownloadsToDefaultFolderAndDestination()
    {
        HeadLog("4001", "boot\nready\n");
        JSLogger.SetupLogging(backUpToNimbus: false);
        string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JS50Logs", "CyreTo.Tests", "server_logs");
        var before = Directory.Exists(logs) ? Directory.GetFiles(logs, "ScanHead_4001_*").Length : 0;
        await JSLogger.DownloadScanHeadLog(4001u);
        Assert.Equal(before + 1, Directory.GetFiles(logs, "ScanHead_4001_*").Length);
        string destination = Directory.CreateTempSubdirectory().FullName;
        await JSLogger.DownloadScanHeadLog("4001", destinationPath: destination);
        Assert.Equal("boot\nready\n", File.ReadAllText(Assert.Single(Directory.GetFiles(destination))));
        JSLogger.Cleanup();

        // The built FirmwareUpdate program is the entry program: its first resource holds the error messages.
        Assembly.SetEntryAssembly(typeof(FirmwareUpdate.Models.ProgressUpdate).Assembly);
        var service = new ScanServerLogService();
        Assert.Empty(service.ScanServerErrors);
        string file = Path.Combine(destination, "service.log");
        await service.DownloadScanHeadLog("4001", destinationPath: file);
        Assert.Equal("boot\nready\n", File.ReadAllText(file));
        await service.DownloadScanHeadLog(4001u);
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(service.LocalLogDirectory.FullName, "server_logs"), "ScanHead_4001_*"));
    }

    [Fact]
    public async Task JSLoggerCaptureFollowsAppendedLinesAndRotation()
    {
        string log = HeadLog("4002", "one\ntwo\npar");
        JSLogger.SetupLogging(backUpToNimbus: false);
        JSLogger.CaptureScanHeadLog("4002");
        await StandIns.Eventually(() => Task.FromResult(JSLogger.GetScanHeadLogContent("4002") ?? ""), c => c.Contains("two"));
        // The line still being written at the start is written once it is complete; a blank line is kept.
        File.AppendAllText(log, "tial\n\nthree\n");
        await StandIns.Eventually(() => Task.FromResult(JSLogger.GetScanHeadLogContent("4002")), c => c.Contains("three"));
        await Task.Delay(700);
        File.WriteAllText(log, "new\n");
        await StandIns.Eventually(() => Task.FromResult(JSLogger.GetScanHeadLogContent("4002")), c => c == "new\n");
        await Task.Delay(1200);
        JSLogger.StopScanHeadLogCapture("4002");
        string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JS50Logs", "CyreTo.Tests", "server_logs");
        string captured = File.ReadAllText(Directory.GetFiles(logs, "ScanHead_4002_*").OrderBy(File.GetLastWriteTime).Last());
        Assert.Matches("^one\ntwo\npartial\n\nthree\n-{60}\nnew\n$", captured);
        JSLogger.Cleanup();
    }

    [Fact]
    public async Task LogServiceCapturesOverSsh()
    {
        File.WriteAllText(Path.Combine(LoginFolder, "server.log"), "past line\n");
        Heads.UseNetwork((4003, "JS50WX", "16.2.3"));
        var head = new ScanSystem(ScanSystemUnits.Inches).CreateScanHead(4003, 0);
        var service = new ScanServerLogService();
        Assert.Equal("past line\n", await service.GetScanHeadLog(head));

        var received = new List<string>();
        service.CaptureScanHeadLog(head, logCallback: (_, data) => { lock (received) received.Add(data); }, getPastLog: true);
        await StandIns.Eventually(() => Task.FromResult(service.GetCapturedLogContent(head)), c => c.Contains("past line"));
        await Task.Delay(1500);
        File.AppendAllText(Path.Combine(LoginFolder, "server.log"), "streamed line\n");
        await StandIns.Eventually(() => Task.FromResult(service.GetCapturedLogContent(head)), c => c.Contains("streamed line"));
        lock (received) Assert.Contains(received, r => r.Contains("streamed line"));
        service.StopScanHeadLogCapture(head);
        Assert.Equal(string.Empty, service.GetCapturedLogContent(head));
    }

    [Fact]
    public async Task JSLoggerNewCaptureReplacesTheStoppedOne()
    {
        string log = HeadLog("4006", "first run\n");
        JSLogger.SetupLogging(backUpToNimbus: false);
        JSLogger.CaptureScanHeadLog("4006");
        await StandIns.Eventually(() => Task.FromResult(JSLogger.GetScanHeadLogContent("4006") ?? ""), c => c.Contains("first run"));
        JSLogger.StopScanHeadLogCapture("4006");
        File.WriteAllText(log, "second run\n");
        JSLogger.CaptureScanHeadLog("4006");
        await StandIns.Eventually(() => Task.FromResult(JSLogger.GetScanHeadLogContent("4006") ?? ""), c => c.Contains("second run"));
        // Capturing again without a stop replaces the running capture: only the new one goes on.
        await Task.Delay(1100);
        JSLogger.CaptureScanHeadLog("4006");
        await Task.Delay(700);
        File.AppendAllText(log, "third run\n");
        await StandIns.Eventually(() => Task.FromResult(JSLogger.GetScanHeadLogContent("4006")), c => c.Contains("third run"));
        await Task.Delay(1200);
        JSLogger.StopScanHeadLogCapture("4006");
        await Task.Delay(700);
        File.AppendAllText(log, "after stop\n");
        await Task.Delay(1200);
        Assert.DoesNotContain("after stop", JSLogger.GetScanHeadLogContent("4006"));
        string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JS50Logs", "CyreTo.Tests", "server_logs");
        string[] files = Directory.GetFiles(logs, "ScanHead_4006_*").Order().ToArray();
        Assert.DoesNotContain("third run", File.ReadAllText(files[^2]));
        Assert.Contains("third run", File.ReadAllText(files[^1]));
        JSLogger.Cleanup();
    }

    [Fact]
    public async Task ShellStreamKeepsLineBreaksAndOneSubscriptionAfterReopen()
    {
        using var ssh = new ScanHeadSshClient(Device("4007"));
        ssh.Connect();
        var received = new System.Text.StringBuilder();
        EventHandler<string> callback = (_, data) => { lock (received) received.Append(data); };
        ssh.OpenShellStream(callback);
        ssh.CloseShellStream();
        ssh.OpenShellStream(callback);
        ssh.WriteShellStream("echo mark-one; sleep 0.3; echo mark-two");
        string Text() { lock (received) return received.ToString(); }
        await StandIns.Eventually(() => Task.FromResult(Text()), t => t.Contains("mark-two"));
        await Task.Delay(300);
        Assert.Matches(@"mark-one\r?\n(.|\n)*mark-two", Text());
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(Text(), "mark-two"));
        ssh.CloseShellStream();
    }

    [Fact]
    public async Task SshClientRunsCommandsAndMovesFiles()
    {
        using var ssh = new ScanHeadSshClient(Device("4004"));
        ssh.Connect();
        var result = await ssh.RunSshCommandAsync("echo out; echo err >&2; exit 3");
        Assert.Equal((3, "out\n", "err\n"), (result.ExitStatus, result.Result, result.Error));
        var timedOut = await Assert.ThrowsAsync<InvalidOperationException>(() => ssh.RunSshCommandAsync("sleep 8"));
        Assert.Contains("timed out", timedOut.Message);

        string local = Path.GetTempFileName(), back = Path.GetTempFileName(), remote = $"/tmp/cyreto-{Guid.NewGuid():N}.txt";
        File.WriteAllText(local, "payload");
        await using (var up = File.OpenRead(local)) await ssh.UploadFileAsync(up, remote);
        Assert.Equal("payload", ssh.ReadFile(remote));
        await using (var down = File.Create(back)) await ssh.DownloadFileAsync(remote, down);
        Assert.Equal("payload", File.ReadAllText(back));
        Assert.Equal(string.Empty, ssh.ReadFile(remote + ".missing"));
        Assert.True(ssh.IsVersionCompatible(16, 2, 3) && ssh.IsVersionCompatible(15, 9, 9));
        Assert.False(ssh.IsVersionCompatible(16, 3, 0));
        ssh.Disconnect();
    }

    [Fact]
    public async Task MappleFilesAreListedRemovedAndUploaded()
    {
        Directory.CreateDirectory("/userdata/vMapples");
        File.WriteAllText("/userdata/vMapples/old.mapple", "x");
        using var ssh = new ScanHeadSshClient(Device("4005"));
        Assert.Contains("/userdata/vMapples/old.mapple", await ssh.GetScanHeadMappleList());
        await ssh.RemoveScanHeadMapples();
        Assert.Empty(await ssh.GetScanHeadMappleList());

        string capture = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(capture, "A_1.mapple"), "a");
        File.WriteAllText(Path.Combine(capture, "B_1.mapple"), "b");
        await ssh.UploadMapples(capture);
        Assert.Equal(2, (await ssh.GetScanHeadMappleList()).Length);
        File.WriteAllText("/userdata/vMapples/left-over.mapple", "x");
        var count = await Assert.ThrowsAsync<MappleTransferException>(() => ssh.UploadMapples(capture));
        Assert.Contains("Expected 2, but 3", count.Details);

        var noModel = await Assert.ThrowsAsync<MappleTransferException>(() => ssh.UploadMappleModel(capture));
        Assert.Contains("No mapple model file", noModel.Details);
        File.WriteAllText(Path.Combine(capture, "mapple-model.json"), "{}");
        await ssh.UploadMappleModel(capture);
        Assert.Contains("/userdata/vMapples/mapple-model.json", await ssh.GetScanHeadMappleList());
        await ssh.RemoveScanHeadMapples();
        await Assert.ThrowsAsync<MappleTransferException>(() => ssh.UploadMapples(Directory.CreateTempSubdirectory().FullName));
    }

    private static string UpdateFile()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "firmware.update");
        using (var gz = new GZipStream(File.Create(path), CompressionLevel.Fastest)) gz.Write("firmware"u8);
        Directory.CreateDirectory("/userdata");
        File.WriteAllText("/userdata/install-update", "#!/bin/sh\ngzip -t \"$1\" || { echo \"not an update\" >&2; exit 2; }\ncp \"$1\" \"$1.installed\"\n");
        File.SetUnixFileMode("/userdata/install-update", UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    [Fact]
    public async Task UpdaterUpdatesHeadsWithProgressPerSerial()
    {
        string update = UpdateFile();
        Heads.UseNetwork((6001, "JS50WX", "16.2.3"), (6002, "JS50WSC", "17.0.0"));
        var devices = (await JSDeviceFinder.FindDevicesOnNetworkAsync(new DeviceFinderOptions())).ToList();
        int restarts = SimulatedNetwork.Restarts(System.Net.IPAddress.Loopback);
        var progress = new List<UpdateProgress>();
        var log = new List<string>();
        await ScanHeadUpdater.UpdateDevicesAsync(devices, update, p => { lock (progress) progress.Add(p); }, m => { lock (log) log.Add(m); }, CancellationToken.None);

        foreach (string serial in new[] { "6001", "6002" })
        {
            Assert.Equal(new long[] { 0, 1, 2, 3, 4 }, progress.Where(p => p.Serial == serial).Select(p => p.Current));
            Assert.True(File.Exists($"/tmp/{serial}-firmware.update.installed"));
        }
        Assert.All(progress, p => Assert.Equal(4, p.Total));
        Assert.Equal(restarts + 2, SimulatedNetwork.Restarts(System.Net.IPAddress.Loopback));
        Assert.Contains("6001: Installing", log);
    }

    [Fact]
    public async Task UpdaterFailuresEndInTheirReasons()
    {
        string update = UpdateFile();
        Heads.UseNetwork((6003, "JS50WX", "16.2.3"));
        var devices = (await JSDeviceFinder.FindDevicesOnNetworkAsync(new DeviceFinderOptions())).ToList();
        async Task<UpdateExceptionReason> Reason(IList<JSDeviceInfo> heads, string file, CancellationTokenSource cts = null) =>
            (await Assert.ThrowsAsync<UpdateException>(() => ScanHeadUpdater.UpdateDevicesAsync(heads, file,
                p => { if (p.Current == 1) cts?.Cancel(); }, null, cts?.Token ?? CancellationToken.None))).Reason;

        Assert.Equal(UpdateExceptionReason.FileNotFound, await Reason(devices, update + ".missing"));
        string notAnUpdate = Path.GetTempFileName();
        File.WriteAllText(notAnUpdate, "text");
        Assert.Equal(UpdateExceptionReason.BadUpdateFile, await Reason(devices, notAnUpdate));
        Assert.Equal(UpdateExceptionReason.DeviceNotOnNetwork, await Reason(new[] { Device("6999") }, update));
        var unreachable = Device("6003");
        unreachable.IpAddress = "127.0.0.2";
        Assert.Equal(UpdateExceptionReason.FailedToConnect, await Reason(new[] { unreachable }, update));
        Assert.Equal(UpdateExceptionReason.Canceled, await Reason(devices, update, new CancellationTokenSource()));
    }
}
