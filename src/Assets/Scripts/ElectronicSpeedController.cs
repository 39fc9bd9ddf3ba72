/*
 * Simulates one motor's speed controller. SetTargetSpeed maps a PWM-style input to a target RPM
 * and eases rpm toward it, using separate up, down and power-off filter factors computed in Start
 * from the physics step. Update turns rpm into a visual spin rate, switches between the plain
 * rotor and a blur effect, and sets the pitch and volume of the parent's audio. GetThrust reports
 * rpm as a 0..1 share of the RPM range.
 */
using UnityEngine;

public class ElectronicSpeedController : MonoBehaviour
{
  [Tooltip("the transform of the rotor blade for this controller")]
  public Transform rotorModel;
  [Tooltip("a prefab of the spinning rotor blade effect")]
  public Transform spinBladeTemplate;

  AudioSource droneAudio;
  Renderer    rotorRenderer;
  SpinBlur    blurRenderer;

  [Tooltip("seconds until 50% speed reached under load")]
  public float spinUpTime = 0.02f;
  [Tooltip("seconds until 50% speed reached under load")]
  public float spinDownTime = 0.01f;
  [Tooltip("time to 50% spin when off")]
  public float spinOff = 0.5f;
  /// <summary>
  /// These are computed once in Start from 0.5, each time setting and the Time.fixedDeltaTime value
  /// at that moment.
  /// </summary>
  float spinUpFactor;
  float spinDownFactor;
  float spinOffFactor;

  [Tooltip("maximum PWM signal speed")]
  public float maximumSpeed = 2000.0f;
  [Tooltip("minimum PWM signal speed")]
  public float minimumSpeed = 1000.0f;

  [Tooltip("maximum RPM")]
  public float maximumRPM = 10000.0f;
  [Tooltip("minimum RPM")]
  public float minimumRPM = 5000.0f;

  public float bladeDiameter = 0.10795f;
  public float alignment;

  public float rpm;
  public float spinRate;

  void Start()
  {
    droneAudio = transform.parent.GetComponent<AudioSource>();
    Reset();
    if (spinBladeTemplate != null && rotorModel != null)
    {
      Transform rotorSpinner = Instantiate(spinBladeTemplate, rotorModel.position, rotorModel.rotation);
      rotorSpinner.SetParent(rotorModel, true);
      // The blur is scaled to twice the blade diameter and rolled by alignment about its local z
      // axis.
      rotorSpinner.localScale = Vector3.one * bladeDiameter * 2.0f;
      rotorSpinner.localRotation = Quaternion.Euler(0, 0, alignment);
      blurRenderer = rotorSpinner.GetComponent<SpinBlur>();
      rotorRenderer = rotorModel.GetComponent<Renderer>();
    }
    spinUpFactor = MathsFunctions.CalculateComplementaryFilter(0.5f, spinUpTime, Time.fixedDeltaTime);
    spinDownFactor = MathsFunctions.CalculateComplementaryFilter(0.5f, spinDownTime, Time.fixedDeltaTime);
    spinOffFactor = MathsFunctions.CalculateComplementaryFilter(0.5f, spinOff, Time.fixedDeltaTime);
  }
  void Update()
  {
    if (rotorModel != null)
    {
      // Converts RPM to degrees per second; for example, 5000 rpm is 30000 deg/s.
      spinRate = (rpm * 360.0f) / 60.0f;
      // Below one revolution per second the plain rotor shows and the motor sound is muted.
      // rotorRenderer is touched only when blurRenderer exists.
      if (spinRate < 360)
      {
        if (blurRenderer != null)
        {
          rotorRenderer.enabled = true;
          blurRenderer.Show(false);
        }
        if (droneAudio != null)
        {
          // Pitch runs from 0.7 to 1.0 over 0..60000 deg/s, so 30000 gives 0.85.
          float lerp = Mathf.InverseLerp(0, 60000, spinRate);
          float pitch = Mathf.Lerp(0.7f, 1.0f, lerp);
          droneAudio.pitch = pitch;
          droneAudio.volume = 0.00f;
        }
      }
      else
      {
        if (blurRenderer != null)
        {
          // Between one and three revolutions per second both the blade and the blur show; above
          // that, only the blur shows.
          rotorRenderer.enabled = spinRate < 1080f;
          blurRenderer.Show(true);
          blurRenderer.speed = spinRate;
        }
        if (droneAudio != null)
        {
          float lerp = Mathf.InverseLerp(0, 60000, spinRate);
          float pitch = Mathf.Lerp(0.7f, 1.0f, lerp);
          droneAudio.pitch = pitch;
          droneAudio.volume = 0.25f;
        }
      }
      rotorModel.transform.Rotate(0, 0, spinRate * Time.deltaTime, Space.Self);
    }
  }
  internal void SetTargetSpeed(float target)
  {
    if (target > minimumSpeed)
    {
      // Inputs above minimumSpeed map linearly onto the RPM range; with the defaults, 1500 gives
      // 7500. A rise uses spinUpFactor and a fall uses spinDownFactor.
      float targetRPM = Mathf.Lerp(minimumRPM, maximumRPM, Mathf.InverseLerp(minimumSpeed, maximumSpeed, target));
      float factor = ((targetRPM > rpm) ? spinUpFactor : spinDownFactor);
      rpm = MathsFunctions.ApplyComplementaryFilter(rpm, targetRPM, factor);
    }
    else
    {
      // At or below minimumSpeed, rpm coasts toward 0 with the spinOff factor.
      rpm = MathsFunctions.ApplyComplementaryFilter(rpm, 0, spinOffFactor);
    }
  }
  internal float GetThrust()
  {
    // InverseLerp clamps, so any rpm under minimumRPM gives zero thrust and anything above
    // maximumRPM gives 1.
    return Mathf.InverseLerp(minimumRPM, maximumRPM, rpm);
  }
  internal void Reset()
  {
    // Start calls this after droneAudio is found, so the motor sound starts silent.
    rpm = 0.0f;
    if (droneAudio != null)
    {
      droneAudio.volume = 0;
      droneAudio.pitch = 0;
    }
  }
}
