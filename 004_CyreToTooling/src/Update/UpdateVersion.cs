using System;

namespace CyreTo.Tooling.Update;

/// <summary>
/// Represents a single software update version.
/// </summary>
public class UpdateVersion : IComparable
{
    /// <summary>
    /// The version's revision major.
    /// </summary>
    public int Major { get; set; }
    
    /// <summary>
    /// The version's revision minor.
    /// </summary>
    public int Minor { get; set; }

    /// <summary>
    /// The version's revision patch.
    /// </summary>
    public int Patch { get; set; }

    /// <summary>
    /// Is this a nightly firmware build.
    /// </summary>
    public bool IsNightly { get; set; }
    
    /// <summary>
    /// Is this a prerelease firmware build.
    /// </summary>
    public bool IsPrerelease { get; set; }

    /// <summary>
    /// The FTP path to the firmware.
    /// </summary>
    public string FtpPath { get; set; } = string.Empty;

    /// <summary>
    /// Gets a string of the version in the format major.minor.patch
    /// </summary>
    public string Version =>
        IsNightly ? $"{Major}.{Minor}.{Patch}-nightly" :
            IsPrerelease ? $"{Major}.{Minor}.{Patch}-prerelease" :
            $"{Major}.{Minor}.{Patch}";

    /// <inheritdoc />
    public override string ToString()
    {
        return Version;
    }

    /// <inheritdoc />
    public int CompareTo(object? obj)
    {
        // A null value or a value of another type sorts before this version, so 1 is returned.
        if(obj is not UpdateVersion version)
        {
            return 1;
        }

        // Ordering uses Major, then Minor, then Patch only. IsNightly, IsPrerelease and FtpPath
        // are ignored, so 1.2.3-nightly compares equal to 1.2.3.
        if (Major.CompareTo(version.Major) != 0)
        {
            return Major.CompareTo(version.Major);
        }

        if (Minor.CompareTo(version.Minor) != 0)
        {
            return Minor.CompareTo(version.Minor);
        }

        // Both branches give the same result as Patch.CompareTo alone.
        return Patch.CompareTo(version.Patch) != 0
            ? Patch.CompareTo(version.Patch)
            : 0;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj is not UpdateVersion version)
        {
            return false;
        }

        // Uses the same three fields as CompareTo, so Equals and a CompareTo result of 0 always
        // agree.
        return ReferenceEquals(this, version) || Major == version.Major && Minor == version.Minor && Patch == version.Patch;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // The hash comes from the same fields as Equals. These properties are settable, so an
        // instance must not change while it is a key in a hashed collection.
        return Tuple.Create(Major, Minor, Patch).GetHashCode();
    }

    /// <summary>
    /// Determines if one update version equals another.
    /// </summary>
    /// <param name="left">The left side of the equals operator.</param>
    /// <param name="right">The right side of the equals operator.</param>
    /// <returns>Are the versions equal.</returns>
    public static bool operator ==(UpdateVersion? left, UpdateVersion? right)
    {
        // Two nulls are equal, and a null is never equal to a non-null.
        return left is null ? right is null : left.Equals(right);
    }

    /// <summary>
    /// Determines if one update version does not equal another.
    /// </summary>
    /// <param name="left">The left side of the not equals operator.</param>
    /// <param name="right">The right side of the not equals operator.</param>
    /// <returns>Are the versions NOT equal.</returns>
    public static bool operator !=(UpdateVersion? left, UpdateVersion? right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Determines if one update version is less than another.
    /// </summary>
    /// <param name="left">The left side of the less than operator.</param>
    /// <param name="right">The right side of the less than operator.</param>
    /// <returns>Is the left version less than the right.</returns>
    public static bool operator <(UpdateVersion? left, UpdateVersion? right)
    {
        // Null sorts below everything except another null, so null < null is false.
        return left is not null ? left.CompareTo(right) < 0 : right is not null;
    }

    /// <summary>
    /// Determines if one update version is less than or equal another.
    /// </summary>
    /// <param name="left">The left side of the less than or equal operator.</param>
    /// <param name="right">The right side of the less than or equal operator.</param>
    /// <returns>Is the left version less than or equal the right.</returns>
    public static bool operator <=(UpdateVersion? left, UpdateVersion? right)
    {
        // Null is less than or equal to anything, including null.
        return left is null || left.CompareTo(right) <= 0;
    }

    /// <summary>
    /// Determines if one update version is greater than another.
    /// </summary>
    /// <param name="left">The left side of the greater than operator.</param>
    /// <param name="right">The right side of the greater than operator.</param>
    /// <returns>Is the left version greater than the right.</returns>
    public static bool operator >(UpdateVersion? left, UpdateVersion? right)
    {
        // Null is never greater than anything. A non-null value is greater than null because
        // CompareTo returns 1.
        return left is not null && left.CompareTo(right) > 0;
    }

    /// <summary>
    /// Determines if one update version is greater than or equal another.
    /// </summary>
    /// <param name="left">The left side of the greater than or equal operator.</param>
    /// <param name="right">The right side of the greater than or equal operator.</param>
    /// <returns>Is the left version greater than or equal the right.</returns>
    public static bool operator >=(UpdateVersion? left, UpdateVersion? right)
    {
        // Null is greater than or equal only to another null.
        return left is not null ? left.CompareTo(right) >= 0 : right is null;
    }
}
