// Stand-in for OnlineMaps' OnlineMapsTile: one Web-Mercator tile (x, y, zoom), its download and texture.
using System.Collections.Generic;
using UnityEngine;

public class OnlineMapsTile
{
	// The map tiles in use (preload tiles made with isMapTile false stay out). Lock it when reading from another thread.
	public static List<OnlineMapsTile> tiles = new List<OnlineMapsTile>();

	public readonly int x;
	public readonly int y;
	public readonly int zoom;
	public readonly OnlineMaps api;
	public OnlineMapsProviderEnum provider;
	public OnlineMapsTileStatus status = OnlineMapsTileStatus.none;
	public WWW www;
	public Texture2D texture;

	public OnlineMapsTile(int x, int y, int zoom, OnlineMaps api, bool isMapTile = true)
	{
		this.x = x;
		this.y = y;
		this.zoom = zoom;
		this.api = api;
		provider = api != null ? api.provider : OnlineMapsProviderEnum.google;
		if (isMapTile)
		{
			lock (tiles)
				tiles.Add(this);
		}
	}

	public string url
	{
		get { return OnlineMaps.tileServer + "/tiles/" + zoom + "/" + x + "/" + y + ".png"; }
	}

	public void ApplyTexture(Texture2D texture)
	{
		this.texture = texture;
		status = OnlineMapsTileStatus.loaded;
	}

	public override string ToString()
	{
		return zoom + "/" + x + "/" + y;
	}
}
