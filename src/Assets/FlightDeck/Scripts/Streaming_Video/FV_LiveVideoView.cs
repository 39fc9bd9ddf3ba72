/*
 * Drives a live RTSP video view. A stream player created in Start pushes each new texture onto
 * every listed RawImage. Update polls that player every frame: it reports a lost stream once,
 * toggles the connecting indicators and restarts the feed when the player asks for a reset.
 * Pausing the app stops the stream and resuming restarts it. Static events announce recording
 * start, recording end and photos. Awake, however, enables an RtspLiveVideoView and removes this
 * component.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using TMPro;


public class FV_LiveVideoView : MonoBehaviour
{
    public RawImage[] videoViewRawImages;
    public Material colourChannelSwappingMaterial;
    public System.Action onVideoError;
    public static System.Action onVideoRecordStart;
    public static System.Action onVideoRecordEnd;
    public static System.Action onPhotoTaken;

    /// <summary>
    /// Latches after the first lost-stream report so onVideoError fires once, and only Start clears
    /// it.
    /// </summary>
    private bool videoErrorHasBeenReported = false;

    private FV_RtspStreamPlayer player;

    [HideInInspector] internal JSONInstance TelemetryAndVideo;

    public float timer = 0;

    public GameObject[] connectingObjects;

    private RawImage m_RawImage;

    private void Awake()
    {
        FindObjectOfType<RtspLiveVideoView>().enabled = true;
        // Unity defers Destroy until the end of the frame, so the line after it still runs.
        Destroy(this);
        TelemetryAndVideo = JSONInstance.GetInstance();
    }

    /// <summary>
    /// The player exists only once Start has run, so handlers can be added or removed only after
    /// that.
    /// </summary>
    public void AddTextureEvent(System.Action<Texture2D>texEvent)
    {
        player.onTextureChange += texEvent;
    }

    public void RemoveTextureEvent(System.Action<Texture2D>texEvent)
    {
        player.onTextureChange -= texEvent;
    }

    void Start()
    {
        player = new FV_RtspStreamPlayer();
        player.Init(JSONInstance.GetIPaddr());

        // The handlers are subscribed before StartStream is called, so any callbacks it raises
        // reach this view.
        player.onTextureChange += HandlePlayerTextureChange;
        player.onWillStartStream += HandleWillStartStream;
        for (int i = 0; i < connectingObjects.Length; i++) 
        { 
            connectingObjects[i].SetActive(true);
        }
        player.StartStream();

        videoErrorHasBeenReported = false;
    }

    void HandlePlayerTextureChange(Texture2D playerTexture)
    {
        if (playerTexture == null)
        {
            Debug.Log("Null video texture!");
        }
        else
        {
            Debug.Log("Video texture change to ID " + playerTexture.GetNativeTextureID());
        }
        foreach (var rawImage in videoViewRawImages)
        {
            rawImage.texture = playerTexture;
        }
    }

    void HandleWillStartStream()
    {
        // Sends the chosen quality setting, then asks for stream info, then starts the stream, in
        // that order, through the shared JSONInstance.
        TelemetryAndVideo.Call_setStreamingVideoQuality(VideoViewerSettings.selectedQualitySetting);
        TelemetryAndVideo.Call_getStreamInfo();
        TelemetryAndVideo.Call_startStream();
    }

    void Update()
    {
        player.Update();

        if (player.HasStoppedReceiving() && videoErrorHasBeenReported == false)
        {
            Debug.LogWarning("player.HasStoppedReceiving");
            if (onVideoError != null)
            {
                onVideoError();
            }
            Debug.LogError("FV_LiveVideoView onVideoError");
            videoErrorHasBeenReported = true;
        }
        // While streaming, the first one or two connecting objects are hidden 1.5 seconds later
        // through Delay, and while not streaming all of them are shown again at once.
        if (player.IsStreaming() == true)
        {
            if(connectingObjects.Length > 1)
            {
                StartCoroutine(Delay(1.5f, () =>
                {
                    connectingObjects[0].SetActive(false);
                }));

                StartCoroutine(Delay(1.5f, () =>
                {
                    connectingObjects[1].SetActive(false);
                }));
            }
            else
            {
                StartCoroutine(Delay(1.5f, () =>
                {
                    connectingObjects[0].SetActive(false);
                }));
            }
        }
        else
        { 
            for (int i = 0; i < connectingObjects.Length; i++)
            {
                connectingObjects[i].SetActive(true);
            }
        }

        // resetFeed must stay set for 5 seconds of summed frame time before a reset, which is
        // about 300 frames at 60 fps, and the timer drops to zero whenever the flag is clear.
        if (player.resetFeed == true)
        {
            timer += Time.deltaTime;
            if(timer >= 5f)
            {
                timer = 0;
                StartCoroutine("ResetVideoFeed");
                player.resetFeed = false;
            }
        }
        else
        {
            timer = 0;
        }
    }

    void OnDestroy()
    {
        if (player != null)
        {
            player.StopStream();
        }
    }

    private IEnumerator Delay(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);

        // Call our action:
        action();
    }

    void OnApplicationPause(bool isPaused)
    {
        if (player != null)
        {
            if (isPaused == true)
            {
                // Listeners hear that recording ended before the stream is stopped for the pause.
                if (videoIsRecording == true)
                {
                    if (onVideoRecordEnd != null)
                    {
                        onVideoRecordEnd();
                    }
                }
                player.StopStream();
            }
            else
            {
                player.StartStream();
            }
        }

        
        foreach (var rawImage in videoViewRawImages)
        {
            // A RawImage colour multiplies its texture, so black blanks the view while the app is
            // paused and white shows it unchanged.
            rawImage.color = (isPaused) ? Color.black : Color.white;
        }
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
    }

    public void StartRecordingVideo(string recordingFilepath)
    {
        player.StartRecording(recordingFilepath, false);
        // The start event fires only if the player confirms that recording began, while
        // StopRecordingVideo announces the end without checking.
        if (player.IsRecording() == true)
        {
            if (onVideoRecordStart != null)
            {
                onVideoRecordStart();
            }
        }
    }

    public void StopRecordingVideo()
    {
        player.StopRecording();
        if (onVideoRecordEnd != null)
        {
            onVideoRecordEnd();
        }
    }

    public bool videoIsRecording
    {
        get
        {
            // Reads false instead of throwing when Start has not yet created the player.
            return (player != null) && (player.IsRecording() == true);
        }
    }

    public FV_RtspStreamPlayer GetRtspStreamPlayer()
    {
        return player;
    }

   /// <summary>
   /// Stops the stream, waits 5 seconds, then starts it again, and Update launches it by name.
   /// </summary>
   private IEnumerator ResetVideoFeed()
    {
        player.StopStream();
        yield return new WaitForSeconds(5f);
        player.StartStream();
    }

    public bool IsStreaming()
    {
        // Returns false instead of throwing before Start has created the player.
        return player != null && player.IsStreaming();
    }
}
