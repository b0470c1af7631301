/*
 * Sends messages to the Explorer console; warnings and errors are flagged true there and also go
 * to Unity's own log, while plain messages go only to the console.
 */
using UnityEngine;

public static class L
{
    public static void Log(string s)
    {
        Explorer.Console.Get().Write(s, false);
    }

    public static void LogWarning(string s)
    {
        Debug.LogWarning(s);

        Explorer.Console.Get().Write(s, true);
    }
    public static void LogError(string s)
    {
        Debug.LogError(s);

        Explorer.Console.Get().Write(s, true);
    }
}
