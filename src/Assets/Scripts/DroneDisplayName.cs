/*
 * Holds a multiline display name for a drone, defaulting to Drone.
 */
using UnityEngine;

public class DroneDisplayName : MonoBehaviour
{
    [Multiline]
    public string displayName = "Drone";
}
