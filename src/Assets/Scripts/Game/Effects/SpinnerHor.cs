/*
 * Spins the object about its local Y axis at speedHor degrees per second.
 */
using UnityEngine;

public class SpinnerHor : MonoBehaviour {

	public float speedHor;

	void Update () {
		transform.Rotate (Vector3.up * Time.deltaTime * speedHor);
	}

}
