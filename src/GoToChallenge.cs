/*
 * Starts the chosen challenge on a click or on release of the Submit button. It plays the attached
 * sound, waits half a second, then passes ChallengeSelector.levelName to LoadLevel.next and loads
 * the Loading scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class GoToChallenge : MonoBehaviour, IPointerClickHandler {

    AudioSource audio;

    // Use this for initialization
    void Start()
    {
        audio = gameObject.GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetButtonUp("Submit"))
        {
            audio.Play();
            StartCoroutine(Delay());
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        audio.Play();
        StartCoroutine(Delay());
    }

    IEnumerator Delay()
    {
        yield return new WaitForSeconds(.5f);
        // The level name is read after the wait, so it reflects the selection at that moment.
        LoadLevel.next = ChallengeSelector.levelName;
        SceneManager.LoadScene ("Loading");
    }
}
