/*
 * Steers a camera rig toward a target each frame, with a PID controller driving each of the yaw,
 * pitch and zoom motors, and copies the zoom joint's angle into the camera's field of view. Any
 * axis whose joint is unassigned is skipped.
 */
using UnityEngine;

public class LookAtCam : MonoBehaviour
{
	public SimpleMotor yawJoint;
	public SimpleMotor pitchJoint;
	public SimpleMotor zoomJoint;
	public Camera cam;

	public Transform target;

	public PIDController yawController;
	public PIDController pitchController; 
	public PIDController zoomController;

	public float viewFillTarget = 0.5f; 


	void Update()
	{  
		if(target != null)
		{
			Vector3 to = target.position - transform.position; 
			to = to.normalized;  
			
			Vector3 from = transform.forward;

			//Yaw control
			if(yawJoint != null)
			{
				float fromYaw = Mathf.Atan2(from.x,from.z) * Mathf.Rad2Deg;
				float toYaw = Mathf.Atan2(to.x,to.z) * Mathf.Rad2Deg;

				// Passing toYaw - yawDiff gives the current yaw unwrapped to within 180 degrees of
				// the target: going from 170 to -170, yawDiff is 20 and the controller sees -190,
				// a 20-degree error rather than 340.
				float yawDiff = Mathf.DeltaAngle(fromYaw, toYaw);

				yawController.target = toYaw;
				yawJoint.SetPower(yawController.Evaluate(toYaw - yawDiff, 45f) + 0.5f);
			} 


			if(pitchJoint != null)
			{
				from = cam.transform.forward;
				float fromPitch = -Mathf.Asin(from.y) * Mathf.Rad2Deg;
				float toPitch = -Mathf.Asin(to.y) * Mathf.Rad2Deg;

				pitchController.target = toPitch;
				pitchJoint.SetPower(pitchController.Evaluate(fromPitch, 45f) + 0.5f);
			}

			if(zoomJoint != null)
			{
				float dist = Vector3.Distance(transform.position, target.position);


				Renderer renderer = target.GetComponentInChildren<Renderer>();
				if(renderer != null && dist > 0.01f)
				{ 

					float localAngle = zoomJoint.transform.localRotation.eulerAngles.z;

					float rendererDistMax = renderer.bounds.extents.magnitude; 
					// This is twice the half-angle subtended by the bounds radius, enlarged by
					// 1/viewFillTarget; radius 1, fill 0.5 and distance 4 give 2·atan(0.5), about
					// 53 degrees.
					float maxAngle = Mathf.Atan(rendererDistMax / viewFillTarget / dist) * Mathf.Rad2Deg * 2;
					float zoomDiff = Mathf.DeltaAngle(localAngle, maxAngle);

					zoomController.target = maxAngle;
					zoomJoint.SetPower(zoomController.Evaluate(maxAngle - zoomDiff, 20f) + 0.5f);
					cam.fieldOfView = zoomJoint.GetAngle();
				}


			}
		}

	}

}
