using System.Linq;
using System.Net.Http;

namespace FennoRo.TeamCity
{
    /// <summary>
    /// Member order sets the underlying int values. The client-side copy of TCBuildInfo has to
    /// agree if these are serialized as numbers.
    /// </summary>
    public enum TCBuildState
    {
        /// <summary>
        /// Running
        /// </summary>
        Running,
        /// <summary>
        /// Queued
        /// </summary>
        Queued,
        /// <summary>
        /// Succeeded
        /// </summary>
        Succeeded,
        /// <summary>
        /// Failed
        /// </summary>
        Failed
    }

    public static class TCUtils
    {
        /// <summary>
        /// Parse a string from Team City into its respective state
        /// </summary>
        /// <param name="state">
        /// the state string, must be one of [queued,running,finished]
        /// </param>
        /// <param name="status">
        /// for finished state, read this string to distinguish between success and failure
        /// </param>
        /// <returns>
        /// The parsed build state
        /// </returns>
        public static TCBuildState ParseState(string state, string status)
        {
            if (state == "queued")
            {
                return TCBuildState.Queued;
            }

            if (state == "running")
            {
                return TCBuildState.Running;
            }
            
            // SUCCESS is only checked for finished builds.
            if (state == "finished" && status == "SUCCESS")
            {
                return TCBuildState.Succeeded;
            }

            // Any other input, including null or an unknown state, or a finished build without
            // SUCCESS, counts as Failed.
            return TCBuildState.Failed;
        }
    }
}
