/*
 * A chase camera that, each physics step, puts itself behind and above the drone found at Start
 * and smooths its yaw toward the drone's heading. It lifts itself when the ground below is close.
 * The lift, stopGroundClip, is added to the next step's height, so height and measured ground
 * distance form a feedback loop.
 */
using UnityEngine;

public class FollowCam : MonoBehaviour
{
  Transform target;
  DroneSize controlDroneSize;
  public float stopGroundClip;
  public CollisionSFXController colSFX;

  public float distance = 2.0f;
  public float targetHeight = 1.0f;
  public float maximumTurnSpeed = 360.0f;
  public float smoothTime = 0.1f;
  float currentYaw;
  float turnRate;
  float vel;

  void Start()
  {
    target = FindObjectOfType<Control>().transform;
    controlDroneSize = FindObjectOfType<Control>().size;
    currentYaw = target.transform.rotation.eulerAngles.y;
  }
  void FixedUpdate()
  {
    if (colSFX != null)
    {
      colSFX.audio.volume = 1.0f;
    }
    // Per-size offsets overwrite the inspector values every step; any other size keeps the current
    // values.
    switch (controlDroneSize)
    {
      case DroneSize.Mini:
        distance = 0.66f;
        targetHeight = 0.2f;
        break;
      case DroneSize.Nano:
        distance = 0.6f;
        targetHeight = 0.2f;
        break;
      case DroneSize.Normal:
        distance = 1;
        targetHeight = 0.3f;
        break;
    }
    float targetYaw = target.rotation.eulerAngles.y;
    float deltaYaw = Mathf.DeltaAngle(currentYaw, targetYaw);
    transform.position = target.position;
    // Starting from targetYaw - deltaYaw, an unwrapped copy of the current yaw, keeps SmoothDamp
    // on the short way round, so 359 to 1 moves 2 degrees rather than 358.
    currentYaw = Mathf.SmoothDamp(targetYaw - deltaYaw, targetYaw, ref turnRate, smoothTime, maximumTurnSpeed);
    transform.rotation = Quaternion.Euler(0, currentYaw, 0);
    transform.Translate(Vector3.back * distance);
    transform.Translate(Vector3.up * (targetHeight + stopGroundClip));
    transform.rotation = Quaternion.LookRotation(target.position - transform.position);
    Ray ray = new Ray(transform.position, -transform.up);
    RaycastHit hit;
    float closestPoint = 1000f;
    if (Physics.Raycast(ray, out hit, 1000f))
    {
      closestPoint = Vector3.Distance(transform.position, hit.point);
    }
    // Ground closer than 1 unit sets a lift target between 0 and 1; for example, ground 0.25 below
    // gives 0.75. With no hit, or ground 1 or more away, the lift eases back toward 0 over about
    // half a second.
    float upNearness = Mathf.InverseLerp(1, 0, closestPoint);
    stopGroundClip = Mathf.SmoothDamp(stopGroundClip, upNearness, ref vel, 0.5f);
  }
}
