using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.IO;

/// <summary>
/// LiveVideoView displays a Unity Texture2D within a RawImage
/// and acts as an interface to the native code that has actual
/// video control and recording.  Its public API provides a
/// Start/StopRecordingVideo() method that can be called by other
/// to view the camera and start and stop recording a video.
/// It will save the video to the applications persistent data storage.
/// </summary>
public class LiveVideoView : MonoBehaviour
{
    /// <summary>
    /// Reference to the target video view object to display the output to.
    /// </summary>
    public RawImage videoViewRawImage;
    /// <summary>
    /// Hidden while a photo or thumbnail is captured so the HUD is not in the saved image.
    /// </summary>
    public GameObject[] hud;

    /// <summary>
    /// Optional callback to report a video playback error.  The App can
    /// use this to visually display a nice error to the end user.
    /// </summary>
    public Action onVideoError;

    /// <summary>
    /// Optional callback for video record start can be used to display a UI
    /// indicating video record has started.
    /// </summary>
    public static Action onVideoRecordStart;

    /// <summary>
    /// Optional callback for video record end can be used to display a UI
    /// indicating video record has ended.
    /// </summary>
    public static Action onVideoRecordEnd;


    /// <summary>
    /// Optional callback raised once a photo has been saved.
    /// </summary>
    public static Action onPhotoTaken;

    /// <summary>
    /// Internal reference to the video texture we will create that will
    /// be displayed within the raw image.
    /// </summary>
    private Texture2D videoViewTexture = null;

    /// <summary>
    /// Boolean flag that is set when an error has been reported.  This
    /// prevents an endless stream of video errors.
    /// </summary>
    private bool videoErrorHasBeenReported = false;
    public int photos;
    public int videos;

    private bool canCapture = true;

    private string library;

    private float w;
    private float h;

    private byte[] bytes;

    public RawImage lowRes;

    public Camera lowResCamera;

    public GameObject connectingPanel;

    /// <summary>
    /// Awake this instance and make sure all of our public API will
    /// return default values until the native code has been loaded.
    /// </summary>
    private void Awake()
    {
        OnBoot();
    }
    void OnBoot()
    {
        connectingPanel.SetActive(true);

        // Keeps the screen on while the live feed is shown.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;


        // Create the video view imaged we will use to track the
        // the native video camera feed we are displaying within
        // the raw image
        videoViewTexture = new Texture2D(2 , 2);
        // The same texture is handed to the comms layer here and again in ForceReset.
        videoViewRawImage.texture = videoViewTexture;
        SkyViper2015Comms.Begin(videoViewTexture);

        SkyViper2015Comms.StartVideo();

        // Tell ourselves that we have not reported a video
        // error yet so we start out fresh
        videoErrorHasBeenReported = false;

        // Counts app boots. GetInt returns 0 when the key is missing, so the first boot stores 1
        // and gives "_Library1_". The tag is added to every file name so files from different
        // sessions do not collide.
        int l = PlayerPrefs.GetInt("LibraryNumber");
        PlayerPrefs.SetInt("LibraryNumber" , l + 1);

        library = "_Library" + PlayerPrefs.GetInt("LibraryNumber").ToString() + "_";


        // The screen size is read once, at boot, and used for every photo. TakeThumbnail reads it
        // fresh on each call.
        w = Screen.width;
        h = Screen.height;
    }

    /// <summary>
    /// Update called once per frame by the engine.  This is where
    /// we call back into the native code to ask it to update itself
    /// so we can render a frame of video.
    /// </summary>
    void Update()
    {
        // Call into the native code to gather video feed frames
        SkyViper2015Comms.HandleUpdate();

        // If the native code has signaled there is an error (starting
        // the video for example, print a debug out to the console
        // so we can debug the error - and only once
        if (!SkyViper2015Comms.videoIsPlaying && !videoErrorHasBeenReported)
        {
            // If we have a video error callback defined, trigger it.
            if (onVideoError != null)
            {
                onVideoError();
            }

            Debug.LogError("LiveVideoView onVideoError");
            // This flag is only reset in OnBoot, so the error callback fires at most once per
            // boot.
            videoErrorHasBeenReported = true;
        }

        if (SkyViper2015Comms.videoIsPlaying)
        {
            // The panel is shown again on pause and focus, and hidden here once frames arrive.
            connectingPanel.SetActive(false);
        }
    }


