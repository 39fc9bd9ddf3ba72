/*
 * Spends a limited stock of photo and video shots, updates their counters, and after six captures
 * of either kind marks the objective done and opens the results screen six seconds later. Outside
 * scripts report a score through ShowPhotoPreview or ShowVideoPreview. Each starts a coroutine
 * that shows the screenshot preview and then sets isActive, so Update shrinks the preview and
 * glides it toward the photo or video slot. The coroutine then hides it and restores the position
 * and size saved in Start. After each capture the camera is snapped onto the drone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PhotoController : MonoBehaviour
{
    public Text photoCountDisplay;
    public Text videoCountDisplay;
    public Text scoreText;

    /// <summary>
    /// Counts photos and videos together; CheckComplete takes its completion branch only when this
    /// equals exactly 6.
    /// </summary>
    int amountTaken = 0;

    public int photoCount = 6;
    public int videoCount = 6;

    public PhotoTarget target;
    public MissionObjective indicator;

    public GameObject resultsCanvas;

    public Camera camera;

    public GameObject screenshotPreview;
    public GameObject ratingPreview;

    public RectTransform screenshotPreviewTransform;
    public RectTransform targetScreenshotPreviewTransform;
    public RectTransform targetVideoPreviewTransform;

    private Vector2 originPos;
    private Vector2 originSize;

    public float smoothTime = 0.3f;
    private Vector2 velocity = Vector2.zero;

    private Control drone;

    /// <summary>
    /// Gates the Update animation; the coroutines turn it on only for the final second of a
    /// preview.
    /// </summary>
    public bool isActive;

    public bool photo;
    public bool video;

    public PhotoTarget currentPhotoTarget;

    /// <summary>
    /// When set, video scores are shown without being passed to currentPhotoTarget.
    /// </summary>
    public bool chaseCam;

    // Use this for initialization
    void Start()
    {
        drone = FindObjectOfType<Control>();

        // Captured once so the coroutines can put the preview back after it has been shrunk and
        // moved.
        originPos = screenshotPreviewTransform.transform.localPosition;
        originSize = screenshotPreviewTransform.sizeDelta;
    }

    // Update is called once per frame
    void Update()
    {
        if (isActive)
        {
            if (photo)
            {
                //animates the screenshot preview 
                //to the target position
                //and size

                screenshotPreviewTransform.sizeDelta -= new Vector2(5, 4);

                // TransformPoint gives the world position of the local offset; converting to
                // Vector2 drops the z of -10.
                Vector2 targetPos = targetScreenshotPreviewTransform.TransformPoint(new Vector3(0, 5f, -10));

                screenshotPreviewTransform.position = Vector2.SmoothDamp(screenshotPreviewTransform.position, targetPos, ref velocity, smoothTime, Mathf.Infinity, Time.deltaTime);
            }

            if (video)
            {
                // Shrinks by a fixed amount per frame, not per second: at 60 frames per second the
                // one-second window removes about 300 by 240.
                screenshotPreviewTransform.sizeDelta -= new Vector2(5, 4);

                Vector2 targetPos = targetVideoPreviewTransform.TransformPoint(new Vector3(0, 5f, -10));

                screenshotPreviewTransform.position = Vector2.SmoothDamp(screenshotPreviewTransform.position, targetPos, ref velocity, smoothTime, Mathf.Infinity, Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Takes a photo
    /// </summary>
    public void RemoveImage()
    {
        if (photoCount > 0)
        {
            photoCount--;
            photoCountDisplay.text = photoCount.ToString();

            amountTaken++;

            CameraFlashEffect flash = FindObjectOfType<CameraFlashEffect>();
            flash.DoFlash();

            if (target != null)
            {
                target.Capture();
            }

            // Runs after the shot is counted, so the sixth shot of either kind is the one that
            // completes the set.
            CheckComplete();

            //hard set the camera to the drone, 
            //so when you click the next photo target, the drone wont reset
            //because the camera hasnt moved to the new position

            camera.transform.position = drone.transform.position;
            camera.transform.rotation = drone.transform.rotation;
        }
    }

    /// <summary>
    /// Takes a video
    /// </summary>
    public void RemoveVideo()
    {
        if (videoCount > 0)
        {
            videoCount--;
            videoCountDisplay.text = videoCount.ToString();

            amountTaken++;

            RecordTimer recordTimer = FindObjectOfType<RecordTimer>();
            recordTimer.StartRecrodTimer();

            if (target != null)
            {
                target.Capture();
            }

            CheckComplete();

            //hard set the camera to the drone, 
            //so when you click the next photo target, the drone wont reset
            //because the camera hasnt moved to the new position

            camera.transform.position = drone.transform.position;
            camera.transform.rotation = drone.transform.rotation;
        }
    }

    void CheckComplete()
    {
        // Without a ResultMessenger in the scene nothing is recorded and the results screen is
        // never scheduled.
        ResultMessenger results = FindObjectOfType<ResultMessenger>();

        if (results != null)
        {
            // Every shot adds a section time; the sixth also records the full time and, through
            // Invoke, calls GoToResults by name after 6 seconds.
            if (amountTaken == 6)
            {
                if (indicator != null)
                {
                    indicator.SetDone(true);
                }
                results.AddSectionTime();
                results.SetFullTime();
                Invoke("GoToResults", 6);
            }
            else
            {
                results.AddSectionTime();
            }
        }
    }

    public void GoToResults()
    {
        resultsCanvas.SetActive(true);
    }

    //animate the previews

    IEnumerator ScreenshotPreview()
    {
        // Timeline: photo is set at 0 s, the preview appears at 2 s, moves from 5 s to 6 s, then
        // hides and resets.
        photo = true;
        yield return new WaitForSeconds(2);

        //wait for a few seconds to start the preview

        screenshotPreview.SetActive(true);

        yield return new WaitForSeconds(3);

        //animating the preview now

        isActive = true;
        ratingPreview.SetActive(false);

        yield return new WaitForSeconds(1.0f);

        screenshotPreview.SetActive(false);
        isActive = false;

        //reset a bunch of stuff

        photo = false;

        screenshotPreviewTransform.localPosition = originPos;
        screenshotPreviewTransform.sizeDelta = originSize;
        ratingPreview.SetActive(true);
    }

    IEnumerator VideoPreview()
    {
        // Unlike the photo preview there is no initial wait: it appears at once, moves from 3 s to
        // 4 s, then resets.
        video = true;

        screenshotPreview.SetActive(true);

        yield return new WaitForSeconds(3);

        isActive = true;
        ratingPreview.SetActive(false);

        yield return new WaitForSeconds(1.0f);

        screenshotPreview.SetActive(false);
        isActive = false;

        video = false;

        screenshotPreviewTransform.localPosition = originPos;
        screenshotPreviewTransform.sizeDelta = originSize;
        ratingPreview.SetActive(true);
    }

    //functions for the scripts from outside of this script

    public void ShowPhotoPreview(float score)
    {
        currentPhotoTarget.PhotoTaken(score);

        string displayText = string.Empty;
        // The cast truncates, so a score of 87.9 shows as 87%.
        displayText = ((int)score).ToString() + "%";
        StartCoroutine(ScreenshotPreview());

        scoreText.fontSize = 65;
        scoreText.text = displayText;
    }

    public void ShowVideoPreview(float score)
    {
        if (!chaseCam)
        {
            currentPhotoTarget.PhotoTaken(score);
        }

        string displayText = string.Empty;
        displayText = ((int)score).ToString() + "%";
        StartCoroutine(VideoPreview());

        scoreText.fontSize = 65;
        scoreText.text = displayText;
    }
}
