/*
 * Shows lapCount and maxLaps as "n / max" every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LapCounter : MonoBehaviour
{
	public int lapCount;
	public int maxLaps;
	public Text text;

    void Update () 
    {
        text.text = lapCount + " / " + maxLaps;
    }

}
