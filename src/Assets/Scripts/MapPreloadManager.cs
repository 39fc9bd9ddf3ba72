/*
 * Keeps one in-memory record of preloaded map areas and the cached tiles each uses, persisted to a
 * binary file in the app's persistent data folder. LoadMetadata must run first; most members treat
 * a null record as not loaded and do nothing or return null, defaults or N/A. A preload is added
 * with AddPreload and its tiles are then tagged with AddTile, which links each tile to the latest
 * preload id. DeletePreload unlinks a preload from every tile and returns the tiles no preload
 * uses anymore. Changes reach disk only through SaveMetadata.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// Manages saving and loading map preloaded onto the phone/tablet
/// </summary>
public static class MapPreloadManager
{
    /// <summary>
    /// One named location. Its id comes from Metadata.lastPreloadId and is not reused, while
    /// callers address preloads by list index.
    /// </summary>
    [Serializable]
    class Preload
    {
        public string userDefinedName;
        public string location;
        public double latitude;
        public double longitude;
        public int id;
    }

    /// <summary>
    /// Ids of the preloads that use this tile; DeletePreload drops the tile once the list is empty.
    /// </summary>
    [Serializable]
    class Tile
    {
        public List<int> preloadIds = new List<int>();
    }

    [Serializable]
    class Metadata
    {
        /// <summary>
        /// Only ever increments, so deleting a preload never frees its id; it starts at 0, so the
        /// first preload gets id 1.
        /// </summary>
        public int lastPreloadId = 0;
        public List<Preload> preloads = new List<Preload>();
        /// <summary>
        /// Keyed by the relative tile path passed to AddTile.
        /// </summary>
        public Dictionary<string, Tile> tiles = new Dictionary<string, Tile>();
    }

    /// <summary>
    /// Only lets the metadata types and the collections holding them be deserialized
    /// </summary>
    sealed class MetadataBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves each type named in the stream and throws SerializationException for any type
        /// that cannot be found or that IsAllowed rejects, which makes Deserialize fail.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Unexpected type in preload metadata: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Allows arrays of allowed elements, primitives, string, types nested in
        /// MapPreloadManager, and System.Collections.Generic generics whose type arguments all
        /// pass. For example, Dictionary&lt;string, Tile&gt; passes because string and Tile pass;
        /// anything else is rejected.
        /// </summary>
        static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsPrimitive || type == typeof(string))
            {
                return true;
            }
            if (type.DeclaringType == typeof(MapPreloadManager))
            {
                return true;
            }
            if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
            {
                foreach (var argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }

    static string GetMetadataFilePath()
    {
        return Application.persistentDataPath + "/mapPreloadMetadata.bin";
    }

    /// <summary>
    /// Attempts to load metadata if curent metadata is null, otherwise is a NOP
    /// </summary>
    public static void LoadMetadata()
    {
        // Loads only when no record is held; once loaded, later calls return early even if the
        // file has changed.
        if (metadata != null)
        {
            return;
        }

        string metadataPath = GetMetadataFilePath();
        // A missing file gives an empty record. A read or binder failure throws out of Deserialize
        // before the assignment, which leaves metadata null.
        if (File.Exists(metadataPath))
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new MetadataBinder();
            using (var stream = new FileStream(metadataPath,
                       FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                metadata = (Metadata)formatter.Deserialize(stream);
            }
        }
        else
        {
            metadata = new Metadata();
        }
    }

    /// <summary>
    /// Saves current metadata if there is any, otherwise is a NOP
    /// </summary>
    public static void SaveMetadata()
    {
        if (metadata == null)
        {
            return;
        }

        string metadataPath = GetMetadataFilePath();
        // Replaces the whole file with the current record; the binder is only needed when reading.
        IFormatter formatter = new BinaryFormatter();
        var stream = new FileStream(metadataPath,
                                    FileMode.Create, FileAccess.Write, FileShare.None);
        formatter.Serialize(stream, metadata);
        stream.Close();
    }

    public static void AddPreload(string name, string location, double longitude, double latitude)
    {
        if (metadata == null)
        {
            return;
        }

        // Incremented before use, so the new preload gets the next id, and AddTile calls after
        // this one link tiles to it.
        metadata.lastPreloadId++;
        var preload = new Preload();
        preload.userDefinedName = name;
        preload.location = location;
        preload.longitude = longitude;
        preload.latitude = latitude;
        preload.id = metadata.lastPreloadId;
        metadata.preloads.Add(preload);
    }

    public static void AddTile(string relativePath)
    {
        if (metadata == null)
        {
            return;
        }

        Tile tile = null;
        // The first use of a path creates its Tile; later calls append the current id to the
        // existing list.
        metadata.tiles.TryGetValue(relativePath, out tile);
        if (tile == null)
        {
            tile = new Tile();
            metadata.tiles.Add(relativePath, tile);
        }
        // Tags with the latest preload id, so tiles must be added after the AddPreload that owns
        // them.
        tile.preloadIds.Add(metadata.lastPreloadId);
    }

    /// <summary>
    /// The array follows the preloads list order, so index i matches GetPreloadLocation and
    /// DeletePreload; the result is null when nothing is loaded.
    /// </summary>
    public static string[] GetPreloadNames()
    {
        string[] preloadNames = null;
        if (metadata != null)
        {
            int count = metadata.preloads.Count;
            preloadNames = new string[count];
            for (int i = 0; i < count; ++i)
            {
                preloadNames[i] = metadata.preloads[i].userDefinedName;
            }
        }
        return preloadNames;
    }

    public static string[] GetPreloadLocations()
    {
        string[] preloadLocations = null;
        if (metadata != null)
        {
            int count = metadata.preloads.Count;
            preloadLocations = new string[count];
            for (int i = 0; i < count; ++i)
            {
                preloadLocations[i] = metadata.preloads[i].location;
            }
        }
        return preloadLocations;
    }

    /// <summary>
    /// Returns the name of the preload closest to the drone's GPS position, or "N/A" if there is none
    /// </summary>
    public static string GetLocation(JSONInstance manager)
    {
        string location = null;
        // Longitude is x and latitude y, and distance is plain Euclidean in degrees. For example,
        // a drone at (10, 50) is nearer a preload at (10, 50.2), distance 0.2, than one at (10.3,
        // 50), distance 0.3. Ties keep the earlier preload.
        var dronePosition = new Vector2(manager.Telemetry_GPS_LON, manager.Telemetry_GPS_LAT);
        Preload closestPreload = null;
        float closestDistance = float.PositiveInfinity;

        if (metadata != null)
        {
            foreach (var preload in metadata.preloads)
            {
                float distance = Vector2.Distance(dronePosition, new Vector2((float)preload.longitude, (float)preload.latitude));
                if (distance < closestDistance)
                {
                    closestPreload = preload;
                    closestDistance = distance;
                }
            }
        }

        if (closestPreload != null)
        {
            location = closestPreload.userDefinedName;
        }
        else
        {
            location = "N/A";
        }
        return location;
    }

    /// <summary>
    /// The index is the position in the preloads list; an out-of-range index or no loaded record
    /// gives 0, 0.
    /// </summary>
    public static void GetPreloadLocation(int preloadIdx, out double latitude, out double longitude)
    {
        if (metadata != null && preloadIdx >= 0 && preloadIdx < metadata.preloads.Count)
        {
            var preload = metadata.preloads[preloadIdx];
            latitude = preload.latitude;
            longitude = preload.longitude;
        }
        else
        {
            latitude = 0.0;
            longitude = 0.0;
        }
    }

    public static string[] DeletePreload(int preloadIdx)
    {
        var deletedTiles = new List<string>();
        if (metadata != null && preloadIdx >= 0 && preloadIdx < metadata.preloads.Count)
        {
            int preloadId = metadata.preloads[preloadIdx].id;
            // Removes this preload's id from every tile and collects tiles whose lists become
            // empty. Removal from the dictionary waits until after the loop, since changing a
            // Dictionary while enumerating it throws.
            foreach (var tilePair in metadata.tiles)
            {
                List<int> preloadIds = tilePair.Value.preloadIds;
                preloadIds.Remove(preloadId);
                if (preloadIds.Count == 0)
                {
                    deletedTiles.Add(tilePair.Key);
                }
            }
        }

        foreach (var key in deletedTiles)
        {
            metadata.tiles.Remove(key);
        }

        // Remove preload.
        if (metadata != null && preloadIdx >= 0 && preloadIdx < metadata.preloads.Count)
        {
            // Removing by index shifts later preloads down one place, so earlier indices go stale.
            // Nothing is written until SaveMetadata.
            metadata.preloads.RemoveAt(preloadIdx);
        }

        // Return list of deleted tiles as list of relativePaths
        return deletedTiles.ToArray();
    }

    public static int GetPreloadCount()
    {
        return metadata.preloads.Count;
    }

    static Metadata metadata = null;
}
