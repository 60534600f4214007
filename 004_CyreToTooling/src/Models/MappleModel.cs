namespace CyreTo.Tooling.Models;

/// <summary>
/// The model that a mapple set was made with (mapple-model.json), carried whole in a MapMan report.
/// </summary>
public record MappleModel;
