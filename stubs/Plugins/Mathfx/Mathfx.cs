// Stand-in for the Unify wiki's Mathfx easing functions.
using UnityEngine;

public static class Mathfx
{
	// Eases in and out.
	public static float Hermite(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, value * value * (3.0f - 2.0f * value));
	}

	// Eases out.
	public static float Sinerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}
}
