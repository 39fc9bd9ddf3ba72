/*
 * Each physics step adds an aerodynamic drag force to the Rigidbody. It uses the body's velocity
 * relative to the Wind component's air, or to still sea-level air when there is no Wind. The force
 * is the sum of form drag from the area facing the flow and laminar skin friction, whose
 * coefficient comes from the Reynolds number.
 */
using UnityEngine;

public class ParasiticDrag : MonoBehaviour 
{
	[Tooltip("Physics object to apply drag to")]
	public Rigidbody physics;

	private Wind wind;
	[Tooltip("Based on the approximate aerodynamic shape (not size) of the object")]
	public float dragCoefficient = 0.47f;
	[Tooltip("Length of flow in each direction")]
	public Vector3 flowLength = new Vector3(0.04445f, 0.04445f, 0.04445f);
	[Tooltip("Surface area in each direction")]
	public Vector3 area = Vector3.zero;
	[Tooltip("Remaining surface area dragged against the flow")]
	public Vector3 flowArea = Vector3.zero;

	void Awake()
	{
		if (flowArea == Vector3.zero)
		{
			// The default counts both faces parallel to each axis. For example, area (0.01, 0.02,
			// 0.03) gives flowArea.x = 2*(0.02+0.03) = 0.1.
			flowArea = new Vector3(2*(area.y+area.z), 2*(area.x+area.z), 2*(area.x+area.y));
		}

		wind = FindObjectOfType<Wind>();
	}

	Vector3 calculateDrag(Vector3 relativeVelocity, float density)
	{
		float speed = relativeVelocity.magnitude;

		Vector3 direction = Vector3.zero;
		// With zero speed the direction stays zero, so both drag terms are zero and no zero vector
		// is normalized.
		if (speed > 0)
		{
			direction = relativeVelocity.normalized;
		}

		// Absolute value of direction
		Vector3 absDirection = new Vector3(Mathf.Abs(direction.x), Mathf.Abs(direction.y), Mathf.Abs(direction.z));

		// Form Drag
		float parallelArea = Vector3.Dot(area, absDirection);
		Vector3 formDrag = direction * speed * speed * 0.5f * density * dragCoefficient * parallelArea;

		// Skin Drag
		float flowLengthDistance = Vector3.Dot(flowLength, absDirection);
		float flowSurfaceArea = Vector3.Dot(flowArea, absDirection);
		// The constant acts as dynamic viscosity and is divided by density to give kinematic
		// viscosity.
		float kinematicViscosity = 1.81e-5f/density;
		float reynoldsNumber = speed*flowLengthDistance/kinematicViscosity;

		float skinDragCoefficient = 0;
		if (reynoldsNumber > 0)
			skinDragCoefficient = 1.328f/Mathf.Sqrt(reynoldsNumber);
		Vector3 skinDrag = direction * speed * speed * 0.5f * density * skinDragCoefficient * flowSurfaceArea;

		// Return total drag
		return formDrag + skinDrag;
	}

	void FixedUpdate()
	{
		Vector3 windVelocity = Vector3.zero;
		float airDensity = 1.225f; // 1.225 kg/m3 is the air density at sea level

		if (wind != null)
		{
			windVelocity = wind.wind * 0.4470389f; // to m/s
			airDensity = wind.density;
		}

		// relative velocity assuming parasitic drag
		Vector3 relativeVelocity = windVelocity - physics.velocity;

		Vector3 drag = calculateDrag (relativeVelocity, airDensity);

		physics.AddForce(drag);
	}
}
