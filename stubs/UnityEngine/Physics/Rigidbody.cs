// Stand-in for Unity's UnityEngine.Rigidbody: integrates gravity, forces and torques at the fixed step.
namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public float maxAngularVelocity = 7f;
		public Vector3 centerOfMass;

		Vector3 force, impulse, torque, angularImpulse;
		Vector3? inertia;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		// Local principal moments: set by the caller, else a solid box of the collider bounds, else a unit sphere's.
		public Vector3 inertiaTensor
		{
			get
			{
				if (inertia.HasValue) return inertia.Value;
				Collider c = GetComponent<Collider>();
				if (c == null) return Vector3.one * (0.4f * mass * 0.25f);
				// The box comes from the collider's world bounds, so this tensor changes as the
				// body turns, whereas Unity computes the tensor from the colliders in local space.
				Vector3 s = c.bounds.size;
				return new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (mass / 12f);
			}
			set { inertia = value; }
		}

		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: force += f; break;
				case ForceMode.Acceleration: force += f * mass; break;
				case ForceMode.Impulse: impulse += f; break;
				default: impulse += f * mass; break;
			}
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

		public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				case ForceMode.Force: torque += t; break;
				case ForceMode.Acceleration: torque += ApplyInertia(t); break;
				case ForceMode.Impulse: angularImpulse += t; break;
				default: angularImpulse += ApplyInertia(t); break;
			}
		}

		public void AddRelativeTorque(Vector3 t, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(t), mode); }

		public void AddForceAtPosition(Vector3 f, Vector3 at, ForceMode mode = ForceMode.Force)
		{
			AddForce(f, mode);
			AddTorque(Vector3.Cross(at - worldCenterOfMass, f), mode);
		}

		// World angular acceleration -> world torque, and back, through the local inertia tensor.
		Vector3 ApplyInertia(Vector3 a) { Quaternion r = rotation; return r * Vector3.Scale(inertiaTensor, Quaternion.Inverse(r) * a); }
		Vector3 SolveInertia(Vector3 t)
		{
			Quaternion r = rotation;
			Vector3 l = Quaternion.Inverse(r) * t, i = inertiaTensor;
			return r * new Vector3(i.x > 0f ? l.x / i.x : 0f, i.y > 0f ? l.y / i.y : 0f, i.z > 0f ? l.z / i.z : 0f);
		}

		internal void Step(float dt)
		{
			if (!isKinematic)
			{
				float m = mass > 0f ? mass : 1f;
				velocity += (force / m + (useGravity ? Physics.gravity : Vector3.zero)) * dt + impulse / m;
				velocity *= Mathf.Max(0f, 1f - drag * dt);
				angularVelocity += SolveInertia(torque * dt + angularImpulse);
				angularVelocity *= Mathf.Max(0f, 1f - angularDrag * dt);
				if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
				transform.position += velocity * dt;
				float w = angularVelocity.magnitude;
				if (w > 0f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
			}
			force = impulse = torque = angularImpulse = Vector3.zero;
		}
	}
}
