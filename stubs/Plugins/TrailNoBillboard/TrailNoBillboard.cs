// Stand-in for the TrailNoBillboard trail script: keeps the material the trail is drawn with.
using UnityEngine;

public class TrailNoBillboard : MonoBehaviour
{
	public Material material;
}
