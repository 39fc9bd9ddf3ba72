/*
 * With a controller assigned, each frame shows videoNumber as two digits on Text or TextMeshPro.
 * While doRecord is set, it also shows the elapsed recording time as mm:ss; otherwise it shows
 * 00:00. The timer restarts from zero for each recording. Without a controller, nothing updates.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoCounterUI2016 : MonoBehaviour
{
	public bool UseTextMeshPro;
	public LiveViewPost2015Controller controllerPost2015;
	public Text clipCountText;
	public Text recordTimeText;
	public TMPro.TextMeshProUGUI clipCountTextPro;
	public TMPro.TextMeshProUGUI recordTimeTextPro;

	private float rcordingTime = 0;

	void Update()
	{
		if (controllerPost2015 != null) {
			if (UseTextMeshPro) {
				clipCountTextPro.text = string.Format ("{0:D2}", controllerPost2015.videoNumber);
			} else {
				clipCountText.text = string.Format ("{0:D2}", controllerPost2015.videoNumber);
			}

			if (controllerPost2015.doRecord) {
				rcordingTime += 1 * Time.deltaTime;
				// For example, 61.7 seconds truncates to 61 and shows as "01:01".
				int recordTimeInt = (int)rcordingTime;

				if (UseTextMeshPro) {
					recordTimeTextPro.text = string.Format ("{0:D2}:{1:D2}", recordTimeInt / 60, recordTimeInt % 60);
				} else {
					recordTimeText.text = string.Format ("{0:D2}:{1:D2}", recordTimeInt / 60, recordTimeInt % 60);
				}
			} else {
				rcordingTime = 0;

				if (UseTextMeshPro) {
					recordTimeTextPro.text = "00:00";
				} else {
					recordTimeText.text = "00:00";
				}
			}
		}
	}
}
