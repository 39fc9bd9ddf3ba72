/*
 * Returns a unit vector pointing back toward the fence centre for positions beyond radius,
 * otherwise zero.
 */
using UnityEngine;

public class GeoFence : MonoBehaviour {
	public float radius = 50;
    

    internal Vector3 GetAdjustmentVector(Vector3 position)
    {
        Vector3 adjustmentVector = Vector3.zero;

        if (Vector3.Distance(position, transform.position) > radius)
        {
            adjustmentVector = (transform.position - position).normalized;
        }

        return adjustmentVector;
    }
}
