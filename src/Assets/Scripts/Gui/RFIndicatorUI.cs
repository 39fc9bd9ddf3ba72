/*
 * Once per second, takes RF strength from the MAVLink link, or from JSON telemetry if that link is
 * unset. It maps 0–31 onto bar levels and shows only that bar.
 */
using UnityEngine;

public class RFIndicatorUI : MonoBehaviour
{
	public GameObject[] indicationGameObjects;
	public MavlinkFlightComms mavlinkComms;

	void Start()
	{
		InvokeRepeating ("UpdateAtIntervals", 0.1f, 1);
	}

	void UpdateAtIntervals()
	{
		int telemetryVal;

		if (mavlinkComms) {
			telemetryVal = mavlinkComms.rfStrength;
		} else {
			telemetryVal = JSONInstance.GetInstance().Telemetry_RF_Strength;
		}

		float strength01 = Mathf.InverseLerp(0, 31, telemetryVal);
		// A reading of 31 or more gives index 4, so five objects are needed.
		float indicationLevelFloat = Mathf.Lerp(0.0f, 4.0f, strength01);
		int indicationLevelInt = (int)indicationLevelFloat;

		foreach (var go in indicationGameObjects) 
		{
			go.SetActive(false);
		}

		indicationGameObjects[indicationLevelInt].SetActive(true);
	}
}
