/*
 * Turns text into a member of enum T by comparing it, trimmed and lower-cased, with each member
 * name; null, empty or unmatched text gives defaultValue.
 */
using System;
using UnityEngine;

public static class EnumExtensions
{
    public static T ParseEnum<T>(string value, T defaultValue)
        where T : struct, IConvertible
    {
        // The struct and IConvertible constraints also admit types like int, so the enum check
        // happens at run time.
        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("ParseEnum T must be an enumerated type");
        }

        if (String.IsNullOrEmpty(value))
        {
            return defaultValue;
        }

        foreach (T item in Enum.GetValues(typeof(T)))
        {
            if (item.ToString().ToLower().Equals(value.Trim().ToLower()))
                return item;
        }
        return defaultValue;
    }
}
