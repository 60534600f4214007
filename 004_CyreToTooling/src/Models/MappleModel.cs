using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyreTo.Tooling.Models;

/// <summary>
/// The model that a mapple set was made with (mapple-model.json), carried whole in a MapMan report.
/// </summary>
public record MappleModel
{
    /// <summary>Every field that mapple-model.json holds, by name.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Fields { get; init; } = new();
}
