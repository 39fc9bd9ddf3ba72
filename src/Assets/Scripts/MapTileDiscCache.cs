/*
 * Stores map tile images as PNG files in an OnlineMapsTileCache folder under the persistent data
 * path, one file per provider, map type, zoom, x and y. Loading returns null for an absent tile;
 * saving creates missing folders and overwrites any existing file.
 */
using System;
using System.IO;
using UnityEngine;
using Random = UnityEngine.Random;

public static class MapTileDiscCache
{
    static string GetAbsoluteTilePath(OnlineMapsTile tile)
    {
        return Application.persistentDataPath + "/OnlineMapsTileCache/"
            + GetRelativeTilePath(tile);
    }

    public static string GetRelativeTilePath(OnlineMapsTile tile)
    {
        // Parts join as provider/maptype/zoom/x/y.png; for example, zoom 12, x 2048, y 1360 ends
        // in 12/2048/1360.png.
        var tilePathArray = new[] {
            Enum.GetName(typeof(OnlineMapsProviderEnum), tile.provider),
            // Expect this to break at some point, as the tileset is not 100% of the map type word found in the URL.
            OnlineMaps.instance.type.ToString(),
            tile.zoom.ToString(),
            tile.x.ToString(),
            tile.y + ".png"
        };

        return string.Join("/", tilePathArray);
    }

    public static byte[] LoadBytesForTile(OnlineMapsTile tile)
    {
        var absPath = GetAbsoluteTilePath(tile);

        if (File.Exists(absPath))
        {
            return File.ReadAllBytes(absPath);
        }

        return null;
    }

    public static void SaveBytesForTile(OnlineMapsTile tile, byte[] bytes)
    {
        var absPath = GetAbsoluteTilePath(tile);

        Debug.Log(absPath);
        var fi = new FileInfo(absPath);
        var dir = fi.Directory;

        if (!dir.Exists)
        {
            dir.Create();
        }

        File.WriteAllBytes(absPath, bytes);
    }

    /// <summary>
    /// Takes a path in the relative form GetRelativeTilePath builds; a missing file is ignored.
    /// </summary>
    public static void DeleteTile(string relativeTilePath)
    {
        var absPath = Application.persistentDataPath + "/OnlineMapsTileCache/"
            + relativeTilePath;
        if (File.Exists(absPath))
        {
            File.Delete(absPath);
        }
    }
}
