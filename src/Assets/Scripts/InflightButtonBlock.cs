/*
 * Each frame, makes the button clickable only while the media object is inactive in the hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InflightButtonBlock : MonoBehaviour
{
    public GameObject media;

    void Update()
    {
        if (media.activeInHierarchy)
        {
            GetComponent<Button>().interactable = false;
        }
        else
        {
            GetComponent<Button>().interactable = true;
        }
    }
}
