/*
 * Each physics step, applies a torque to the joint set by the last SetPower call.
 */
using UnityEngine;

// Drives the SwivelJoint on its object: power 0..1, 0.5 = no torque.
public class SimpleMotor : MonoBehaviour {
  public float maximumTorque = 1f;

  private SwivelJoint joint;
  private float power = 0.5f;

  private void Awake() {
    joint = GetComponent<SwivelJoint>();
  }

  public void SetPower(float power) {
    this.power = power;
  }

  public float GetAngle() {
    return joint.GetAngle();
  }

  private void FixedUpdate() {
    // A power of 0 gives -maximumTorque and 1 gives +maximumTorque; Mathf.Lerp clamps power values
    // outside 0..1.
    joint.AddTorque(Mathf.Lerp(-maximumTorque, maximumTorque, power));
  }
}
