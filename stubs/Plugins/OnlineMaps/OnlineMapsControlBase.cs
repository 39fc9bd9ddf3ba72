// Stand-in for OnlineMaps' OnlineMapsControlBase: user control of the map on the same GameObject; a drag pans it.
using UnityEngine;
using UnityEngine.EventSystems;

public class OnlineMapsControlBase : MonoBehaviour, IDragHandler
{
	public bool allowUserControl = true;

	public void OnDrag(PointerEventData eventData)
	{
		OnlineMaps map = GetComponent<OnlineMaps>();
		if (!allowUserControl || map == null)
			return;
		double lng, lat, tx, ty;
		map.GetPosition(out lng, out lat);
		OnlineMapsUtils.LatLongToTiled(lng, lat, map.zoom, out tx, out ty);
		tx -= eventData.delta.x / OnlineMapsUtils.tileSize;
		ty += eventData.delta.y / OnlineMapsUtils.tileSize;
		OnlineMapsUtils.TileToLatLong(tx, ty, map.zoom, out lng, out lat);
		map.SetPosition(lng, lat);
	}
}
