/*
 * Holds one ladder rung's pitch value, which PitchLadder fades by distance.
 */
using UnityEngine;
using UnityEngine.UI;

public class PitchAngleDisplay : MonoBehaviour
{
    public int number;
}
