/*
 * Rotates the object about its local Z axis at speed degrees per second while pSpin is true.
 */
using UnityEngine;

public class SpinProps : MonoBehaviour
{
    public float speed = 1;
    float timer;
    public bool pSpin = true;

    void Update()
    {
        if (pSpin)
        {
            transform.Rotate(0, 0, speed * Time.deltaTime);
        }
    }
}
