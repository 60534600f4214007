namespace FirmwareUpdate.Models;

/// <summary>
/// The progress of an update, published to the shell.
/// </summary>
public class ProgressUpdate
{
    /// <summary>What is happening.</summary>
    public string Message { get; set; }

    /// <summary>How much is done.</summary>
    public long Current { get; set; }

    /// <summary>How much there is to do.</summary>
    public long Goal { get; set; }

    /// <summary>True while an update runs.</summary>
    public bool Busy { get; set; }
}
