/*
 * Flies a simulated multirotor. On each physics step, FixedUpdate checks radio range and the
 * geofence, then runs Simulate. Simulate turns stick inputs, trims and sensor readings into a
 * collective pulse width plus roll, pitch and yaw corrections, and mixes them per rotor through
 * the weight vectors. FixedUpdate then applies each rotor's thrust as forces on the rigidbody.
 * Stick values arrive through SetInput, and OverrideControl lets other code set outputs directly.
 * Enabling the AutoLand, ReturnToHome or Stunt components hands thrust to autopilot, and
 * flightMode flags choose between altitude hold, failsafe and manual thrust. Start finds those
 * components, computes the hover throttle and calls Reset before the first physics step relies on
 * them.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ControlAI : MonoBehaviour {
  public DroneSize size;

  [Tooltip("Has GPS feature")]
  public bool hasGPS;

  [Tooltip("Has sonar feature")]
  public bool hasSonar;

  [Tooltip("Only the pro video series")]
  public bool leftStickVerticalSnap;

  /// <summary>
  /// Indexed in step with weights and motorOutputs. Awake sizes motorOutputs from this array, so
  /// weights needs at least as many entries.
  /// </summary>
  [Tooltip("Copter rotors in order: RR FR RL FL")]
  public ElectronicSpeedController[] rotors;

  /// <summary>
  /// Each rotor's output is the dot product of (thrust, roll, pitch, yaw) with its weight, so a
  /// weight of (1, -1, 1, 1) gives thrust - roll + pitch + yaw. The sign of W also sets the
  /// direction of the sideways yaw force that FixedUpdate applies.
  /// </summary>
  [Tooltip("Rotor weights in order: RR FR RL FL, where X = thrust, Y = roll, Z = pitch, and W = yaw")]
  public Vector4[] weights;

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

  public FlightMode flightMode = new FlightMode();
  [Tooltip("Altitude hold height in m")]
  public float targetHeight = 1f;
  /// <summary>
  /// FixedUpdate gives each rotor a quarter of this force, and Start compares it with the rigidbody
  /// mass to place the hover throttle.
  /// </summary>
  [Tooltip("Maximum total motor thrust in Kilograms force at top speed")]
  public float maximumKilogramForce = 0.2f;

  [Tooltip("Minimum pulse width for controlling motor speed")]
  public float minimumThrottle = 1000;
  [Tooltip("Maximum pulse width for controlling motor speed")]
  public float maximumThrottle = 2000;

  /// <summary>
  /// With full stick input and no trim, the target angle becomes 500 / 10 = 50 degrees. maxTilt /
  /// 10 is also passed to the roll and pitch controllers' Evaluate.
  /// </summary>
  [Tooltip("Maximum tilt allowed by auto levelling in 10ths of a degree")]
  public int maxTilt = 500;
  [Tooltip("The angle over which to apply angle correction throttle")]
  public float throttleCorrectionAngle = 50f;
  [Tooltip("The boost to the throttle to correct for pitch and roll with altitude hold")]
  public float altitudeHoldThrottleCorrectionValue = 200f;
  [Tooltip("The boost to the throttle to correct for pitch and roll with manual thrust control")]
  public float manualAltitudeThrottleCorrectionValue = 150f;
  [Tooltip("Maximum degrees per second")]
  public float maxTurnDegrees = 180f;
  [Tooltip("For fake braking code")]
  public float maxBrake = 0.5f;

  [Tooltip("Use sonar below this height")]
  public float sonarRange = 2f;
  [Tooltip("Use barometer above this height ")]
  public float barometerRange = 3f;
  [Tooltip("Inertia tensor (use zero to have this calculated")]
  public Vector3 inertiaTensor = Vector3.zero;
  [Range(0, 2)]
  public float driftCorrection = 0.2f;
  [Tooltip("Complimentary filter to mix barometer altitude and reckoning from accelerometer")]
  public float complimentaryFilterForAltitudeEstimation = 0.965f;
  [Tooltip("throttle speed when failsafe is active")]
  public float failsafeThrottle = 1250;
  [Tooltip("maximum landing timeout in seconds in failsafe")]
  public float failsafeTime = 20;

  /// <summary>
  /// Raised every frame from Update with the stick inputs converted back to pulse units. Listeners
  /// are added through Subscribe.
  /// </summary>
  internal ControlFeedback thrustFeedback = new ControlFeedback();
  internal ControlFeedback yawFeedback = new ControlFeedback();
  internal ControlFeedback pitchFeedback = new ControlFeedback();
  internal ControlFeedback rollFeedback = new ControlFeedback();

  [Serializable]
  public class ControlFeedback : UnityEvent<float> { }

  // Autonomous features
  private AutoLand autoLand;
  private ReturnToHome returnToHome;
  private Stunt stunt;

  // Internal parameters
  private float hoverThrottle = 0f;
  /// <summary>
  /// True while a snapping thrust stick is off centre in altitude hold. When the stick returns to
  /// centre, the height reached becomes the new hold target.
  /// </summary>
  private bool adjustingAltitude = false;

  /// <summary>
  /// Normalized stick values from SetInput: thrust runs 0..1 and the other axes run -1..1. The
  /// geofence in FixedUpdate may overwrite roll and pitch.
  /// </summary>
  private float thrustInput = 0f;
  private float pitchInput = 0f;
  private float rollInput = 0f;
  private float yawInput = 0f;

  /// <summary>
  /// Offsets accumulated by Trim. Pitch and roll trims are in tenths of a degree like maxTilt, and
  /// yaw trim is in degrees per second.
  /// </summary>
  private float yawTrim = 0f;
  private float pitchTrim = 0f;
  private float rollTrim = 0f;

  private float targetThrust = 0f;
  private float targetRoll = 0f;
  private float targetPitch = 0f;

  /// <summary>
  /// Set through OverrideControl. A non-zero value replaces the PID roll or pitch output, but only
  /// while the Stunt component is enabled.
  /// </summary>
  private float overrideRoll = 0f;
  private float overridePitch = 0f;

  /// <summary>
  /// Collective pulse width that Simulate mixes into the rotors. While failsafe or an autopilot is
  /// active it is not recomputed from thrustInput, so the last value or an override stands.
  /// </summary>
  internal float thrustOutput = 0f;
  internal float targetBearing = 0f;
  private float previousBearing = 0f;
  internal float height = 0f;
  internal float[] motorOutputs;

  private Vector3 previousPosition = Vector3.zero;
  private Vector3 previousVelocity = Vector3.zero;
  private Vector3 acceleration = Vector3.zero;

  private RadioController radioController;
  private GeoFence geoFence;
  /// <summary>
  /// Records that roll and pitch were written by the geofence, so they are zeroed once the drone is
  /// back inside instead of keeping the push-back values.
  /// </summary>
  private bool geoFenceOverride = false;

  /// <summary>
  /// An empty path turns off the CSV log of height, thrust output and total thrust.
  /// </summary>
  private string logFile = string.Empty;

  public bool canCross = true;

  private void Awake() {
    // Sized once from rotors, so rotors must be assigned before Awake runs.
    motorOutputs = new float[rotors.Length];
  }

  private void Start() {
    if(!string.IsNullOrEmpty(logFile)) {
      using(System.IO.StreamWriter file = System.IO.File.AppendText(logFile)) {
        file.WriteLine("Height, Output, Force");
      }
    }

    if(physics != null) {
      // Removes Unity's angular velocity cap so that the rotor forces alone limit the spin rate.
      physics.maxAngularVelocity = float.PositiveInfinity;
      // For example, mass 0.1 against a 0.2 maximum gives t = 0.5 and a hover pulse of 1500.
      // Mathf.Lerp clamps t, so a body heavier than the maximum force hovers at maximumThrottle.
      hoverThrottle = Mathf.Lerp(minimumThrottle, maximumThrottle, physics.mass / maximumKilogramForce);
      // A zero vector keeps Unity's computed tensor and stores it back into the field.
      if(inertiaTensor != Vector3.zero) {
        physics.inertiaTensor = inertiaTensor;
      }
      else {
        inertiaTensor = physics.inertiaTensor;
      }
    }
    radioController = FindObjectOfType<RadioController>();
    geoFence = FindObjectOfType<GeoFence>();
    autoLand = GetComponent<AutoLand>();
    returnToHome = GetComponent<ReturnToHome>();
    stunt = GetComponent<Stunt>();
    Reset();
  }

  /// <summary>
  /// Returns control to manual at the current pose. It cancels a pending delayed reset, disables
  /// autoland and return to home (setting home here), clears the PID controllers' state,
  /// recalibrates the barometer to the current height, zeroes velocities and clears the failsafe,
  /// home and altitude-hold flags.
  /// </summary>
  public void Reset() {
    CancelInvoke("DoDroneReset");
    if(autoLand != null) {
      autoLand.enabled = false;
    }
    if(returnToHome != null) {
      returnToHome.enabled = false;
      returnToHome.SetHome();
    }
    if(altitudeController != null) {
      altitudeController.Reset();
    }
    if(rollController != null) {
      rollController.Reset();
    }
    if(pitchController != null) {
      pitchController.Reset();
    }
    if(yawController != null) {
      yawController.Reset();
    }
    // Takes the current heading as the target so the yaw controller does not turn the drone after
    // a reset.
    targetBearing = transform.rotation.eulerAngles.y;
    barometer.Calibrate(transform.position.y);
    previousPosition = transform.position;
    physics.velocity = Vector3.zero;
    physics.angularVelocity = Vector3.zero;
    flightMode.Disable(FlightMode.Feature.Failsafe);
    flightMode.Disable(FlightMode.Feature.GPSHome);
    flightMode.Disable(FlightMode.Feature.Barometer);
    // A snapping thrust stick rests at its middle, so 0.5 is its neutral value; otherwise neutral
    // is 0, which is minimum throttle.
    thrustInput = leftStickVerticalSnap ? 0.5f : 0f;
  }

  /// <summary>
  /// Moves value toward zero by amount without crossing it. For example, reduce(0.8, 0.5) gives 0.3
  /// and reduce(-0.3, 0.5) gives 0.
  /// </summary>
  private float reduce(float value, float amount) {
    return Mathf.Sign(value) * Mathf.Max(Mathf.Abs(value) - amount, 0f);
  }

  /// <summary>
  /// A behaviour counts as running only when it exists and is enabled, so a missing component is
  /// never running.
  /// </summary>
  private bool performingBehaviour(MonoBehaviour behaviour) {
    bool performing = false;
    if(behaviour != null) {
      performing = behaviour.enabled;
    }
    return performing;
  }

  private bool autoPilot() {
    return performingBehaviour(autoLand) || performingBehaviour(returnToHome) || performingBehaviour(stunt);
  }

  internal void CancelAutoPilotBehaviours() {
    if(autoLand != null) {
      autoLand.enabled = false;
    }
    if(returnToHome != null) {
      returnToHome.enabled = false;
    }
    if(stunt != null) {
      stunt.enabled = false;
    }
  }

  /// <summary>
  /// Runs one control step over the given time span. It builds target angles and heading, estimates
  /// velocity and height, chooses thrust from the stick, altitude hold and tilt correction, then
  /// mixes thrust with the PID outputs into each rotor's target speed.
  /// </summary>
  internal void Simulate(float time) {
    // During failsafe, return to home or a stunt, the sticks are ignored and only trims count.
    // Return to home keeps whatever targetPitch is already set, and yaw input does not advance the
    // bearing.
    if(flightMode.IsSet(FlightMode.Feature.Failsafe) || performingBehaviour(returnToHome) || performingBehaviour(stunt)) {
      if(!performingBehaviour(returnToHome)) {
        targetPitch = pitchTrim / 10f;
      }
      targetRoll = rollTrim / 10f;
    }
    else {
      // For example, pitchInput 0.5 with maxTilt 500 and zero trim gives 250 / 10 = 25 degrees.
      // The bearing wraps into 0..360 through Mathf.Repeat.
      targetPitch = (pitchInput * maxTilt + pitchTrim) / 10f;
      targetRoll = (rollInput * maxTilt + rollTrim) / 10f;
      targetBearing = Mathf.Repeat(targetBearing + (yawInput * maxTurnDegrees + yawTrim) * Time.deltaTime, 360f);
    }
    // Velocity is the position change over the step; acceleration is the change in that velocity
    // from the previous step.
    Vector3 velocity = (physics.position - previousPosition) / time;
    previousPosition = physics.position;
    acceleration = velocity - previousVelocity;
    previousVelocity = velocity;

    height = physics.position.y * 100f; // height in centimetres
    RaycastHit hit;
    // check sonar and blend in sonar height reading up to barometer reading for stable height measurement near the ground
    if(hasSonar && Physics.Raycast(transform.position, -transform.up, out hit)) {
      // The blend factor is 0 at or below sonarRange and 1 at or above barometerRange. With ranges
      // 2 and 3, a hit at 2.5 m mixes the 250 cm sonar reading and the position height equally.
      height = Mathf.Lerp(hit.distance * 100f, height, Mathf.InverseLerp(sonarRange, barometerRange, hit.distance));
    }

    // Manual thrust maps thrustInput linearly onto the pulse range, so 0.25 gives 1250 with the
    // default limits.
    if(!flightMode.IsSet(FlightMode.Feature.Failsafe) && !autoPilot()) {
      thrustOutput = Mathf.Lerp(minimumThrottle, maximumThrottle, thrustInput);
    }

    // With a non-snapping stick, pushing thrust above hover cancels altitude hold so the pilot
    // gets manual thrust back. canCross can block this.
    if(canCross && !leftStickVerticalSnap && flightMode.IsSet(FlightMode.Feature.Barometer) && thrustOutput > hoverThrottle && !autoPilot()) {
      flightMode.Disable(FlightMode.Feature.Barometer);
    }

    // Snapping sticks stay in altitude hold. Off centre, the throttle floats around hover; back at
    // exactly 0.5, the height reached becomes the new target and the altitude controller restarts.
    if(flightMode.IsSet(FlightMode.Feature.Barometer) && !flightMode.IsSet(FlightMode.Feature.Failsafe) && !autoPilot() && leftStickVerticalSnap) {
      if(thrustInput == 0.5f) {
        if(adjustingAltitude) {
          targetHeight = height / 100f;
          altitudeController.target = targetHeight * 100f;
          altitudeController.Reset();
          adjustingAltitude = false;
        }
      }
      else {
        // The float range is the smaller distance from hover to either limit, so the stick centre
        // maps to hover. With hover 1500 and limits 1000 and 2000 the range is 500, and
        // thrustInput 0.75 yields 1750.
        float floatingThrottleRange = Mathf.Min(maximumThrottle - hoverThrottle, hoverThrottle - minimumThrottle);
        thrustOutput = Mathf.Clamp(hoverThrottle + Mathf.Lerp(-floatingThrottleRange, floatingThrottleRange, thrustInput), minimumThrottle, maximumThrottle);
        adjustingAltitude = true;
      }
    }

    // Altitude hold converts the target to centimetres to match height and adds the PID result to
    // hover throttle. It does not apply while the stick is adjusting altitude, during failsafe, or
    // while autoland runs.
    if(flightMode.IsSet(FlightMode.Feature.Barometer) && !adjustingAltitude && !flightMode.IsSet(FlightMode.Feature.Failsafe) && !performingBehaviour(autoLand)) {
      altitudeController.target = targetHeight * 100f;
      thrustOutput = Mathf.Clamp(altitudeController.Evaluate(height, 100f) + hoverThrottle, minimumThrottle, maximumThrottle);
    }

    // Tilt compensation adds nothing at level and the full correction at throttleCorrectionAngle
    // or beyond. For example, 25 degrees with an angle of 50 and a correction of 150 adds 75.
    if(thrustOutput > minimumThrottle || flightMode.IsSet(FlightMode.Feature.Barometer)) {
      // Increase output to counteract tilting of the quadcopter so that the vertical thrust remains constant
      if(!flightMode.IsSet(FlightMode.Feature.Failsafe) && !performingBehaviour(autoLand)) {
        float altitudeCorrection = flightMode.IsSet(FlightMode.Feature.Barometer) ? altitudeHoldThrottleCorrectionValue : manualAltitudeThrottleCorrectionValue;
        float maxInclination = Mathf.Max(Mathf.Abs(inertialMeasurementUnit.GetRollInclination()), Mathf.Abs(inertialMeasurementUnit.GetPitchInclination()));
        float increase = Mathf.Lerp(0f, altitudeCorrection, Mathf.InverseLerp(0f, throttleCorrectionAngle, maxInclination));
        thrustOutput = Mathf.Clamp(thrustOutput + increase, minimumThrottle, maximumThrottle);
      }
    }

    Vector4 thrustRollPitchYaw = new Vector4(thrustOutput, 0f, 0f, 0f);

    updatePIDControllers(rollInput, pitchInput, yawInput, thrustInput, ref thrustRollPitchYaw);

    for(int i = 0; i < rotors.Length; ++i) {
      // Convert thrust, pitch, yaw and roll into motor values using weights
      motorOutputs[i] = Vector4.Dot(thrustRollPitchYaw, weights[i]);
    }

    // If any rotor would exceed maximumThrottle, every rotor is lowered by that excess so the
    // roll, pitch and yaw differences survive. Outputs 2100 and 1900 become 2000 and 1800.
    if(thrustOutput > minimumThrottle || flightMode.IsSet(FlightMode.Feature.Barometer)) {
      float max = Mathf.Max(motorOutputs);
      float overbias = Mathf.Max(0f, max - maximumThrottle);
      for(int i = 0; i < rotors.Length; ++i) {
        rotors[i].SetTargetSpeed(Mathf.Clamp(motorOutputs[i] - overbias, minimumThrottle, maximumThrottle));
      }
    }
    else {
      // At idle with no altitude hold, every rotor is held at minimum, so PID corrections do not
      // spin any rotor.
      for(int i = 0; i < rotors.Length; ++i) {
        rotors[i].SetTargetSpeed(minimumThrottle);
      }
    }
  }

  /// <summary>
  /// Fills the roll, pitch and yaw slots of outputs with PID corrections, each clamped to ±500,
  /// leaving the thrust slot as given.
  /// </summary>
  private void updatePIDControllers(float roll, float pitch, float yaw, float throttle, ref Vector4 outputs) {
    // Unwraps the heading into a continuous value by adding the signed DeltaAngle to the previous
    // bearing. A previous bearing of 359 with a heading of 1 gives 361 instead of jumping to 1.
    float currentBearing = previousBearing + Mathf.DeltaAngle(previousBearing, transform.rotation.eulerAngles.y);
    yawController.target = currentBearing + Mathf.DeltaAngle(currentBearing, targetBearing); // make target bearing close in which ever direction is best
    const float pidLimit = 500f;
    float yawAngularVelocity = Mathf.Clamp(yawController.Evaluate(currentBearing, 90f), -pidLimit, pidLimit);
    float rollAngularVelocity = 0f;
    float pitchAngularVelocity = 0f;
    // Levelling runs only while the drone is less than 90 degrees from upright. When it is tipped
    // further, roll and pitch corrections are zero and only thrust and yaw act.
    if(Vector3.Angle(Vector3.up, transform.up) < 90f) {
      float currentRollInclination = inertialMeasurementUnit.GetRollInclination();
      rollController.target = targetRoll;
      rollAngularVelocity = Mathf.Clamp(rollController.Evaluate(currentRollInclination, maxTilt / 10f), -pidLimit, pidLimit);

      float currentPitchInclination = inertialMeasurementUnit.GetPitchInclination();
      pitchController.target = targetPitch;
      pitchAngularVelocity = Mathf.Clamp(pitchController.Evaluate(currentPitchInclination, maxTilt / 10f), -pidLimit, pidLimit);
    }
    else {
      rollAngularVelocity = 0f;
      pitchAngularVelocity = 0f;
    }
    if(performingBehaviour(stunt)) {
      if(overrideRoll != 0f) {
        rollAngularVelocity = overrideRoll;
      }
      if(overridePitch != 0f) {
        pitchAngularVelocity = overridePitch;
      }
    }
    outputs.y = rollAngularVelocity;
    outputs.z = pitchAngularVelocity;
    outputs.w = yawAngularVelocity;
    // Stored so the next call unwraps the heading from this value.
    previousBearing = currentBearing;
  }

  /// <summary>
  /// Within each physics step, the radio range check may enter failsafe, the geofence may rewrite
  /// roll and pitch input, Simulate sets rotor targets, and then each rotor's thrust is applied as
  /// forces.
  /// </summary>
  private void FixedUpdate() {
    if(physics != null) {
      // The IsSet check means failsafe is entered once per loss of range, not on every step.
      if(!flightMode.IsSet(FlightMode.Feature.Failsafe) && radioController != null && radioController.OutOfRange(physics.position)) {
        Debug.Log("Connection lost!");
        Failsafe();
      }
      if(hasGPS && geoFence != null) {
        Vector3 adjustment = geoFence.GetAdjustmentVector(physics.position);
        adjustment.y = 0f;
        if(adjustment == Vector3.zero) {
          if(geoFenceOverride) {
            geoFenceOverride = false;
            rollInput = 0f;
            pitchInput = 0f;
          }
        }
        else {
          // Outside the fence, the horizontal push-back vector is turned into the drone's local
          // frame, and its x and z become roll and pitch input.
          geoFenceOverride = true;
          Vector3 input = transform.InverseTransformDirection(adjustment);
          rollInput = input.x;
          pitchInput = input.z;
        }
      }

      Simulate(Time.fixedDeltaTime);

      float gravityKilogramForce = -Physics.gravity.y;
      // Per-rotor maximum force: 0.2 kgf with gravity 9.81 gives 0.2 * 9.81 * 0.25, about 0.49 per
      // rotor.
      float maximumForce = maximumKilogramForce * gravityKilogramForce * 0.25f;
      float minimumForce = 0f;

      float totalThrust = 0f;
      for(int i = 0; i < rotors.Length; ++i) {
        float force = Mathf.Lerp(minimumForce, maximumForce, rotors[i].GetThrust());
        physics.AddForceAtPosition(transform.up * force, rotors[i].transform.position);
        // A sideways force along the rotor's right axis, signed by its yaw weight and applied off
        // centre, turns the body about its vertical axis.
        physics.AddForceAtPosition(rotors[i].transform.right * force * -weights[i].w, rotors[i].transform.position);
        totalThrust += force;
      }

      if(!string.IsNullOrEmpty(logFile)) {
        using(System.IO.StreamWriter file = System.IO.File.AppendText(logFile)) {
          file.WriteLine("{0}, {1}, {2}", height * 10f, thrustOutput, totalThrust * 1000f);
        }
      }
    }
  }

  /// <summary>
  /// Computes the same forces that FixedUpdate applies, summed into a net force and a torque about
  /// the drone's position, without touching the rigidbody.
  /// </summary>
  internal void ResultantRotorForceTorque(out Vector3 force, out Vector3 torque) {
    float gravityKilogramForce = -Physics.gravity.y;
    float maximumForce = maximumKilogramForce * gravityKilogramForce * 0.25f;
    float minimumForce = 0f;

    force = Vector3.zero;
    torque = Vector3.zero;
    for(int i = 0; i < rotors.Length; ++i) {
      float rotorForce = Mathf.Lerp(minimumForce, maximumForce, rotors[i].GetThrust());
      force += transform.up * rotorForce;
      float yawForce = rotorForce;
      force += rotors[i].transform.right * yawForce * -weights[i].w;
      torque += Vector3.Cross(rotors[i].transform.position - transform.position, transform.up * rotorForce);
      torque += Vector3.Cross(rotors[i].transform.position - transform.position, rotors[i].transform.right * yawForce * -weights[i].w);
    }
  }

  /// <summary>
  /// Enables altitude hold with a target one metre above the current position, unless altitude hold
  /// or failsafe is already on. Any running autopilot is cancelled first.
  /// </summary>
  internal void AutoLaunch() {
    CancelAutoPilotBehaviours();
    if(!flightMode.IsSet(FlightMode.Feature.Barometer) && !flightMode.IsSet(FlightMode.Feature.Failsafe)) {
      flightMode.Enable(FlightMode.Feature.Barometer);
      altitudeController.Reset();
      targetHeight = gameObject.transform.position.y + 1f;
    }
  }

  internal void AutoLand() {
    if(autoLand != null) {
      autoLand.enabled = true;
    }
    flightMode.Enable(FlightMode.Feature.Barometer);
  }

  internal void ReturnToHome() {
    if(returnToHome != null) {
      returnToHome.enabled = true;
    }
    flightMode.Enable(FlightMode.Feature.GPSHome);
  }

  /// <summary>
  /// Starts autoland and sets the failsafe flag. Simulate then ignores the sticks, keeps
  /// thrustOutput, and skips altitude hold and tilt correction.
  /// </summary>
  private void Failsafe() {
    if(autoLand != null) {
      autoLand.enabled = true;
    }
    if(!flightMode.IsSet(FlightMode.Feature.Failsafe)) {
      Debug.Log("Entering failsafe forced landing!");
      flightMode.Enable(FlightMode.Feature.Failsafe);
    }
  }

  /// <summary>
  /// After a failsafe landing, a full drone reset runs two seconds later unless Reset cancels it
  /// first. After a normal landing, altitude hold and autoland are turned off. DoDroneReset is
  /// invoked by its name string, so renaming it means changing that string here and in Reset.
  /// </summary>
  private void DroneLanded() {
    if(flightMode.IsSet(FlightMode.Feature.Failsafe)) {
      Invoke("DoDroneReset", 2f);
    }
    else {
      flightMode.Disable(FlightMode.Feature.Barometer);
      if(autoLand != null) {
        autoLand.enabled = false;
      }
    }
  }

  private void DoDroneReset() {
    DroneSelect ds = FindObjectOfType<DroneSelect>();
    if(ds != null) {
      ds.Reset();
    }
  }

  /// <summary>
  /// Thrust pulses of 1000..2000 map to 0..1, and other axes of -500..500 map to -1..1; InverseLerp
  /// clamps both. For example, thrust 1500 gives 0.5 and pitch 250 gives 0.5.
  /// </summary>
  internal void SetInput(ControlType type, float value) {
    float mapped = type == ControlType.Thrust ? Mathf.InverseLerp(1000, 2000, value) : Mathf.Lerp(-1f, 1f, Mathf.InverseLerp(-500, 500, value));
    switch(type) {
      case ControlType.Thrust: thrustInput = mapped; break;
      case ControlType.Yaw: yawInput = mapped; break;
      case ControlType.Pitch: pitchInput = mapped; break;
      case ControlType.Roll: rollInput = mapped; break;
    }
  }

  /// <summary>
  /// Thrust is a clamped pulse width and yaw is a bearing in degrees. Pitch sets both the target
  /// angle and the stunt override, while roll sets only the stunt override.
  /// </summary>
  internal void OverrideControl(ControlType type, float value) {
    switch(type) {
      case ControlType.Thrust: thrustOutput = Mathf.Clamp(value, minimumThrottle, maximumThrottle); break;
      case ControlType.Yaw: targetBearing = value; break;
      case ControlType.Pitch: targetPitch = value; overridePitch = value; break;
      case ControlType.Roll: overrideRoll = value; break;
    }
  }

  internal void Subscribe(ControlType type, UnityAction<float> updateFunction) {
    switch(type) {
      case ControlType.Thrust: thrustFeedback.AddListener(updateFunction); break;
      case ControlType.Yaw: yawFeedback.AddListener(updateFunction); break;
      case ControlType.Pitch: pitchFeedback.AddListener(updateFunction); break;
      case ControlType.Roll: rollFeedback.AddListener(updateFunction); break;
    }
  }

  /// <summary>
  /// Reports the inputs back in SetInput's units every frame, so a thrustInput of 0.5 is sent as
  /// 1500.
  /// </summary>
  private void Update() {
    thrustFeedback.Invoke(thrustInput * 1000f + 1000f);
    yawFeedback.Invoke(yawInput * 500f);
    pitchFeedback.Invoke(pitchInput * 500f);
    rollFeedback.Invoke(rollInput * 500f);
  }

  /// <summary>
  /// Thrust trim moves the altitude-hold target by a tenth of the adjustment and never below 0, so
  /// +5 raises it by 0.5.
  /// </summary>
  internal void Trim(ControlType type, float adjustment) {
    switch(type) {
      case ControlType.Thrust: targetHeight = Mathf.Max(targetHeight + adjustment / 10f, 0f); break;
      case ControlType.Yaw: yawTrim += adjustment; break;
      case ControlType.Pitch: pitchTrim += adjustment; break;
      case ControlType.Roll: rollTrim += adjustment; break;
    }
  }

  /// <summary>
  /// Chooses a barrel roll when already pitched more than 10 degrees either way, otherwise a flip.
  /// </summary>
  internal void DoStunt() {
    if(stunt != null) {
      if(Mathf.Abs(inertialMeasurementUnit.GetPitchInclination()) > 10f) {
        stunt.DoStunt(Stunt.Type.BarrelRoll);
      }
      else {
        stunt.DoStunt(Stunt.Type.Flip);
      }
    }
  }

  internal float GetRollInput() {
    return rollInput;
  }
}