    /// <summary>
    /// Raises the destroy event.  Also sends an update to the
    /// native code to let it know that it is safe to release
    /// stuff it has been holding onto.
    /// </summary>
    void OnDestroy()
    {
        // Let the native code know it is safe to
        // release resources.
        SkyViper2015Comms.HandleDestroy();

        if (videoViewTexture)
        {
            Destroy(videoViewTexture);
        }
    }

    /// <summary>
    /// Raises the application pause event and send a message to the native
    /// code so it can make the appropriate call for the current state of
    /// the application (turning off or on video components accordingly)
    /// </summary>
    /// <param name="pauseStatus">If set to <c>true</c> this application is about to get paused.</param>
    void OnApplicationPause(bool pauseStatus)
    {
        SkyViper2015Comms.HandleApplicationPause(pauseStatus);
    }

    /// <summary>
    /// Raises the application quit event and let the native code
    /// know we are quitting this application so it can clean
    /// up and free any resources it has allocated.
    /// </summary>
    void OnApplicationQuit()
    {
        SkyViper2015Comms.HandleApplicationQuit();
    }

    /// <summary>
    /// Starts video recording.  This is a key method that sends a
    /// message down to the native code to start recording
    /// image feed from the camera.  The code will create a video file
    /// in the application persistent storage area that can be
    /// later played back.
    /// </summary>
    public void StartRecordingVideo()
    {
        if (SkyViper2015Comms.videoIsPlaying)
        {
            // The returned name starts with "/", so it can be appended straight to the storage
            // path.
            string fullName = Application.persistentDataPath + SetFileName();
            SkyViper2015Comms.StartRecording(fullName);

            // If the callback is defined, trigger it
            if (onVideoRecordStart != null)
            {
                onVideoRecordStart();
            }
        }
    }

    /// <summary>
    /// Sets the name of the file.
    /// </summary>
    string SetFileName()
    {
        string extension = "mp4";
        string date = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss") + library;

        // The thumbnail uses the same stamp as the video, so "SkyViper_Video_X.mp4" pairs with
        // "SkyViper_Thumb_X.png". This call also counts the video.
        StartCoroutine(TakeThumbnail(date));

        string fileName = "/SkyViper_Video_" + date + "." + extension;
        Debug.Log("Set MovieName: " + Application.dataPath + fileName);
        videos += 1;
        return fileName;
    }

    IEnumerator TakePhoto()
    {
        // Blocks StartCapturePhoto from starting an overlapping capture until the end of this
        // coroutine.
        canCapture = false;

        string date = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss") + library;

        ShowHideHud(false);
        // ReadPixels must run after the frame without the HUD has rendered, or the HUD appears in
        // the image.
        yield return new WaitForEndOfFrame();

        Debug.Log("Saving Thumbnail");

        Texture2D tex = new Texture2D((int)w, (int)h, TextureFormat.RGB24, false);
		tex.hideFlags = HideFlags.DontSave;
        tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        tex.Apply();

        bytes = tex.EncodeToPNG();

        // The photo counter follows the stamp, so two photos taken in the same second still get
        // different names.
        string fileName = "/SkyViper_2015_Photo_" + date + photos.ToString() + ".png";
		File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);

		// Drops the CPU-side copy of the full-screen image before the texture is destroyed.
		tex.Apply(true,true);

        bytes = null;

		Destroy(tex);

