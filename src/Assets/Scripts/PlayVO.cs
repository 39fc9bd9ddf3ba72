/*
 * Fetches its AudioSource at start and holds a voice-over clip.
 */
using UnityEngine;

public class PlayVO : MonoBehaviour
{
    public AudioClip vo;
    AudioSource source;


    // Use this for initialization
    void Start()
    {
        source = GetComponent<AudioSource>();

    }

    void NextVO()
    {

    }
}
