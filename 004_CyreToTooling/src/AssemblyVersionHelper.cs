using System.Reflection;

namespace CyreTo.Tooling;

/// <summary>
/// The version of the program that is running.
/// </summary>
public static class AssemblyVersionHelper
{
    /// <summary>The entry program's version as major.minor.build.</summary>
    public static string Version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? string.Empty;
}
