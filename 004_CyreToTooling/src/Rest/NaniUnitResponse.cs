using System.Text.Json.Serialization;

namespace CyreTo.Tooling.Rest;

/// <summary>
/// A unit as Nani knows it.
/// </summary>
public record NaniUnitResponse
{
    [JsonPropertyName("serial_number")]
    public string SerialNumber { get; init; }

    [JsonPropertyName("product_type")]
    public int ProductType { get; init; }

    [JsonPropertyName("mac")]
    public string Mac { get; init; }

    [JsonPropertyName("update_version")]
    public string UpdateVersion { get; init; }
}
