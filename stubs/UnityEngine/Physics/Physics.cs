// Stand-in for Unity's UnityEngine.Physics: steps rigidbodies, raycasts against collider bounds, sends trigger and collision messages.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider thisCollider;
		public Collider otherCollider;
	}

	public class Collision
	{
		public Collider collider;
		public Rigidbody rigidbody;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
	}

	public struct LayerMask
	{
		int mask;
		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int i) { LayerMask m = new LayerMask(); m.mask = i; return m; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			Vector3 d = direction.normalized;
			foreach (Collider c in Live())
			{
				if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
				float t; Vector3 n;
				// Each live collider is tested by its world axis-aligned bounds, so a rotated box
				// is hit as the larger box that encloses it, where Unity tests the collider's own
				// oriented shape.
				if (RayBox(origin, d, c.bounds, out t, out n) && t <= maxDistance && (!found || t < hitInfo.distance))
				{
					found = true;
					hitInfo.distance = t; hitInfo.point = origin + d * t; hitInfo.normal = n; hitInfo.collider = c;
				}
			}
			return found;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit h;
			return Raycast(origin, direction, out h, maxDistance, layerMask);
		}

		// Slab test; a ray starting inside a box does not hit it, as in Unity.
		static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 normal)
		{
			t = 0f; normal = Vector3.zero;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < b.min[i] || o[i] > b.max[i]) return false;
					continue;
				}
				float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > near) { near = t1; normal = Vector3.zero; normal[i] = d[i] > 0f ? -1f : 1f; }
				far = Mathf.Min(far, t2);
			}
			if (near > far || near < 0f) return false;
			t = near;
			return true;
		}

		static List<Collider> Live()
		{
			return new List<Collider>(Object.FindObjectsOfType<Collider>()).FindAll(c => c.live);
		}

		/// <summary>
		/// Overlap here is also judged by world bounds, and contacts are resolved by moving the
		/// bodies apart directly, where Unity's solver works on the colliders' actual shapes.
		/// </summary>
		internal static void Simulate(float dt)
		{
			foreach (Rigidbody r in Object.FindObjectsOfType<Rigidbody>())
				if (r != null) r.Step(dt);

			List<Collider> cs = Live();
			HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < cs.Count; i++)
				for (int j = i + 1; j < cs.Count; j++)
				{
					Collider a = cs[i], b = cs[j];
					if (a == null || b == null || !a.live || !b.live) continue;
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((ra == null && rb == null) || (ra != null && ra == rb)) continue;
					if (!a.bounds.Intersects(b.bounds)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
					KeyValuePair<Collider, Collider> key = new KeyValuePair<Collider, Collider>(a, b);
					now.Add(key);
					bool stay = touching.Contains(key);
					if (trigger)
					{
						string msg = stay ? "OnTriggerStay" : "OnTriggerEnter";
						a.gameObject.SendMessage(msg, b, SendMessageOptions.DontRequireReceiver);
						if (b != null) b.gameObject.SendMessage(msg, a, SendMessageOptions.DontRequireReceiver);
					}
					else
						Collide(a, b, ra, rb, stay ? "OnCollisionStay" : "OnCollisionEnter");
				}
			foreach (KeyValuePair<Collider, Collider> k in touching)
				if (!now.Contains(k))
				{
					Collider a = k.Key, b = k.Value;
					bool trigger = a.isTrigger || b.isTrigger;
					if (trigger)
					{
						if (a != null) a.gameObject.SendMessage("OnTriggerExit", b, SendMessageOptions.DontRequireReceiver);
						if (b != null) b.gameObject.SendMessage("OnTriggerExit", a, SendMessageOptions.DontRequireReceiver);
					}
					else if (a != null && b != null)
						Collide(a, b, a.attachedRigidbody, b.attachedRigidbody, "OnCollisionExit");
				}
			touching = now;
		}

		// Pushes the dynamic body (or both, half each) out along the axis of least overlap, removes the approaching velocity, sends the message.
		static void Collide(Collider a, Collider b, Rigidbody ra, Rigidbody rb, string msg)
		{
			Bounds ba = a.bounds, bb = b.bounds;
			Vector3 n = Vector3.zero;
			float depth = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float d = Mathf.Min(ba.max[i], bb.max[i]) - Mathf.Max(ba.min[i], bb.min[i]);
				if (d < depth) { depth = d; n = Vector3.zero; n[i] = ba.center[i] >= bb.center[i] ? 1f : -1f; }
			}
			Vector3 point = (Vector3.Max(ba.min, bb.min) + Vector3.Min(ba.max, bb.max)) * 0.5f;
			Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
			if (msg != "OnCollisionExit")
			{
				bool da = ra != null && !ra.isKinematic, db = rb != null && !rb.isKinematic;
				float share = da && db ? 0.5f : 1f;
				if (da) { ra.transform.position += n * depth * share; if (Vector3.Dot(ra.velocity, n) < 0f) ra.velocity = Stop(ra.velocity, n); }
				if (db) { rb.transform.position -= n * depth * share; if (Vector3.Dot(rb.velocity, n) > 0f) rb.velocity = Stop(rb.velocity, -n); }
			}
			a.gameObject.SendMessage(msg, Make(b, rb, a, va - vb, point, n), SendMessageOptions.DontRequireReceiver);
			if (b != null)
				b.gameObject.SendMessage(msg, Make(a, ra, b, vb - va, point, -n), SendMessageOptions.DontRequireReceiver);
		}

		// Removes the velocity into the surface; friction (Unity's default material, 0.6) takes up to 0.6 of that off the sliding velocity.
		static Vector3 Stop(Vector3 v, Vector3 n)
		{
			float into = -Vector3.Dot(v, n);
			v += n * into;
			Vector3 slide = v - n * Vector3.Dot(v, n);
			return v - (slide.magnitude <= 0.6f * into ? slide : slide.normalized * (0.6f * into));
		}

		static Collision Make(Collider other, Rigidbody otherBody, Collider self, Vector3 relative, Vector3 point, Vector3 normal)
		{
			ContactPoint p = new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other };
			// Each Collision here carries a single contact at the centre of the bounds overlap,
			// while Unity can report several contact points taken from the shapes themselves.
			return new Collision { collider = other, rigidbody = otherBody, relativeVelocity = relative, contacts = new[] { p } };
		}
	}
}
