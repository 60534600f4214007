/*
 * Collects server logs from scan heads, either as a one-shot HTTP download or as a live SSH stream
 * that runs until it is stopped. Live captures are tracked as LogTracker entries matched by head
 * serial number. CaptureScanHeadLog adds an entry and starts PollServerLog in the background,
 * StopScanHeadLogCapture cancels and removes it, and GetCapturedLogContent reads the text gathered
 * so far. Logs go to a per-application folder under local application data and, when the caller
 * asks and the file share was reachable at construction, are copied to a matching folder there.
 * The constructor also loads a list of scan server error messages from an embedded resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CyreTo.Pinchot;
using CyreTo.Tooling.Extensions;
using CyreTo.Tooling.Models;
using CyreTo.Tooling.Ssh;

namespace CyreTo.Tooling.Services;

public class ScanServerLogService
{
    /// <summary>
    /// Holds one tracker per active capture; CaptureScanHeadLog adds entries and
    /// StopScanHeadLogCapture removes them.
    /// </summary>
    private readonly List<LogTracker> scanHeadLogList = new();
    
    /// <summary>
    /// The directory for retrieved scan head logs
    /// </summary>
    public DirectoryInfo LocalLogDirectory { get; }

    /// <summary>
    /// Set only when createBackup is true; each use below is guarded by that flag, so it stays null
    /// otherwise.
    /// </summary>
    private DirectoryInfo NimbusLogDirectory { get; }

    /// <summary>
    /// Runs one live capture until its tracker's token is cancelled. It connects over SSH, can seed
    /// Content with the whole existing log, and then streams new log data into Content, the local
    /// file and the callback. After cancellation it disconnects, flushes, and can copy the full
    /// Content to the share.
    /// </summary>
    private async Task PollServerLog(LogTracker logTracker, bool saveToFile = true, bool copyToNimbus = false, EventHandler<string>? logCallback = null, bool getPastLog = false)
    {
        // Taken once so the local file and the share copy get the same name. The sortable format
        // contains colons, which Windows file names don't allow, so they become hyphens: a time of
        // 10:15:30 appears as 10-15-30.
        var now = DateTime.Now;
        var baseFilePath = Path.Combine(
                                        LocalLogDirectory.FullName,
                                        "server_logs",
                                        $"ScanHead_{logTracker.Head.SerialNumber}_Server_{now:s}".Replace(':', '-') + ".log"
                                       );
        // New log directory check
        if (!Directory.Exists(Path.Combine(LocalLogDirectory.FullName, "server_logs")))
        {
            Directory.CreateDirectory(Path.Combine(LocalLogDirectory.FullName, "server_logs"));
        }
        
        using var sshClient = new ScanHeadSshClient(logTracker.Head);
        // With saveToFile false, StreamWriter.Null discards every write. AutoFlush is off, so data
        // reaches the disk on flush or dispose.
        await using var writer = saveToFile ? new StreamWriter(baseFilePath) { AutoFlush = false } : StreamWriter.Null;
        try
        {
            sshClient.Connect();

            if (getPastLog)
            {
                // Uses a separate SSH connection through GetScanHeadLog; if the cat command fails,
                // Content stays empty.
                logTracker.Content = await GetScanHeadLog(logTracker.Head).ConfigureAwait(true);
                logCallback?.Invoke(this, logTracker.Content);
            }

            if (saveToFile)
            {
                // Writes the seeded past log, or nothing when Content is still empty, before any
                // streamed data.
                await writer.WriteAsync(logTracker.Content).ConfigureAwait(true);
            }
            
            // The handler runs for each chunk from the head and appends it to Content, so
            // GetCapturedLogContent and the share copy see everything received.
            sshClient.StreamServerLog(
                                      (sender, data) =>
                                      {
                                          logTracker.Content += data;
                                          if (saveToFile)
                                          {
                                              writer.Write(data);
                                          }
                                          logCallback?.Invoke(sender, data);
                                      }
                                     );
            // An infinite delay that ends only when Cts is cancelled, by throwing an
            // OperationCanceledException that is caught below.
            await Task.Delay(-1, logTracker.Cts.Token).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // ignored
        }
        finally
        {
            // The stream is closed first, so no callback writes while the file is flushed.
            sshClient.Disconnect();
            if (saveToFile)
                await writer.FlushAsync().ConfigureAwait(true);

            // Save log to the backup share
            if (createBackup && copyToNimbus)
            {
                // The share copy is written from Content, so it includes the past log when
                // getPastLog was set, even when saveToFile was false.
                var nimbusServerLogFolderPath = Path.Combine(NimbusLogDirectory.FullName, "server_logs");
                if (!Directory.Exists(nimbusServerLogFolderPath))
                    Directory.CreateDirectory(nimbusServerLogFolderPath);

                await File.WriteAllTextAsync(
                                    Path.Combine(
                                                 nimbusServerLogFolderPath,
                                                 $"ScanHead_{logTracker.Head.SerialNumber}_Server_{now:s}".Replace(':', '-') + ".log"
                                                ), logTracker.Content
                                   ).ConfigureAwait(true);
            }
        }
    }

    /// <summary>
    /// Checked once in the constructor and never updated afterwards.
    /// </summary>
    private readonly bool createBackup;

    /// <summary>
    /// Per-capture state: the head, the token source that stops PollServerLog, and the text
    /// collected so far.
    /// </summary>
    private class LogTracker
    {
        public LogTracker(ScanHead head, CancellationTokenSource cts, string content)
        {
            Head = head;
            Cts = cts;
            Content = content;
        }
        public ScanHead Head { get; }
        public CancellationTokenSource Cts { get; }
        public string Content { get; set; }
    }

    private const string NimbusPath = @"\\fileshare.example\cyreto\JS50Logs";
    private const string ErrorMessagesResource = "scan_server_error_messages.json";

    /// <summary>
    /// Derives the log folder name from the entry assembly's name, so each application writes to
    /// its own folder locally and on the share; it throws if that name can't be found.
    /// </summary>
    public ScanServerLogService()
    {
        var asm = Assembly.GetEntryAssembly();
        var appName = asm?.GetName().Name;
        if (appName == null)
            throw new InvalidOperationException("ScanServerLogService could not get executing assembly name");

        var localPath = Path.Combine((Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)),
                                     "JS50Logs", appName);
        LocalLogDirectory = new DirectoryInfo(localPath);
        if (!Directory.Exists(LocalLogDirectory.FullName))
        {
            Directory.CreateDirectory(LocalLogDirectory.FullName);
        }

        // Decides once, for this instance, whether copies to the share are possible.
        createBackup = Directory.Exists(@"\\fileshare.example\cyreto");

        if (createBackup)
        {
            NimbusLogDirectory = new DirectoryInfo(NimbusPath + "\\" + appName);
            if (!Directory.Exists(NimbusLogDirectory.FullName))
            {
                Directory.CreateDirectory(NimbusLogDirectory.FullName);
            }
        }

        // Reads the first manifest resource as a .resources file and takes the entry named by
        // ErrorMessagesResource, whose value is read as a stream and parsed as JSON. First throws
        // if no such entry exists, so construction fails rather than leaving ScanServerErrors
        // empty.
        var resourceName = asm.GetManifestResourceNames().First();
        using Stream? stream = asm.GetManifestResourceStream(resourceName);
        using var reader = new ResourceReader(stream);
        var message = reader.Cast<System.Collections.DictionaryEntry>()
                            .Where(x => (string)x.Key == ErrorMessagesResource)
                            .Select(y => y.Value as Stream)
                            .ToArray()
                            .Select(
                                    x =>
                                    {
                                        using var sr = new StreamReader(x);
                                        return sr.ReadToEnd();
                                    })
                            .First();
        // A JSON literal null deserializes to null, which is turned into an exception below.
        var resources = JsonSerializer.Deserialize<List<ScanServerErrorMessage>>(message);
        if (resources == null)
            throw new InvalidOperationException("ScanServerLogService could not deserialize scan server error messages");
        ScanServerErrors = resources;
    }

    public List<ScanServerErrorMessage> ScanServerErrors { get; }

    /// <summary>
    /// Fetches the whole server log over HTTP from a host name built from the serial number, then
    /// saves it. The download happens first, so a network failure throws before any folder or file
    /// is touched.
    /// </summary>
    public async Task DownloadScanHeadLog(string serialNumber, bool copyToNimbus = false, string destinationPath = "")
    {
        var fileUri = $"http://js-50-{serialNumber}.local:8080/files/server.log";
        var fallBackPath = Path.Combine(LocalLogDirectory.FullName, "server_logs");
        using var client = new HttpClient();
        var response = await client.GetStringAsync(new Uri(fileUri)).ConfigureAwait(false);

        // An empty destination, or one that Path.GetFullPath rejects, falls back to the
        // server_logs folder under LocalLogDirectory.
        if (string.IsNullOrEmpty(destinationPath))
        {
            destinationPath = fallBackPath;
        }
        else
        {
            try
            {
                _ = Path.GetFullPath(destinationPath);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                destinationPath = fallBackPath;
            }
        }

        string filePath;

        // A path with no extension is treated as a folder and gets a timestamped file name, while
        // a path with an extension is used as the file path itself. So "logs" becomes a folder and
        // "logs/head.txt" is written directly, and a folder name that contains a dot is taken as a
        // file.
        if (!Path.HasExtension(destinationPath))
        {
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            filePath = Path.Combine(
                                    destinationPath,
                                    $"ScanHead_{serialNumber}_Server_{DateTime.Now:s}".Replace(':', '-') + ".log"
                                   );
            
        }
        else
        {
            filePath = destinationPath;
        }
        
        await File.WriteAllTextAsync(
                                     filePath,
                                     response
                                    ).ConfigureAwait(false);

        // The share copy always gets a timestamped name, whatever destinationPath was. It reads
        // DateTime.Now again, so its time can differ from the local file's.
        if (createBackup && copyToNimbus)
        {
            var nimbusServerLogFolderPath = Path.Combine(NimbusLogDirectory.FullName, "server_logs");
            if (!Directory.Exists(nimbusServerLogFolderPath))
                Directory.CreateDirectory(nimbusServerLogFolderPath);

            await File.WriteAllTextAsync(
                                         Path.Combine(
                                                 nimbusServerLogFolderPath,
                                                 $"ScanHead_{serialNumber}_Server_{DateTime.Now:s}".Replace(':', '-') +
                                                 ".log"
                                                     ),
                                         response
                                        ).ConfigureAwait(false);
        }
    }

    public async Task DownloadScanHeadLog(uint serialNumber, bool copyToNimbus = false, string destinationPath = "")
    {
        await DownloadScanHeadLog(serialNumber.ToString(), copyToNimbus, destinationPath).ConfigureAwait(false);
    }

    public async Task DownloadScanHeadLog(ScanHead? scanHead, bool copyToNimbus = false, string destinationPath = "")
    {
        if (scanHead != null)
        {
            await DownloadScanHeadLog(scanHead.SerialNumber, copyToNimbus, destinationPath).ConfigureAwait(false);
        }
    }
    
    /// <summary>
    /// Downloads run concurrently through Parallel.ForEachAsync and null entries are skipped. An
    /// exception from any download is rethrown from this call once the loop ends, and a null
    /// sequence makes ForEachAsync throw ArgumentNullException.
    /// </summary>
    public async Task DownloadScanHeadsLogs(IEnumerable<ScanHead?>? scanHeads, bool copyToNimbus = false, string destinationPath = "")
    {
        await Parallel.ForEachAsync(
                                    scanHeads, 
                                    async (scanHead, _) =>
                                    {
                                        if (scanHead != null)
                                        {
                                            await DownloadScanHeadLog(scanHead.SerialNumber, copyToNimbus, destinationPath).ConfigureAwait(false);
                                        }
                                    }
                                   ).ConfigureAwait(false);
    }
    
    public async Task DownloadScanHeadsLogs(ScanSystem scanSystem, bool copyToNimbus = false, string destinationPath = "")
    {
        ArgumentNullException.ThrowIfNull(scanSystem);
        await Parallel.ForEachAsync(
                                    scanSystem.ScanHeads, 
                                    async (scanHead, _) =>
                                    {
                                        await DownloadScanHeadLog(scanHead.SerialNumber, copyToNimbus, destinationPath).ConfigureAwait(false);
                                    }
                                   ).ConfigureAwait(false);
    }

    /// <summary>
    /// Registers a tracker and starts PollServerLog on the thread pool without awaiting it. This
    /// returns at once, and the capture's task is discarded.
    /// </summary>
    public void CaptureScanHeadLog(ScanHead? scanHead, bool saveToFile = true, bool copyToNimbus = false,
                                   EventHandler<string>? logCallback = null, bool getPastLog = false)
    {
        ArgumentNullException.ThrowIfNull(scanHead);
        var scanHeadLog = new LogTracker(scanHead, new CancellationTokenSource(), string.Empty);
        scanHeadLogList.Add(scanHeadLog);
        // Because the token is passed to Task.Run, a capture cancelled before it is scheduled
        // never runs.
        _ = Task.Run(() => PollServerLog(scanHeadLog, saveToFile, copyToNimbus, logCallback, getPastLog), scanHeadLog.Cts.Token);
    }
    
    public void CaptureScanHeadLogs(IEnumerable<ScanHead?>? scanHeads, bool saveToFile = true, bool copyToNimbus = false,
                                   EventHandler<string>? logCallback = null, bool getPastLog = false)
    {
        // A null sequence is ignored, but a null element reaches CaptureScanHeadLog, which throws
        // ArgumentNullException after the earlier heads have already started capturing.
        if (scanHeads == null) return;
        foreach (var scanHead in scanHeads)
        {
            CaptureScanHeadLog(scanHead, saveToFile, copyToNimbus, logCallback, getPastLog);
        }
    }
    
    public void CaptureScanHeadLogs(ScanSystem scanSystem, bool saveToFile = true, bool copyToNimbus = false,
                                    EventHandler<string>? logCallback = null, bool getPastLog = false)
    {
        ArgumentNullException.ThrowIfNull(scanSystem);
        CaptureScanHeadLogs(scanSystem.ScanHeads, saveToFile, copyToNimbus, logCallback, getPastLog);
    }

    public void StopScanHeadLogCapture(ScanHead? scanHead)
    {
        ArgumentNullException.ThrowIfNull(scanHead);
        // Matches by serial number and stops only the first tracker found, so a head captured
        // twice needs two calls. The token is cancelled before it is disposed, so PollServerLog
        // receives the cancellation.
        var log = scanHeadLogList.Find(x => x.Head.SerialNumber == scanHead.SerialNumber);
        if (log != null)
        {
            log.Cts.Cancel();
            log.Cts.Dispose();
            scanHeadLogList.Remove(log);
        }
    }
    
    public void StopScanHeadLogsCapture(IEnumerable<ScanHead> scanHeads)
    {
        ArgumentNullException.ThrowIfNull(scanHeads);
        foreach (var scanHead in scanHeads)
        {
            StopScanHeadLogCapture(scanHead);
        }
    }
    
    public void StopScanHeadLogsCapture(ScanSystem scanSystem)
    {
        ArgumentNullException.ThrowIfNull(scanSystem);
        StopScanHeadLogsCapture(scanSystem.ScanHeads);
    }

    /// <summary>
    /// Returns text only while a capture is registered; once StopScanHeadLogCapture removes the
    /// tracker, this returns an empty string.
    /// </summary>
    public string GetCapturedLogContent(ScanHead scanHead)
    {
        ArgumentNullException.ThrowIfNull(scanHead);
        var log = scanHeadLogList.Find(x => x.Head.SerialNumber == scanHead.SerialNumber);
        return log?.Content ?? string.Empty;
    }

    /// <summary>
    /// Reads the entire server.log over a new SSH connection; a non-zero exit status yields an
    /// empty string rather than an exception.
    /// </summary>
    public async Task<string> GetScanHeadLog(ScanHead scanHead)
    {
        ArgumentNullException.ThrowIfNull(scanHead);
        using var sshClient = new ScanHeadSshClient(scanHead);
        sshClient.Connect();
        var commandResult = await sshClient.RunSshCommandAsync("cat server.log");
        var result = commandResult.ExitStatus != 0 ? string.Empty : commandResult.Result;
        sshClient.Disconnect();
        return result;
    }
}
