using System.Collections.Concurrent;
using System.Net;
using CyreTo.Pinchot;
using CyreTo.Tooling.Ssh;

namespace CyreTo.Tooling.Update;

/// <summary>
/// Updates the firmware of scan heads: uploads the update over SFTP, runs the head's install
/// command and restarts the head's scan server, all heads in parallel.
/// </summary>
public static class ScanHeadUpdater
{
    /// <summary>The head's own install command; it takes the path of the uploaded update.</summary>
    private const string InstallCommand = "/userdata/install-update";

    /// <summary>Connect, upload, install, restart.</summary>
    private const int Steps = 4;

    /// <summary>
    /// Updates every device with the update file. Each device reports its own progress under its
    /// serial number.
    /// </summary>
    /// <param name="devices">The scan heads to update.</param>
    /// <param name="updateFilePath">The firmware update (a gzip archive).</param>
    /// <param name="progressCallback">Called with each device's progress.</param>
    /// <param name="logCallback">Called with each step's message.</param>
    /// <param name="token">Cancels the updates that have not finished.</param>
    /// <exception cref="UpdateException">The update failed, was canceled, or succeeded with a warning.</exception>
    public static async Task UpdateDevicesAsync(IList<JSDeviceInfo> devices, string updateFilePath, UpdateProgressCallback progressCallback, UpdateLogCallback logCallback, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(devices);
        if (!File.Exists(updateFilePath))
        {
            throw new UpdateException($"Update file {updateFilePath} not found.", UpdateExceptionReason.FileNotFound);
        }

        var magic = new byte[2];
        await using (var file = File.OpenRead(updateFilePath))
        {
            if (await file.ReadAsync(magic).ConfigureAwait(false) != 2 || magic[0] != 0x1f || magic[1] != 0x8b)
            {
                throw new UpdateException($"{updateFilePath} is not a firmware update.", UpdateExceptionReason.BadUpdateFile);
            }
        }

        var found = (await JSDeviceFinder.FindDevicesOnNetworkAsync(new DeviceFinderOptions { ShowScanSyncs = false }).ConfigureAwait(false))
            .Select(d => d.SerialNumber).ToHashSet();
        var missing = devices.FirstOrDefault(d => !found.Contains(d.SerialNumber));
        if (missing != null)
        {
            throw new UpdateException($"Scan head {missing.SerialNumber} is not on the network.", UpdateExceptionReason.DeviceNotOnNetwork);
        }

        var warnings = new ConcurrentBag<string>();
        try
        {
            await Parallel.ForEachAsync(devices, token, async (device, ct) =>
            {
                string warning = await UpdateDeviceAsync(device, updateFilePath, progressCallback, logCallback, ct).ConfigureAwait(false);
                if (warning != null)
                {
                    warnings.Add(warning);
                }
            }).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw new UpdateException("Update canceled.", UpdateExceptionReason.Canceled);
        }

        if (!warnings.IsEmpty)
        {
            throw new UpdateException(string.Join("\n", warnings), UpdateExceptionReason.Warning);
        }
    }

    /// <summary>Updates one head; answers a warning when it could not be restarted.</summary>
    private static async Task<string> UpdateDeviceAsync(JSDeviceInfo device, string updateFilePath, UpdateProgressCallback progressCallback, UpdateLogCallback logCallback, CancellationToken token)
    {
        void Report(int step, string message)
        {
            logCallback?.Invoke($"{device.SerialNumber}: {message}");
            progressCallback?.Invoke(new UpdateProgress { Serial = device.SerialNumber, Message = message, Current = step, Total = Steps });
        }

        Report(0, "Connecting");
        ScanHeadSshClient ssh;
        try
        {
            ssh = new ScanHeadSshClient(device);
            await Task.Run(ssh.Connect, token).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            throw new UpdateException($"Failed to connect to scan head {device.SerialNumber}.", UpdateExceptionReason.FailedToConnect, e);
        }

        using (ssh)
        {
            Report(1, "Uploading");
            string remotePath = $"/tmp/{device.SerialNumber}-{Path.GetFileName(updateFilePath)}";
            await using (var stream = File.OpenRead(updateFilePath))
            {
                await ssh.UploadFileAsync(stream, remotePath).WaitAsync(token).ConfigureAwait(false);
            }

            Report(2, "Installing");
            token.ThrowIfCancellationRequested();
            SshCommandResult result;
            try
            {
                result = await ssh.RunSshCommandAsync($"{InstallCommand} '{remotePath}'").ConfigureAwait(false);
            }
            catch (InvalidOperationException e)
            {
                throw new UpdateException($"Installing the update on scan head {device.SerialNumber} failed.", UpdateExceptionReason.Unspecified, e);
            }
            if (result.ExitStatus != 0)
            {
                throw new UpdateException($"Scan head {device.SerialNumber} refused the update: {result.Error.Trim()}", UpdateExceptionReason.UpdateNotCompatible);
            }
            ssh.Disconnect();
        }

        Report(3, "Restarting");
        string warning = null;
        try
        {
            using var head = new ScanHead { IpAddress = IPAddress.Parse(device.IpAddress) };
            head.RestartServer();
        }
        catch (Exception e)
        {
            warning = $"Scan head {device.SerialNumber} was updated but needs a restart: {e.Message}";
        }
        Report(Steps, "Done");
        return warning;
    }
}
