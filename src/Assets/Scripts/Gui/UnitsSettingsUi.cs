/*
 * Holds the feet or metres choice, saves it in PlayerPrefs under IS_METERS (0 for feet, 1 for
 * metres), and copies it into the static IsInFeet flags of the distance, vertical speed and
 * geofence displays. Awake loads the choice, and a missing key reads as 0, meaning feet.
 */
using UnityEngine;

public class UnitsSettingsUi : MonoBehaviour
{

	const string IS_METERS = "IS_METERS";

	static bool m_IsInFeet = true;

	public GameObject FeetDisabledObj;
    public GameObject MetersDisabledObj;

	void Awake()
	{
		m_IsInFeet = PlayerPrefs.GetInt (IS_METERS) == 0;
		Debug.Log("is in feet " + m_IsInFeet);

		UpdateUi ();
	}

	public void ChangeUnits ()
	{
		m_IsInFeet = !m_IsInFeet;

		UpdateUi ();
	}

	public void ResetUnits ()
	{
		m_IsInFeet = true;

		UpdateUi ();
	}

	private void UpdateUi ()
	{
		// The feet overlay is active when metres are chosen, and the metres overlay when feet are
		// chosen.
		if (FeetDisabledObj) {
			FeetDisabledObj.SetActive (!m_IsInFeet);
		}

		if (MetersDisabledObj) {
			MetersDisabledObj.SetActive (m_IsInFeet);
		}

		DistanceIndicatorUI.IsInFeet = m_IsInFeet;
		VerticalSpeedIndicatorUI.IsInFeet = m_IsInFeet;
		GeofenceRadiusSetting.IsInFeet = m_IsInFeet;

		int val = m_IsInFeet ? 0 : 1;
		PlayerPrefs.SetInt (IS_METERS, val);
	}
}
