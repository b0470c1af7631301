/*
 * String helpers for empty checks and case-blind substring search.
 */
using System;

public static class StringExtensions
{
    public static bool IsNullOrEmpty(this string s)
    {
        return s == null || s == "";
    }
    public static bool IsSetToHaveData(this string s)
    {
        return !IsNullOrEmpty(s);
    }

    public static bool ContainsCaseInsensitive(this string source, string toCheck)
    {
        // Ordinal ignore-case comparison; an empty toCheck is always found, and a null source
        // throws.
        return source.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
