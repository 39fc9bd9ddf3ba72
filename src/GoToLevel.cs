/*
 * Sends the player to the named level through the Loading scene. A pointer press (not a full
 * click) or ButtonForce plays the sound and calls BeginDelay, which subclasses override to block
 * the change. Pressing for provideo_mainmenu sets the static hasChangedScene flag.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

[RequireComponent(typeof(AudioSource))]
public class GoToLevel : MonoBehaviour, IPointerClickHandler, IPointerDownHandler {
    public static bool hasChangedScene = false;

    public string level;
    private AudioSource audio;

    // Use this for initialization
    void Start() {
        audio = gameObject.GetComponent<AudioSource>();
    }

    public void OnPointerDown(PointerEventData eventData) {
        audio.Play();
        if (level == "provideo_mainmenu") {
            hasChangedScene = true;
        }
        BeginDelay();
    }

    public void OnPointerClick(PointerEventData eventData) {
    }

    public void ButtonForce() {
        Debug.Log("PRESSING THE BUTTON!!!!!!!!");
        audio.Play();
        BeginDelay();
    }

    protected virtual void BeginDelay() {
        StartCoroutine(Delay());
    }

    IEnumerator Delay() {
        LoadLevel.next = level;
        SceneManager.LoadSceneAsync("Loading");

        yield return null;
    }
}
