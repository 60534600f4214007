/*
 * Sets up NLog file logging for the running application: the constructor installs a fresh global
 * configuration, creates a main log under the local application-data folder and, if the network
 * share is reachable, a backup copy on the share. CreateLogFile adds more file targets, each with
 * a backup twin when the share was found, and tracks them so ClearLogTargets can remove just
 * those. Dispose removes them plus the main targets, then shuts NLog down. The rules added here
 * pass Info and above to files, so LogDebug and LogTrace text reaches only the console unless
 * other rules exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JetBrains.Annotations;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using LogLevel = NLog.LogLevel;

namespace CyreTo.Tooling.Services;

[PublicAPI]
public class AppLoggerService : IDisposable
{
    private const string NimbusPath = @"\\fileserver.example\cyreto\JS50Logs";
    private const string LayoutString = "[${longdate:useUTC=false}][${level:uppercase=true}]: ${message} ${exception:innerFormat=tostring:maxInnerExceptionLevel=10:separator=,:format=tostring}";
    private bool disposed;
    bool createBackup;
    string assemblyName;

    public DirectoryInfo LocalLogDirectory { get; }
    private DirectoryInfo NimbusLogDirectory { get; }
    private FileTarget? localLogFileTarget;
    private FileTarget? nimbusLogFileTarget;
    private readonly List<LogTargetInfo> logFileTargets = new List<LogTargetInfo>();
    public Logger Logger => logger;
    private readonly Logger logger = LogManager.GetCurrentClassLogger();

    public AppLoggerService()
    {
        // Sortable time with colons swapped for hyphens, since Windows file names cannot hold
        // colons; 13:45:10 becomes 13-45-10.
        string timestamp = $"{DateTime.Now:s}".Replace(':', '-');
        // Replacing the global configuration drops any targets and rules already registered in the
        // process, including those of another instance of this class.
        LogManager.Configuration = new LoggingConfiguration();
        // The entry assembly's name becomes the per-application folder under both the local and
        // the network log roots.
        assemblyName = Assembly.GetEntryAssembly()?.GetName().Name
    ?? throw new InvalidOperationException("AppLoggerService could not get executing assembly name");
        
        // Setup local app logging
        string logPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "JS50Logs", assemblyName);
        
        LocalLogDirectory = new DirectoryInfo(logPath);
        if (!Directory.Exists(LocalLogDirectory.FullName))
        {
            Directory.CreateDirectory(LocalLogDirectory.FullName);
        }

        localLogFileTarget = CreateLogFileTarget("MainLog_" + timestamp, LocalLogDirectory.FullName);

        // Check if the network share is connected then set backup logging
        createBackup = Directory.Exists(@"\\fileserver.example\cyreto");

        // Share availability is checked once here; CreateLogFile reuses this flag rather than
        // checking the share again.
        if (createBackup)
        {
            NimbusLogDirectory = new DirectoryInfo(@"\\fileserver.example\cyreto\JS50Logs\" + assemblyName);
            if(!Directory.Exists(NimbusLogDirectory.FullName))
            {
                Directory.CreateDirectory(NimbusLogDirectory.FullName);
            }

            nimbusLogFileTarget = CreateLogFileTarget("MainLog_" + timestamp + "_backup", NimbusLogDirectory.FullName);
        }
    }
    
    /// <summary>
    /// Registers the target under fileName, which RemoveLogTargets later uses to unregister it.
    /// DeleteOldFileOnStartup makes a same-named file start empty rather than be appended to.
    /// </summary>
    private static FileTarget CreateLogFileTarget(string fileName, string path)
    {
        FileTarget fileTarget = new FileTarget
        {
            Name = fileName,
            FileName = Path.Combine(path, fileName + ".log"),
            Layout = LayoutString,
            DeleteOldFileOnStartup = true
        };
        LogManager.Configuration.AddTarget(fileName, fileTarget);

        // The rule matches every logger name at Info and above.
        LogManager.Configuration.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, fileTarget));
        // Needed so loggers created earlier, such as the logger field, pick up the new rule.
        LogManager.ReconfigExistingLoggers();
        
        return fileTarget;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resource; <c>false</c> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            // Targets are removed before Shutdown so the tracked list and main-target fields are
            // cleared while the configuration still exists.
            RemoveLogTargets(true);
            LogManager.Shutdown();
        }

        disposed = true;
    }
    
    /// <summary>
    /// subDirectory is relative to the local log folder, and to the same application folder on the
    /// share for the backup; an empty value writes beside the main log.
    /// </summary>
    public void CreateLogFile(string fileName, string subDirectory = "")
    {
        if (string.IsNullOrEmpty(fileName))
        {
            // Same hyphenated timestamp as the main log, e.g. unnamed_ followed by the time.
            fileName = $"unnamed_{DateTime.Now:s}".Replace(':', '-');
        }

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
                Target = CreateLogFileTarget(fileName + "_backup", NimbusPath + "\\" + assemblyName + "\\" + subDirectory)
            });
        }
    }

    /// <summary>
    /// Tracked per-file targets are always removed; the two main targets only when clearMainTargets
    /// is true, which only Dispose passes.
    /// </summary>
    private void RemoveLogTargets(bool clearMainTargets = false)
    {
        foreach (var fileInfo in logFileTargets)
        {
            LogManager.Configuration.RemoveTarget(fileInfo.Name);
            fileInfo.Target.Dispose();
        }
        logFileTargets.Clear();

        if (!clearMainTargets)
        {
            return;
        }
        if (localLogFileTarget is not null)
        {
            LogManager.Configuration.RemoveTarget(localLogFileTarget.Name);
            localLogFileTarget.Dispose();
            localLogFileTarget = null;
        }

        if (nimbusLogFileTarget is null)
        {
            return;
        }
        LogManager.Configuration.RemoveTarget(nimbusLogFileTarget.Name);
        nimbusLogFileTarget.Dispose();
        nimbusLogFileTarget = null;
    }

    public void ClearLogTargets()
    {
        RemoveLogTargets();
    }

    public void Log(LogLevel logLevel, string message)
    {
        Logger.Log(logLevel, message);
    }

    /// <summary>
    /// These level helpers echo to the console as well; Log and LogException write only through
    /// NLog.
    /// </summary>
    public void LogInfo(string line)
    {
        Console.WriteLine(line);
        Logger.Info(line);
    }
    
    public void LogError(string line)
    {
        Console.WriteLine(line);
        Logger.Error(line);
    }
    
    public void LogWarning(string line)
    {
        Console.WriteLine(line);
        Logger.Warn(line);
    }
    
    public void LogDebug(string line)
    {
        Console.WriteLine(line);
        Logger.Debug(line);
    }

    public void LogTrace(string line)
    {
        Console.WriteLine(line);
        Logger.Trace(line);
    }
    
    public void LogException(Exception e, string message)
    {
        Logger.Error(e, message);
    }

    /// <summary>
    /// Pairs the registered target name with its target so removal can unregister by name and
    /// dispose the target.
    /// </summary>
    private struct LogTargetInfo
    {
        public string Name;
        public FileTarget Target;
    }
}
