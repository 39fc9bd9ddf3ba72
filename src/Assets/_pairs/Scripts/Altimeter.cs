/*
 * Shows control.height, read as hundredths of a metre, as whole feet and inches. For example, 250
 * gives 2.5 m, which is 8.2021 ft, so it shows 8' and 2".
 */
using UnityEngine;
using UnityEngine.UI;

public class Altimeter : MonoBehaviour 
{
	public Text feetText;
	public Text inchesText;
	
	private Control control;
	
	// Use this for initialization
	void Start () 
	{
		control = FindObjectOfType<Control>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		float metres = control.height / 100f;	
		float feetPerMetre = 3.28084f;
		int feet = Mathf.FloorToInt(metres * feetPerMetre);
		int inches = Mathf.FloorToInt(( metres * feetPerMetre - feet ) * 12f);
		feetText.text = string.Format("{0}'", feet);
		inchesText.text = string.Format("{0}\"", inches);
	}
}
