/*
 * Enum helpers that read a value's DescriptionAttribute text, or list a type's values or their
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

public static class EnumExtension
{
    public static string ToStringEnum(this Enum Enum)
    {
        var type = Enum.GetType();
        var memInfo = type.GetMember(Enum.ToString());
        // Combined flag values such as "A, B" match no single member, so they fall back to
        // ToString.
        if (memInfo.Length == 0) return Enum.ToString();
        var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
        return attrs.Length > 0 ? ((DescriptionAttribute)attrs[0]).Description : Enum.ToString();
    }

    public static IList<TEnum> GetEnumValues<TEnum>()
        where TEnum : Enum
    {
        return ((TEnum[])Enum.GetValues(typeof(TEnum))).ToList();
    }

    public static IList<string> GetStringsValues<TEnum>()
        where TEnum : Enum
    {
        return GetEnumValues<TEnum>().Select(value => value.ToString()).ToList();
    }
}
