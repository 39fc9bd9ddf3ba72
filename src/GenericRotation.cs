/*
 * Spins the object each frame about its local axes, at each enabled axis's speed in degrees per
 * second.
 */
using UnityEngine;

public class GenericRotation : MonoBehaviour {

    public float xSpeed, ySpeed, zSpeed;

    public bool x, y, z;

	// Update is called once per frame
	void Update () {

        float xSet = 0;
        float ySet = 0;
        float zSet = 0;

        if (x)
            xSet = 1 * Time.deltaTime * xSpeed;
        if (y)
            ySet = 1 * Time.deltaTime * ySpeed;
        if (z)
            zSet = 1 * Time.deltaTime * zSpeed;

        transform.Rotate(xSet, ySet, zSet);

    }
}
