/*
 * While the linked PhotoTarget is recording, casts a ray each frame from the FirstPersonCamera
 * object along its forward axis. If the ray's first hit is this object's collider, beenSeen is
 * set; nothing here resets it.
 */
using UnityEngine;

public class CastleRayCastTarget : MonoBehaviour
{
    public PhotoTarget photo;
    public bool beenSeen;

    private void Update()
    {
        if (photo.isRecording)
        {
            UpdateVeiw();
        }
    }

    private void UpdateVeiw()
    {
        // Turning off the PhotoBit child's collider stops it from being the first hit and blocking
        // the ray.
        photo.transform.Find("PhotoBit").GetComponent<Collider>().enabled = false;

        if (GameObject.Find("FirstPersonCamera") != null)
        {
            Ray ray = new Ray(GameObject.Find("FirstPersonCamera").transform.position, GameObject.Find("FirstPersonCamera").transform.forward);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.gameObject == gameObject)
                {
                    beenSeen = true;
                }
            }
        }

    }
}
