// Stand-in for SRF (Stompy Robot Framework) extension methods: SetAllActive on a set of GameObjects, DeepFind through a Transform's descendants.
using System.Collections.Generic;
using UnityEngine;

namespace SRF
{
	public static class SRFExtensions
	{
		public static void SetAllActive(this IEnumerable<GameObject> gameObjects, bool active)
		{
			foreach (GameObject go in gameObjects)
			{
				if (go != null)
					go.SetActive(active);
			}
		}

		// Depth-first: the transform itself, then each child's subtree in order.
		public static Transform DeepFind(this Transform t, string name)
		{
			if (t.name == name)
				return t;
			for (int i = 0; i < t.childCount; i++)
			{
				Transform found = t.GetChild(i).DeepFind(name);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
