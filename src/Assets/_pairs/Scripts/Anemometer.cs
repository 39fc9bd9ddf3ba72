/*
 * Shows the wind strength as text with one decimal place and turns a UI arrow to point along the
 * wind as seen from the camera. The arrow is hidden when there is no wind or no Wind object.
 */
using UnityEngine;
using UnityEngine.UI;

public class Anemometer : MonoBehaviour 
{
	public Text speed;
	
	public RectTransform arrow;

	private Wind wind;
	
	// Use this for initialization
	void Start () 
	{
		wind = FindObjectOfType (typeof(Wind)) as Wind;
	}
	
	// Update is called once per frame
	void Update () 
	{
		float mag = 0f;

		if (wind != null)
		{
			mag = wind.wind.magnitude;
		}

		if (mag > 0)
		{
			arrow.gameObject.SetActive (true);
			speed.text = string.Format ("{0:N1}", mag);

			Camera cam = FindObjectOfType (typeof(Camera)) as Camera;
			if (cam != null && wind != null) 
			{
				Vector3 windVector = cam.transform.InverseTransformDirection (wind.wind);
				Quaternion toRot = Quaternion.LookRotation (windVector);
				// The wind is converted into camera space so the arrow follows the view. Its yaw
				// is negated for on-screen rotation and offset by a fixed -45 degrees.
				arrow.rotation = Quaternion.Euler (0.0f, 0.0f, -45f - toRot.eulerAngles.y);
			}
		}
		else
		{
			speed.text = "0.0";
			arrow.gameObject.SetActive (false);
		}
	}
}
