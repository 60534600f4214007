using CyreTo.Pinchot;

namespace CyreTo.Tooling;

/// <summary>
/// Which kinds of device a search on the network lists.
/// </summary>
public class DeviceFinderOptions
{
    /// <summary>List the scan heads that answer.</summary>
    public bool ShowScanHeads { get; set; } = true;

    /// <summary>List the scan syncs that answer.</summary>
    public bool ShowScanSyncs { get; set; } = true;
}

/// <summary>
/// Finds the scan heads and scan syncs on the network.
/// </summary>
public static class JSDeviceFinder
{
    /// <summary>
    /// Asks the scan head API which devices answer on the network and lists those the options ask for.
    /// </summary>
    /// <param name="options">The kinds of device to list.</param>
    /// <returns>One entry for each device found.</returns>
    public static async Task<IEnumerable<JSDeviceInfo>> FindDevicesOnNetworkAsync(DeviceFinderOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        var devices = await Task.Run(() =>
        {
            using var scanSystem = new ScanSystem(ScanSystemUnits.Inches);
            return scanSystem.DiscoverDevices();
        }).ConfigureAwait(false);

        return devices
            .Where(d => d.ScanSync ? options.ShowScanSyncs : options.ShowScanHeads)
            .Select(d => new JSDeviceInfo
            {
                SerialNumber = d.SerialNumber.ToString(),
                IpAddress = d.IpAddress.ToString(),
                FwRevisionMajor = d.Version.Major,
                FwRevisionMinor = d.Version.Minor,
                FwRevisionPatch = d.Version.Patch,
                Product = d.ScanSync ? ProductType.Unknown : d.Product,
                DeviceType = d.ScanSync ? ResponseDeviceType.ScanSync : ResponseDeviceType.ScanHead
            })
            .ToList();
    }
}
