/*
 * Holds one unit record that Nani returns as JSON; each JsonPropertyName ties a snake_case key to
 * its property.
 */
using System.Text.Json.Serialization;
using CyreTo.Pinchot;

namespace CyreTo.Tooling.Rest;

/// <summary>
/// A unit as Nani knows it.
/// </summary>
public record NaniUnitResponse
{
    [JsonPropertyName("serial_number")]
    public string SerialNumber { get; init; }

    [JsonPropertyName("product_type")]
    public ProductType ProductType { get; init; }

    [JsonPropertyName("mac")]
    public string Mac { get; init; }

    [JsonPropertyName("update_version")]
    public string UpdateVersion { get; init; }
}
