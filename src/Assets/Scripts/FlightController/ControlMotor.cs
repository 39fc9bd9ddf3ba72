/*
 * Sets a motor's power from an input axis remapped to 0..1.
 */
using UnityEngine;

public class ControlMotor : MonoBehaviour {
  public SimpleMotor motor;

  public string axis;

  private void Update() {
    motor.SetPower(Mathf.InverseLerp(-1f, 1f, Input.GetAxis(axis)));
  }
}
