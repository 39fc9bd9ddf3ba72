/*
 * Tilts this object from device tilt, using the Horizontal and Vertical axes when there is no
 * accelerometer. Each frame it eases toward a target rotation.
 */
using UnityEngine;

public class GyroTilt : MonoBehaviour {

    float gyroX = 0;
    float gyroY = 0;

    public float offset = 0;

    public float minX = 20;
    public float maxX = 40;

    public float minY = -15;
    public float maxY = 15;

    public float smoothTime = 0.1f;

    public float sensitivity = 1;
    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {

        gyroX = Input.GetAxisRaw("Horizontal");
        gyroY = Input.GetAxisRaw("Vertical");


        if (SystemInfo.supportsAccelerometer)
        {
            var v = Input.acceleration;
            gyroX = v.x;
            gyroY = v.z;
        }


        // Sideways input drives yaw and the second input drives pitch. Example: x at 0 with
        // sensitivity 1 gives t1 0.5 and a yaw of 0. A z of 1 gives a pitch of maxX 40 plus
        // offset.
        float t1 = Mathf.InverseLerp(-1, 1, gyroX * sensitivity);

        float t2 = Mathf.InverseLerp(-1, 1, gyroY * sensitivity);

        float xSet = Mathf.Lerp(minX, maxX, t2);
        float ySet = Mathf.Lerp(minY, maxY, t1);



        Quaternion q = Quaternion.Euler(xSet + offset, ySet, 0);

        // A fixed fraction per frame makes the easing speed depend on frame rate.
        transform.rotation = Quaternion.Slerp(transform.rotation, q, smoothTime);

    }


}
