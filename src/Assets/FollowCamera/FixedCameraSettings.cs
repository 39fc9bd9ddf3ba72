/*
 * Holds tuning for one fixed-point camera profile: the field-of-view range and a curve mapping
 * distance onto it, plus the turn-rate cap, dead zone and smoothing time that the camera reads
 * every physics step.
 */
using UnityEngine;

public class FixedCameraSettings : MonoBehaviour
{
  public float minimumFieldOfView = 22.0f;
  public float maximumFieldOfView = 45.0f;
  public AnimationCurve fieldOfView = new AnimationCurve();

  public float minimumDistance = 1.0f;
  public float maximumDistance = 100.0f;

  [Tooltip("Maximum pan / tilt in degrees per second")]
  [Range(1, 360)]
  public float maximumTurnRate = 90;
  [Tooltip("Camera dead zone as a proportion of the field of view")]
  [Range(0, 1)]
  public float deadZone = 0.1f;
  [Tooltip("Time to smooth out movement")]
  [Range(0, 1)]
  public float smoothTime = 0.1f;

  /// <summary>
  /// Distance is clamped into 0..1 between the distance bounds, reshaped by the curve and mapped
  /// onto the FOV range. For example, 50.5 with the defaults gives 0.5, which a curve returning its
  /// input turns into 33.5 degrees.
  /// </summary>
  internal float GetFieldOfViewForDistance(float distance)
  {
    float proportion = Mathf.InverseLerp(minimumDistance, maximumDistance, distance);
    float mapping = fieldOfView.Evaluate(proportion);
    return Mathf.Lerp(minimumFieldOfView, maximumFieldOfView, mapping);
  }
}
