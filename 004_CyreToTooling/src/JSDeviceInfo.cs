using CyreTo.Pinchot;

namespace CyreTo.Tooling;

/// <summary>
/// A scan head or scan sync that answered on the network.
/// </summary>
public class JSDeviceInfo
{
    /// <summary>The device's serial number.</summary>
    public string SerialNumber { get; set; } = string.Empty;

    /// <summary>The device's IP address.</summary>
    public string IpAddress { get; set; } = string.Empty;

    /// <summary>The firmware version as major.minor.patch.</summary>
    public string FwRevision => $"{FwRevisionMajor}.{FwRevisionMinor}.{FwRevisionPatch}";

    /// <summary>The firmware's major version.</summary>
    public int FwRevisionMajor { get; set; }

    /// <summary>The firmware's minor version.</summary>
    public int FwRevisionMinor { get; set; }

    /// <summary>The firmware's patch version.</summary>
    public int FwRevisionPatch { get; set; }

    /// <summary>The scan head product; Unknown for a scan sync.</summary>
    public ProductType Product { get; set; }

    /// <summary>Whether the device is a scan head or a scan sync.</summary>
    public ResponseDeviceType DeviceType { get; set; }
}
