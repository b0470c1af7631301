/*
 * Parses strings into float, bool, string or int, returning the given default instead of throwing.
 */
using System;
using UnityEngine;

public static class GlobalFunctions
{
    public static float ParseFloat(this string instring, float defaultf)
    {
        try
        {
            // Null and badly formatted text both land in the catch; float.Parse reads the text
            // using the current culture's number format.
            return float.Parse(instring);
        }
        catch
        {
            return defaultf;
        }
    }


    public static bool ParseBool(this string Value, bool Default)
    {
        if (Value == null)
        {
            return Default;
        }

        bool Output = false;

        // "1" and "0" must match exactly, while "true" and "false" may be in any case; anything
        // else, including "" and " true" with spaces, yields Default.
        if (Value.Equals("1"))
        {
            Output = true;
        }
        else if (Value.Equals("0"))
        {
            Output = false;
        }
        else if (Value.ToLower() == "true")
        {
            Output = true;
        }
        else if (Value.ToLower() == "false")
        {
            Output = false;
        }
        else if (string.Compare(Value, "") == 0)
        {
            Output = Default;
        }
        else
        {
            return Default;
        }
        return Output;
    }
    static public string Parsestringstring(this string Value, string Default)
    {
        if (Value == null)
            return Default;
        return Value;
    }

    public static int ParseInt(this string Value, int Default)
    {
        if (Value == null)
            return Default;

        try
        {
            // Trim lets " 42 " parse as 42; text out of int range, such as "3000000000", throws
            // inside and returns Default.
            return int.Parse(Value.Trim());
        }
        catch
        {
            return Default;
        }
    }
}
