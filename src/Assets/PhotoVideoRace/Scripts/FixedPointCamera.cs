/*
 * A stationary camera that turns to track the drone and zooms with distance. At Start it picks the
 * child settings profile named after the drone's size and deactivates the other profiles. Each
 * physics step then sets the field of view from distance, moves an aim direction only when the
 * drone leaves a dead zone, and eases the actual rotation toward that aim under a turn-rate cap.
 * Collision audio volume is also scaled by distance.
 */
using UnityEngine;

public class FixedPointCamera : MonoBehaviour
{
  public Camera view;

  FixedCameraSettings currentSettings;

  public CollisionSFXController colSFX;

  Transform target;
  Quaternion currentDirectionTarget;
  float angularVelocity;
  float distance;

  void Start()
  {
    Control drone = FindObjectOfType<Control>();
    if (drone != null)
    {
      target = drone.transform;
      // If no child has that name, currentSettings stays null, every profile is deactivated and
      // FixedUpdate does nothing.
      Transform profileHolder = transform.Find(drone.size.ToString());
      if (profileHolder != null)
      {
        currentSettings = profileHolder.GetComponent< FixedCameraSettings>();
      }
      {
        foreach (FixedCameraSettings profile in GetComponentsInChildren< FixedCameraSettings>())
        {
          profile.gameObject.SetActive(profile == currentSettings);
        }
      }
    }
    currentDirectionTarget = transform.rotation;
  }
  void FixedUpdate()
  {
    if ((target != null) && (currentSettings != null))
    {
      Vector3 delta = target.position - transform.position;
      distance = delta.magnitude;
      view.fieldOfView = currentSettings.GetFieldOfViewForDistance(distance);

      Quaternion directionToTarget = Quaternion.LookRotation(delta.normalized);
      float angle = Quaternion.Angle(currentDirectionTarget, directionToTarget);
      // The dead zone scales with the current FOV; for example, 0.1 of 40 degrees is 4 degrees.
      // The aim moves only by the excess, which leaves the drone at the edge of the zone.
      float deadZoneAngle = currentSettings.deadZone * view.fieldOfView;
      if (angle > deadZoneAngle)
      {
        currentDirectionTarget = Quaternion.RotateTowards(currentDirectionTarget, directionToTarget, (angle - deadZoneAngle));
      }
      angle = Quaternion.Angle(transform.rotation, currentDirectionTarget);
      // The step toward the aim comes from SmoothDamp of 0 toward the remaining angle, with speed
      // capped by maximumTurnRate and a time step ten times the physics step.
      float angularRate = Mathf.SmoothDamp(0, angle, ref angularVelocity, currentSettings.smoothTime, currentSettings.maximumTurnRate, 10.0f * Time.fixedDeltaTime);
      transform.rotation = Quaternion.RotateTowards(transform.rotation, currentDirectionTarget, angularRate);
      
      // Volume falls in distance bands: full within 10, then 0.5, 0.1, and 0.01 beyond 20.
      if (distance <= 10f)
      {
        colSFX.audio.volume = 1.0f;
      }
      if (distance > 10f && distance < 15f)
      {
        colSFX.audio.volume = 0.5f;
      }
      if (distance > 15f && distance < 20f)
      {
        colSFX.audio.volume = 0.1f;
      }
      if (distance > 20f)
      {
        colSFX.audio.volume = 0.01f;
      }
    }
  }
}
