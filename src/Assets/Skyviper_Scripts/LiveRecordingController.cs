using UnityEngine;
using UnityEngine.EventSystems;
/// <summary>
/// LiveRecordingController uses the public API of LiveVideoView to start
/// and stop recording video or to capture a photo while the feed is displayed.
/// </summary>
public class LiveRecordingController : MonoBehaviour
{

    /// <summary>
    /// Reference to the live video view object to control
    /// </summary>
    public LiveVideoView liveVideoView;
    public GameObject videoRecordingGameObject;

    public CaptureMode captueMode;

    public Animator anim;

    #region MonoBehaviour
    void Start()
    {
    }
    #endregion // MonoBehaviour

    /// <summary>
    /// Event handler for the capture button.  Depending on the capture mode
    /// it toggles video recording or takes a photo.
    /// </summary>
    public void ToggleRecordingVideo()
    {
        if (captueMode == CaptureMode.Video)
        {
            VideoCapture();

        }
        else
        {
            PhotoCapture();
        }
    }

    public void VideoCapture()
    {
        if (liveVideoView.videoIsRecording)
        {
            videoRecordingGameObject.GetComponent<AudioSource>().Play();
            liveVideoView.StopRecordingVideo();

        }
        else
        {

            liveVideoView.StartRecordingVideo();
        }
    }

    void Update()
    {
        anim.SetBool("Recording", liveVideoView.videoIsRecording);
    }

    public void PhotoCapture()
    {
        ButtonReset();
        liveVideoView.StartCapturePhoto();
    }

    void ButtonReset()
    {
        anim.SetBool("Recording", false);
    }

    public void ForceStop()
    {
        if (liveVideoView.videoIsRecording)
        {
            liveVideoView.StopRecordingVideo();
            anim.GetComponent<Animator>().SetBool("Recording", false);
        }
    }
}
