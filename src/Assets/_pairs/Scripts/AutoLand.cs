/*
 * While enabled, runs a landing routine on the drone. It holds thrust at autoLandThrottle for ten
 * seconds, then drops it to 1000, plays the landed sound if a TXAudioController exists, and sends
 * DroneLanded to this object's components.
 */
using UnityEngine;
using System.Collections;

public class AutoLand : MonoBehaviour 
{
	private Control copter;
	private Barometer barometer;

	public float autoLandThrottle = 1400f;

	// Use this for initialization
	void Awake () 
	{
		copter = GetComponent<Control>();
		barometer = GetComponent<Barometer>();
	}

	void OnEnable()
	{
		// Started by its string name because StopCoroutine in OnDisable can only stop it by that
		// same name.
		StartCoroutine("landing");
	}
	
	void OnDisable()
	{
		StopCoroutine("landing");
	}

	void OnCollisionEnter( Collision collision )
	{
	}
	
	IEnumerator landing()
	{
		Debug.Log( "begin landing" );

		copter.OverrideControl(ControlType.Thrust, autoLandThrottle);
		
		yield return new WaitForSeconds(10);
		
		copter.OverrideControl(ControlType.Thrust, 1000f);
		
		if (FindObjectOfType (typeof(TXAudioController)) != null) 
		{
			FindObjectOfType<TXAudioController> ().gSfxLanded ();
		}
		
		if (copter != null) 
		{
			SendMessage ("DroneLanded");
		}
		Debug.Log( "end landing" );
	}
}
