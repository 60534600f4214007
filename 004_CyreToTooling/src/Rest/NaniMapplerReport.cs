using System.Text.Json.Serialization;

namespace CyreTo.Tooling.Rest;

/// <summary>
/// Model representing the JSON body of the POST /api/mapper/v1/mapple-swu response on the NaniMapper.
/// </summary>
public record NaniMapplerReport
{
    /// <summary>
    /// Gets or sets the contents of the mapfile that was written to the sensor
    /// </summary>
    [JsonPropertyName("mapple_data")]
    public string MappleData { get; init; } = "";

    /// <summary>
    /// Gets or sets the serial number of the sensor being mapled
    /// </summary>
    [JsonPropertyName("serial")]
    public uint Serial { get; init; }

    /// <summary>
    /// Gets or sets the NaniMapper version
    /// </summary>
    [JsonPropertyName("version")]
    public string Version { get; init; }

    /// <summary>
    /// Gets or sets the Uuids for the laser lines in the sensor
    /// </summary>
    [JsonPropertyName("uuids")]
    public Dictionary<int, ulong> Uuids { get; init; }

    /// <summary>
    /// Gets or sets a mapping of temperature event indices to time and temperature values recorded in the scan head
    /// </summary>
    [JsonPropertyName("temperatures")]
    public Dictionary<uint, string> Temperatures { get; init; }

    /// <summary>
    /// Gets or sets the API version of the REST server in the NaniMapper that processed the mapfile
    /// </summary>
    [JsonPropertyName("api_version")]
    public string ApiVersion { get; init; }

    /// <summary>
    /// Gets or sets the directory that the mapfile is saved to on the NaniMapper
    /// </summary>
    [JsonPropertyName("mapple_directory")]
    public string MappleDirectory { get; init; }
}
