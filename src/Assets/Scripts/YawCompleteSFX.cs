/*
 * Plays its object's AudioSource each time YawComplete is called.
 */
using UnityEngine;

[RequireComponent(typeof (AudioSource))]
public class YawCompleteSFX : MonoBehaviour
{
    public void YawComplete()
    {
        GetComponent<AudioSource>().Play();
    }
}
