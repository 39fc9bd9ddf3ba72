/*
 * Plays a sound when a collider tagged "Drone" enters a trigger with destroyTrigger set. It also
 * activates the optional nextTrigger at once, then destroys its own GameObject two seconds later,
 * which leaves the audio that long to play.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The RequireComponent attribute guarantees the AudioSource that Start fetches.
/// </summary>
[RequireComponent(typeof (AudioSource))]
public class CheckpointSFX : MonoBehaviour
{
    private AudioSource audio;
    public bool destroyTrigger;
    public GameObject nextTrigger;

    void Start()
    {
        audio = gameObject.GetComponent<AudioSource>();
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == "Drone")
        {
            if (destroyTrigger)
            {
                audio.Play();
                StartCoroutine(Destroy());
                if (nextTrigger != null)
                {
                    nextTrigger.SetActive(true);
                }
            }
        }
    }

    IEnumerator Destroy()
    {
        yield return new WaitForSeconds(2f);
        Destroy(this.gameObject);
    }
}
