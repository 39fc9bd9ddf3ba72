/*
 * Flies a simulated multirotor drone. Each physics step, stick inputs, trims, geofence steering
 * and autopilot overrides become target angles and a throttle. The throttle may be replaced by
 * altitude-hold PID output, then thrust, roll, pitch and yaw are mixed through per-rotor weights
 * into motor commands, and the resulting rotor forces are applied to the rigidbody. FixedUpdate
 * fixes the order: radio-range failsafe check, geofence steering, Simulate, then force
 * application. Behaviour is gated by the shared FlightMode flags Barometer, Failsafe and GPSHome,
 * and by which autopilot components are enabled; Start resolves those components, computes
 * hoverThrottle and then calls Reset.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;

public class Control : MonoBehaviour {

	[Serializable]
	public class ControlFeedback : UnityEvent<float>{}

	public DroneSize size;
	public FlightMode flightMode = new FlightMode();

	[Tooltip("in Kg")]
	public float mass = 0.07f;
	
	[Tooltip("Altitude hold height in m")]
	public float targetHeight = 1f;
	
	[Tooltip("Maximum total motor thrust in Kilograms force at top speed")]
	public float maximumKilogramForce = 0.2f;
	
	[Tooltip("Minimum pulse width for controlling motor speed")]
	public float minimumThrottle = 1000;
	
	[Tooltip("Maximum pulse width for controlling motor speed")]
	public float maximumThrottle = 2000;
	
	[Tooltip("Maximum tilt allowed by auto levelling in 10ths of a degree")]
	public int maxTilt = 500;
	
	[Tooltip("The angle over which to apply angle correction throttle")]
	public float throttleCorrectionAngle = 50;
	
	[Tooltip("The boost to the throttle to correct for pitch and roll with altitude hold")]
	public float altitudeHoldThrottleCorrectionValue = 200;
	
	[Tooltip("The boost to the throttle to correct for pitch and roll with manual thrust control")]
	public float manualAltitudeThrottleCorrectionValue = 150;
	
	[Tooltip("Maximum degrees per second")]
	public float maxTurnDegrees = 180;
	
	[Tooltip("For fake braking code")]
	public float maxBrake = 0.5f;
	
	[Tooltip("Use sonar below this height")]
	public float sonarRange = 2f;
	
	[Tooltip("Use barometer above this height ")]
	public float barometerRange = 3f;
	
	[Tooltip("Has GPS feature")]
	public bool hasGPS = false;
	
	[Tooltip("Has sonar feature")]
	public bool hasSonar = false;
	
	[Tooltip("Only the pro video series")]
	public bool leftStickVerticalSnap = false;
	
	[Tooltip("Copter rotors in order: RR FR RL FL")]
	public ElectronicSpeedController[] rotors;
	
	/// <summary>
	/// Each motor command is Dot(outputs, weights[i]) with outputs = (thrust, roll, pitch, yaw); W
	/// also scales a force along the rotor's right axis in FixedUpdate. Must have at least as many
	/// entries as rotors.
	/// </summary>
	[Tooltip("Rotor weights in order: RR FR RL FL, where X = thrust, Y = roll, Z = pitch, and W = yaw")]
	public Vector4[] weights;
	
	[Tooltip("Inertia tensor (use zero to have this calculated")]
	public Vector3 inertiaTensor = Vector3.zero;
	
	[Range(0f, 2f)]
	public float driftCorrection = 0.2f;
	
	[Tooltip("Complimentary filter to mix barometer altitude and reckoning from accelerometer")]
	public float complimentaryFilterForAltitudeEstimation = 0.965f;
	
	[Tooltip("throttle speed when failsafe is active")]
	public float failsafeThrottle = 1250f;
	
	[Tooltip("maximum landing timeout in seconds in failsafe")]
	public float failsafeTime = 20f;
	
	public Rigidbody physics;
	
	public Barometer barometer;
	public InertialMeasurementUnit inertialMeasurementUnit;
	public Gyroscope gyroscope;

	public Camera firstPersonCamera;
	
	public PIDController altitudeController;
	public PIDController pitchController;
	public PIDController rollController;
	public PIDController yawController;
	public PIDController levelController;

	internal ControlFeedback thrustFeedback = new ControlFeedback();
	internal ControlFeedback yawFeedback = new ControlFeedback();
	internal ControlFeedback pitchFeedback = new ControlFeedback();
	internal ControlFeedback rollFeedback = new ControlFeedback();

	AutoLand autoLand;
	ReturnToHome returnToHome;
	Stunt stunt;
	
	float hoverThrottle;
	bool adjustingAltitude;
	
	float thrustInput;
	float pitchInput;
	float rollInput;
	float yawInput;
	
	float yawTrim;
	float pitchTrim;
	float rollTrim;
	
	float targetThrust;
	float targetRoll;
	float targetPitch;
	
	float overrideRoll;
	float overridePitch;
	
	internal float thrustOutput;
	internal float targetBearing;
	float previousBearing;
	
	internal float height;
	Vector3 previousPosition;
	Vector3 previousVelocity;
	Vector3 acceleration;
	
	internal Vector4 outputs = Vector4.zero;
	
	internal float[] motorOutputs;
	
	string logFile = string.Empty;

	RadioController radioController;
	GeoFence geoFence;
	bool geoFenceOverride;
	
	StuntButton stuntButton;

	public bool canCross = true;
	public bool manualMode;

	void Awake() {
		// Sized once from rotors, so rotors must be assigned before Awake.
		motorOutputs = new float[rotors.Length];
		GameObject.Instantiate(Resources.Load("BLEController", typeof(GameObject)));
	}
	
	void Start() {
		// Writes a header matching the per-step rows appended in FixedUpdate; skipped while
		// logFile is empty.
		if (!string.IsNullOrEmpty(logFile)) {
			using(StreamWriter writer = File.AppendText(logFile)) {
				writer.WriteLine("Height, Output, Force");
			}
		}
		if (physics != null) {
			float droneMassWithoutGuard = mass;
			DroneGuardController guardController = GetComponent<DroneGuardController>();
			if (guardController != null) {
				droneMassWithoutGuard = guardController.AddMass(droneMassWithoutGuard);
			}
			physics.mass = droneMassWithoutGuard;
			physics.maxAngularVelocity = Mathf.Infinity;
			// Hover point scales linearly with weight over maximum lift: 0.07 / 0.2 = 0.35 gives
			// 1000 + 0.35 * 1000 = 1350. Lerp clamps, so a drone heavier than maximumKilogramForce
			// hovers at maximumThrottle.
			hoverThrottle = Mathf.Lerp(minimumThrottle, maximumThrottle, physics.mass / maximumKilogramForce);

			// A non-zero configured tensor overrides Unity's; zero keeps Unity's computed tensor
			// and copies it back into the field.
			if (inertiaTensor != Vector3.zero) {
				physics.inertiaTensor = inertiaTensor;
			} else {
				inertiaTensor = physics.inertiaTensor;
			}
		}
		radioController = FindObjectOfType<RadioController>();
		geoFence = FindObjectOfType<GeoFence>();
		autoLand = GetComponent<AutoLand>();
		returnToHome = GetComponent<ReturnToHome>();
		stunt = GetComponent<Stunt>();

		stuntButton = FindObjectOfType<StuntButton>();

		Reset();
	}
	
	public void Reset() {
		// Cancels a delayed reset scheduled by DroneLanded during failsafe, so a manual reset is
		// not followed by a second one.
		CancelInvoke("DoDroneReset");
		
		if (autoLand != null) {
			autoLand.enabled = false;
		}
		if (returnToHome != null) {
			returnToHome.enabled = false;
			returnToHome.SetHome();
		}
		if (altitudeController != null) {
			altitudeController.Reset();
		}
		if (rollController != null) {
			rollController.Reset();
		}
		if (pitchController != null) {
			pitchController.Reset();
		}
		if (yawController != null) {
			yawController.Reset();
		}
		
		// Aligning the target with the current heading stops the yaw controller from turning the
		// drone right after a reset.
		targetBearing = transform.rotation.eulerAngles.y;
		barometer.Calibrate(transform.position.y);

		// Without this the first velocity estimate in Simulate would span the jump to the reset
		// position.
		previousPosition = transform.position;
		
		physics.velocity = Vector3.zero;
		physics.angularVelocity = Vector3.zero;
		
		flightMode.Disable(FlightMode.Feature.Failsafe);
		flightMode.Disable(FlightMode.Feature.GPSHome);
		flightMode.Disable(FlightMode.Feature.Barometer);

		// In snap mode a centred stick (0.5) means hold altitude, so thrust starts centred rather
		// than at zero.
		thrustInput = leftStickVerticalSnap ? 0.5f : 0;
	}
	
	/// <summary>
	/// Shrinks the magnitude toward zero without crossing it: reduce(-0.3, 0.1) gives -0.2,
	/// reduce(0.05, 0.1) gives 0.
	/// </summary>
	float reduce(float value, float amount) {
		return Mathf.Sign(value) * Mathf.Max(Mathf.Abs(value) - amount, 0);
	}

	/// <summary>
	/// A missing component counts as not performing.
	/// </summary>
	bool performingBehaviour(MonoBehaviour behaviour) {
		bool performing = false;
		if (behaviour != null) {
			performing = behaviour.enabled;
		}
		return performing;
	}

	bool autoPilot() {
		return performingBehaviour(autoLand) || performingBehaviour(returnToHome) || performingBehaviour(stunt);
	}

	/// <summary>
	/// Leaves returnToHome running.
	/// </summary>
	internal void CancelAutoPilotBehaviours() {
		if (autoLand != null) {
			autoLand.enabled = false;
		}
		if (stunt != null) {
			stunt.enabled = false;
		}
	}

	internal void Simulate(float time) {
		
		// In failsafe, return-to-home or a stunt, stick tilt is ignored and only trims apply.
		// Return-to-home keeps the pitch given by OverrideControl, and targetBearing is not
		// advanced so an overridden bearing persists.
		if (flightMode.IsSet(FlightMode.Feature.Failsafe) || performingBehaviour(returnToHome) || performingBehaviour(stunt)) {
			if (!performingBehaviour(returnToHome)) {
				targetPitch = pitchTrim/ 10f;
			}
			targetRoll = rollTrim / 10f;
		} else {
			// Example: pitchInput 0.5, maxTilt 500, no trim gives a 25 degree target.
			targetPitch = (pitchInput * maxTilt + pitchTrim) / 10f;
			targetRoll = (rollInput * maxTilt + rollTrim) / 10f;
			// Yaw stick sets a turn rate: input 1 with maxTurnDegrees 180 turns 180 degrees per
			// second. Inside FixedUpdate Time.deltaTime equals the fixed step, and Repeat keeps
			// the bearing within [0, 360).
			targetBearing = Mathf.Repeat(targetBearing + (yawInput * maxTurnDegrees + yawTrim) * Time.deltaTime, 360);
		}
		
		// Velocity is a finite difference over the step length passed in.
		Vector3 velocity = (physics.position - previousPosition) / time;
		previousPosition = physics.position;
		
		acceleration = velocity - previousVelocity;
		previousVelocity = velocity;
		
		// Height is carried in centimetres.
		height = physics.position.y * 100;
		RaycastHit hit;
		// Below sonarRange the sonar distance is used, above barometerRange the world height, and
		// in between a linear blend. Example with ranges 2 and 3: a hit at 2.5 m weights both
		// equally.
		if (hasSonar && Physics.Raycast(transform.position, -transform.up, out hit)) {
			height = Mathf.Lerp(hit.distance * 100, height, Mathf.InverseLerp(sonarRange, barometerRange, hit.distance));
		}
		
		// Manual throttle maps 0..1 onto the pulse range, so 0.5 gives 1500. Under failsafe or
		// autopilot the previous thrustOutput, such as an OverrideControl value, is kept.
		if (!flightMode.IsSet(FlightMode.Feature.Failsafe) && !autoPilot()) {
			thrustOutput = Mathf.Lerp(minimumThrottle, maximumThrottle, thrustInput);
		}

		// Outside snap mode, pushing manual throttle above hover drops altitude hold.
		if (canCross && !leftStickVerticalSnap && (flightMode.IsSet(FlightMode.Feature.Barometer) && thrustOutput > hoverThrottle) && !autoPilot()) {
			flightMode.Disable(FlightMode.Feature.Barometer);
		}
		
		// Snap mode: moving the stick off centre throttles around hover, and returning it to
		// exactly 0.5 makes the current height the new hold target.
		if (flightMode.IsSet(FlightMode.Feature.Barometer) && !flightMode.IsSet(FlightMode.Feature.Failsafe) && !autoPilot() && leftStickVerticalSnap) {
			if (thrustInput == 0.5f) {
				if (adjustingAltitude) {
					targetHeight = height / 100;
					altitudeController.target = targetHeight * 100;
					altitudeController.Reset();
					adjustingAltitude = false;
				}
			}
			else {
				// Symmetric range around hover limited by the nearer end: with hover 1350 it is
				// min(650, 350) = 350, so thrustInput 0.75 gives 1350 + 175 = 1525.
				float adjustmentRangeAllowed = Mathf.Min(maximumThrottle - hoverThrottle, hoverThrottle - minimumThrottle);
				thrustOutput = Mathf.Clamp(hoverThrottle + Mathf.Lerp(-adjustmentRangeAllowed, adjustmentRangeAllowed, thrustInput), minimumThrottle, maximumThrottle);
				adjustingAltitude = true;
			}
		}

		// Altitude-hold PID output is added to hover throttle. It is skipped while the pilot
		// adjusts height, in failsafe, or while autoLand runs.
		if (flightMode.IsSet(FlightMode.Feature.Barometer) && !adjustingAltitude && !flightMode.IsSet(FlightMode.Feature.Failsafe) && !performingBehaviour(autoLand)) {
			altitudeController.target = targetHeight * 100;
			thrustOutput = Mathf.Clamp(altitudeController.Evaluate(height, 100) + hoverThrottle, minimumThrottle, maximumThrottle);
		}
		
		// Adds throttle proportional to the larger of roll and pitch inclination to make up for
		// lost vertical lift. Example: 25 degrees with angle 50 and value 200 adds 100.
		if (thrustOutput > minimumThrottle || flightMode.IsSet(FlightMode.Feature.Barometer)) {
			if (!flightMode.IsSet(FlightMode.Feature.Failsafe) && !performingBehaviour(autoLand)) {
				float throttleCorrectionValue = flightMode.IsSet(FlightMode.Feature.Barometer) ? altitudeHoldThrottleCorrectionValue : manualAltitudeThrottleCorrectionValue;
				float currentAngle = Mathf.Max(Mathf.Abs(inertialMeasurementUnit.GetRollInclination()), Mathf.Abs(inertialMeasurementUnit.GetPitchInclination()));
				float angleCorrection = Mathf.Lerp(0, throttleCorrectionValue, Mathf.InverseLerp(0f, throttleCorrectionAngle, currentAngle));
				thrustOutput = Mathf.Clamp(thrustOutput + angleCorrection, minimumThrottle, maximumThrottle);
			}
		}
		
		outputs = new Vector4(thrustOutput, 0, 0, 0);
		updatePIDControllers(rollInput, pitchInput, yawInput, thrustInput, ref outputs);
		
		for (int i = 0; i < rotors.Length; i++) {
			motorOutputs[i] = Vector4.Dot(outputs, weights[i]);
		}
		
		// If any motor exceeds the maximum, all are lowered by the same overflow so their
		// differences survive: 2100 and 1900 become 2000 and 1800. At or below minimum throttle
		// without altitude hold, every motor idles.
		if (thrustOutput > minimumThrottle || flightMode.IsSet(FlightMode.Feature.Barometer)) {
			float maximum = Mathf.Max(motorOutputs);
			float overflow = Mathf.Max(0, maximum - maximumThrottle);
			for (int i = 0; i < rotors.Length; i++) {
				rotors[i].SetTargetSpeed(Mathf.Clamp(motorOutputs[i] - overflow, minimumThrottle, maximumThrottle));
			}
		} else {
			for (int i = 0; i < rotors.Length; i++) {
				rotors[i].SetTargetSpeed(minimumThrottle);
			}
		}
	}

	void updatePIDControllers(float roll, float pitch, float yaw, float throttle, ref Vector4 outputs) {
		// Unwraps the heading by adding the shortest delta to the last value, so crossing 359 to 1
		// reads 361 rather than jumping. The target is then placed within 180 degrees: absolute
		// 365 with target 10 gives 370.
		float absoluteBearing = previousBearing + Mathf.DeltaAngle(previousBearing, transform.rotation.eulerAngles.y);
		yawController.target = absoluteBearing + Mathf.DeltaAngle(absoluteBearing, targetBearing);
		
		// Roll, pitch and yaw contributions are each limited to ±500 pulse units.
		float maximumOutput = 500;
		float yawOutput = Mathf.Clamp(yawController.Evaluate(absoluteBearing, 90), -maximumOutput, maximumOutput);
		
		float rollOutput = 0, pitchOutput = 0;
		var upAngle = Vector3.Angle(Vector3.up, transform.up);
		// Levelling runs only while the drone is within 90 degrees of upright; when inverted, roll
		// and pitch outputs are zero.
		if (upAngle < 90) {
			
			float currentRoll = inertialMeasurementUnit.GetRollInclination();
			rollController.target = targetRoll;
			rollOutput = Mathf.Clamp(rollController.Evaluate(currentRoll, maxTilt / 10f), -maximumOutput, maximumOutput);
			
			float currentPitch = inertialMeasurementUnit.GetPitchInclination();
			pitchController.target = targetPitch;
			pitchOutput = Mathf.Clamp(pitchController.Evaluate(currentPitch, maxTilt / 10f), -maximumOutput, maximumOutput);

		} else {
			rollOutput = 0;
			pitchOutput = 0;
		}

		// During a stunt, non-zero override values replace the PID outputs.
		if (performingBehaviour(stunt)) {
			if (overrideRoll != 0) {
				rollOutput = overrideRoll;
			}
			if (overridePitch != 0) {
				pitchOutput = overridePitch;
			}
		}

		outputs.y = rollOutput;
		outputs.z = pitchOutput;
		outputs.w = yawOutput;
		
		// Stored for unwrapping on the next call.
		previousBearing = absoluteBearing;
	}
	
	void FixedUpdate() {
		
		if (physics != null) {
			
			// Checked only until failsafe is entered, so losing range triggers it once.
			if (!flightMode.IsSet(FlightMode.Feature.Failsafe) && radioController != null && radioController.OutOfRange(physics.position)) {
				Debug.Log("Connection lost!");
				Failsafe();
			}

			// Outside the fence, the horizontal push-back vector is expressed in the drone's frame
			// and written into roll and pitch inputs. On re-entry the inputs are cleared once.
			if (hasGPS && geoFence != null) {
				Vector3 recenter = geoFence.GetAdjustmentVector(physics.position);
				recenter.y = 0;
				if (recenter == Vector3.zero) {
					if (geoFenceOverride) {
						geoFenceOverride = false;
						rollInput = 0;
						pitchInput = 0;
					}
				} else {
					geoFenceOverride = true;
					Vector3 recenterFromForward = transform.InverseTransformDirection(recenter);
					rollInput = recenterFromForward.x;
					pitchInput = recenterFromForward.z;
				}
			}

			Simulate(Time.fixedDeltaTime);
			
			// Converts kilogram-force to newtons and gives each rotor a quarter of the total: 0.2
			// kgf * 9.81 * 0.25 is about 0.49 N.
			float Kg2N = -Physics.gravity.y;
			float maxRotorThrust = maximumKilogramForce * Kg2N * 0.25f;
			float min = 0;
			
			float resultantThrust = 0;
			for (int i = 0; i < rotors.Length; i++) {
				// GetThrust is used as a 0..1 fraction, and Lerp clamps values outside it.
				float thrust = Mathf.Lerp(min, maxRotorThrust, rotors[i].GetThrust());
				
				physics.AddForceAtPosition(transform.up * thrust, rotors[i].transform.position);
				physics.AddForceAtPosition(rotors[i].transform.right * thrust * -weights[i].w, rotors[i].transform.position);
				
				resultantThrust += thrust;
			}
			
			if (!string.IsNullOrEmpty(logFile)) {
				using(StreamWriter writer = File.AppendText(logFile)) {
					// Height in centimetres * 10 logs millimetres; thrust in newtons * 1000 logs
					// millinewtons.
					writer.WriteLine("{0}, {1}, {2}", height * 10, thrustOutput, resultantThrust * 1000);
				}
			}
		}
	}

	/// <summary>
	/// Computes the same rotor forces as FixedUpdate without applying them, also summing their
	/// torques about the drone's position.
	/// </summary>
	internal void ResultantRotorForceTorque(out Vector3 force, out Vector3 torque) {
		force = Vector3.zero;
		torque = Vector3.zero;

		float Kg2N = -Physics.gravity.y;
		float maxRotorThrust = maximumKilogramForce * Kg2N * 0.25f;
		float min = 0;
		
		for (int i = 0; i < rotors.Length; i++) {
			float thrust = Mathf.Lerp(min, maxRotorThrust, rotors[i].GetThrust());
			
			force += transform.up * thrust;
			float rotorYaw = thrust;
			force += rotors[i].transform.right * rotorYaw * -weights[i].w;
			
			torque += Vector3.Cross(rotors[i].transform.position - transform.position, transform.up * thrust);
			torque += Vector3.Cross(rotors[i].transform.position - transform.position, rotors[i].transform.right * rotorYaw * -weights[i].w);
		}
	}

	/// <summary>
	/// Turns on altitude hold with a target 1 m above the current height, unless hold or failsafe
	/// is already active.
	/// </summary>
	internal void AutoLaunch() {
		CancelAutoPilotBehaviours();
		if (!flightMode.IsSet(FlightMode.Feature.Barometer) && !flightMode.IsSet(FlightMode.Feature.Failsafe)) {
			flightMode.Enable(FlightMode.Feature.Barometer);
			
			altitudeController.Reset();
			targetHeight = gameObject.transform.position.y + 1;
		}
	}

	/// <summary>
	/// Sets the hold flag even when no AutoLand component exists.
	/// </summary>
	internal void AutoLand() {
		if (autoLand != null) {
			autoLand.enabled = true;
			Debug.Log ("Doing Auto Land");
		}
		flightMode.Enable(FlightMode.Feature.Barometer);
	}

	internal void ReturnToHome() {
		if (returnToHome != null) {
			returnToHome.enabled = true;
		}
		flightMode.Enable(FlightMode.Feature.GPSHome);
	}

	/// <summary>
	/// Re-enables autoLand on every call; the failsafe flag and log message happen once.
	/// </summary>
	void Failsafe() {
		if (autoLand != null) {
			autoLand.enabled = true;
		}
		if (!flightMode.IsSet(FlightMode.Feature.Failsafe)) {
			Debug.Log("Entering failsafe forced landing!");
			flightMode.Enable(FlightMode.Feature.Failsafe);
		}
	}

	/// <summary>
	/// A failsafe landing schedules a full reset after 2 seconds; a normal landing just leaves
	/// altitude hold and stops autoLand.
	/// </summary>
	void DroneLanded() {
		if (flightMode.IsSet(FlightMode.Feature.Failsafe)) {
			Invoke("DoDroneReset", 2f);
		} else {
			flightMode.Disable(FlightMode.Feature.Barometer);
			if (autoLand != null) {
				autoLand.enabled = false;	
			}
		}
	}

	void DoDroneReset() {
		DroneSelect drones = FindObjectOfType<DroneSelect>();
		if (drones != null) {
			drones.Reset();
		}
	}

	/// <summary>
	/// Accepted only in manual mode or for the two named selections. Thrust maps 1000..2000 to 0..1
	/// and the other axes map -500..500 to -1..1, so pitch 250 becomes 0.5. While the stunt button
	/// is held, each pitch or roll update starts a stunt.
	/// </summary>
	internal void SetInput(ControlType type, float value) {
		if (manualMode || DroneSelect.selection == "ProVideoSeries" || DroneSelect.selection == "HoverRacer") {
			float lerp = type == ControlType.Thrust ? Mathf.InverseLerp(1000f, 2000f, value) : Mathf.Lerp(-1f, 1f, Mathf.InverseLerp(-500f, 500f, value));
			switch (type) {
			case ControlType.Thrust:
				thrustInput = lerp;
				break;
			case ControlType.Yaw:
				yawInput = lerp;
				break;
			case ControlType.Pitch:
				pitchInput = lerp;
				if (stuntButton != null && stuntButton.stuntButtonDown) {
					DoStunt();
				}
				break;
			case ControlType.Roll:
				rollInput = lerp;
				if (stuntButton != null && stuntButton.stuntButtonDown) {
					DoStunt();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Thrust and bearing take effect through Simulate. Roll is stored only as an override, which
	/// updatePIDControllers applies only during a stunt.
	/// </summary>
	internal void OverrideControl(ControlType type, float value) {
		switch (type) {
		case ControlType.Thrust:
			thrustOutput = Mathf.Clamp(value, minimumThrottle, maximumThrottle);
			break;
		case ControlType.Yaw:
			targetBearing = value;
			break;
		case ControlType.Pitch:
			targetPitch = value;
			overridePitch = value;
			break;
		case ControlType.Roll:
			overrideRoll = value;
			break;
		}
	}
	
	internal void Subscribe(ControlType type, UnityAction<float> updateFunction) {
		switch (type) {
		case ControlType.Thrust:
			thrustFeedback.AddListener(updateFunction);
			break;
		case ControlType.Yaw:
			yawFeedback.AddListener(updateFunction);
			break;
		case ControlType.Pitch:
			pitchFeedback.AddListener(updateFunction);
			break;
		case ControlType.Roll:
			rollFeedback.AddListener(updateFunction);
			break;
		}
	}
	
	/// <summary>
	/// Inverse of SetInput's mapping, so thrust 0.5 reports 1500.
	/// </summary>
	void Update() {
		thrustFeedback.Invoke(thrustInput * 1000 + 1000);
		yawFeedback.Invoke(yawInput * 500);
		pitchFeedback.Invoke(pitchInput * 500);
		rollFeedback.Invoke(rollInput * 500);

		FrameRate();
	}
	
	/// <summary>
	/// Thrust trim moves the altitude target in metres. Pitch and roll trims are in tenths of a
	/// degree, and yaw trim adds degrees per second to the turn rate.
	/// </summary>
	internal void Trim(ControlType type, float adjustment) {
		switch (type) {
		case ControlType.Thrust:
			targetHeight += adjustment;
			break;
		case ControlType.Yaw:
			yawTrim += adjustment;
			break;
		case ControlType.Pitch:
			pitchTrim += adjustment;
			break;
		case ControlType.Roll:
			rollTrim += adjustment;
			break;
		}
	}
	
	/// <summary>
	/// A drone already pitched more than 10 degrees does a barrel roll; otherwise it flips.
	/// </summary>
	internal void DoStunt() {
		if (stunt != null) {
			if (Mathf.Abs(inertialMeasurementUnit.GetPitchInclination()) > 10f) {
				stunt.DoStunt(Stunt.Type.BarrelRoll);
			} else {
				stunt.DoStunt(Stunt.Type.Flip);
			}
		}
	}

	internal float GetRollInput() {
		return rollInput;
	}

	/// <summary>
	/// The frame rate is recomputed every 0.5 s from a 60-sample rolling average of frame times.
	/// </summary>
	float refresh = 0f;
	float refreshRate = 0.5f;
	float frameRate = 0f;
	RollingAverage averageFrameTime = new RollingAverage(60);
	
	internal void FrameRate() {
		float dt = Time.deltaTime;
		averageFrameTime.AddSample(dt);
		
		refresh += dt;
		if (refresh > refreshRate) {
			float averageTime = averageFrameTime.average;
			frameRate = 1.0f / averageTime;
			// Keeps the overshoot past the refresh interval so later refreshes don't drift.
			refresh = Mathf.Repeat(refresh, refreshRate);
		}
	}

	/// <summary>
	/// Pushes the level to the sensitivity button and every sensitivity HUD, but only to those that
	/// are active and enabled.
	/// </summary>
	internal static void UpdateSensitivity(int sensitivity) {
		NanoSensititvityButton nanoSensitivityButton = FindObjectOfType<NanoSensititvityButton>();
		if (nanoSensitivityButton != null && nanoSensitivityButton.isActiveAndEnabled) {
			nanoSensitivityButton.SetSensitivity(sensitivity);
		}
		SensitivityHUD[] sensitivityHuds = FindObjectsOfType<SensitivityHUD>();
		foreach (SensitivityHUD sensitivityHud in sensitivityHuds) {
			if (sensitivityHud.isActiveAndEnabled) {
				sensitivityHud.SetSensitivity(sensitivity);
			}
		}
	}
}
