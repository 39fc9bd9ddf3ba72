using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// To get the tiles, get the tile at Zoom 16 for the area centred at the map position and 3 zoom levels down (zoom 17, 18, and 19)) including the tiles at those zoom levels
/// around the location tile.
/// </summary>
public class MapTilePreloading : MonoBehaviour
{
    public bool doesUsePreloadedMap;
    /// <summary>
    /// Determines if the standard Online Maps file loader should be used if a local file is not present.
    /// </summary>
    public bool doesUseStandardLoader;

    private const int preloadMinZoomLevel = 16;
    private const int preloadZoomCount = 4;
    private const int preloadTileCountX = 3;
    private const int preloadTileCountY = 2;

    private static MapTilePreloading _instance;

    #region Instance, properties and references.
    public static MapTilePreloading instance { get { return _instance; } }

    /// <summary>
    /// True if a area preload has been kicked off, false otherwise.
    /// </summary>
    public bool isPreloading { get; private set; }
    public int tilePreloadRequestCount { get; private set; }
    public int tilePreloadRemainingCount { get { return newMapTilesToLoadAndSave.Count; } }
    #endregion Instance, properties and references.

    #region List to handle preloading and then disk saving tiles.
    private List<OnlineMapsTile> newMapTilesToLoadAndSave = new List<OnlineMapsTile>();
    #endregion List to handle preloading and then disk saving tiles.

    #region Setup the singleton instance.
    void Start()
    {
        // instance stays null until this Start has run.
        _instance = this;

        OnlineMaps.instance.OnUpdateLate += HandleUpdateLate;
    }
    #endregion Setup the singleton instance.

    #region Map Setup. Always call from Start.
    public void ApplyToMap(OnlineMaps api)
    {
        // doesUsePreloadedMap is only read here, so changing it after ApplyToMap has no effect.
        if (doesUsePreloadedMap)
        {
            // If you are preloading new map tiles, listen to the map tile loading event and use you own tile loading method.
            api.OnStartDownloadTile += HandleStartDownloadPreloadedTile;
        }
    }
    #endregion Map Setup. Always call from Start.

    #region Utility functions.
    private void HandleStartDownloadPreloadedTile(OnlineMapsTile tile)
    {
        byte[] mapTileBytes = MapTileDiscCache.LoadBytesForTile(tile);

        // Null bytes mean the tile has no local file. It is then either downloaded the normal way
        // or marked as an error.
        if (mapTileBytes == null)
        {
            if (doesUseStandardLoader)
            {
                // Use the normal Online Maps download.
                OnlineMaps.instance.StartDownloadTile(tile);
            }
            else
            {
                // Can't find the requested map file.
                tile.status = OnlineMapsTileStatus.error;
            }

            return;
        }

        Texture2D tex = new Texture2D(OnlineMapsUtils.tileSize, OnlineMapsUtils.tileSize);
        // LoadImage resizes the texture to the image it decodes, so the starting size only applies
        // until the bytes load.
        tex.LoadImage(mapTileBytes);
        tex.wrapMode = TextureWrapMode.Clamp;
        // For a texture target the tile is written into the map buffer. Otherwise it is given its
        // texture and marked loaded directly.
        if (OnlineMaps.instance.target == OnlineMapsTarget.texture)
        {
            tile.ApplyTexture(tex);
            OnlineMaps.instance.buffer.ApplyTile(tile);
        }
        else
        {
            tile.texture = tex;
            tile.status = OnlineMapsTileStatus.loaded;
        }

        OnlineMaps.instance.Redraw();
    }

