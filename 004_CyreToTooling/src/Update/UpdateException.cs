namespace CyreTo.Tooling.Update;

/// <summary>
/// An update could not be made or applied; <see cref="Reason"/> says why.
/// </summary>
public class UpdateException : Exception
{
    public UpdateException(string message, UpdateExceptionReason reason, Exception innerException = null)
        : base(message, innerException)
    {
        Reason = reason;
    }

    /// <summary>Why the update failed.</summary>
    public UpdateExceptionReason Reason { get; }
}
