/*
 * Shows or hides the drone's guard object, and adds the guards' mass to a base mass only while
 * they are active.
 */
using UnityEngine;

public class DroneGuardController : MonoBehaviour {

    public GameObject guards;
    [Tooltip(@"in Kg")]
    public float mass = 0.008f;

    public void ToggleGuards(bool b)
    {
        if (guards != null)
        {
            guards.SetActive(b);
        }
    }

    internal float AddMass(float baseMass)
    {
        // For example, a base of 0.05 with the guards active returns 0.058.
        float mass = baseMass;
        if (guards != null && guards.activeSelf)
        {            
            mass += this.mass;
        }
        return mass;
    }
}
