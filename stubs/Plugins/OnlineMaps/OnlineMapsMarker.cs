// Stand-in for OnlineMaps' OnlineMapsMarker: a marker's position (x = longitude, y = latitude), label, texture, alignment and rotation.
using UnityEngine;

public class OnlineMapsMarker
{
	public Vector2 position;
	public string label = "";
	public Texture2D texture;
	public bool enabled = true;
	public OnlineMapsAlign align = OnlineMapsAlign.Bottom;
	// 0..1 of a full turn.
	public float rotation;
}
