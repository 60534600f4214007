using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CyreTo.Tooling.Models;
using CyreTo.Pinchot;

namespace CyreTo.Tooling.Rest;

/// <summary>
/// Model representing the JSON body of the PUT /api/manager/v1/mapfile response on the NaniMapper.
/// </summary>
public record NaniMapManReport
{
    /// <summary>
    /// Initializes a new instance of the <see cref="NaniMapManReport" /> class
    /// </summary>
    /// <param name="serialNumber">The serial number of the sensor connected to the NaniMapper</param>
    /// <param name="passed">True if the sensor passed all tests, and false otherwise</param>
    /// <param name="mappleModel">A model of the current mapfile</param>
    public NaniMapManReport(string serialNumber, bool passed, MappleModel mappleModel)
    {
        // Values are stored exactly as passed, with no null or format check on the serial number.
        SerialNumber = serialNumber;
        Passed = passed;
        // The map model is serialized to a JsonNode here, so the report embeds it as a nested JSON
        // object rather than a typed property, and later changes to the passed model are not
        // reflected in this report.
        MappleModel = JsonSerializer.SerializeToNode(mappleModel);
    }

    /// <summary>
    /// Gets the serial number of the sensor connected to the NaniMapper
    /// </summary>
    [JsonPropertyName("serial_number")]
    public string SerialNumber { get; init; }

    /// <summary>
    /// Gets a bool indicating if the sensor passed all tests
    /// </summary>
    [JsonPropertyName("passed")]
    public bool Passed { get; init; }

    /// <summary>
    /// Gets a <see cref="JsonNode" /> representing a model of the current mapfile
    /// </summary>
    [JsonPropertyName("mapple_model")]
    public JsonNode MappleModel { get; init; }
}
