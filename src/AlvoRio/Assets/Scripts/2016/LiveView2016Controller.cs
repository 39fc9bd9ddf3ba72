/*
 * Runs the in-flight camera controls for a live drone video view: it chooses where media is saved
 * (the drone's SD card or this device), starts and stops video recording and takes photos. Each
 * frame, Update reads telemetry from the shared JSONInstance and forces device saving while the
 * reported SD space is zero. It also locks the mode toggle while recording and turns rises in the
 * telemetry photo and video counts into CapturePhoto and StartRecording calls. SD saving goes
 * through manager calls. Device saving opens a native muxer file and sets
 * RtspLiveVideoView.saveVideo, or writes screen pixels to PNG files under persistentDataPath.
 * Awake must set manager before Start and Update use it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

using Lockstep.Integration;
public class LiveView2016Controller : MonoBehaviour {

	/// <summary>
	/// True while a recording is active; StartRecording flips it and Update clears it when the card
	/// fills during SD recording; it drives the animators and locks the mode toggle.
	/// </summary>
	public bool doRecord = false;

	public RawImage feed;
	public Animator anim;
	public int videoNumber;

	public int photoNumber;
	public int maxAltitude;

	/// <summary>
	/// True saves to this device, false to the drone's SD card; set through ToggleDevice so the
	/// SD-save flag sent to the drone stays in step.
	/// </summary>
	public bool toggleRecordingToIOSDevice = false;
	public GameObject [] toggleGraphic;
	/// <summary>
	/// PNG buffer shared by the thumbnail and photo coroutines; each capture overwrites it.
	/// </summary>
	private byte[] bytes;

	public GameObject[] hud; // stuff to hide when doing an inglight screenshot

	public GameObject[] messages; // Now Recording, photo taken flickers for inflight screenshot

	/// <summary>
	/// Captured once in Start; TakePhoto uses this size, while TakeThumbnail reads the current
	/// screen size.
	/// </summary>
	int w; // screenshot width & height
	int h;

	/// <summary>
	/// Only DragToggle changes this, and Start and Update do not update it when they switch modes,
	/// so DragToggle sets the mode from its own last value.
	/// </summary>
	bool dragToggle; // true is Device, false is SD Card

	private bool finishedRecordingStream;

	public RawImage lowRes;
	public Camera lowResCamera;

	public Button recordModeToggle;

	public GameObject SDdisplay;

	public GameObject fullCard;
	public bool sdFull = false;
	/// <summary>
	/// Makes Update show fullCard only once; StartRecording and CapturePhoto still show it on every
	/// blocked attempt.
	/// </summary>
	private bool firstTimeFull;


	/// <summary>
	/// Press counts already acted on, persisted under "lastVidInt" and "lastPicCount" so counts
	/// seen before a restart are not replayed.
	/// </summary>
	public int lastButtonCountVideo = 0;
	public int lastButtonCountPhoto = 0;
	
    public int currentButtonCountVideo = 0;
    public int currentButtonCountPhoto = 0;

	/// <summary>
	/// Stays false until GetButtonValue runs, which holds off button handling in Update.
	/// </summary>
	private bool canCheckButton = false;

	/// <summary>
	/// Ensures DelayButtonValue is scheduled only once.
	/// </summary>
	private bool delayBool = false;

	private int frameCount;

	public Animator animatorLeftEye;
	public Animator animatorRightEye;

	public bool isPro = false;

	public InflightMapController inflightMapController;

	/// <summary>
	/// Native muxer: setup opens an output file with the given frame rate, size and bitrate, and
	/// finalise closes it; used only for device saving.
	/// </summary>
	[DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int muxer_setup_file_to_save(string filename, int fps, int w, int h, int bitrate);

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int muxer_save_frame();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern void muxer_finalise_save_file();

	private string MoviePath = "rtsp://" + DroneConnection.ipAddress + "/media/stream2";

	private bool canCapture = true;

	private float flightDistance;
	private int numSats;

	private JSONInstance manager;

	/// <summary>
	/// Set in Awake so it exists before Start calls ToggleDevice and before Update reads telemetry.
	/// </summary>
	private void Awake()
	{
		manager = JSONInstance.GetInstance();
	}

	/// <summary>
	/// Full path of the latest device video, set by SetFileName and read by ExportToCameraRoll.
	/// </summary>
	private string currentExportingVideo = String.Empty;

	public GameObject saveMediaToAppMessage;
	public GameObject exitButton;

	void Start() 
	{
		w = Screen.width;
		h = Screen.height;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Start selects device mode; the first Update with positive SD total space then switches
		// to SD, because forceToggle starts true.
		ToggleDevice(true);

		lastButtonCountVideo = PlayerPrefs.GetInt("lastVidInt");
		lastButtonCountPhoto = PlayerPrefs.GetInt("lastPicCount");

		if(isPro)
		{
			manager.Call_setFlip(1);
		}
	}

	/// <summary>
	/// Update calls this once the "Connecting" object is gone; the counts are read 1.1 s later.
	/// </summary>
	void DelayButtonValue()
	{
		delayBool = true;

		Invoke("GetButtonValue", 1.1f);
	}

	void GetButtonValue()
	{
		Debug.Log("<color=green>Delay Button Bytes</color>");
		canCheckButton = true;

		// When FW_Version_Date is below 20160817, all counts are zeroed, and Update never checks
		// buttons.
		if(manager.FW_Version_Date >= 20160817)
		{
			currentButtonCountVideo = manager.Telemetry_Video_Count;
			currentButtonCountPhoto = manager.Telemetry_Photo_Count;

			// Both counts at zero are treated as a counter reset. Example: a stored video count of
			// 7 with telemetry 0 resets last to 0, so the next press (count 1) is seen instead of
			// waiting for 8.
			if(currentButtonCountPhoto == 0 && currentButtonCountVideo == 0)
			{
				//there was a reset 
				lastButtonCountVideo = 0;
				lastButtonCountPhoto = 0;
			}
            else
			{
				//commit to retrieving previousely saved 
				lastButtonCountVideo = PlayerPrefs.GetInt("lastVidInt");
				lastButtonCountPhoto = PlayerPrefs.GetInt("lastPicCount");
			}
		}
		else
		{
			currentButtonCountVideo = 0;
			currentButtonCountPhoto = 0;
			lastButtonCountVideo = 0;
			lastButtonCountPhoto = 0;
		}
	}

    public void DragToggle()
    {
        dragToggle = !dragToggle;
        ToggleDevice(dragToggle);
    }

    /// <summary>
    /// Sets the mode and shows the app-save message only in the in-flight scene; with newer
    /// firmware it sends 1 to disable SD saving in device mode and 0 otherwise.
    /// </summary>
    void ToggleDevice(bool b)
	{
		toggleRecordingToIOSDevice = b;

		if(Application.loadedLevelName == "str2016_inflight")
		{
			if(toggleRecordingToIOSDevice)
			{
				if(saveMediaToAppMessage != null)
				{
					saveMediaToAppMessage.SetActive(true);
				}
			}
			else
			{
				if(saveMediaToAppMessage != null)
				{
					saveMediaToAppMessage.SetActive(false);
				}
			}
		}

		if(manager.FW_Version_Date >= 20160817)
		{
			if(toggleRecordingToIOSDevice)
			{
				manager.Call_disableSDSave(1);
			}
			else
			{
				manager.Call_disableSDSave(0);
			}
		}
    }

    void Update()
	{
		// The app-save message stays hidden while the SD display is shown.
		if(Application.loadedLevelName == "str2016_inflight" && SDdisplay.activeSelf)
		{
			saveMediaToAppMessage.SetActive(false);
		}

		if(manager != null)
		{
			flightDistance = manager.Telemetry_GPS_distance_travelled;
			numSats = manager.Telemetry_GPS_NumSats;
		}

		sdFull = SDInidcatorUI.SDFull;

		// With no reported SD space, device mode is forced, both toggle graphics are hidden, and
		// the forcing is remembered.
		if(manager.Telemetry_SDSpace_TotalSpace <= 0)
		{
			
			if(!toggleRecordingToIOSDevice)
			{
				ToggleDevice(true);
			}

			toggleGraphic[1].SetActive(false);
			toggleGraphic[0].SetActive(false);
			forceToggle = true;
			
			
		}
		else
		{
			
			// When space returns after forcing, this reshows the SD display and switches back to
			// SD once; clearing forceToggle stops it overriding a later device choice.
			if(forceToggle)
			{
				if(SDdisplay != null)
				{
					SDdisplay.SetActive(true);
				}

				forceToggle = false;
				
				
				if(toggleRecordingToIOSDevice)
				{
					ToggleDevice(false);
				}
			}

			if(toggleRecordingToIOSDevice)
			{
				toggleGraphic[0].SetActive(true);
				toggleGraphic[1].SetActive(false);
			}
			else
			{
				toggleGraphic[1].SetActive(true);
				toggleGraphic[0].SetActive(false);

				// A card that fills during SD recording stops the recording.
				if(doRecord && sdFull)
				{
					doRecord = false;
					StopRecordingVideo();
					//cancel video record action
				}
			}
			
		}

		// The mode toggle is hidden and disabled while recording, so the destination cannot change
		// mid-recording.
		if(doRecord)
		{
			recordModeToggle.interactable = false;
			recordModeToggle.enabled = false;
			recordModeToggle.GetComponent<CanvasGroup>().alpha = 0f;
		}
		else
		{
			recordModeToggle.interactable = true;
			recordModeToggle.enabled = true;
			recordModeToggle.GetComponent<CanvasGroup>().alpha = 1f;
		}

		if(!toggleRecordingToIOSDevice && sdFull && !firstTimeFull)
		{
			firstTimeFull = true;
			fullCard.SetActive(true);
		}

     
		if(GameObject.Find("Connecting") == null && delayBool == false)
		{
			//delay button value
			DelayButtonValue();
		}

		if(manager.FW_Version_Date >= 20160817 && canCheckButton)
		{			
			//if photo button pressed
			if(currentButtonCountPhoto > lastButtonCountPhoto)
			{
				lastButtonCountPhoto = currentButtonCountPhoto;
				

				PlayerPrefs.SetInt("lastPicCount", lastButtonCountPhoto);

				CapturePhoto();

				Debug.Log("<color=red>PHOTO BUTTON PRESSED ON RF CONTROLLER</color>");
			}

			//if record button pressed
			if(currentButtonCountVideo > lastButtonCountVideo)
			{
				lastButtonCountVideo = currentButtonCountVideo;
				PlayerPrefs.SetInt("lastVidInt", lastButtonCountVideo);
				// StartRecording toggles, so each counted video press either starts or stops
				// recording.
				StartRecording();

				Debug.Log("<color=red>VIDEO BUTTON PRESSED ON RF CONTROLLER</color>");
			}

			currentButtonCountVideo = manager.Telemetry_Video_Count;
			currentButtonCountPhoto = manager.Telemetry_Photo_Count;

		}

		if(anim.gameObject.activeInHierarchy)
		{
			anim.SetBool("Recording", doRecord);
		}

		if(animatorLeftEye != null && animatorLeftEye.gameObject.activeInHierarchy)
		{
			animatorLeftEye.SetBool("Recording", doRecord);
		}

		if(animatorRightEye != null && animatorRightEye.gameObject.activeInHierarchy)
		{
			animatorRightEye.SetBool("Recording", doRecord);
		}

		// One-second cooldown after ClickRecordButton: deltaTime accumulates until it reaches 1,
		// then clicks are allowed again.
		if(canClickRecord == false)
		{
			counter += Time.deltaTime;

			if(counter >= 1f)
			{
				canClickRecord = true;
				counter = 0f;
			}
		}
	}

	public bool forceToggle = true;

	/// <summary>
	/// Asks the drone to toggle recording and leaves doRecord unchanged here.
	/// </summary>
	public void ClickRecordButton()
	{

		if(canClickRecord)
		{
			manager.Call_toggleVideoRecording();
			canClickRecord = false;
		}
	}

	private bool canClickRecord = true;
	public void StartRecording()
	{
		// With a full card in SD mode, this shows fullCard and returns before doRecord changes.
		if(!toggleRecordingToIOSDevice && sdFull)
		{
			// control UI for full sd
			fullCard.SetActive(true);
			return; // dont allow button to be pressed
		}

		doRecord = !doRecord; 

		if(doRecord)
		{
			// Exit is disabled while recording; StopRecordingVideo re-enables it only when
			// Telemetry_TakeoffState is below 2.
			if(exitButton != null)
			{
				exitButton.GetComponent<Button>().interactable = false;
				exitButton.GetComponent<GoToLevel>().enabled = false;
			}
			//toggle recording to ios device OR toggle the recordin to take place on the drone itself
			//start save stream to drone sd card
			if(!toggleRecordingToIOSDevice)
			{
				//inserting start video recording to sd card
				manager.Call_ToggleSaveVideoToSDCard(Convert.ToInt32(doRecord));
				
			}
			else
			{
				
				// SetFileName also starts the thumbnail coroutine and stores the full path for
				// export.
				string videoFileName = Application.persistentDataPath + SetFileName();

				Debug.Log("startSaveStream() attempt to open: " + videoFileName);

				// The stream quality index picks the StreamingQualitySettings entry whose fps,
				// size and bitrate configure the muxer; the result code is only logged.
				int vidCode = FindObjectOfType<RtspLiveVideoView>().VideoStreamingQuality;

				int result = muxer_setup_file_to_save(videoFileName, manager.StreamingQualitySettings[vidCode].fps, manager.StreamingQualitySettings[vidCode].w, manager.StreamingQualitySettings[vidCode].h, manager.StreamingQualitySettings[vidCode].bitrate);

				RtspLiveVideoView.saveVideo = true;

				Debug.Log("startSaveStream() returns: "+result);

				Debug.Log("Name: " + manager.StreamingQualitySettings[vidCode].name);
				Debug.Log("FPS: " + manager.StreamingQualitySettings[vidCode].fps);
				Debug.Log("Width: " + manager.StreamingQualitySettings[vidCode].w );
				Debug.Log("Height" + manager.StreamingQualitySettings[vidCode].h );
				Debug.Log("Bitrate: " + manager.StreamingQualitySettings[vidCode].bitrate );
				Debug.Log("Resolution: " + manager.StreamingQualitySettings[vidCode].resolution );

				
			}

		}
		else
		{
			StopRecordingVideo();
		}

		// Counts recording starts only; CreateFlightLog reports it.
		if(doRecord)
		{
			videoNumber++;
		}

		Debug.Log("Video is recording: "+doRecord);
		
		anim.SetBool("Recording", doRecord);
    }
	
	/// <summary>
	/// Does not clear doRecord; StartRecording and Update clear it before calling.
	/// </summary>
	private void StopRecordingVideo()
	{
		
		if(exitButton != null && manager.Telemetry_TakeoffState < 2)
		{
			exitButton.GetComponent<Button>().interactable = true;
			exitButton.GetComponent<GoToLevel>().enabled = true;
		}

		//stop video recording to the sd card
		if(!toggleRecordingToIOSDevice)
		{
			// stop video recording to sd card
			manager.Call_ToggleSaveVideoToSDCard(Convert.ToInt32(false));
		}
		//cloose save stream to ios device
		else
		{
			// The save flag is cleared first, then the calling thread pauses 500 ms, then the file
			// is finalised.
			RtspLiveVideoView.saveVideo = false;

			Thread.Sleep(500);

			muxer_finalise_save_file();

			int vidCode = FindObjectOfType<RtspLiveVideoView>().VideoStreamingQuality;
			
			Debug.Log("Name: " + manager.StreamingQualitySettings[vidCode].name);
			Debug.Log("FPS: " + manager.StreamingQualitySettings[vidCode].fps);
			Debug.Log("Width: " + manager.StreamingQualitySettings[vidCode].w );
			Debug.Log("Height" + manager.StreamingQualitySettings[vidCode].h );
			Debug.Log("Bitrate: " + manager.StreamingQualitySettings[vidCode].bitrate );
			Debug.Log("Resolution: " + manager.StreamingQualitySettings[vidCode].resolution );
		}

		anim.SetBool("Recording", false);

	}

	private void ExportToCameraRoll()
	{
		bool success = false;

		// Timestamp of full month name, two-digit day, four-digit year, hour without leading zero,
		// minutes and seconds, joined by underscores.
		string newdate = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");  

		success = MediaExporter.ExportFile(currentExportingVideo, "DroneVideo"+newdate+".mp4", MediaExporter.EMedium.Video, null);


	}

	string SetFileName()
	{
		string fileExtension = "mp4";

		string newdate = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");  
		StartCoroutine(TakeThumbnail(newdate)); //Take Thumbnail for videos

		// The leading slash lets the name be appended directly to persistentDataPath.
		string movieFileName = "/AlvoRio_Video_" + newdate + "."+fileExtension;

        Debug.Log("Set MovieName: " + Application.persistentDataPath + movieFileName);

		currentExportingVideo = Application.persistentDataPath + movieFileName;

        return movieFileName;
	}

	/// <summary>
	/// Hides the HUD, messages, SD display and full-screen map, and waits for end of frame so
	/// ReadPixels sees a finished frame without them; the SD display is restored only if it was
	/// showing.
	/// </summary>
	IEnumerator TakeThumbnail(string s)
	{
		ShowHideHud(false);
		foreach(GameObject go in messages)
		{
			go.GetComponent<CanvasGroup>().alpha = 0f;
		}

		bool sdDisplayShown = SDdisplay != null && SDdisplay.activeSelf;
		if(SDdisplay != null)
		{
			SDdisplay.SetActive(false);
		}
		
		if(inflightMapController)
		{
			inflightMapController.HideFullScreenMapView();
		}

		yield return new WaitForEndOfFrame();
		Debug.Log("Saving Thumbnail");
		// Create a texture the size of the screen, RGB24 format
		float w = Screen.width;
		float h = Screen.height;
		Texture2D tex = new Texture2D((int)w, (int)h, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
		tex.Apply();
		bytes = tex.EncodeToPNG();
		Destroy(tex);

		string fileName = "/AlvoRio_Thumb_" + s + ".png";
		
		System.IO.File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);
		Debug.Log("Thumbnail Saved: " + Application.persistentDataPath + fileName);
		foreach(GameObject go in messages)
		{
			go.GetComponent<CanvasGroup>().alpha = 1f;
		}
		ShowHideHud(true);
		if(sdDisplayShown)
		{
			SDdisplay.SetActive(true);
		}

	}

	/// <summary>
	/// Runs 0.25 s after an SD photo to restore the HUD and messages hidden by CapturePhoto, giving
	/// a brief blink.
	/// </summary>
	void Flicker()
	{
		ShowHideHud(true);

		foreach(GameObject go in messages)
		{
			go.GetComponent<CanvasGroup>().alpha = 1f;
		}
	}

	void ShowHideHud(bool b)
	{
		foreach(GameObject go in hud)
		{
			// Null or destroyed entries are skipped.
			if(go)
			{
				go.SetActive(b);
			}
		}
	}

	public void CapturePhoto()
	{
		// In SD mode the drone takes the picture and the UI blinks; in device mode a screen
		// capture coroutine runs. A full card returns before photoNumber increments.
		if(!toggleRecordingToIOSDevice)
		{
			if(sdFull)
			{
				fullCard.SetActive(true);
				return;
				//controll UI for full sd, ex prompt user to enable save to ipad
			}

			//take photo to sd card
			manager.Call_TakePicturetoSDCard(0);
			ShowHideHud(false);
			foreach(GameObject go in messages)
			{
				go.GetComponent<CanvasGroup>().alpha = 0f;
			}
			Invoke("Flicker", 0.25f);
		}
		else
		{
			StartCoroutine(TakePhoto());
		}


		photoNumber++;
		Debug.Log("Captured photo");
	}

	IEnumerator TakePhoto()
	{
		canCapture = false;

		string newdate = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");  

		bool sdDisplayShown = SDdisplay != null && SDdisplay.activeSelf;
		if(SDdisplay != null)
		{
			SDdisplay.SetActive(false);
		}

		if(inflightMapController)
		{
			inflightMapController.HideFullScreenMapView();
		}

		ShowHideHud(false);
		foreach(GameObject go in messages)
		{
			go.GetComponent<CanvasGroup>().alpha = 0f;
		}

		yield return new WaitForEndOfFrame();
		Debug.Log("Saving Thumbnail");
		// Uses the screen size stored in Start.
		Texture2D tex = new Texture2D(w, h, TextureFormat.RGB24, false);
		tex.hideFlags = HideFlags.DontSave;
		tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
		tex.Apply();

		bytes = tex.EncodeToPNG();

		// The coroutine runs to its first yield before photoNumber++ in CapturePhoto, so the name
		// uses the incremented number: the first photo gets 1.
		string fileName = "/AlvoRio_Photo_" + newdate + photoNumber +  ".png";
		
		System.IO.File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);
		tex.Apply(true, true);
		bytes = null;
		Destroy(tex);

		// Low-res copy: the feed texture goes on lowRes, lowResCamera renders into a temporary
		// 256x256 target that is read back and saved, then the camera's previous target is
		// restored.
		lowRes.texture = feed.texture;
		RenderTexture rt = new RenderTexture(256, 256, 24);
		RenderTexture cameraTarget = lowResCamera.targetTexture;
		lowResCamera.targetTexture = rt;
		Texture2D screenShot = new Texture2D(256, 256, TextureFormat.RGB24, false);
		lowResCamera.Render();
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0, 0, 256, 256), 0, 0);
		RenderTexture.active = null;
		byte[] lowResBytes = screenShot.EncodeToPNG();
		string lowfilename = "/AlvoRio_LowRes_"+newdate+photoNumber+".png";
		System.IO.File.WriteAllBytes(Application.persistentDataPath + lowfilename, lowResBytes);
		lowRes.texture = null;
		lowResCamera.targetTexture = cameraTarget;
		Destroy(rt);
		Destroy(screenShot);
		// Frees memory after the large textures are destroyed and waits for unused assets to
		// unload before the UI returns.
		GC.Collect();
		yield return Resources.UnloadUnusedAssets();
		Debug.Log("Photo Saved: "+Application.persistentDataPath + fileName);

		ShowHideHud(true);

		foreach(GameObject go in messages)
		{
			go.GetComponent<CanvasGroup>().alpha = 1f;
		}
		if(sdDisplayShown)
		{
			SDdisplay.SetActive(true);
		}

		canCapture = true;
	}

	public void CreateFlightLog()
	{
		// Latitude and longitude are written as zero; flight time comes from the FlightTimeUI in
		// the scene.
		var flightLogInfo = new FlightActivity
		{
			dateTime = DateTime.Now.ToString("MM/dd/yyyy")
			,dayTime = DateTime.Now.ToString("HH:mm:ss")
			, distance = flightDistance
			, flightTime = FindObjectOfType<FlightTimeUI>().flightTime
			, lat = 0
			, lon = 0
			, location = MapPreloadManager.GetLocation(manager)
			, maxAlititude = maxAltitude
			, picturesTaken = photoNumber
			, videoTaken = videoNumber
			
		};

		FlightActivityController.NewFlightActivity(flightLogInfo);
	}


	private float counter;
	void OnDisable()
	{
		// Stops an active recording and, on newer firmware, sends 0 so the drone is not left with
		// SD saving disabled.
		if(doRecord) { StopRecordingVideo(); }

		if(manager != null)
		{
			if(manager.FW_Version_Date >= 20160817)
			{
				manager.Call_disableSDSave(0);
			}
		}
	}
}