    /// <summary>
    /// This function puts location tiles, and the surrounding child tiles at 17, 18 and 19 into a queue that each
    /// frame loads tiles from the map server, and saves each tile to a disc space considered 'preloaded'.
    /// The current map centre position is used to determine what tiles are at the required coordinates.
    /// </summary>
    /// <param name="userDefinedName">The name given to the preloaded area.</param>
    /// <param name="location">The location description of the preloaded area.</param>
    public void PreloadTilesForAreaCentredAtMapCentre(string userDefinedName, string location)
    {
        var api = OnlineMaps.instance;

        double longitude, latitude;
        api.GetPosition(out longitude, out latitude);

        MapPreloadManager.AddPreload(userDefinedName, location, longitude, latitude);

        double doubleTileX, doubleTileY;
        OnlineMapsUtils.LatLongToTiled(longitude, latitude, MapTilePreloading.preloadMinZoomLevel, out doubleTileX, out doubleTileY);

        // Centre the 3x2 block on the map position. For example, a tile X of 100.7 minus 1.5
        // rounds to 99, giving columns 99 to 101, and a tile Y of 50.3 minus 1.0 rounds to 49,
        // giving rows 49 and 50.
        int startTileX = Mathf.RoundToInt((float) (doubleTileX - MapTilePreloading.preloadTileCountX * 0.5));
        int startTileY = Mathf.RoundToInt((float) (doubleTileY - MapTilePreloading.preloadTileCountY * 0.5));

        for (int y = 0; y < MapTilePreloading.preloadTileCountY; ++y)
            for (int x = 0; x < MapTilePreloading.preloadTileCountX; ++x)
            {
                OnlineMapsTile tile = new OnlineMapsTile(startTileX + x, startTileY + y, MapTilePreloading.preloadMinZoomLevel, api, false);
                // Passing 3 remaining levels queues each zoom 16 tile and its children at 17, 18
                // and 19. That is 1 + 4 + 16 + 64 = 85 tiles per tile, or 510 tiles for the 3x2
                // block.
                SetToPreloadNewTileAndChildren(tile, MapTilePreloading.preloadMinZoomLevel, MapTilePreloading.preloadZoomCount - 1);
            }

        // This is taken after queuing, so it also counts any tiles still left in the queue from an
        // earlier preload.
        tilePreloadRequestCount = tilePreloadRemainingCount;
        // Basically turn the preloader on.
        isPreloading = true;
    }
    #endregion Utility functions.

    #region New Preload Tile Handling.
    void SetToPreloadTileChildren(OnlineMapsTile parentTile, int zoom, int remainingPreloadZoomCount)
    {
        // Each child level doubles the tile indices. For example, parent (5,7) at zoom 16 has
        // children (10,14), (11,14), (10,15) and (11,15) at zoom 17.
        int childrenStartTileX = parentTile.x * 2;
        int childrenStartTileY = parentTile.y * 2;

        int childrenZoom = zoom + 1;

        bool isChildTileRangeCheckEnabled = false;
        OnlineMaps api = OnlineMaps.instance;
        remainingPreloadZoomCount -= 1;
        OnlineMapsTile childTile0 = new OnlineMapsTile(childrenStartTileX + 0, childrenStartTileY + 0, childrenZoom, api,
            isChildTileRangeCheckEnabled);
        OnlineMapsTile childTile1 = new OnlineMapsTile(childrenStartTileX + 1, childrenStartTileY + 0, childrenZoom, api,
            isChildTileRangeCheckEnabled);
        OnlineMapsTile childTile2 = new OnlineMapsTile(childrenStartTileX + 0, childrenStartTileY + 1, childrenZoom, api,
            isChildTileRangeCheckEnabled);
        OnlineMapsTile childTile3 = new OnlineMapsTile(childrenStartTileX + 1, childrenStartTileY + 1, childrenZoom, api,
            isChildTileRangeCheckEnabled);

        SetToPreloadNewTileAndChildren(childTile0, childrenZoom, remainingPreloadZoomCount);
        SetToPreloadNewTileAndChildren(childTile1, childrenZoom, remainingPreloadZoomCount);
        SetToPreloadNewTileAndChildren(childTile2, childrenZoom, remainingPreloadZoomCount);
        SetToPreloadNewTileAndChildren(childTile3, childrenZoom, remainingPreloadZoomCount);
    }

    void SetToPreloadNewTileAndChildren(OnlineMapsTile tileToPreload, int zoom, int remainingPreloadZoomCount)
    {
        newMapTilesToLoadAndSave.Add(tileToPreload);
        Debug.Log("Going to preload " + tileToPreload);

        // The zoom below 20 only limits the depth for larger settings. With a minimum zoom of 16
        // and 4 levels, the deepest level is 19.
        if (remainingPreloadZoomCount > 0 && zoom < 20)
        {
            SetToPreloadTileChildren(tileToPreload, zoom, remainingPreloadZoomCount);
        }
    }

