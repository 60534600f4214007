// Stand-in for Autoupdater.NET, which is not served: checking an update feed for a newer version
// of the program is left out; Start only records what it was asked to check.
using System.Reflection;

namespace AutoUpdaterDotNET
{
    /// <summary>Checks an update feed for a newer version of a program.</summary>
    public static class AutoUpdater
    {
        /// <summary>The feed and program of the last check.</summary>
        public static (string appCast, Assembly program) LastCheck { get; private set; }

        /// <summary>Starts a check of <paramref name="appCast"/> for <paramref name="program"/>.</summary>
        public static void Start(string appCast, Assembly program) => LastCheck = (appCast, program);
    }
}
