/*
 * Holds wind and air density settings only, with no behaviour of its own.
 */
using UnityEngine;

public class Wind : MonoBehaviour 
{
	[Tooltip("Wind velocity in mph")]
	public Vector3 wind = Vector3.zero;

	[Tooltip("Air density in kg/m3 (1.225 at sea level)")]
	public float density = 1.225f;
}
