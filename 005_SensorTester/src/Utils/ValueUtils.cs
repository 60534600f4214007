using System;

namespace SensorTester.Utils;

/// <summary>
/// Small helpers for numeric values.
/// </summary>
public static class ValueUtils
{
    /// <summary>
    /// Limits <paramref name="value"/> to the range from <paramref name="min"/> to <paramref name="max"/>.
    /// </summary>
    public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
    {
        if (value.CompareTo(min) < 0)
        {
            return min;
        }

        return value.CompareTo(max) > 0 ? max : value;
    }
}