    /// <summary>
    /// Called each late update by Online Maps. Processes the queued tiles and turns preloading off once the queue is empty.
    /// </summary>
    void HandleUpdateLate()
    {
        var isPreloadingFinished = UpdateNewMapTilePreloadingAndSaving();

        if (isPreloadingFinished == true)
            isPreloading = false;
    }

    /// <summary>
    /// Saves each downloaded queued tile to the local disc cache and starts downloads for the queued tiles not yet requested.
    /// </summary>
    /// <returns><c>true</c>, if no tiles remain queued for preloading, <c>false</c> otherwise.</returns>
    bool UpdateNewMapTilePreloadingAndSaving()
    {
        // There might be a zillion tiles, we need to ensure we only do a reasonable number at a time.
        long executionStartingTicks = System.DateTime.Now.Ticks;

        for (int i = 0; i < newMapTilesToLoadAndSave.Count; )
        {
            bool doesRemoveItemFromQueue = false;

            long elapsedTicks = System.DateTime.Now.Ticks - executionStartingTicks;
            // 2 ms is 20000 ticks, the time limit for each frame. Tiles left over wait for the
            // next frame.
            if (elapsedTicks > TimeSpan.TicksPerMillisecond * 2)
            {
                // Come back next frame, this frame has done something eg create bytes and saved a map tile.
                break;
            }

            OnlineMapsTile tile = newMapTilesToLoadAndSave[i];

            // A tile marked loading with no request is set back to none, so StartDownloading
            // requests it again.
            if (tile.status == OnlineMapsTileStatus.loading && tile.www == null)
                tile.status = OnlineMapsTileStatus.none;

            // A finished download leaves the queue whether it succeeded or not. Only error-free
            // bytes are saved and recorded, and a failed tile is not requested again.
            if (tile.status == OnlineMapsTileStatus.loading && tile.www != null && tile.www.isDone)
            {
                if (string.IsNullOrEmpty(tile.www.error))
                {
                    // Save preloaded tile to disk.
                    MapTileDiscCache.SaveBytesForTile(tile, tile.www.bytes);
                    MapPreloadManager.AddTile(MapTileDiscCache.GetRelativeTilePath(tile));
                }

                // This removes the free standing web request object.
                if (tile.www != null)
                {
                    tile.www.Dispose();
                    tile.www = null;
                }

                doesRemoveItemFromQueue = true;
            }

            // RemoveAt shifts the later items down, so the index only moves on when nothing was
            // removed.
            if (doesRemoveItemFromQueue == true)
            {
                // Get this item off the queue.
                newMapTilesToLoadAndSave.RemoveAt(i);
            }
            else
            {
                // Move on to the next tile.
                ++i;
            }
        }

        StartDownloading();

        // Return true when the new map tile count is zero.
        return newMapTilesToLoadAndSave.Count == 0;
    }

    private void StartDownloading()
    {
        int bookedCount = 0;
        // The shared tile list is locked while its loading tiles are counted.
        lock (OnlineMapsTile.tiles)
            bookedCount = OnlineMapsTile.tiles.Count(t => t.status == OnlineMapsTileStatus.loading);

        // Queued preload tiles that are loading also count towards the map's download limit.
        bookedCount += newMapTilesToLoadAndSave.Count(t => t.status == OnlineMapsTileStatus.loading);
        if (bookedCount >= OnlineMaps.maxTileDownloads)
            return;

        // ToArray takes a copy, because StartDownloadTile changes the status that the Where filter
        // reads.
        IEnumerable freeTiles = newMapTilesToLoadAndSave.Where(t => t.status == OnlineMapsTileStatus.none).ToArray();

        OnlineMaps map = OnlineMaps.instance;

        long executionStartingTicks = System.DateTime.Now.Ticks;

        foreach (OnlineMapsTile tile in freeTiles)
        {
            // Come back next frame, this frame has done something eg create bytes and saved a map tile.
            long elapsedTicks = System.DateTime.Now.Ticks - executionStartingTicks;
            if (elapsedTicks > TimeSpan.TicksPerMillisecond * 2)
                break;

            // The count goes up before the check, so the loop stops as soon as starting another
            // download would go over maxTileDownloads.
            ++bookedCount;
            if (bookedCount > OnlineMaps.maxTileDownloads) break;
            map.StartDownloadTile(tile);
        }

    }
    #endregion New Preload Tile Handling.
}
