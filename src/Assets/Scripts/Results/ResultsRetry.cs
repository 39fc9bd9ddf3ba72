/*
 * Retries the level when Submit is released or the object is clicked. It plays the attached sound,
 * waits half a second, then sets LoadLevel.next to the ResultsController's retryName and loads the
 * Loading scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class ResultsRetry : MonoBehaviour, IPointerClickHandler
{

    AudioSource audio;

    // Use this for initialization
    void Start()
    {
        audio = this.gameObject.GetComponent<AudioSource>();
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



    /// <summary>
    /// The wait lets the sound start before the scene changes. Each press starts its own delayed
    /// load.
    /// </summary>
    IEnumerator Delay()
    {
        yield return new WaitForSeconds(0.5f);
        Debug.Log("RETRY LEVEL: " + FindObjectOfType<ResultsController>().retryName);
        LoadLevel.next = FindObjectOfType<ResultsController>().retryName;
        SceneManager.LoadScene("Loading");

    }


}
