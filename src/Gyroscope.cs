/*
 * Reports the Rigidbody's angular velocity in degrees per second per axis, mapping z to roll, x to
 * pitch and y to yaw.
 */
using UnityEngine;

public class Gyroscope : MonoBehaviour {

    Rigidbody physics;

	// Use this for initialization
	void Start () {
        physics = GetComponent<Rigidbody>();
    }

    internal float GetRollVelocity()
    {
        return physics.angularVelocity.z * Mathf.Rad2Deg;
    }

    internal float GetPitchVelocity()
    {
        return physics.angularVelocity.x * Mathf.Rad2Deg;
    }

    internal float GetYawVelocity()
    {
        return physics.angularVelocity.y * Mathf.Rad2Deg;
    }

}
