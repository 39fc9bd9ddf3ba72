/*
 * Pulses an Image's colour toward highlight. The Normal type pulses continuously. The Timed type
 * waits a random 8 to 15 seconds, pulses for two seconds and returns to white. Resetting doOnce
 * lets Update start the coroutine again, so the timed pulse repeats indefinitely.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ButtonPulse : MonoBehaviour 
{
	public PulseType type;
	public Color highlight;
	
	private Image button;
	private Color lerpedColor = Color.white;
	private bool done = true;
	private bool doOnce = true;
	
	// Use this for initialization
	void Start () 
	{
		button = gameObject.GetComponent<Image>();	
	}

	// Update is called once per frame
	void Update () 
	{
		if (button != null)
		{
			if (type == PulseType.Normal)
			{
				// The lerp factor runs from 0 to 0.5 and back each second, so the colour only
				// reaches halfway toward highlight.
				lerpedColor = Color.Lerp(Color.white, highlight, Mathf.PingPong(Time.time, 0.5f));
				button.color = lerpedColor;
			}
			
			if (type == PulseType.Timed)
			{
				if (doOnce)
				{
					StartCoroutine("TimedPulse");
					doOnce = false;
				}
			}
			if (!done)
			{
				lerpedColor = Color.Lerp(Color.white, highlight, Mathf.PingPong(Time.time, 0.5f));
				button.color = lerpedColor;
			}
		}
	}

   IEnumerator TimedPulse()
   {
		int randomNum = 0;
		// The integer Range excludes its upper bound, so the wait is a whole number of seconds
		// from 8 to 15.
		randomNum = Random.Range(8, 16);
		yield return new WaitForSeconds(randomNum);

		done = false;
       
		yield return new WaitForSeconds(2);
		done = true;
		StopCoroutine("TimedPulse");		
		button.color = Color.white;
		doOnce = true;
		
   }
}
