using CyreTo.Pinchot;
using CyreTo.Tooling.Update;
using System.Text.Json.Serialization;

namespace CyreTo.Tooling.Rest;

/// <summary>
/// Model representing the JSON body of the POST /api/scan_head_flasher/v1/sn_info response on the NaniProgrammer.
/// </summary>
public record NaniProgrammerReport
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NaniProgrammerReport" /> class.
    /// </summary>
    /// <param name="updateInfo">The QSPI update information</param>
    public NaniProgrammerReport(ScanHeadUpdateMeta updateInfo)
    {
        // The version is joined from its three numeric parts with dots, so major 2, minor 5 and
        // patch 13 give "2.5.13"; a commit part is not included here but kept separately below.
        UpdateVersion = $"{updateInfo.VersionMajor}.{updateInfo.VersionMinor}.{updateInfo.VersionPatch}";
        // Only the version fields come from the update metadata; serial number, product type, MAC
        // address and the eMMC, QSPI and environment variable flags stay at their defaults unless
        // set through init.
        VersionCommit = updateInfo.VersionCommit;
    }

    /// <summary>
    /// Gets the serial number of the scan head from the NaniProgrammer
    /// </summary>
    [JsonPropertyName("serial_number")]
    public string SerialNumber { get; init; }

    /// <summary>
    /// Gets the product type of the scan head from the NaniProgrammer
    /// </summary>
    [JsonPropertyName("product_type")]
    public ProductType ProductType { get; init; }

    /// <summary>
    /// Gets the MAC address of the scan head from the NaniProgrammer
    /// </summary>
    [JsonPropertyName("mac")]
    public string Mac { get; init; }

    /// <summary>
    /// Gets a value indicating whether the eMMC was formatted
    /// </summary>
    [JsonPropertyName("format_emmc")]
    public bool FormatEmmc { get; init; }

    /// <summary>
    /// Gets a value indicating whether the QSPI was flashed
    /// </summary>
    [JsonPropertyName("flash_qspi")]
    public bool FlashQspi { get; init; }

    /// <summary>
    /// Gets a value indicating whether the environment variables were updated
    /// </summary>
    [JsonPropertyName("update_env_vars")]
    public bool UpdateEnvVars { get; init; }

    /// <summary>
    /// Gets the version that the scan head was updated to
    /// </summary>
    [JsonPropertyName("update_version")]
    public string UpdateVersion { get; init; }

    /// <summary>
    /// Gets the git version commit from which the scan head was built
    /// </summary>
    [JsonPropertyName("version_commit")]
    public string VersionCommit { get; init; }
}
