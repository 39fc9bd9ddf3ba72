using UnityEngine;

public static class ResourceUtils
{
    // Reads a text asset from Resources and returns its non-empty lines.
    public static string[] ReadAllLines(string resourcePath)
    {
        TextAsset textAsset = Resources.Load<TextAsset>(resourcePath);
        if (textAsset == null)
        {
            Debug.LogWarning("Resource not found: " + resourcePath);
            return new string[0];
        }
        return textAsset.text.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
    }
}
