using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class LiveView2017Controller : MonoBehaviour 
{

	#region Variables
	/// <summary>
	/// A field initializer reads DroneConnection.ipAddress once, when the component is created;
	/// later changes are not picked up.
	/// </summary>
	string MoviePath = "rtsp://" + DroneConnection.ipAddress + "/media/stream2"; 

	[DllImport("FFmpegStreamPlayerPlugin")]
	static extern int muxer_setup_file_to_save (string filename, int fps, int w, int h, int bitrate);
	[DllImport("FFmpegStreamPlayerPlugin")]
	static extern int muxer_save_frame ();
	[DllImport("FFmpegStreamPlayerPlugin")]
	static extern void muxer_finalise_save_file ();
	public bool doRecord = false; 
	public RawImage feed; 					// Texture Holder for UI Display
	public Animator anim; 					// Animator for recording button
	public int videoNumber = 0; 			// Video Number for SD Card save and video recording
	public int photoNumber = 0; 			// Number to add to Image title
	public int maxAltitude; 				// Saved during flight
	public bool toggleRecordingToIOSDevice;

	[Header("Device")]
	public GameObject[] toggleGraphic;
	public Sprite[] sdCardButtonGraphic;
	public Sprite[] deviceButtonGraphic;
	public Sprite[] toggleGraphicSprites;
	public GameObject[] mediaToggleGraphics;
	bool canCapture = true; 
	string currentExportingVideo = string.Empty;
	private byte[] bytes;

	[Header("HUD")]
	public GameObject[] hud;                // HUD Elements to use when displaying flight data for screenshot
	public GameObject NonGPSTopBar;
	public GameObject GPSTopBar;
	public GameObject photoButton; 			// Photo button to toggle on/off when in Photo mode
	public GameObject videoButton; 			// Video button to toggle on/off when in Video mode
	public GameObject[] videoToggle;		// Toggle for video record button and the timer counter
	public GameObject[] messages;			// Messages to fade when saving photo
	int w; 									// Width used for Texture Reading
	int h; 									// Height used for Texture Reading

	bool dragToggle = false;
	public bool forceToggle = true;
	bool canCheckButton = true;
	bool finishedRecordingStream = false;

	public RawImage lowRes;
	public Camera lowResCamera;
	public Button recordModeToggle;

	public Button mediaModeToggle;			// Shared button between video/photo mode
	public GameObject[] mediaMode;			// Gameobjects to toggle between video/photo mode
	public GameObject SDdisplay; 			// Storage gameobject
	public GameObject fullCard;				// Full storage gameboject
	public bool sdFull = false; 				// Determine if SD Card is full
	bool canClickRecord = true; 			// Only allow button to be pressed every 1 second
	bool firstTimeFull = false; 			// We only care about the SD Card being full once
	public int lastButtonCountVideo = 0; 	// Track RF Controller button for even number
	public int lastButtonCountPhoto = 0; 	// Track RF Controller button for even number

	public int currentButtonCountVideo; 	// Track RF Controller button for even number
	public int currentButtonCountPhoto; 	// Track RF Controller button for even number

	bool delayBool = false;
	int frameCount;
	#endregion

	public Animator animatorLeftEye;
	public Animator animatorRightEye;
	bool isVideoReady = true;
	bool isPhotoReady = false;

	public bool isPro;
	public InflightMapController inflightMapController;
	float flightDistance;
	int numSats;

	JSONInstance manager;

	float counter;
	public GameObject exitButton;

	void Awake()
	{
		manager = JSONInstance.GetInstance();
	}

	void Start () 
	{
		w = Screen.width;
		h = Screen.height;

		// Keeps the screen awake during live view.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		ToggleDevice(true); 				// Start toggling at iOS Device
		lastButtonCountVideo = PlayerPrefs.GetInt("lastVidInt"); 			// Get the last value of the button press
		lastButtonCountPhoto = PlayerPrefs.GetInt("lastPicCount"); 			// Get the last value of the button press
		if (isPro)
		{
			manager.Call_setFlip(1);
		}

		var gpsEnabled = ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS;

		GPSTopBar.SetActive(gpsEnabled);
		NonGPSTopBar.SetActive(!gpsEnabled);
	}

	/// <summary>
	/// delayBool blocks rescheduling while the request is pending.
	/// </summary>
	void DelayButtonValue() 
	{
		delayBool = true; 
		Invoke("GetButtonValue", 1.1f); 	// Buffer speed of data request
	}

	void GetButtonValue() 
	{
		Debug.Log("<color=green>Delay Button Bytes</color>"); 
		canCheckButton = true;
		currentButtonCountVideo = manager.Telemetry_Video_Count;			// Get number value of the RF Button		
		currentButtonCountPhoto = manager.Telemetry_Photo_Count;			// Get number value of the RF Button		

		// Get around if IOS lists New value as 0
		if (currentButtonCountPhoto == 0 && currentButtonCountVideo == 0) 
		{
			lastButtonCountVideo = 0; 
			lastButtonCountPhoto = 0; 
		}
		else 
		{
			lastButtonCountVideo = PlayerPrefs.GetInt("lastVidInt");		// Get the last value of the button press
			lastButtonCountPhoto = PlayerPrefs.GetInt("lastPicCount");		// Get the last value of the button press
		}
	}

	public void DragToggle() 
	{
		dragToggle = !dragToggle; 
		ToggleDevice(dragToggle); 
	}

	/// <summary>
	/// Selects the device (true) or the SD Card (false) as recording target.
	/// </summary>
	void ToggleDevice(bool b)
	{
		toggleRecordingToIOSDevice = b;
		// 1 disables saving on the card when the device is the target; 0 enables it.
		if (toggleRecordingToIOSDevice)
		{
			manager.Call_disableSDSave(1);
		}
		else
		{
			manager.Call_disableSDSave(0);
		}
	}

	void ToggleDeviceDisplay(bool b)
	{
		if (b)
		{
			toggleGraphic[0].GetComponent<Image>().sprite = deviceButtonGraphic[0];
			toggleGraphic[1].GetComponent<Image>().sprite = sdCardButtonGraphic[1];
		}
		else
		{
			toggleGraphic[0].GetComponent<Image>().sprite = deviceButtonGraphic[1];
			toggleGraphic[1].GetComponent<Image>().sprite = sdCardButtonGraphic[0];
		}
	}

	/// <summary>
	/// isPhotoReady and isVideoReady decide which capture button ShowHideHud restores.
	/// </summary>
	public void ToggleMediaMode(bool isVideo)
	{
		if (isVideo)
		{
			mediaMode[0].SetActive(true);
			mediaMode[1].SetActive(false);
			mediaToggleGraphics[0].SetActive(true);
			mediaToggleGraphics[1].SetActive(false);
			isPhotoReady = false;
			isVideoReady = true;
		}
		else
		{
			mediaMode[0].SetActive(false);
			mediaMode[1].SetActive(true);
			mediaToggleGraphics[0].SetActive(false);
			mediaToggleGraphics[1].SetActive(true);
			isPhotoReady = true;
			isVideoReady = false;
		}
	}

    private void Update()
    {
        //Flight data
        if (manager != null)
        {
            flightDistance = manager.Telemetry_GPS_distance_travelled;
            numSats = manager.Telemetry_GPS_NumSats;
        }

        sdFull = SDInidcatorUI.SDFull;
        // A total space of zero or less is treated as no card, and the target is forced to the
        // device. forceToggle is re-armed, so the next frame with a card switches to the SD Card
        // once.
        if (manager.Telemetry_SDSpace_TotalSpace <= 0)
        {
            if (!toggleRecordingToIOSDevice)
            {
                ToggleDevice(true);
            }
            ToggleDeviceDisplay(toggleRecordingToIOSDevice);
            // We don't have an SD Card, just keep the value to iOS Device
            forceToggle = true;
        }
        else
        {
            // We have an SD Card, so let's start toggling to that. 
            if (forceToggle == true)
            {
                // This toggle ensures that we toggle to the SD Card on startup, once we get that first telemetry value. 
                if (SDdisplay != null)
                {
                    SDdisplay.SetActive(true);
                }
                forceToggle = false;
                if (toggleRecordingToIOSDevice)
                {
                    ToggleDevice(false);
                }
            }
            ToggleDeviceDisplay(toggleRecordingToIOSDevice);
            if (!toggleRecordingToIOSDevice)
            {
                // A full card ends an SD recording that is in progress.
                if (doRecord && sdFull)
                {
                    doRecord = false;
                    this.StopRecordingVideo();
                }
            }
        }

        if (doRecord)
        {
            // The mode toggle is hidden and locked while doRecord is true.
            recordModeToggle.interactable = false;
            recordModeToggle.enabled = false;
            recordModeToggle.GetComponent<CanvasGroup>().alpha = 0;
        }
        else
        {
            recordModeToggle.interactable = true;
            recordModeToggle.enabled = true;
            recordModeToggle.GetComponent<CanvasGroup>().alpha = 1;
        }


        if (!toggleRecordingToIOSDevice)
        {
            // The full-card panel is shown automatically only the first time; StartRecording and
            // CapturePhoto show it again on each attempt.
            if (sdFull && !firstTimeFull)
            {
                firstTimeFull = true;
                fullCard.SetActive(true);
            }
        }
        // delayBool is never cleared here, so GetButtonValue is scheduled once, 1.1 s after the
        // "Connecting" object is gone.
        if (GameObject.Find("Connecting") == null) // Need this to avoid bandwidth buildup at start
        {
            if (!delayBool) 
            {
                DelayButtonValue(); 
            }
        }

        if (canCheckButton) 
        { 
            // Check Photo Button Value to see if we press the photo button
            if (currentButtonCountPhoto > lastButtonCountPhoto)
            {
                lastButtonCountPhoto = currentButtonCountPhoto;
                PlayerPrefs.SetInt("lastPicCount", lastButtonCountPhoto);
                this.CapturePhoto(); 
                Debug.Log("<color=red>PHOTO BUTTON PRESSED ON RF CONTROLLER</color>"); 
            }
            if (currentButtonCountVideo > lastButtonCountVideo)
            {
                lastButtonCountVideo = currentButtonCountVideo;
                PlayerPrefs.SetInt("lastVidInt", lastButtonCountVideo);
                StartRecording(); 
                Debug.Log("<color=red>VIDEO BUTTON PRESSED ON RF CONTROLLER</color>"); 
            } 

            // Counts are refreshed after the comparison, so a newly read value is acted on in the
            // next frame.
            currentButtonCountVideo = manager.Telemetry_Video_Count;			// Get number value of the RF Button
            currentButtonCountPhoto = manager.Telemetry_Photo_Count;			// Get number value of the RF Button
        }

		if (anim.gameObject.activeInHierarchy)
		{
			anim.SetBool("Recording", doRecord);
		}

		if (animatorLeftEye != null)
		{
			if (animatorLeftEye.gameObject.activeInHierarchy)
			{
				animatorLeftEye.SetBool("Recording", doRecord);
			}
		}

		if (animatorRightEye != null)
		{
			if (animatorRightEye.gameObject.activeInHierarchy)
			{
				animatorRightEye.SetBool("Recording", doRecord);
			}
		}

		// Debounce: record clicks are accepted again once at least 1 s of frame time has passed.
		// At 60 fps that is about 60 frames.
		if (canClickRecord == false) 
		{ 
			// Small delay to avoid people over-pressing record button
			counter += Time.deltaTime;
			if (counter >= 1) 
			{
				canClickRecord = true;
				counter = 0;
			}
		}
	}
    public void ClickRecordButton()
	{
		if (canClickRecord)
		{
			// doRecord is not changed here; Update calls StartRecording when Telemetry_Video_Count
			// rises.
			this.manager.Call_toggleVideoRecording();		
			canClickRecord = false;
		}
	}

	public void StartRecording()
	{
		if (!toggleRecordingToIOSDevice)
		{
			if (sdFull)
			{
				fullCard.SetActive(true);
				return;
			}
		}
		// The same call starts and stops recording. When the target is a full SD Card, it returns
		// before toggling.
		doRecord = !doRecord; 

		if (doRecord)
		{ 
			if(exitButton != null)
			{
				exitButton.GetComponent<Button>().interactable = false;
				exitButton.GetComponent<GoToLevel>().enabled = false;
			}

			if (!toggleRecordingToIOSDevice)
			{
				// Convert.ToInt32(true) is 1, which starts saving on the card; StopRecordingVideo
				// sends 0.
				manager.Call_ToggleSaveVideoToSDCard (Convert.ToInt32(doRecord));
			}
			else 
			{ 
				// SetFileName also starts the thumbnail coroutine and sets currentExportingVideo.
				// It returns a name beginning with "/", so it is appended directly to the data
				// path.
				string movieName = Application.persistentDataPath + SetFileName();

                Debug.Log("startSaveStream() attempt to open: " + movieName);
                int settingIndex = VideoViewerSettings.selectedQualitySetting;
                // The muxer takes fps, size and bitrate from the selected quality setting; its
                // return value is only logged.
                int val = muxer_setup_file_to_save(movieName, manager.StreamingQualitySettings[settingIndex].fps, manager.StreamingQualitySettings[settingIndex].w, manager.StreamingQualitySettings[settingIndex].h, manager.StreamingQualitySettings[settingIndex].bitrate);
                RtspLiveVideoView.saveVideo = true;
				Debug.Log ("startSaveStream() returns: " + val);
                Debug.Log("Name: " + manager.StreamingQualitySettings[settingIndex].name);
                Debug.Log("FPS: " + manager.StreamingQualitySettings[settingIndex].fps);
                Debug.Log("Width: " + manager.StreamingQualitySettings[settingIndex].w);
                Debug.Log("Height" + manager.StreamingQualitySettings[settingIndex].h);
                Debug.Log("Bitrate: " + manager.StreamingQualitySettings[settingIndex].bitrate);
                Debug.Log("Resolution: " + manager.StreamingQualitySettings[settingIndex].resolution);
			} 
		} 
		else 
		{
			this.StopRecordingVideo();
		}

		if (doRecord)
		{
			// Counts recordings started, for the flight log.
			videoNumber++; 
		}
		Debug.Log("Video is recording: " + doRecord); 
		anim.SetBool("Recording", doRecord);
	}

	public void CapturePhoto()
	{
		if (!toggleRecordingToIOSDevice)
		{
			if (sdFull)
			{
				fullCard.SetActive(true);
				return;
			}

			manager.Call_TakePicturetoSDCard (1);

			this.ShowHideHud(false);
			for (int i = 0; i < messages.Length; i++)
			{
				messages [i].GetComponent<CanvasGroup> ().alpha = 0; 
			}
			// The HUD stays hidden for 0.25 s while the card takes the picture; Flicker restores
			// it.
			Invoke("Flicker", 0.25f);
		}
		else 
		{
			StartCoroutine(TakePhoto());
		}
		photoNumber++; 
		Debug.Log("Captured photo"); 
	}

	/// <summary>
	/// Stops the recording video.
	/// </summary>
	void StopRecordingVideo()
	{
		if(exitButton != null)
		{
			// The exit button is re-enabled only while TakeoffState is below 2.
			if (manager.Telemetry_TakeoffState < 2)
			{
				exitButton.GetComponent<Button>().interactable = true;
				exitButton.GetComponent<GoToLevel>().enabled = true;
			}
		}

		if (!toggleRecordingToIOSDevice)
		{
			manager.Call_ToggleSaveVideoToSDCard(Convert.ToInt32(false));
		}
		else 
		{
			RtspLiveVideoView.saveVideo = false;
			// The save flag is cleared first, then the main thread blocks for 500 ms before the
			// muxer file is finalised; keep this order.
			Thread.Sleep(500);
			muxer_finalise_save_file ();
            int settingIndex = VideoViewerSettings.selectedQualitySetting;
            Debug.Log("Name: " + manager.StreamingQualitySettings[settingIndex].name);
            Debug.Log("FPS: " + manager.StreamingQualitySettings[settingIndex].fps);
            Debug.Log("Width: " + manager.StreamingQualitySettings[settingIndex].w);
            Debug.Log("Height" + manager.StreamingQualitySettings[settingIndex].h);
            Debug.Log("Bitrate: " + manager.StreamingQualitySettings[settingIndex].bitrate);
            Debug.Log("Resolution: " + manager.StreamingQualitySettings[settingIndex].resolution);
        }
		anim.SetBool ("Recording", false); 
	}

	void ExportToCameraRoll()
	{
		bool success = false;
		string time = System.DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");
		success = MediaExporter.ExportFile (currentExportingVideo, "DroneVideo" + time + ".mp4", MediaExporter.EMedium.Video, null);
	}

	string SetFileName()
	{
		var fileType = "mp4";

		string time = System.DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");
		// Save a thumbnail of the current screen for the recording
		StartCoroutine(TakeThumbnail(time));
		var movieFileName = "/SkyViper_Video_" + time + "." + fileType;
		Debug.Log("Set MovieName: " + Application.persistentDataPath + movieFileName);
		currentExportingVideo = Application.persistentDataPath + movieFileName;
		return movieFileName;
	}

	/// <summary>
	/// Saves a thumbnail of the current screen to the persistent data folder. 
	/// </summary>
	IEnumerator TakeThumbnail(string s)
	{
		this.ShowHideHud(false);
		for (int i = 0; i < messages.Length; i++)
		{
			messages [i].GetComponent<CanvasGroup> ().alpha = 0; 
		}

        if(SDdisplay != null)
        {
            SDdisplay.SetActive(false);
        }
		if(inflightMapController)
		{
			inflightMapController.HideFullScreenMapView();
		}
		// Waits until the frame with the HUD hidden has rendered, so ReadPixels captures the
		// screen without it.
		yield return new WaitForEndOfFrame ();
		Debug.Log ("Saving Thumbnail"); 
		// These locals shadow the fields and use the current screen size.
		float w = Screen.width; 
		float h = Screen.height; 
		Texture2D tex = new Texture2D((int)w, (int)h, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
		tex.Apply();
		bytes = tex.EncodeToPNG();
		UnityEngine.Object.Destroy(tex);

		var fileName = "/SkyViper_Thumb_" + s + ".png";
		System.IO.File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);
		Debug.Log("Thumbnail Saved: " + Application.persistentDataPath + fileName);
		for (int i = 0; i < messages.Length; i++)
		{
			messages [i].GetComponent<CanvasGroup> ().alpha = 1; 
		}
		this.ShowHideHud(true);
	}

	void Flicker()
	{
		this.ShowHideHud(true); 
		for (int i = 0; i < messages.Length; i++)
		{
			messages [i].GetComponent<CanvasGroup> ().alpha = 1; 
		}
	}

	/// <summary>
	/// Shows or hides all HUD components
	/// </summary>
	/// <param name="b">If set to <c>true</c> b.</param>
	void ShowHideHud(bool b)
    {
        foreach (GameObject go in hud)
        {
            if (go)
            {
                go.SetActive(b);
            }  
        }

        // When shown, the top bars follow the drone type again; when hidden, both are off.
        if(b)
        {
			var gpsEnabled = ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS;

			GPSTopBar.SetActive(gpsEnabled);
			NonGPSTopBar.SetActive(!gpsEnabled);
        }
		else
		{
			GPSTopBar.SetActive(false);
			NonGPSTopBar.SetActive(false);
		}
		// Only the button of the active media mode is toggled.
		if (isPhotoReady)
		{
			photoButton.SetActive (b); 
		}
		if (isVideoReady)
		{
			videoButton.SetActive (b); 
		}
	}

	/// <summary>
	/// canCapture is cleared for the whole capture and set again only at the end.
	/// </summary>
	IEnumerator TakePhoto()
	{
		canCapture = false;

		string time = System.DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");
        if (SDdisplay != null)
        {
            SDdisplay.SetActive(false);
        }
		if (inflightMapController)
		{
			inflightMapController.HideFullScreenMapView();
		}
		this.ShowHideHud(false);
		for (int i = 0; i < messages.Length; i++)
		{
			messages [i].GetComponent<CanvasGroup> ().alpha = 0; 
		}

		yield return new WaitForEndOfFrame();
		Debug.Log ("Saving Thumbnail"); 
		// Uses the width and height cached in Start.
		Texture2D tex = new Texture2D(w, h, TextureFormat.RGB24, false);
		tex.hideFlags = HideFlags.HideAndDontSave;
		tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
		tex.Apply();
		bytes = tex.EncodeToPNG();

		// The name is built after the yield, so photoNumber already holds CapturePhoto's
		// increment. Two photos in the same second still get different names.
		var fileName = "/SkyViper_Photo_" + time + photoNumber.ToString() + ".png";
		File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);
		tex.Apply(true, true);
		bytes = null;

		UnityEngine.Object.Destroy(tex);

		//Create Low Res Image
		lowRes.texture = feed.texture;

		RenderTexture rt = new RenderTexture(256, 256, 24);
		// The camera's own target is kept and restored below, after the 256x256 render.
		RenderTexture cameraTarget = lowResCamera.targetTexture;
		lowResCamera.targetTexture = rt;

		Texture2D screenShot = new Texture2D(256, 256, TextureFormat.RGB24, false);

		lowResCamera.Render(); 
		// ReadPixels reads from the active RenderTexture, so rt is made active for the read and
		// cleared right after.
		RenderTexture.active = rt;

		screenShot.ReadPixels(new Rect(0, 0, 256, 256), 0, 0);
		RenderTexture.active = null;

		byte[] lowResBytes = screenShot.EncodeToPNG();
		string lowfilename = "/SkyViper_LowRes_" + time + photoNumber.ToString() + ".png";
		File.WriteAllBytes(Application.persistentDataPath + lowfilename, lowResBytes);

		lowRes.texture = null;
		lowResCamera.targetTexture = cameraTarget;
		UnityEngine.Object.Destroy(rt);
		UnityEngine.Object.Destroy(screenShot);

		GC.Collect();
		// The coroutine waits for the unload before the HUD is restored.
		yield return Resources.UnloadUnusedAssets();
		Debug.Log("Photo Saved: " + Application.persistentDataPath + fileName);

		this.ShowHideHud(true);
		for (int i = 0; i < messages.Length; i++)
		{
			messages [i].GetComponent<CanvasGroup> ().alpha = 1; 
		}
		canCapture = true; 
	}	

	public void CreateFlightLog()
	{
		FlightActivity activity = new FlightActivity();
		activity.dateTime = DateTime.Now.ToString("MM/dd/yyyy");
		activity.dayTime = DateTime.Now.ToString("HH:mm:ss");
		activity.distance = flightDistance;
		// Throws if no FlightTimeUI exists in the scene.
		activity.flightTime = GameObject.FindObjectOfType<FlightTimeUI>().flightTime;
		// Latitude and longitude are always logged as 0.
		activity.lat = 0;
		activity.lon = 0;
		activity.location = MapPreloadManager.GetLocation(manager);
		activity.maxAlititude = maxAltitude;
		activity.picturesTaken = photoNumber;
		activity.videoTaken = videoNumber;
		
		FlightActivityController.NewFlightActivity(activity);
	}

	/// <summary>
	/// A recording still running is stopped, and saving on the card is re-enabled when leaving the
	/// view.
	/// </summary>
	void OnDisable()
	{
		if (doRecord) 
		{
			this.StopRecordingVideo(); 
		}
		if (manager != null)
		{
			manager.Call_disableSDSave (0);
		}
	}
}
