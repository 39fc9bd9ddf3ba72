/*
 * At start, gives the assigned rigidbody an immediate velocity and spin that ignore its mass.
 */
using UnityEngine;

public class ApplyForce : MonoBehaviour 
{
	public Vector3 velocity;
	public Vector3 spin;

	public Rigidbody physics;

	// Use this for initialization
	void Start () 
	{
		physics.AddForce( velocity, ForceMode.VelocityChange );
		physics.AddTorque( spin, ForceMode.VelocityChange );
	}

}
