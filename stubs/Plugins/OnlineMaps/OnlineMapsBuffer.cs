// Stand-in for OnlineMaps' OnlineMapsBuffer: takes a tile whose texture is ready and has the map draw it.
public class OnlineMapsBuffer
{
	readonly OnlineMaps map;

	public OnlineMapsBuffer(OnlineMaps map)
	{
		this.map = map;
	}

	public void ApplyTile(OnlineMapsTile tile)
	{
		if (tile.texture != null)
			tile.status = OnlineMapsTileStatus.loaded;
		map.needRedraw = true;
	}
}
