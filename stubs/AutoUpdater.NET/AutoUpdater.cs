// Stand-in for Autoupdater.NET, which is not served: checking an update feed for a newer version
// of the program is left out, so Start does nothing.
using System.Reflection;

namespace AutoUpdaterDotNET
{
    /// <summary>Checks an update feed for a newer version of a program.</summary>
    public static class AutoUpdater
    {
        /// <summary>Would start a check of <paramref name="appCast"/> for <paramref name="program"/>; the check is left out.</summary>
        public static void Start(string appCast, Assembly program)
        {
        }
    }
}
