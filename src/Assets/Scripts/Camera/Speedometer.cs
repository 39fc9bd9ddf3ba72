/*
 * Shows the controlled craft's ground speed in miles per hour to one decimal place, ignoring
 * vertical motion.
 */
using UnityEngine;
using UnityEngine.UI;

public class Speedometer : MonoBehaviour
{
    public Text text;
    private Control control;

	// Use this for initialization
	void Start ()
	{
		control = FindObjectOfType<Control>();
	}
	
	// Update is called once per frame
	void Update ()
	{
	    Vector3 velocity = control.physics.velocity;
        velocity.y = 0;
        // Zeroing y first keeps climbs and drops out of the reading; 10 m/s becomes 36 km/h, then
        // about 22.4 mph.
        float headingSpeedInKilometresPerHour = velocity.magnitude*3.6f;
        float kilometresPerHourToMilesPerHour = 0.621371f;
	    text.text = string.Format ("{0:N1}", headingSpeedInKilometresPerHour*kilometresPerHourToMilesPerHour);
    }

}
