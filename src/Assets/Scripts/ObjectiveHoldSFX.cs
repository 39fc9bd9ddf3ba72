/*
 * Sets its AudioSource to loop at Start and stops it once keepPlaying becomes false.
 */
using UnityEngine;

// Loops the hold sound until keepPlaying is cleared.
[RequireComponent(typeof (AudioSource))]
public class ObjectiveHoldSFX : MonoBehaviour
{
    public bool keepPlaying = true;
    private AudioSource audio;

    void Start()
    {
        audio = GetComponent<AudioSource>();
        audio.loop = true;
    }

    void Update()
    {
        // This only stops playback; setting keepPlaying back to true does not restart it.
        if (!keepPlaying && audio.isPlaying)
        {
            audio.Stop();
        }
    }
}
