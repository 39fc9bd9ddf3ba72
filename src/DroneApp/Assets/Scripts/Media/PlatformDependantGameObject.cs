/*
 * Unity component whose public methods, meant for UI events, call WiFiManager or show the help
 * object.
 */
using UnityEngine;

public class PlatformDependantGameObject : MonoBehaviour
{
	public GameObject help;

	public void OpenWifi()
	{
		WiFiManager.ShowOsWiFiSettings ();
	}

	public void DisplayHelp()
	{
		// Throws if help is left unassigned.
		help.SetActive(true);
	}

	public void OpenSettings()
	{
		WiFiManager.ShowAndroidDataRoamingSettings ();
	}

	public void ButtonPress()
	{
		OpenWifi ();
	}
}
