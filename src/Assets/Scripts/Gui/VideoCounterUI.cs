/*
 * Each frame shows LiveVideoView's clip count as two digits. While it reports recording, it shows
 * an mm:ss timer built from frame time, and otherwise it resets the timer to 00:00.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FullInspector;

public class VideoCounterUI : MonoBehaviour
{
	public Text clipCountText;
	public Text recordTimeText;
	
	private float rcordingTime = 0;

	void Update()
	{
		clipCountText.text = string.Format("{0:D2}", FindObjectOfType<LiveVideoView>().videos);

		if (FindObjectOfType<LiveVideoView>().videoIsRecording) {
			rcordingTime += 1 * Time.deltaTime;
			int recordTimeInt = (int)rcordingTime;
			recordTimeText.text = string.Format ("{0:D2}:{1:D2}", recordTimeInt / 60, recordTimeInt % 60);
		} else {
			rcordingTime = 0;
			recordTimeText.text = "00:00";
		}
	}
}
