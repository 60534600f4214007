/*
 * Holds one parsed server log line and derives its display values: a formatted time and flags for
 * error or warning highlighting.
 */
using System;

namespace CyreTo.Tooling.Models;

public record ServerLogEntry(int LineNumber, string Level, TimeSpan ServerTime, string Text, string Location, string ErrorCode = "")
{
    /// <summary>
    /// For example, 1 hour 2 minutes 3.5 seconds formats as 01:02:03.500; any whole days are
    /// dropped.
    /// </summary>
    public string ServerTimeString => ServerTime.ToString(@"hh\:mm\:ss\.fff");
    public bool HighlightError => (Level == "ERROR") || (Level == "FATAL");
    public bool HighlightWarning => Level == "WARN";
};
