/*
 * Shows a map entry's name and passes clicks to onClick with the button itself. For GPS entries,
 * it also copies SaveLoadMap's loaded index into the scroller's selected entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapNameButtonUI : MonoBehaviour
{
	public Text text;
	public Action<MapNameButtonUI> onClick;
	public string location;
	public int index { get; set; }
	public bool isGPS = false;

	private SaveLoadMap saveLoadMap;
	private LoadedMapsScroller loadedMapScroller;

	void Awake() {
		// isGPS must be set before Awake, since the scene lookups happen only here.
		if (isGPS) {
			saveLoadMap = FindObjectOfType<SaveLoadMap>();
			loadedMapScroller = FindObjectOfType<LoadedMapsScroller>();
		}
	}

	public void SetMapName(string name)
	{
		text.text = name;
	}

	public void HandleClick()
	{
		if (onClick != null) {
			onClick (this);
		}

		if (isGPS) {
			loadedMapScroller.m_SelectedEntry = saveLoadMap.loadedMapIndex;
			Debug.Log ("SELECTED MAP: " + loadedMapScroller.m_SelectedEntry);
		}
	}
}
