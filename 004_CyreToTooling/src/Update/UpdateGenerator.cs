using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FluentFTP;

namespace CyreTo.Tooling.Update;

/// <summary>
/// A progress report for updates.
/// </summary>
public class UpdateProgress
{
    /// <summary>
    /// The current serial number.
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// The progress message.
    /// </summary>
    public string Message { get; set; } = string.Empty;
    
    /// <summary>
    /// The current progress.
    /// </summary>
    public long Current { get; set; }
        
    /// <summary>
    /// The total progress.
    /// </summary>
    public long Total { get; set; }
        
    /// <summary>
    /// Flag if total time is unknown.
    /// </summary>
    public bool IsIndeterminate { get; set; }
}

/// <summary>
/// Provides functionality to generate software updates.
/// </summary>
public abstract partial class UpdateGenerator : IDisposable
{
    private bool disposed;
    private protected readonly FtpClient FtpService;
    private protected UpdateProgressCallback? progressCallback;
    private protected int progressTotal;
    private protected int progressCurrent;
    private protected CancellationToken token;

    /// <summary>
    /// The MAC address for this head.
    /// </summary>
    public string MacAddress { get; set; } = string.Empty;
    
    /// <summary>
    /// The serial number for this head.
    /// </summary>
    public string SerialNumber { get; set; } = string.Empty;

    /// <summary>
    /// The FTP connection is opened during construction, so a server that is down fails here rather
    /// than inside GenerateUpdateAsync.
    /// </summary>
    internal UpdateGenerator()
    {
        FtpService = new FtpClient(Environment.GetEnvironmentVariable("CYRETO_FTP_HOST") ?? "192.168.1.181")
        {
            Credentials = new NetworkCredential("anonymous", "")
        };
        FtpService.Connect();
    }

    /// <summary>
    /// Starts a new count at 0 of <paramref name="total"/>.
    /// </summary>
    private protected void BeginProgressUpdate(UpdateProgressCallback? cb, int total)
    {
        progressCurrent = 0;
        progressTotal = total;
        cb?.Invoke(new UpdateProgress
        {
            Current = 0,
            Total = total
        });
    }
    
    private protected void SendProgressUpdate(UpdateProgressCallback? cb)
    {
        // Clamps at the total. With a total of 3, a fourth call reports 3/3 again instead of 4/3.
        var value = progressCurrent >= progressTotal ? progressTotal : ++progressCurrent;
        cb?.Invoke(new UpdateProgress
        {
            Current = value,
            Total = progressTotal
        });
    }
    
    /// <summary>
    /// Reports completion even if fewer SendProgressUpdate calls were made than the total
    /// announced.
    /// </summary>
    private protected void EndProgressUpdate(UpdateProgressCallback? cb)
    {
        cb?.Invoke(new UpdateProgress
        {
            Current = progressTotal,
            Total = progressTotal
        }); 
    }

    /// <summary>
    /// Generate a single software update.
    /// </summary>
    /// <param name="version">The update content version.</param>
    /// <param name="progressCallback">Called when the status of the update changes.</param>
    /// <param name="token">A <see cref="CancellationToken"/> used to cancel asynchronous updating.</param>
    /// <exception cref="UpdateException">When generating an update fails.</exception>
    /// <returns>A <see cref="Task"/> for the update generation process.</returns>
    public async Task<string> GenerateUpdateAsync(UpdateVersion version, UpdateProgressCallback? progressCallback = null, CancellationToken token = default)
    {
        // The token and callback are kept in fields for GenerateUpdateImplAsync to read, so two
        // overlapping calls on one instance overwrite each other's values.
        try
        {
            this.token = token;
            this.progressCallback = progressCallback;
            return await GenerateUpdateImplAsync(version);
        }
        catch (UpdateException)
        {
            // Rethrown unchanged so an UpdateException with a specific reason is not rewrapped as
            // Unspecified by the general handler below.
            throw;
        }
        catch (Exception e) when (e is OperationCanceledException or TaskCanceledException)
        {
            // Cancellation is reported through the Canceled reason only, and the cancellation
            // exception is not attached as the inner exception.
            throw new UpdateException("Update generation canceled", UpdateExceptionReason.Canceled);
        }
        catch (Exception e)
        {
            throw new UpdateException("Update generation failed!", UpdateExceptionReason.Unspecified, e);   
        }
    }
    
    /// <summary>
    /// Gets a list of available update versions.
    /// </summary>
    /// <param name="includeDevFirmware">Include dev and nightly versions if available.</param>
    /// <returns>The list of <see cref="UpdateVersion"/>s.</returns>
    public abstract IReadOnlyCollection<UpdateVersion> GetUpdateVersions(bool includeDevFirmware);
    
    /// <inheritdoc />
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
            // The FTP client is released only on an explicit Dispose, because this class declares
            // no finalizer.
            FtpService.Dispose();
        }

        disposed = true;
    }
}
