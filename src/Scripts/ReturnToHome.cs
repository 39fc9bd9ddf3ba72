using UnityEngine;

// Autopilot: turns the drone towards the point saved by SetHome, flies there, then lands.
public class ReturnToHome : MonoBehaviour {

	[Tooltip("Forward tilt in degrees while flying home")]
	public float homeTilt = 15f;

	[Tooltip("Distance in m from home at which landing starts")]
	public float landingRadius = 1f;

	[Tooltip("Distance in m from home below which the drone slows down")]
	public float slowRadius = 5f;

	Control copter;
	Vector3 home;

	void Awake() {
		copter = GetComponent<Control>();
		enabled = false;
	}

	internal void SetHome() {
		home = transform.position;
	}

	void FixedUpdate() {
		if (copter == null) {
			return;
		}
		Vector3 toHome = home - transform.position;
		toHome.y = 0;
		float distance = toHome.magnitude;
		if (distance < landingRadius) {
			enabled = false;
			copter.AutoLand();
			return;
		}
		float bearing = Quaternion.LookRotation(toHome).eulerAngles.y;
		float facing = Mathf.Clamp01(1f - Mathf.Abs(Mathf.DeltaAngle(transform.eulerAngles.y, bearing)) / 90f);
		copter.OverrideControl(ControlType.Yaw, bearing);
		copter.OverrideControl(ControlType.Pitch, homeTilt * facing * Mathf.Clamp01(distance / slowRadius));
	}

	void OnDisable() {
		if (copter != null) {
			copter.OverrideControl(ControlType.Pitch, 0f);
		}
	}
}
