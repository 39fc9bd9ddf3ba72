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
		
		float m = control.height / 100f;	
		float f = 3.28084f;
		int ff = Mathf.FloorToInt(m * f);
		int ii = Mathf.FloorToInt(( m * f - ff ) * 12f);
		feetText.text = string.Format("{0}'", ff);
		inchesText.text = string.Format("{0}\"", ii);
	}
}
