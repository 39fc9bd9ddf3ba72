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

		int tLength = indicationGameObjects.Length;
		float tPercent = Mathf.InverseLerp(0, 31, telemetryVal);
		float tFloat = Mathf.Lerp(0.0f, 4.0f, tPercent);
		int tInt = (int)tFloat;

		foreach (var go in indicationGameObjects) 
		{
			go.SetActive(false);
		}

		indicationGameObjects[tInt].SetActive(true);
	}
}
