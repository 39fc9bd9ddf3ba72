/*
 * Each frame reads altitude, altitude difference and update frequency from JSONInstance telemetry.
 * Altitude is converted from centimetres to feet or metres and clamped at zero. Vertical speed is
 * the absolute scaled difference divided by the frequency, shown to two decimals and as the image
 * fill. It also raises the controller's maxAltitude to the highest altitude seen and writes the
 * unit label.
 */
using UnityEngine;
using UnityEngine.UI;

public class VerticalSpeedIndicatorUI : MonoBehaviour 
{
	private float lastAlt = 0;
	private float altDifference = 0;
	private float altFreq = 0;
	public bool UseTextMeshPro;
	public Text value;
	public Text currentAltitiude;
	public TMPro.TextMeshProUGUI valuePro;
	public TMPro.TextMeshProUGUI currentAltitiudePro;
	public Text UnitText;
	public TMPro.TextMeshProUGUI UnitPro;
	public LiveViewPost2015Controller controller;
	public static bool IsInFeet = true;

	private float m_PreviousAltitude;
	private float altitude = -1;

	// Update is called once per frame
	void Update () 
	{
		UpdateAltitude();
	}

	void UpdateAltitude()
	{	
		// For example, 1000 cm becomes 32.8 ft or 10 m.
		float conv = IsInFeet ? 0.0328084f : 0.01f;

		altitude = JSONInstance.GetInstance().Telemetry_Altitude * conv;
		if (altitude < 0) 
		{
			altitude = 0;
		}
		

		altDifference = JSONInstance.GetInstance().Telemetry_AltitudeDifference / 30f;
		altFreq = JSONInstance.GetInstance().Telemetry_UpdateFrequency;
		
		// A frequency of zero or less gives 0 rather than dividing by it. For example, a
		// difference of 300 gives 10, times 0.681818 is 6.818, and divided by a frequency of 2
		// this shows "3.41".
		float altToShow = altFreq > 0 ? altDifference * 0.681818f / altFreq : 0;
		altToShow = Mathf.Abs(altToShow);

		// Speeds map over 0 to 20 and are clamped, so 3.41 fills 0.17 and anything above 20 fills
		// completely.
		float altPercent = Mathf.InverseLerp(0, 20, altToShow);
		GetComponent<Image>().fillAmount = altPercent;

		if (UseTextMeshPro) {
			if (valuePro != null)
				valuePro.text = altToShow.ToString("N2");
			if (currentAltitiudePro != null)
				currentAltitiudePro.text = altitude.ToString ("N1");
		} else {
			if (value != null)
				value.text = altToShow.ToString("N2");
			if (currentAltitiude != null)
				currentAltitiude.text = altitude.ToString ("N1");
		}

		controller.maxAltitude = Mathf.Max (controller.maxAltitude, altitude);

		if (UseTextMeshPro) {
			if (UnitPro != null)
				UnitPro.text = IsInFeet ? "ft" : "m";
		}
		else {
			if (UnitText != null)
				UnitText.text = IsInFeet ? "ft" : "m";
		}

		lastAlt = altitude;
	}

	public void ChangeMeasuremntUnit ()
	{
		IsInFeet = !IsInFeet;
	}

	public void ResetMeasuremntUnit ()
	{
		IsInFeet = true;
	}
}
