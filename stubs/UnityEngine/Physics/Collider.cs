// Stand-in for Unity's UnityEngine.Collider and BoxCollider: world bounds for raycasts, triggers and contacts.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		internal bool live { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }

		// Local box (centre, size) the collider covers; the world bounds are its rotated, scaled corners.
		internal virtual Vector3 localCenter { get { return Vector3.zero; } }
		internal virtual Vector3 localSize { get { return Vector3.one; } }

		public Bounds bounds
		{
			get { return WorldBox(transform, localCenter, localSize); }
		}

		internal static Bounds WorldBox(Transform t, Vector3 c, Vector3 size)
		{
			Vector3 h = size * 0.5f;
			Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Vector3 localCenter { get { return center; } }
		internal override Vector3 localSize { get { return size; } }
	}
}
