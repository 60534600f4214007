namespace CyreTo.Tooling.Rest;

/// <summary>
/// The Enclustra module information that a test executive report carries.
/// </summary>
public record RestEnclustraInfo;
