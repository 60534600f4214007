using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTo.Tooling.Extensions;

/// <summary>
/// Convenient user for Process.
/// </summary>
public static class ProcessExtensions
{
    /// <summary>
    /// Starts process, and periodically calls back until process has exited.
    /// </summary>
    /// <returns>Process exit code.</returns>
    public static async Task<int> StartWithStatusCallback(this Process proc, Action<string> statusCallback, CancellationToken token)
    {
        // Requires StandardOutput to be redirected by the caller, or reading it throws.
        proc.Start();
        await Task.Run(async () => {
            while (!proc.HasExited) {
                // Cancellation is only checked between lines, so a blocked read delays it; the
                // process keeps running after cancellation.
                token.ThrowIfCancellationRequested();
                string data = await proc.StandardOutput.ReadLineAsync().ConfigureAwait(false);
                if (data != null) {
                    statusCallback.Invoke(data);
                }
            }
        }, token).ConfigureAwait(false);
        // Output still buffered when the process exits is reported as well.
        string rest;
        while ((rest = await proc.StandardOutput.ReadLineAsync().ConfigureAwait(false)) != null)
        {
            statusCallback.Invoke(rest);
        }
        return proc.ExitCode;
    }
}
