using UnityEngine;

public class LookAtObject : MonoBehaviour 
{

	void Update () 
	{
		if(GameObject.Find("FirstPersonCamera") != null)
		{
			Transform target = GameObject.Find("FirstPersonCamera").transform;   //Find target
			Vector3 targetDir = target.position - transform.position;   //Set target's position
			targetDir.y = 0.0f;  //For UI look straight, not up and down
			Quaternion rotate = Quaternion.LookRotation(targetDir);  // determine the rotation to look at the target's position
			transform.rotation = Quaternion.Slerp(transform.rotation, rotate, Time.deltaTime * 10); //Change rotation
		}
	}

}
