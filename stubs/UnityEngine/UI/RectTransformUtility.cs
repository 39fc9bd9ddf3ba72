// Stand-in for Unity's RectTransformUtility: screen points against rect transforms, taking UI world space as screen pixels (an overlay canvas; the camera is not used).
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			// The screen ray runs along +z through the point; meet it with the rect's plane.
			worldPoint = Vector2.zero;
			Vector3 normal = rect.rotation * Vector3.forward;
			float denom = normal.z;
			if (Mathf.Abs(denom) < 1e-6f)
				return false;
			Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
			float t = Vector3.Dot(rect.position - origin, normal) / denom;
			worldPoint = origin + Vector3.forward * t;
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 world;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
				return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
		}
	}
}
