/*
 * Each frame shows the straight-line distance from a FenceRadiusController, converted from
 * centimetres to feet or metres, on legacy Text or TextMeshPro labels. The unit comes from a
 * static flag shared by every instance and set by UnitsSettingsUi. With no controller assigned,
 * the number shows dashes.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistanceIndicatorUI : MonoBehaviour 
{
	public bool UsingTextMeshPro;
	public Text numberText;
	public TMPro.TextMeshProUGUI numberTextPro;
	public Text unitsText;
	public TMPro.TextMeshProUGUI unitsTextPro;
	public FenceRadiusController controller;
	public static bool IsInFeet = true;

	// Update is called once per frame
	void Update () 
	{
		int? dist = null;

		if (controller) {
			dist = controller.straightLineDistanceCm;
		}

		if (UsingTextMeshPro) {
			if (unitsTextPro) {
				unitsTextPro.text = IsInFeet ? "ft" : "m";
			}
		}
		else {
			if (unitsText) {
				unitsText.text = IsInFeet ? "ft" : "m";
			}
		}

		if ( dist != null){
			// Feet use 0.0328084 per centimetre and metres use 0.01, and the result is truncated
			// toward zero. For example, 500 cm shows 16 ft (16.40) or 5 m.
			float conv = IsInFeet ? 0.0328084f : 0.01f;
			int d = (int)((float)dist * conv);

			if (UsingTextMeshPro) {
				if (numberTextPro) {
					numberTextPro.text = d.ToString ();
				}
			} else {
				if (numberText) {
					numberText.text = d.ToString ();
				}
			}
		} else {
			if (UsingTextMeshPro) {
				if (numberTextPro) {
					numberTextPro.text = "---";
				}
			} else {
				if (numberText) {
					numberText.text = "---";
				}
			}
		}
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
