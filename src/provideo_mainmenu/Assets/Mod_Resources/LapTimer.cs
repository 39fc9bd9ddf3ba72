/*
 * Writes a time in seconds to timeText as minutes:seconds, rounded to whole seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class LapTimer : MonoBehaviour 
{
	public Text timeText;

	internal void SetTime(float time)
	{
		int seconds = Mathf.RoundToInt(time);
		int minutes = seconds / 60;
		timeText.text = string.Format("{0:D2}:{1:D2}", minutes, seconds % 60);
	}  
}
