using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CyreTo.Pinchot;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace CyreTo.Tooling.Logging
{
    /// <summary>
    /// Logger that can be used by any of our applications
    /// </summary>
    public static class JSLogger
    {
        private struct LogTargetInfo
        {
            public string Name;
            public FileTarget Target;
        }

        private class ScanHeadLog
        {
            public string SerialNumber;
            public CancellationTokenSource Cts;
            public string Content;
        }

        private const string LayoutString = @"[${longdate:useUTC=false}][${level:uppercase=true}]: ${message} ${exception:innerFormat=tostring:maxInnerExceptionLevel=10:separator=,:format=tostring}";
        private const string NimbusPath = @"\\logserver.example\share\JS50Logs";

        public static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static DirectoryInfo LocalLogDirectory { get; set; }
        private static DirectoryInfo NimbusLogDirectory { get; set; }

        private static bool createBackup = true;

        private static string assemblyName;

        // Main log file targets
        private static FileTarget localLogFileTarget;
        private static FileTarget nimbusLogFileTarget;

        // Other log file targets
        private static readonly List<LogTargetInfo> logFileTargets = new();

        // Server logs from ScanHeads
        private static readonly List<ScanHeadLog> scanHeadLogList = new();

        /// <summary>
        /// Creates a log file target using the file name and path provided.
        /// </summary>
        /// <param name="fileName">Name of log file</param>
        /// <param name="path">The path where the log file will reside</param>
        /// <returns>FileTarget object for use with logger</returns>
        private static FileTarget CreateLogFileTarget(string fileName, string path)
        {
            // The target name is also the configuration key, which RemoveLogTargets uses later to
            // remove it.
            var target = new FileTarget(fileName)
            {
                FileName = Path.Combine(path, fileName + ".log"),
                Layout = LayoutString,
                DeleteOldFileOnStartup = true
            };
            LogManager.Configuration.AddTarget(fileName, target);
            // Every new target receives all loggers at Trace and above, so each extra file also
            // gets every main log message.
            LogManager.Configuration.LoggingRules.Add(new LoggingRule("*", LogLevel.Trace, target));
            // Without this, loggers created before the target was added would not write to it.
            LogManager.ReconfigExistingLoggers();
            return target;
        }

        /// <summary>
        /// Sets up the logger to provide logging. The logging will write to the local log directory and optionally
        /// the same directory on the backup server. The log file created will be unique for each invocation
        /// of the software.
        /// </summary>
        /// <param name="backUpToNimbus">If true, the log files will be copied to the backup directory if the backup drive exists.</param>
        public static void SetupLogging(bool backUpToNimbus = true)
        {
            // The sortable format contains colons, which are not allowed in Windows file names, so
            // 2024-01-02T03:04:05 becomes 2024-01-02T03-04-05.
            string timestamp = $"{DateTime.Now:s}".Replace(':', '-');

            // Replaces any earlier configuration, so targets from a previous call are dropped
            // rather than duplicated.
            LogManager.Configuration = new LoggingConfiguration();

            // Set up local log file target
            assemblyName = Assembly.GetCallingAssembly().GetName().Name;
            if (assemblyName == null) throw new InvalidOperationException("JSLogger could not get executing assembly name");

            // Logs go under a per-assembly folder, so each tool using this helper keeps separate
            // logs.
            LocalLogDirectory = new DirectoryInfo(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JS50Logs", assemblyName));
            if (!Directory.Exists(LocalLogDirectory.FullName))
            {
                Directory.CreateDirectory(LocalLogDirectory.FullName);
            }

            // The timestamp gives each run its own file; the second resolution means two setups
            // within one second share a name.
            localLogFileTarget = CreateLogFileTarget("MainLog_" + timestamp, LocalLogDirectory.FullName);

            // Backup to the backup server if it is available
            createBackup = backUpToNimbus && Directory.Exists(@"\\logserver.example\share");
            if (createBackup)
            {
                NimbusLogDirectory = new DirectoryInfo($@"{NimbusPath}\" + assemblyName);
                if (!Directory.Exists(NimbusLogDirectory.FullName))
                {
                    Directory.CreateDirectory(NimbusLogDirectory.FullName);
                }

                nimbusLogFileTarget = CreateLogFileTarget("MainLog_" + timestamp + "_backup", NimbusLogDirectory.FullName);
            }
        }

        /// <summary>
        /// Creates an additional log file and logs to it. The log files are created in specified subdirectory in the main log
        /// directory. The subdirectory will automatically be created if it doesn't already exist. Additional log files
        /// are closed and their file references released when the application exits or when CleanupLogging is called.
        /// </summary>
        /// <param name="fileName">Name of the log file. Just the name, no extension.</param>
        /// <param name="subDirectory">Sub-directory where the log file will exist. Defaults to main log directory</param>
        public static void CreateLogFile(string fileName, string subDirectory = "")
        {
            // Requires SetupLogging to have run first, because LocalLogDirectory is otherwise
            // null.
            if (string.IsNullOrEmpty(fileName))
            {
                // The fallback name has second resolution, so two unnamed calls within one second
                // create the same file name.
                fileName = $"unnamed_{DateTime.Now:s}".Replace(':', '-');
            }
            // Each file is recorded by name so RemoveLogTargets can remove it from the
            // configuration and dispose it.
            logFileTargets.Add(new LogTargetInfo
            {
                Name = fileName,
                Target = CreateLogFileTarget(fileName, Path.Combine(LocalLogDirectory.FullName, subDirectory))
            });

            if (createBackup)
            {
                logFileTargets.Add(new LogTargetInfo
                {
                    Name = fileName + "_backup",
                    Target = CreateLogFileTarget(fileName + "_backup", $@"{NimbusPath}\{assemblyName}\{subDirectory}")
                });
            }
        }

        /// <summary>
        /// Set of methods to remove logging targets from the NLog manager
        /// </summary>
        /// <param name="clearMainTargets">If true, this will remove the file target that was created via the SetupLogging method</param>
        private static void RemoveLogTargets(bool clearMainTargets = false)
        {
            // Targets are removed from the configuration before being disposed, so no logger
            // writes to a closed file.
            foreach (var f in logFileTargets)
            {
                LogManager.Configuration.RemoveTarget(f.Name);
                f.Target.Dispose();
            }

            logFileTargets.Clear();

            // The main targets are kept unless asked for, so ClearLogTargets leaves the run's main
            // log open.
            if (clearMainTargets)
            {
                if (localLogFileTarget != null)
                {
                    LogManager.Configuration.RemoveTarget(localLogFileTarget.Name);
                    localLogFileTarget.Dispose();
                    localLogFileTarget = null;
                }

                if (nimbusLogFileTarget != null)
                {
                    LogManager.Configuration.RemoveTarget(nimbusLogFileTarget.Name);
                    nimbusLogFileTarget.Dispose();
                    nimbusLogFileTarget = null;
                }
            }
        }

        /// <summary>
        /// Removes all log targets created by CreateLogFile method.
        /// </summary>
        public static void ClearLogTargets()
        {
            RemoveLogTargets();
        }

        /// <summary>
        /// Closes all log files and releases the file references. Call this before exiting the application for clean shutdown.
        /// </summary>
        public static void Cleanup()
        {
            // Targets are removed and disposed before shutdown so their files are released.
            RemoveLogTargets(true);
            LogManager.Shutdown();
        }

        /// <summary>
        /// Logs a message with the specified log level
        /// </summary>
        /// <param name="logLevel">The log level that controls the verbosity of the message</param>
        /// <param name="message">The message to be logged</param>
        public static void Log(LogLevel logLevel, string message)
        {
            Logger.Log(logLevel, message);
        }

        /// <summary>
        /// Logs an information message to all targets and writes to the console.
        /// </summary>
        public static void LogInfo(string line)
        {
            Console.WriteLine(line);
            Logger?.Info(line);
        }

        /// <summary>
        /// Logs an error message to all targets and writes to the console.
        /// </summary>
        public static void LogError(string line)
        {
            Console.WriteLine(line);
            Logger?.Error(line);
        }

        /// <summary>
        /// Logs a warning message to all targets and writes to the console.
        /// </summary>
        public static void LogWarning(string line)
        {
            Console.WriteLine(line);
            Logger?.Warn(line);
        }

        /// <summary>
        /// Logs a debug message to all targets and writes to the console.
        /// </summary>
        public static void LogDebug(string line)
        {
            Console.WriteLine(line);
            Logger?.Debug(line);
        }

        /// <summary>
        /// Logs a trace message to all targets and writes to the console.
        /// </summary>
        public static void LogTrace(string line)
        {
            Console.WriteLine(line);
            Logger?.Trace(line);
        }

        /// <summary>
        /// Captures the exception details and logs to all targets
        /// </summary>
        /// <param name="e">An exception object</param>
        /// <param name="message">A message summarizing what happened to trigger the exception</param>
        public static void LogException(Exception e, string message)
        {
            Logger.Error(e, message);
        }

        /// <summary>
        /// Grabs the content of the scanhead server log once and copies it a text file. The file is placed in a folder
        /// based on the main log directory named "server_logs". If a destination path is provided, the log file will
        /// be placed in it.
        /// </summary>
        /// <param name="serialNumber">Serial number of the scan head to download the log from</param>
        /// <param name="destinationPath">Optional destination path to save the file in</param>
        public static async Task DownloadScanHeadLog(string serialNumber, bool copyToNimbus = false, string destinationPath = "")
        {
            string logUrl = "http://js-50-" + serialNumber + ".local:8080/files/server.log";

            // Requires SetupLogging to have run first, because LocalLogDirectory is otherwise
            // null.
            string defaultDestinationPath = Path.Combine(LocalLogDirectory.FullName, "server_logs");

            if (string.IsNullOrEmpty(destinationPath))
                destinationPath = defaultDestinationPath;
            try
            {
                // Only checks that the path can be resolved; the result is discarded and an
                // invalid path falls back to the default folder.
                _ = Path.GetFullPath(destinationPath);
            }
            catch (Exception e)
            {
                LogException(e, $"destinationPath {destinationPath} was invalid. Using {defaultDestinationPath} instead.");
                destinationPath = defaultDestinationPath;
            }

            if (!Directory.Exists(destinationPath)) Directory.CreateDirectory(destinationPath);


            try
            {
                using HttpClient client = new();
                // A new client per call; an unreachable head only produces a Debug entry, and the
                // caller sees no exception.
                var serverLog = await client.GetStringAsync(new Uri(logUrl)).ConfigureAwait(false);

                await File.WriteAllTextAsync(
                    Path.Combine(destinationPath, $"ScanHead_{serialNumber}_Server_{DateTime.Now:s}".Replace(':', '-') + ".log"), serverLog).ConfigureAwait(false);

                // Both flags are evaluated here because the non-short-circuit & is used;
                // NimbusLogDirectory is only set when createBackup is true.
                if (createBackup & copyToNimbus)
                {
                    string nimbusServerLogPath = Path.Combine(NimbusLogDirectory.FullName, "server_logs");
                    if (!Directory.Exists(nimbusServerLogPath))
                        Directory.CreateDirectory(nimbusServerLogPath);
                    await File.WriteAllTextAsync(
                        Path.Combine(nimbusServerLogPath, $"ScanHead_{serialNumber}_Server_{DateTime.Now:s}".Replace(':', '-') + ".log"), serverLog).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "Failed to download server log file from " + logUrl);
            }
        }

        /// <summary>
        /// Grabs the content of the scanhead server log once and copies it a text file. The file is placed in a folder
        /// based on the main log directory named "server_logs". If a destination path is provided, the log file will
        /// be placed in it.
        /// </summary>
        /// <param name="serialNumber">Serial number of the scan head to download the log from</param>
        /// <param name="destinationPath">Optional destination path to save the file in</param>
        public static async Task DownloadScanHeadLog(uint serialNumber, bool copyToNimbus = false, string destinationPath = "")
        {
            await DownloadScanHeadLog(serialNumber.ToString(), copyToNimbus, destinationPath).ConfigureAwait(false);
        }

        /// <summary>
        /// Grabs the content of the scanhead server log once and copies it a text file. The file is placed in a folder
        /// based on the main log directory named "server_logs". If a destination path is provided, the log file will
        /// be placed in it.
        /// </summary>
        /// <param name="scanHead">The scan head to download the log from</param>
        /// <param name="destinationPath">Optional destination path to save the file in</param>
        public static async Task DownloadScanHeadLog(ScanHead scanHead, bool copyToNimbus = false, string destinationPath = "")
        {
            if (scanHead != null)
                await DownloadScanHeadLog(scanHead.SerialNumber, copyToNimbus, destinationPath).ConfigureAwait(false);
        }

        /// <summary>
        /// Grabs the contents of the server logs for all scan heads provided and copies them to text files.
        /// The file is placed in a folder based on the main log directory named "server_logs". If a destination
        /// path is provided, the log files will be placed in it.
        /// </summary>
        /// <param name="scanHeads">List of scan heads to get the log from</param>
        /// <param name="destinationPath">Optional destination path to save the file in</param>
        public static async Task DownloadScanHeadsLogs(IEnumerable<ScanHead> scanHeads, bool copyToNimbus = false, string destinationPath = "")
        {
            if (scanHeads != null)
                await Parallel.ForEachAsync(scanHeads, async (scanHead, _) =>
                {
                    await DownloadScanHeadLog(scanHead.SerialNumber, copyToNimbus, destinationPath).ConfigureAwait(false);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Grabs the contents of the server logs for all scan heads in the provided scan system and copies them to text files.
        /// The file is placed in a folder based on the main log directory named "server_logs". If a destination
        /// path is provided, the log files will be placed in it.
        /// </summary>
        /// <param name="scanSystem">Scan system containing the scan heads to get the log from</param>
        /// <param name="destinationPath">Optional destination path to save the files in</param>
        public static async Task DownloadScanHeadsLogs(ScanSystem scanSystem, bool copyToNimbus = false, string destinationPath = "")
        {
            if (scanSystem != null)
                await Parallel.ForEachAsync(scanSystem.ScanHeads, async (scanHead, _) =>
                {
                    await DownloadScanHeadLog(scanHead.SerialNumber, copyToNimbus, destinationPath).ConfigureAwait(false);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Polls the scanhead's server log every half second waiting for changes. When the log changes, it writes the change
        /// to a text file with a timestamped name matching the scanhead's serial number.
        /// The log is stored in memory as a string property to be accessed by other classes, but a reference needs to be managed
        /// as the logs can get rather large.
        /// </summary>
        private static async Task PollServerLog(ScanHeadLog scanHeadLog, bool copyToNimbus = false)
        {
            // The file name is fixed from the start time, so the local file and its backup copy
            // share the same timestamp.
            string logUrl = "http://js-50-" + scanHeadLog.SerialNumber + ".local:8080/files/server.log";
            var now = DateTime.Now;
            string logPath = Path.Combine(LocalLogDirectory.FullName, "server_logs", $"ScanHead_{scanHeadLog.SerialNumber}_Server_{now:s}".Replace(':', '-') + ".log");
            if (!Directory.Exists(Path.Combine(LocalLogDirectory.FullName, "server_logs")))
                Directory.CreateDirectory(Path.Combine(LocalLogDirectory.FullName, "server_logs"));
            using HttpClient client = new();
            await using StreamWriter writer = new(logPath) { AutoFlush = true };
            try
            {
                // The first fetch supplies the whole log at once; following lines are then
                // appended one at a time.
                scanHeadLog.Content = await client.GetStringAsync(new Uri(logUrl), scanHeadLog.Cts.Token).ConfigureAwait(false);

                // Write what we have so far to the file
                string[] lines = scanHeadLog.Content.Split('\n');
                // Points at the segment after the last newline: empty when the log ends with a
                // newline, else a line still being written, which is written once it is complete.
                // Either starts a wait-and-poll cycle.
                int lineNum = lines.Length - 1;
                await writer.WriteAsync(scanHeadLog.Content[..(scanHeadLog.Content.LastIndexOf('\n') + 1)]).ConfigureAwait(false);

                // Wait for more lines to come in; if the log has fewer lines than already seen, it was rotated so start it over
                while (!scanHeadLog.Cts.Token.IsCancellationRequested)
                {
                    // Content is re-fetched every cycle and lineNum is never reset except on
                    // rotation, so lines already written are never written again.
                    string line = lines[lineNum];
                    if (lineNum == lines.Length - 1)     // No new complete line, we need to wait in case there is a rotation
                    {
                        await writer.FlushAsync().ConfigureAwait(false);    // Flush the leftover line
                        await Task.Delay(500, scanHeadLog.Cts.Token).ConfigureAwait(false);
                        scanHeadLog.Content = await client.GetStringAsync(new Uri(logUrl), scanHeadLog.Cts.Token).ConfigureAwait(false);

                        // Check for log rotation. If the number of lines is less than the number of lines we've seen, the log must have rotated
                        lines = scanHeadLog.Content.Split('\n');
                        // A shorter log is treated as rotated: a separator line is written and
                        // reading restarts from the first line of the new log.
                        if (lines.Length <= lineNum)     // scanhead log rotations are compressed, but we want ungrouped text lines, so here we append "---" in between to delineate where a new log begins
                        {
                            await writer.WriteLineAsync("------------------------------------------------------------").ConfigureAwait(false);
                            lineNum = 0;
                        }
                    }
                    else
                    {
                        await writer.WriteLineAsync(line).ConfigureAwait(false);
                        lineNum++;
                        // Not tied to the token, so cancellation is only noticed at the next loop
                        // check.
                        await Task.Delay(100).ConfigureAwait(false);    // Wait a bit in case we have more lines coming in
                    }
                }

            }
            catch (TaskCanceledException) { }   // Just shutting down the task
            catch (Exception) { }               // If no connection was established, don't worry
            finally
            {
                await writer.FlushAsync().ConfigureAwait(false);
                // The backup copy is the last in-memory content, written once when polling stops,
                // not appended as it runs.
                if (createBackup & copyToNimbus)
                {
                    string nimbusServerLogPath = Path.Combine(NimbusLogDirectory.FullName, "server_logs");
                    if (!Directory.Exists(nimbusServerLogPath))
                        Directory.CreateDirectory(nimbusServerLogPath);
                    await File.WriteAllTextAsync(
                        Path.Combine(nimbusServerLogPath, $"ScanHead_{scanHeadLog.SerialNumber}_Server_{now:s}".Replace(':', '-') + ".log"), scanHeadLog.Content).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Captures the scanhead's server log, binds it to its scanhead's serial number for later retrieval, and writes
        /// it to a file in the "server_logs" subdirectory of the log directory. This method will
        /// continue to capture the rest of the log until StopScanHeadLogCapture is called.
        /// </summary>
        /// <param name="serialNumber">Serial number of the scanhead to capture</param>
        public static void CaptureScanHeadLog(string serialNumber, bool copyToNimbus = false)
        {
            var log = new ScanHeadLog
            {
                SerialNumber = serialNumber,
                Cts = new CancellationTokenSource()
            };

            // Polling runs in the background; its task is not kept, so errors are only seen
            // through the catch blocks in PollServerLog.
            _ = Task.Run(() => PollServerLog(log, copyToNimbus), log.Cts.Token);

            // A new capture replaces an earlier one of the same serial number, which is stopped.
            scanHeadLogList.Find(x => x.SerialNumber == serialNumber)?.Cts.Cancel();
            scanHeadLogList.RemoveAll(x => x.SerialNumber == serialNumber);
            scanHeadLogList.Add(log);
        }

        /// <summary>
        /// Captures the scanhead's server log, binds it to its scanhead's serial number for later retrieval, and writes
        /// it to a file in the "server_logs" subdirectory of the log directory. This method will
        /// continue to capture the rest of the log until StopScanHeadLogCapture is called.
        /// </summary>
        /// <param name="serialNumber">Serial number of the scanhead to capture</param>
        public static void CaptureScanHeadLog(uint serialNumber, bool copyToNimbus = false)
        {
            CaptureScanHeadLog(serialNumber.ToString(), copyToNimbus);
        }

        /// <summary>
        /// Captures the scanhead's server log, binds it to its scanhead's serial number for later retrieval, and writes
        /// it to a file in the "server_logs" subdirectory of the log directory. This method will
        /// continue to capture the rest of the log until StopScanHeadLogCapture is called.
        /// </summary>
        /// <param name="scanHead">The scanhead to capture</param>
        public static void CaptureScanHeadLog(ScanHead scanHead, bool copyToNimbus = false)
        {
            if (scanHead != null)
                CaptureScanHeadLog(scanHead.SerialNumber, copyToNimbus);
        }

        /// <summary>
        /// Captures the scanhead's server log, binds it to its scanhead's serial number for later retrieval, and writes
        /// it to a file in the "server_logs" subdirectory of the log directory. This method will
        /// continue to capture the rest of the log until StopScanHeadLogCapture is called.
        /// </summary>
        /// <param name="scanHeads">List of scanheads to capture</param>
        public static void CaptureScanHeadLogs(IEnumerable<ScanHead> scanHeads, bool copyToNimbus = false)
        {
            if (scanHeads != null)
                foreach (var scanHead in scanHeads)
                {
                    CaptureScanHeadLog(scanHead, copyToNimbus);
                }
        }

        /// <summary>
        /// Captures the scanhead's server log, binds it to its scanhead's serial number for later retrieval, and writes
        /// it to a file in the "server_logs" subdirectory of the log directory. This method will
        /// continue to capture the rest of the log until StopScanHeadLogCapture is called.
        /// </summary>
        /// <param name="scanSystem">ScanSystem containing the scanheads to capture</param>
        public static void CaptureScanHeadLogs(ScanSystem scanSystem, bool copyToNimbus = false)
        {
            if (scanSystem != null)
                CaptureScanHeadLogs(scanSystem.ScanHeads, copyToNimbus);
        }

        /// <summary>
        /// Stops the capture of the scanhead server log for the specified scanhead serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number of scanhead to stop log capture of</param>
        public static void StopScanHeadLogCapture(string serialNumber)
        {
            var log = scanHeadLogList.Find(x => x.SerialNumber == serialNumber);
            // Only signals cancellation; the poller finishes on its next check and writes the
            // backup copy then.
            log?.Cts?.Cancel();
        }

        /// <summary>
        /// Stops the capture of the scanhead server log for the specified scanhead serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number of scanhead to stop log capture of</param>
        public static void StopScanHeadLogCapture(uint serialNumber)
        {
            StopScanHeadLogCapture(serialNumber.ToString());
        }

        /// <summary>
        /// Stops the capture of the scanhead server log for the specified scanhead.
        /// </summary>
        /// <param name="scanHead">Scanhead to stop log capture for</param>
        public static void StopScanHeadLogCapture(ScanHead scanHead)
        {
            if (scanHead == null) return;
            StopScanHeadLogCapture(scanHead.SerialNumber);
        }

        /// <summary>
        /// Stops the capture of the scanhead server logs for the specified scanheads.
        /// </summary>
        /// <param name="scanHeads">List of scanheads</param>
        public static void StopScanHeadLogsCapture(IEnumerable<ScanHead> scanHeads)
        {
            if (scanHeads != null)
                foreach (var scanHead in scanHeads)
                {
                    StopScanHeadLogCapture(scanHead);
                }
        }

        /// <summary>
        /// Stops the capture of the scanhead server logs for the scanheads within the specified scancsystem.
        /// </summary>
        /// <param name="scanSystem">Scansystem containing the scanheads</param>
        public static void StopScanHeadLogsCapture(ScanSystem scanSystem)
        {
            if (scanSystem != null)
                StopScanHeadLogsCapture(scanSystem.ScanHeads);
        }

        /// <summary>
        /// Returns the current content of the captured scanhead's server log for the scanhead matching the supplied serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number of scanhead</param>
        /// <returns>String containing the scanhead's server log contents</returns>
        public static string GetScanHeadLogContent(string serialNumber)
        {
            var log = scanHeadLogList.Find(x => x.SerialNumber == serialNumber);
            // Null when no capture exists for the serial number or the first fetch has not
            // finished.
            return log?.Content;
        }

        /// <summary>
        /// Returns the current content of the captured scanhead's server log for the scanhead matching the supplied serial number.
        /// </summary>
        /// <param name="serialNumber">Serial number of scanhead</param>
        /// <returns>String containing the scanhead's server log contents</returns>
        public static string GetScanHeadLogContent(uint serialNumber)
        {
            return GetScanHeadLogContent(serialNumber.ToString());
        }

        /// <summary>
        /// Returns the current content of the captured scanhead's server log for the scanhead matching the supplied serial number.
        /// </summary>
        /// <param name="scanHead">Scanhead object</param>
        /// <returns>String containing the scanhead's server log contents</returns>
        public static string GetScanHeadLogContent(ScanHead scanHead)
        {
            // A null scan head gives an empty string, but an unknown serial number gives null.
            return scanHead != null ? GetScanHeadLogContent(scanHead.SerialNumber) : string.Empty;
        }
    }
}
