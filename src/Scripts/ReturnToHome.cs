using UnityEngine;

// Autopilot: turns the drone towards the point saved by SetHome, flies there, then lands.
public class ReturnToHome : MonoBehaviour {

	[Tooltip("Largest forward or braking tilt in degrees while flying home")]
	public float homeTilt = 15f;

	[Tooltip("Speed in m/s while flying home")]
	public float homeSpeed = 5f;

	[Tooltip("Tilt in degrees per m/s of speed wanted")]
	public float speedGain = 5f;

	[Tooltip("Distance in m from home at which landing starts")]
	public float landingRadius = 1f;

	[Tooltip("Distance in m from home below which the drone slows down")]
	public float slowRadius = 10f;

	Control copter;
	Vector3 home;

	void Awake() {
		copter = GetComponent<Control>();
		// The component starts off. Enabling it starts the flight home through OnEnable.
		enabled = false;
	}

	internal void SetHome() {
		home = transform.position;
	}

	// Flies home at the height it has, on the altitude hold.
	void OnEnable() {
		copter.targetHeight = transform.position.y;
		copter.flightMode.Enable(FlightMode.Feature.Barometer);
	}

	void FixedUpdate() {
		if (copter == null) {
			return;
		}
		Vector3 toHome = home - transform.position;
		toHome.y = 0;
		float distance = toHome.magnitude;
		// turns to the change of velocity wanted (towards home, slower near it), or to its opposite, and tilts forward or back for it
		Vector3 change = toHome.normalized * homeSpeed * Mathf.Clamp01(distance / slowRadius) - copter.physics.velocity;
		change.y = 0;
		// Landing starts only near home and once the velocity nearly matches the wanted one.
		if (distance < landingRadius && change.magnitude < 0.5f) {
			enabled = false;
			copter.AutoLand();
			return;
		}
		float bearing = Quaternion.LookRotation(change).eulerAngles.y;
		// For example, a change of 2 m/s times gain 5 gives 10°, capped at homeTilt.
		float tilt = Mathf.Min(change.magnitude * speedGain, homeTilt);
		// When the bearing is more than 90° off the heading, the drone faces the opposite way and
		// tilts back, so it never turns more than 90°.
		if (Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, bearing)) > 90f) {
			bearing += 180f;
			tilt = -tilt;
		}
		// Tilt fades from full when aligned to none at 90° off. At 45° off it is halved.
		float facing = Mathf.Clamp01(1f - Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, bearing)) / 90f);
		copter.OverrideControl(ControlType.Yaw, Mathf.Repeat(bearing, 360f));
		copter.OverrideControl(ControlType.Pitch, tilt * facing);
	}

	void OnDisable() {
		if (copter != null) {
			// Only pitch is released here. The yaw override is left as last set.
			copter.OverrideControl(ControlType.Pitch, 0f);
		}
	}
}
