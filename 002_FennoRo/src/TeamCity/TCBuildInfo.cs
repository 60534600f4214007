using System;

namespace FennoRo.TeamCity
{
    /// <summary>
    /// This type is used to consolidate information about a team city build.
    /// It exists in part to facilitate the UI client that was built for this project.
    /// <para/>
    /// WARNING: These structs are also built in the client for desearilization. If you change this,
    /// NEVER forget to change the client side version.Folder: Client/TCBuildInfo
    /// </summary>
    public struct TCBuildInfo : IEquatable<TCBuildInfo>
    {
        /// <summary>
        /// A globally unique ID for this build
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// When the build finished (or now if the build is running or queued)
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The build number as TC assigns it. Good for user identification
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// The current state of the build. Allows us to color the build cell appropriately
        /// </summary>
        public TCBuildState State { get; set; }

        /// <summary>
        /// Either the percent complete (running) or the failure reason (failed)
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Equality uses only Id. Two builds with the same Id are equal even if their state, date
        /// or text differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TCBuildInfo info)
            {
                return Id == info.Id;
            }

            return false;
        }

        /// <summary>
        /// Hashes Id alone so it stays consistent with Equals. A null Id hashes to 0, so default
        /// instances are all equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Id?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Goes through the object overload, so the value is boxed on each comparison.
        /// </summary>
        public static bool operator ==(TCBuildInfo left, TCBuildInfo right) => left.Equals(right);
        public static bool operator !=(TCBuildInfo left, TCBuildInfo right) => !(left == right);

        public bool Equals(TCBuildInfo other) => Id == other.Id;
    }
}