        lowRes.texture = GetComponent<RawImage>().texture;
        // The 256x256 preview is rendered by lowResCamera into a temporary target. The camera's
        // own target is restored afterwards. The "LowRes_" name is what the library checks for.
        RenderTexture rt = new RenderTexture(256, 256, 24);
        RenderTexture cameraTarget = lowResCamera.targetTexture;
        lowResCamera.targetTexture = rt;
        Texture2D screenShot = new Texture2D(256, 256, TextureFormat.RGB24, false);
        lowResCamera.Render();
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, 256, 256), 0, 0);
        // ReadPixels reads from the active render texture, so it is set only for the read and
        // cleared after.
        RenderTexture.active = null;
        byte[] lowResBytes = screenShot.EncodeToPNG();
        string lowfilename = "/SkyViper_2015_LowRes_" + date + photos.ToString() + ".png";
        File.WriteAllBytes(Application.persistentDataPath + lowfilename, lowResBytes);
        lowRes.texture = null;
        lowResCamera.targetTexture = cameraTarget;
        Destroy(rt);
        Destroy(screenShot);

        // Frees the memory held by the full-screen texture and bytes before capture is allowed
        // again.
        GC.Collect();
        yield return Resources.UnloadUnusedAssets();

        Debug.Log("Photo Saved: " + Application.persistentDataPath + fileName);
        Debug.Log("Photo Saved: " + Application.persistentDataPath + lowfilename);

        ShowHideHud(true);

        if (onPhotoTaken != null)
        {
            onPhotoTaken();
        }

        photos += 1;

        canCapture = true;
    }

    IEnumerator TakeThumbnail(string s)
    {
        ShowHideHud(false);
        yield return new WaitForEndOfFrame();

        Debug.Log("Saving Thumbnail");

        float w = Screen.width;
        float h = Screen.height;
        Texture2D tex = new Texture2D((int)w, (int)h, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        tex.Apply();

        bytes = tex.EncodeToPNG();
        Destroy(tex);

        string fileName = "/SkyViper_Thumb_" + s + ".png";
        System.IO.File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);

        Debug.Log("Thumbnail Saved: " + Application.persistentDataPath + fileName);

        ShowHideHud(true);
    }

    void ShowHideHud(bool b)
    {
        foreach (GameObject g in hud)
        {
            g.SetActive(b);
        }
    }

    /// <summary>
    /// Stops recording the video.
    /// </summary>
    public void StopRecordingVideo()
    {
        // Send a message to the API to stop recording video
        SkyViper2015Comms.StopRecording();


        // If the callback is defined, trigger it
        if (onVideoRecordEnd != null)
        {
            onVideoRecordEnd();
        }
    }

    public void StartCapturePhoto()
    {
        if (SkyViper2015Comms.videoIsPlaying == true && canCapture)
        {
            StartCoroutine(TakePhoto());
        }
    }

    /// <summary>
    /// Public getter for the videoIsPlaying native variable that
    /// tells if we are currenly display a video in the video view.
    /// </summary>
    /// <value><c>true</c> if video is playing; otherwise, <c>false</c>.</value>
    public bool videoIsPlaying
    {
        get
        {
            return SkyViper2015Comms.videoIsPlaying;
        }
    }

    /// <summary>
    /// Public getter for the videoIsRecording native variable that
    /// tells if we are currently recording a video.
    /// </summary>
    /// <value><c>true</c> if video is recording; otherwise, <c>false</c>.</value>
    public bool videoIsRecording
    {
        get
        {
            return SkyViper2015Comms.videoIsRecording;
        }
    }

    void OnDisable()
    {
        if (videoIsRecording)
        {
            StopRecordingVideo();
        }

        // Logs the session when the view is disabled. Distance, position and altitude are recorded
        // as 0, and a FlightTimeUI must exist in the scene.
        FlightActivityController.NewFlightActivity(new FlightActivity()
        {
            dateTime = DateTime.Now.ToString("MM/dd/yyyy"),
            dayTime = DateTime.Now.ToString("HH:mm:ss"),
            distance = 0,
            flightTime = FindObjectOfType<FlightTimeUI>().flightTime,
            lat = 0,
            lon = 0,
            maxAlititude = 0,
            picturesTaken = photos,
            videoTaken = videos
        });
    }

    public void ForceReset()
    {
        // Restarts the feed into the existing view texture without running the boot steps again.
        SkyViper2015Comms.Begin(videoViewTexture);
        SkyViper2015Comms.StartVideo();
    }


    void OnApplicationPause()
    {
        connectingPanel.SetActive(true);
    }

    void OnApplicationFocus()
    {
        connectingPanel.SetActive(true);
        // Restarts the video when focus changes. The connecting panel stays visible until Update
        // sees frames.
        SkyViper2015Comms.StartVideo();
    }
}
