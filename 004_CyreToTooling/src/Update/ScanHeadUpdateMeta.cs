namespace CyreTo.Tooling.Update;

/// <summary>
/// The firmware version that an update carries.
/// </summary>
public record ScanHeadUpdateMeta
{
    public int VersionMajor { get; init; }
    public int VersionMinor { get; init; }
    public int VersionPatch { get; init; }
    public string VersionCommit { get; init; } = string.Empty;

    /// <summary>The serial number of the head the update is made for.</summary>
    public string SerialNumber { get; init; } = string.Empty;

    /// <summary>The MAC address of the head the update is made for.</summary>
    public string MacAddress { get; init; } = string.Empty;
}
