using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CyreTo.Pinchot;

namespace SensorTester.Models;

/// <summary>
/// Takes the profiles of every head while the scan system scans and publishes each one on the
/// event aggregator, until the token is cancelled or the scanning it saw stops.
/// </summary>
public class Distributor
{
    private readonly ScanSystem scanSystem;
    private readonly IEventAggregator eventAggregator;

    /// <summary>
    /// Starts distributing; it waits for the system to start scanning.
    /// </summary>
    public Distributor(ScanSystem scanSystem, IEventAggregator eventAggregator, CancellationToken token)
    {
        this.scanSystem = scanSystem;
        this.eventAggregator = eventAggregator;
        Task = Task.Run(() => Run(token), token);
    }

    /// <summary>The distribution loop; it ends when the token is cancelled or scanning stops.</summary>
    public Task Task { get; }

    private async Task Run(CancellationToken token)
    {
        bool scanned = false;
        while (!token.IsCancellationRequested)
        {
            if (!scanSystem.IsScanning)
            {
                if (scanned)
                {
                    return;
                }
                await Task.Delay(5, token).ConfigureAwait(false);
                continue;
            }

            scanned = true;
            foreach (var head in scanSystem.ScanHeads)
            {
                IProfile profile = null;
                while (!token.IsCancellationRequested && head.TryTakeNextProfile(ref profile))
                {
                    await eventAggregator.PublishOnCurrentThreadAsync(profile, token).ConfigureAwait(false);
                }
            }
            await Task.Delay(1, token).ConfigureAwait(false);
        }
    }
}
