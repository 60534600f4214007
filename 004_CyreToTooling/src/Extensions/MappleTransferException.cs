/*
 * Exception thrown when moving mapple files fails; Details carries extra text and stays empty
 * unless the two-string constructor is used.
 */
using System;

namespace CyreTo.Tooling.Extensions;
public class MappleTransferException : Exception {
    public string Details { get; } = "";
    public MappleTransferException (string message, string details) : base (message)
    {
        this.Details = details;
    }
    public MappleTransferException (string message, Exception inner) : base (message, inner) { }

    public MappleTransferException (string message) : base (message) { }
}
