/*
 * Plays a random tilt clip whenever the Control's roll input moves more than 0.8 away from the
 * roll recorded at the last clip, then records the new roll as the reference.
 */
using UnityEngine;

public class DroneAudioController : MonoBehaviour {

    public AudioSource audioSource;
    public AudioClip[] tiltClips;
    public float recordedRoll;
    bool canPlay;
    public float x;

    public TouchControl touch;

    // Use this for initialization
    void Start () {
        // At Start, x is still 0, so the first reference roll is 0.
        RecordRoll();
	}
	
	// Update is called once per frame
	void Update () {
        
        if (GetComponent<Control>() != null)
        {
            x = GetComponent<Control>().GetRollInput();

            // For example, with recordedRoll 0, a roll of 0.9 plays a clip and becomes the new
            // reference, while 0.5 does not.
            if (x > recordedRoll + 0.8f || x < recordedRoll - 0.8f)
            {
                PlaySound();
            }
        }
    }

    void PlaySound()
    {
        canPlay = false;

        int randomSound = Random.Range(0, tiltClips.Length);

        GetComponent<AudioSource>().PlayOneShot(tiltClips[randomSound]);

        RecordRoll();
    }

    void RecordRoll()
    {
        recordedRoll = x;
        canPlay = true;
    }
}
