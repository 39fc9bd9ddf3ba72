/*
 * Spawns a copy of the drone named by DroneSelect.selection at the origin and backs this camera
 * away by the model's largest renderer extent times distance. It then tilts the camera, gives the
 * model a spin and parents the model to the camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class DronePreview : MonoBehaviour
{
    public List<Transform> drones;

    public float tilt = 40;
    public float distance = 1.2f;

    void Start()
    {
        // If no drone matches the name, nothing is spawned and the camera stays where it is.
        Transform drone = drones.Find(theDrone => theDrone.name == DroneSelect.selection);
        if (drone != null)
        {
            Transform go = Instantiate<Transform>(drone);
            go.position = Vector3.zero;

            // Clone names still contain the prefab name, so Nano models get distance 2 here and a
            // field of view of 85 below.
            if (go.name.Contains("Nano"))
            {
                distance = 2;
            }

            // Get model scale
            float scale = 0;
            Renderer[] meshes = go.GetComponentsInChildren<Renderer>();
            foreach (Renderer mesh in meshes)
            {
                // The largest bounds extent length serves as the model size. For example, an
                // extent of 0.5 with distance 1.2 moves the camera back 0.6.
                scale = Mathf.Max(mesh.bounds.extents.magnitude, scale);
            }

            this.transform.Translate(Vector3.back * scale * distance);
            transform.rotation = Quaternion.Euler(tilt, 0, 0);

            Rigidbody rb = go.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.AddRelativeTorque(new Vector3(0, 0, 1), ForceMode.Impulse);
            }
            if (go.name.Contains("Nano"))
            {
                this.GetComponent<Camera>().fieldOfView = 85;
            }

            // Keeping the world position while parenting leaves the model where it is, but from
            // then on it moves with the camera.
            go.SetParent(this.transform, true);
        }
    }
}
