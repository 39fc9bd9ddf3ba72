/*
 * Each frame shows the scene LiveVideoView's photo count as two digits, so 7 shows as "07".
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FullInspector;

public class PhotoCounterUI : MonoBehaviour
{
	public Text countText;

	void Update()
	{
		int count = FindObjectOfType<LiveVideoView> ().photos;
		countText.text = string.Format ("{0:D2}", count); 
	}
}
