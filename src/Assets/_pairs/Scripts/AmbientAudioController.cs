/*
 * On start, plays a wind clip picked at random from indices 0 to 3 on the attached AudioSource, so
 * wind needs at least four clips.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AmbientAudioController : MonoBehaviour {
	public AudioSource audio;
	public AudioClip[] wind;
	private int random;
	// Use this for initialization
	void Start () {
		audio = GetComponent<AudioSource>();
		random = Random.Range(0, 4);
		audio.clip = wind[random];
		audio.Play();
	}
}
