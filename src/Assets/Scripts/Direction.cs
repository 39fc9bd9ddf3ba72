/*
 * Rotates a UI rectangle like a compass needle to show which way the Control object faces relative
 * to the camera.
 */
using UnityEngine;

public class Direction : MonoBehaviour
{
    public RectTransform rectangle;
    Control control;

	// Use this for initialization
	void Start () {
        control = FindObjectOfType<Control>();
	}
	
	// Update is called once per frame
	void Update () {
        Camera cam = FindObjectOfType<Camera>();
        if (cam != null && control != null)
        {
            // Converting to camera space makes the yaw relative to the view, and negating it turns
            // the flat rectangle about z.
            Vector3 direction = cam.transform.InverseTransformDirection(control.transform.forward);
            Quaternion rotation = Quaternion.LookRotation(direction);
            rectangle.localRotation = Quaternion.Euler(0, 0, -rotation.eulerAngles.y);
        }
    }
}
