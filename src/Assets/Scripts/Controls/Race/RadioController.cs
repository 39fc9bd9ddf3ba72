using UnityEngine;

public class RadioController : MonoBehaviour {

    [Tooltip("maximum distance from controller to copter in m")]
    public float maximumRange= 61f;

    /* returns true if position given is further away than maximum range */
    internal bool OutOfRange(Vector3 position)
    {
       return Vector3.Distance(transform.position, position) > maximumRange;
       
    }

    /* returns true if position given is further away than maximum range Minus 15m */
    internal bool WarningZone(Vector3 position)
    {
        return Vector3.Distance(transform.position, position) > (maximumRange-15f);

    }

    /* returns true if position given is less far away than maximum range Minus 15m */
    internal bool SafeZone(Vector3 position)
    {

        return Vector3.Distance(transform.position, position) < (maximumRange-15f);

    }
}
