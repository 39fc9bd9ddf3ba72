/*
 * Reports tilt in degrees from -90 to 90, zero when the local axis is level.
 */
using UnityEngine;

public class InertialMeasurementUnit : MonoBehaviour 
{ 
	internal float GetRollInclination()
	{
		return Vector3.Angle(Vector3.up, transform.right) - 90;
	}

	internal float GetPitchInclination()
	{
		return Vector3.Angle(Vector3.up, transform.forward) - 90;
	}
}
