/*
 * Shows seconds since startup as rounded mm:ss, so 125.6 s becomes 02:06.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDTimer : MonoBehaviour
{

	public Text text;

	void Update ()
	{
		int seconds = Mathf.RoundToInt(Time.time);
		int minutes = seconds / 60;
		text.text = string.Format("{0:D2}:{1:D2}", minutes, seconds % 60 );
	}
  
}
