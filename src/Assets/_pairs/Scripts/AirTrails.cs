/*
 * Fades a trail in as the controlled drone's horizontal speed rises, by setting the alpha of the
 * trail material's _TintColor every frame.
 */
using UnityEngine;

public class AirTrails : MonoBehaviour {
	
	private Control control;
	private float alpha;

	// Use this for initialization
	void Start () 
	{
		control = FindObjectOfType<Control> ();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (control != null)
		{
			Vector3 v = control.physics.velocity;
			v.y = 0;
			float kph = v.magnitude * 3.6f;
			float mph = kph * 0.621371f;
			// Speed in m/s is converted to kph and then to mph. Alpha ramps from 0 at 10 mph to
			// 0.3 at 12 mph, so 11 mph gives 0.15, and it is clamped outside that range.
			alpha = Mathf.Lerp(0.0f, 0.3f, Mathf.InverseLerp(10.0f, 12.0f, mph));
			Material lineMat = GetComponent<TrailNoBillboard> ().material;
			lineMat.SetColor("_TintColor", new Color(1.0f, 1.0f, 1.0f, alpha));
		}
	}
}
