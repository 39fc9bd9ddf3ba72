/*
 * Each physics step, pushes the rigidbody along x with a force scaled from the PID output for its
 * x position and 100.
 */
using UnityEngine;

public class Dolly : MonoBehaviour {

    public Rigidbody physics;
    public PIDController controller;
    public float kilogramsForce = 10;

	void FixedUpdate () {

        var gravity_acceleration = -Physics.gravity.y;
        
        var value = controller.Evaluate(transform.position.x, 100);
        // The output is clamped to -1000..1000 and mapped linearly to ±kilogramsForce. For
        // example, 500 gives 5 with the default of 10.
        var force = Mathf.Lerp(-kilogramsForce, kilogramsForce, Mathf.InverseLerp(-1000, 1000, value));
        var gravity_relative_force = force * gravity_acceleration;
        physics.AddForce(gravity_relative_force * 10, 0, 0);
	}
}
