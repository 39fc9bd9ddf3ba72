/*
 * Logs the name of each object that collides with this one, with the game time.
 */
using UnityEngine;

public class DetectHit : MonoBehaviour {

	void OnCollisionEnter(Collision collision) {
        Debug.LogFormat("{0} bounce @ {1}", collision.gameObject.name, Time.time);
    }
}
