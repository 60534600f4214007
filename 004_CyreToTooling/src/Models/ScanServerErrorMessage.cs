namespace CyreTo.Tooling.Models;

/// <summary>
/// The explanation of one error code that the scan server writes to its log.
/// </summary>
public record ScanServerErrorMessage
{
    /// <summary>The code as it appears in the log.</summary>
    public string ErrorCode { get; init; } = string.Empty;

    /// <summary>What the code means.</summary>
    public string Message { get; init; } = string.Empty;
}
