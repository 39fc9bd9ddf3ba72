/*
 * TurnOffPages hides every page, while TogglePage plays this object's AudioSource and shows one
 * page by index without hiding the others.
 */
using UnityEngine;

public class DisableManualPages : MonoBehaviour {

    AudioSource audio;

    public GameObject[] pages;

	void Start()
    {
        audio = gameObject.GetComponent<AudioSource>();
    }

    public void TurnOffPages()
    {
        foreach (GameObject page in pages)
        {
            page.SetActive(false);
        }
    }

    public void TogglePage(int i)
    {
        audio.Play();
        pages[i].SetActive(true);
    }
}
