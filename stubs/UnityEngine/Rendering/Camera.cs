// Stand-in for Unity's UnityEngine.Camera and GeometryUtility: pinhole projection maths; rendering clears the target to the background colour.
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public RenderTexture targetTexture;
		public float depth;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray(); } }

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		public float aspect { get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; } }

		public void Render()
		{
			// Nothing is drawn here: the target only records a clear colour, the background colour
			// for SolidColor and opaque black for any other flag, whereas Unity renders the scene
			// and skybox.
			if (targetTexture != null) targetTexture.clearColor = clearFlags == CameraClearFlags.SolidColor ? (Color32)backgroundColor : new Color32(0, 0, 0, 255);
		}

		// Half extents of the view at distance z in front of the camera.
		Vector2 HalfSize(float z)
		{
			float hh = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(hh * aspect, hh);
		}

		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector2 s = HalfSize(v.z);
			return transform.position + transform.rotation * new Vector3((v.x * 2f - 1f) * s.x, (v.y * 2f - 1f) * s.y, v.z);
		}
	}

	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Vector3 n00 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.nearClipPlane)), n10 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, camera.nearClipPlane));
			Vector3 n01 = camera.ViewportToWorldPoint(new Vector3(0f, 1f, camera.nearClipPlane)), n11 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.nearClipPlane));
			Vector3 f00 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.farClipPlane)), f10 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, camera.farClipPlane));
			Vector3 f01 = camera.ViewportToWorldPoint(new Vector3(0f, 1f, camera.farClipPlane)), f11 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.farClipPlane));
			Vector3 fwd = camera.transform.forward;
			return new[]
			{
				new Plane(n00, n01, f01), new Plane(n10, f10, f11),
				new Plane(n00, f00, n10), new Plane(n01, n11, f01),
				new Plane(fwd, n00), new Plane(-fwd, f00),
			};
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal, e = bounds.extents;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (p.GetDistanceToPoint(bounds.center) < -r) return false;
			}
			return true;
		}
	}
}
