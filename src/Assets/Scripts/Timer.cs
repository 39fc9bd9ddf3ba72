using UnityEngine;

// Challenge clock: counts seconds while timerActive and shows them on a LapTimer beside it.
public class Timer : MonoBehaviour
{
	public bool timerActive;
	public float timer;

	private LapTimer display;

	void Start ()
	{
		display = GetComponent<LapTimer> ();
	}

	void Update ()
	{
		if (timerActive) 
		{
			timer += Time.deltaTime;
		}

		if (display != null) 
		{
			display.SetTime (timer);
		}
	}
}
