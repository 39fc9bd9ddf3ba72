/*
 * Turns pointer input on the media viewer into HUD, playback and swipe actions. Pressing records
 * the pointer x, shows the HUD and hides any deletion prompt. Dragging more than 100 pixels left
 * or right swipes to the next or previous item. A swipe plays an animation, turns this component
 * off for half a second, unloads the current media and shows the thumbnail. On release, a photo
 * toggles the HUD and a video toggles play and pause, unless a swipe happened during that press.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MediaSwipe : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    /// <summary>
    /// The photo HUD state; it starts as shown and flips on each release that follows no swipe.
    /// </summary>
    bool toggleHud = true;

    public Animator next;

    public Animator previous;

    bool down;

    float xPos;

    /// <summary>
    /// Set by a swipe so that the next release neither toggles the HUD nor toggles play and pause;
    /// OnPointerUp clears it after each release.
    /// </summary>
    bool dontToggle = false;

    public GameObject thumbnail;


    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        xPos = Input.mousePosition.x;

        down = true;

        FindObjectOfType<PlayBackController>().ShowHideHud(true);


        if (GameObject.Find("deletion_prompt") != null)
        {
            GameObject.Find("deletion_prompt").SetActive(false);
        }
    }


    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        down = false;

        PlayBackController controller = FindObjectOfType<PlayBackController>();

        if (controller.PlayBack == PlayBackMode.Photo)
        {
            if (!dontToggle)
            {
                toggleHud = !toggleHud;
            }

            controller.ShowHideHud(toggleHud);
        }

        if (controller.PlayBack == PlayBackMode.Video)
        {
            Debug.Log("<b><color=red>VIDEO " + dontToggle + "</color></b>");

            controller.ShowHideHud(true);

            if (!dontToggle)
            {
                controller.TogglePlayPause();
            }

        }

        dontToggle = false;
    }


    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        float x = Input.mousePosition.x;

        if (down)
        {
            // xPos is set only on press. If the press was at x = 500, reaching 399 swipes next and
            // reaching 601 swipes previous.
            if (x < xPos - 100)
            {
                SwipeNext();
            }

            if (x > xPos + 100)
            {
                SwipePrevious();
            }
        }

    }

    public void SwipeNext()
    {
        LibraryButton[] libButtons = FindObjectsOfType<LibraryButton>();

        // Next is allowed only below the last index. With 5 LibraryButton objects in the scene,
        // indices 0 to 3 can swipe.
        if (FindObjectOfType<PlayBackController>().currentListIndex < libButtons.Length - 1)
        {

            dontToggle = true;

            next.Play("Swipe");

            // Delay turns this component off for 0.5 seconds before the media is stopped and
            // unloaded.
            StartCoroutine(Delay());

            FindObjectOfType<PlayBackController>().StopAndUnloadMedia();

            if (!thumbnail.activeSelf)
            {
                thumbnail.SetActive(true);
            }
        }
    }

    public void SwipePrevious()
    {
        if (FindObjectOfType<PlayBackController>().currentListIndex > 0)
        {

            dontToggle = true;

            previous.Play("Swipe");

            StartCoroutine(Delay());

            FindObjectOfType<PlayBackController>().StopAndUnloadMedia();

            if (!thumbnail.activeSelf)
            {
                thumbnail.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Runs the same video step as a release, but returns early when no controller exists or the
    /// mode is not Video.
    /// </summary>
    public void ForcePlay()
    {
        PlayBackController playBackController = FindObjectOfType<PlayBackController>();

        if (playBackController == null)
        {
            return;
        }

        if (playBackController.PlayBack != PlayBackMode.Video)
        {
            return;
        }

        playBackController.ShowHideHud(true);

        if (!dontToggle)
        {
            playBackController.TogglePlayPause();
        }

    }

    IEnumerator Delay()
    {
        enabled = false;

        yield return new WaitForSeconds(0.5f);

        enabled = true;
    }
}
