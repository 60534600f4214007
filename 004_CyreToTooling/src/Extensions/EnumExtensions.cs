using System;
using System.ComponentModel;
using System.Linq;

namespace CyreTo.Tooling.Extensions;

/// <summary>
/// Assists in extracting additional info from enums stored as arrays using the Description Attribute
/// </summary>
public static class EnumExtensions
{
    public static string GetDescription(this Enum genericEnum)
    {
        // Flag combinations or undefined values have no matching member, so the name text is
        // returned as is.
        var memberInfo = genericEnum.GetType().GetMember(genericEnum.ToString());
        if (memberInfo.Length <= 0) return genericEnum.ToString();
        var attrs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
        // Falls back to the member name when no DescriptionAttribute is present.
        return attrs.Length > 0 ? ((DescriptionAttribute)attrs.ElementAt(0)).Description : genericEnum.ToString();
    }
}
