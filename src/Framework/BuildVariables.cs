/*
 * Static string key-value store read from the text resource "Data/Build.Variables", one "key =>
 * value" per line. It loads lazily on the first Get or Set, and Load clears the store and re-reads
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

public static class BuildVariables
{
    public const string resourceFile = "Data/Build.Variables";

    static Dictionary<string, string> vars = new Dictionary<string, string>();
    static bool loaded;

    public static void Load()
    {
        Clear();
        // Set before parsing, so the Set calls below do not start Load again.
        loaded = true;
        var lines = ResourceUtils.ReadAllLines(resourceFile);
        foreach (string line in lines)
        {
            // Splits at the first "=>": "a => b => c" gives key "a" and value "b => c". Lines
            // without it are skipped with a warning.
            int i = line.IndexOf("=>");
            if (i == -1)
            {
                Debug.LogWarning("Did not find separator ' => ' in Build.Variables.txt");
                continue;
            }
            string key = line.Substring(0, i).Trim();
            string value = line.Substring(i + 2).Trim();
            Set(key, value);
        }
    }

    public static string Get(string key, string defaultOption)
    {
        if (!loaded)
        {
            Load();
        }
        string value;
        if (!vars.TryGetValue(key, out value))
        {
            value = defaultOption;
        }
        // An empty stored value counts as missing and returns the default.
        if (value == string.Empty)
        {
            value = defaultOption;
        }
        return value;
    }

    public static void Clear()
    {
        vars.Clear();
    }

    public static void Set(string key, string value)
    {
        if (!loaded)
        {
            Load();
        }
        vars[key] = value;
    }
}
