/*
 * Turns a swivel joint under torque within a minimum-to-maximum arc, stopping dead at either end.
 */
using UnityEngine;


public class LimitedSwivelJoint : SwivelJoint 
{ 
	[Range(0,360)]
	public float minimumAngle = 0;

	public SwivelJointPhysics physics = new SwivelJointPhysics();

	[Range(0, 360)]
	public float maximumAngle = 90; 

	[Range(0, 1)]
	public float start = 0.5f;

	void Start()
	{
		// Repeat keeps the arc positive when it crosses 0: min 300 and max 60 give 120, so start
		// 0.5 places the joint at 360.
		float difference = Mathf.Repeat(maximumAngle - minimumAngle, 360);
		SetAngle(minimumAngle + (difference * start));
	}

	internal override void AddTorque(float force)
	{ 
		physics.AddTorque(force);  
	}
	
	void FixedUpdate()   
	{   
		physics.UpdateSpin(Time.deltaTime); //Update speed with drag 
 
		float turn = physics.CalculateTurn(Time.deltaTime); //Calculate base roataion

		float angle = base.angle;
		float newAngle = angle;  
  
		// If this step's turn exceeds the shortest distance to the limit, the joint snaps there
		// and loses its spin; at 80 with max 90, a turn of 15 stops at 90.
		if(turn > 0 && turn > Mathf.Abs(Mathf.DeltaAngle(angle, maximumAngle))) //if past the end 
		{
			newAngle = maximumAngle;
			physics.spin = 0;
		}
		else if(turn < 0 && turn < -Mathf.Abs(Mathf.DeltaAngle(angle, minimumAngle))) //if past the end 
		{ 
			newAngle = minimumAngle;
			physics.spin = 0;
		}
		else
		{
			newAngle = Mathf.Repeat(angle + turn, 360); //Add turn!
		}

		SetAngle(newAngle); 
	}

	internal float GetMinimumAngle()
	{
		return minimumAngle;
	}

	internal float GetMaximumAngle()
	{
		return maximumAngle;
	}

	internal override float GetAngle()
	{
		return angle;
	} 
}
