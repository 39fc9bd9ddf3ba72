/*
 * Stops the shared JSONInstance thread when the application quits.
 */
using UnityEngine;
 
public class JSONThreadCloser : MonoBehaviour 
{
	void OnApplicationQuit() 
	{
		Debug.Log("Thread closer");
		JSONInstance obj = JSONInstance.GetInstance();

		obj.StopThread();
	}
}
