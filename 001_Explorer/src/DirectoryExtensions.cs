using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;



public static class DirectoryExtensions
{
    public static string SanitizeDirectoryNameToNonURL(this string filename)
    {
        string sanitised = filename.Replace("\\", "/").Replace("file:///", "/").Replace("file://", string.Empty);

        if (sanitised.StartsWith("/"))
            if (sanitised.Contains(":/") || sanitised.Contains(":\\"))
                sanitised = sanitised.TrimStart('/');

        return sanitised;
    }

    public static string SanitizeDirectoryNameTURL(this string filename)
    {
        // Inputs that already carry a scheme anywhere in the string, in any case, come back
        // untouched, so their spaces are not escaped.
        if (filename.ContainsCaseInsensitive("file:")) {
            return filename;
        }
        if (filename.ContainsCaseInsensitive("http:")) {
            return filename;
        }
        if (filename.ContainsCaseInsensitive("https:")) {
            return filename;
        }
        string sanitised = filename.Replace("\\", "/").Replace("file:///", "/").Replace("file://", string.Empty);

        if (sanitised.StartsWith("/"))
            if (sanitised.Contains(":/") || sanitised.Contains(":\\"))
                sanitised = sanitised.TrimStart('/');

        return ("file:///" + sanitised).Replace("////", "///").Replace(" ", "%20");
    }

    public static string[] FindAudioFilesInDirectory(this string d)
    {
        // Only logs; the path is still sanitized below and the search goes ahead.
        if (d.Contains("file://"))
        {
            L.LogError("this function needs have directories pre-satitised using the SanitizeDirectoryNameToNonURL");
        }

        string sanitised = SanitizeDirectoryNameToNonURL(d);

        var audiofiles = new List<string>();

        // Three searches, so results are grouped by extension, mp3 files first; Directory.GetFiles
        // throws if the folder does not exist.
        audiofiles.AddRange(Directory.GetFiles(sanitised, "*.mp3"));
        audiofiles.AddRange(Directory.GetFiles(sanitised, "*.wav"));
        audiofiles.AddRange(Directory.GetFiles(sanitised, "*.ogg"));

        return audiofiles.ToArray();
    }

    public static bool DoesFileTypeExistInDirectory(this string d, string extension)
    {
        if (d.Contains("file://"))
        {
            L.LogError("this function needs have directories pre-satitised using the SanitizeDirectoryNameToNonURL");
        }

        // Lets callers pass "ogg" or "*.ogg" alike; both become "*.ogg".
        if (!extension.Contains("*.")) {
            extension = "*." + extension;
        }

        string sanitised = SanitizeDirectoryNameToNonURL(d);

        if (Directory.GetFiles(sanitised, extension).Length > 0) {
            return true;
        }

        return false;
    }

    public static string[] SanitizeAndFindAudioFilesInDirectory(this string d)
    {
        return FindAudioFilesInDirectory(SanitizeDirectoryNameToNonURL(d));
    }

    /// <summary>
    /// Checks only direct subfolders, in name order. A missing folder gives an empty list.
    /// </summary>
    public static List<string> SanitizeAndFindSubDirectoriesWitFilesOfType(this string d, string extension) {
        List<string> returnValue = new List<string>();
        string sanitised = SanitizeDirectoryNameToNonURL(d);

        if (Directory.Exists(sanitised)) {
            string[] subdirs = Directory.GetDirectories(sanitised);
            // Ordinal order compares character codes, so "B" sorts before "a".
            Array.Sort(subdirs, StringComparer.Ordinal);

            foreach (string subDir in subdirs)
            {
                if (DoesFileTypeExistInDirectory(subDir, extension)) {
                    returnValue.Add(subDir);
                }
            }
        }
        return returnValue;
    }
}
