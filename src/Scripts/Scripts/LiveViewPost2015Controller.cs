/*
 * Runs a drone live-view screen. It chooses whether media goes to the drone's SD card or to the
 * phone, starts and stops video recording, takes photos, and keeps the HUD and recording
 * animations in step. Each Update reads telemetry from the shared JSONInstance manager, including
 * SD space, takeoff state and controller button counts. It forces phone saving when no card space
 * is reported, stops SD recording when the card fills, and turns rises in controller button counts
 * into photo or recording toggles. Phone video goes through the native muxer functions, and photos
 * and thumbnails are written as PNGs to persistentDataPath by coroutines that hide the HUD, wait
 * for end of frame, read pixels, then restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using System; // DateTime

public class LiveViewPost2015Controller : MonoBehaviour {
	
	/*This class handles live stream functionality as well as recording and taking photos*/
	
	[DllImport("FFmpegStreamPlayerPlugin")]
	private static extern int muxer_setup_file_to_save(string filename, int fps, int w, int h, int bitrate);
	[DllImport("FFmpegStreamPlayerPlugin")]
	private static extern int muxer_save_frame();
	/// <summary>
	/// Called by StopRecordingVideo only after RtspLiveVideoView.saveVideo has been cleared and the
	/// thread has slept for 500 ms.
	/// </summary>
	[DllImport("FFmpegStreamPlayerPlugin")]
	private static extern void muxer_finalise_save_file();

	/// <summary>
	/// Cleared when the TakePhoto coroutine starts and set again at its very end.
	/// </summary>
	private bool canCapture = true;
	/// <summary>
	/// Full path of the latest phone recording, set by SetFileName and passed to MediaExporter by
	/// ExportToCameraRoll.
	/// </summary>
	private string currentExportingVideo = string.Empty;

	/// <summary>
	/// True while a recording is active on either destination. It drives the animators, hides the
	/// record-mode toggle, and keeps the beep coroutine looping.
	/// </summary>
	public bool doRecord;

	public RawImage feed; //video player

	public Animator anim;
	
	public int videoNumber;
	public int photoNumber;

	public int videosTakenDuringFlight;
	public int photosTakenDuringFlight;
	public float maxAltitude;
	/// <summary>
	/// True selects the phone path (local muxer and screen capture); false selects commands to the
	/// drone's SD card. Besides the Inspector, it is assigned only by ToggleDevice.
	/// </summary>
	public bool toggleRecordingToIOSDevice;
	[Header("Device")]
	public GameObject[] toggleGraphic;
	public Sprite[] sdCardButtonGraphic;
	public Sprite[] deviceButtonGraphic;
	public Sprite[] toggleGraphicSprites;
	public GameObject[] mediaToggleGraphics;

	private byte[] bytes;

	public bool isUsing2016Toggle = false;

	/// <summary>
	/// Stays true while no SD space is reported, so that the first frame that reports space
	/// switches saving back to the SD card exactly once.
	/// </summary>
	public bool forceToggle = true;

	[Header("HUD")]
	public GameObject[] hud;

    public GameObject NonGPSTopBar;
    public GameObject GPSTopBar;

	public GameObject photoButton;
	public GameObject videoButton;

	GameObject m_VideoTakeObj;
	GameObject m_VideoStopObj;
	
	public GameObject[] videoToggle;

	public GameObject[] messages;

	/// <summary>
	/// Screen size captured once in Start and used for full-screen photo capture; later screen size
	/// changes are not picked up.
	/// </summary>
	private int w;
	private int h;
    
    private bool dragToggle;
	
	private bool finishedRecordingStream;
	
	public RawImage lowRes;
	public Camera lowResCamera;

	public Camera fovPhotoCam;
    public RawImage fovCam;

	public Button recordModeToggle;
	public GameObject[] mediaMode;

	public GameObject SDdisplay;
	public GameObject fullCard;
	public bool sdFull;
	/// <summary>
	/// Once set, Update stops raising the full-card panel by itself, but StartRecording and
	/// CapturePhoto still show it on each refused attempt.
	/// </summary>
	private bool firstTimeFull;

	/// <summary>
	/// Time of day, as HH:mm:ss, at which the takeoff state first reached 2; it is copied into the
	/// flight log.
	/// </summary>
	private string m_DayTime = string.Empty;
	
	//###### INPUT BUTTON COUNT ########
	
	public int lastButtonCountVideo;
	/// <summary>
	/// A current count higher than the last count means presses on the controller that have not yet
	/// been handled.
	/// </summary>
	public int lastButtonCountPhoto;
	public int currentButtonCountVideo;
	public int currentButtonCountPhoto;
	
	/// <summary>
	/// False until the first valid button data arrives, so that counts carried over from before
	/// this screen become the baseline instead of presses.
	/// </summary>
	private bool canCheckButton;
	
	//###### INPUT BUTTON COUNT ########
	
	private int frameCount;

	/// <summary>
	/// Telemetry stamped before this moment is ignored for button counts.
	/// </summary>
	private DateTime timeAtSceneLoad = DateTime.MinValue;
    public Animator animatorLeftEye;
	public Animator animatorRightEye;

    public InflightMapController inflightMapController;

    public MavlinkFlightComms mavlinkComms;

    [SerializeField]
	GameObject[] m_FPVObjectsToTurnOff = null;
	/// <summary>
	/// Snapshot of each FPV object's activeSelf, taken when the FPV HUD is hidden so that it can be
	/// restored as it was.
	/// </summary>
	private bool[] m_FPVObjActivity;
	FPVController m_FPVContr;
	private float flightDistance;
	private int numSats;

	/// <summary>
	/// Edge detector for the takeoff state, so that m_DayTime is stamped once per takeoff.
	/// </summary>
	private bool m_HasBegunFlying = false;
    JSONInstance manager;
	public GameObject exitButton;
	/// <summary>
	/// Seconds accumulated since the last accepted ClickRecordButton.
	/// </summary>
	float counter = 0f;

	private bool canClickRecord = true;

	/// <summary>
	/// Only the button of the active media mode is re-shown by ShowHideHud; the other stays as it
	/// was.
	/// </summary>
	private bool isPhotoReady = true;
	private bool isVideoReady = true;

	GoToLevel m_ExitButtonGoToLevel;
	Button m_ExitButtonButton;

	public GameObject settingsButton;

	private RenderTexture lowResRenderTexture; // Render Texture using for low resolution screenshots
	private RenderTexture fovPhotoRenderTexture; // Render Texture for taking photos at FOV Ex: 150 degrees
	
	/// <summary>
	/// Caches components and finds the take and stop icons under the video button by child name. If
	/// either child is missing, StartRecording leaves the icons alone.
	/// </summary>
	void Awake(){
		manager = JSONInstance.GetInstance();
		m_ExitButtonGoToLevel = exitButton.GetComponent<GoToLevel>();
		m_ExitButtonButton = exitButton.GetComponent<Button>();
		m_FPVContr = FindObjectOfType<FPVController>();

		if(videoButton) {
			if(videoButton.transform.Find("i_take_video") != null) {
				m_VideoTakeObj = videoButton.transform.Find("i_take_video").gameObject;
			}

			if(videoButton.transform.Find("i_stop_video") != null) {
				m_VideoStopObj = videoButton.transform.Find("i_stop_video").gameObject;
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		w = Screen.width;
		h = Screen.height;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		// Starts in phone mode, sending disableSDSave(1) where the firmware allows it. Update
		// switches to SD through forceToggle once the card reports space.
		ToggleDevice(true);
		
		//##### BUTTON RESET #####
		
		lastButtonCountVideo = 0;
		lastButtonCountPhoto = 0;
		
		currentButtonCountVideo = 0;
		currentButtonCountPhoto = 0;
		
		// Button presses are ignored until UpdatePhotoVideoButtonPressCounts has seen real data
		// once.
		canCheckButton = false;
		
		//##### BUTTON RESET #####
		
		timeAtSceneLoad = DateTime.Now;

		if(ConnectedDroneType.type == ConnectedDroneType.EType.ProSeries) {
			manager.Call_setFlip(1);
		}

		// The same top-bar choice is made again in ShowHideHud when the HUD is shown.
		bool gps = ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS;
        if (gps)
        {
			NonGPSTopBar.SetActive(false);
            GPSTopBar.SetActive(true);
        }
		else 
		{
			GPSTopBar.SetActive(false);
            NonGPSTopBar.SetActive(true);
		}

		// The low-resolution camera renders into this 256x256 texture. TakePhoto reads exactly
		// that rectangle, so both sizes must match.
		lowResRenderTexture = new RenderTexture(256,256,24);
		lowResCamera.targetTexture = lowResRenderTexture;

		if (fovPhotoCam != null)
		{
			// Must stay 2048x1152, because TakePhoto allocates and reads a rectangle of that exact
			// size.
			fovPhotoRenderTexture = new RenderTexture(2048,1152,24);
			fovPhotoCam.targetTexture = fovPhotoRenderTexture;
		}
	}

	void OnDestroy() 
	{
		// The render textures are detached from their cameras before they are destroyed.
		if (lowResCamera) {
			lowResCamera.targetTexture = null;
		}

		Destroy(lowResRenderTexture);

		if (fovPhotoCam != null)
		{
			fovPhotoCam.targetTexture = null;
			Destroy(fovPhotoRenderTexture);
		}
	}
	
	//##### THE UPDATES #####
	
	private bool firmwareDoesSupportVideoAndPhotoCounts {
		// Only Streaming2016 drones are gated on the firmware date threshold; every other drone
		// type is treated as supporting button counts.
		get {
			if (ConnectedDroneType.type == ConnectedDroneType.EType.Streaming2016) {
				return manager.FW_Version_Date >= 20160817;
			} else {
				return true;
			}
		}
	}
	
	// needs to be checked in update, because the button count discrepency needs to be fixed first. :)
	// so there is no behavior in unity that is "interesting" in real time, but now we act on the rf control device instead.
	void UpdatePhotoVideoButtonPressCounts () {
		// Loads the controller's running press counts into the current counters each frame. Counts
		// from mavlinkComms are preferred; otherwise the counts come from the shared telemetry,
		// read under its lock.
		bool haveButtonData = false;
		if (firmwareDoesSupportVideoAndPhotoCounts) {
			// have an easier time following individual methods of photo /. video capture
			if (mavlinkComms) {
				// Both counts are read straight from the transmitter link with no timestamp check.
				currentButtonCountVideo = mavlinkComms.txVideoButtonPressCount;
				currentButtonCountPhoto = mavlinkComms.txPhotoButtonPressCount;
				haveButtonData = true;
			} else {
				lock (manager.TelemetryLock) {	// latest data in shared location
					if (manager.TelemetryValid && manager.Telemetry_Timestamp > timeAtSceneLoad) { // ignore first button count from previous scene
						currentButtonCountVideo = manager.Telemetry_Video_Count;
						currentButtonCountPhoto = manager.Telemetry_Photo_Count;
						haveButtonData = true;
					}
				}
			}
		} else {// old code to use up older rf board's button data
			// On older firmware all four counters are held at zero, so the greater-than checks in
			// Update never fire.
			currentButtonCountVideo = 0;
			currentButtonCountPhoto = 0;
			
			lastButtonCountVideo = 0;
			lastButtonCountPhoto = 0;
			
			haveButtonData = false;
		}
		
		// Takes the first valid reading as the baseline. For example, if the controller already
		// reports 5 video presses, last becomes 5 and no recording starts; a later reading of 6
		// counts as one press.
		if (haveButtonData && !canCheckButton) {
			Debug.Log ("<color=green>Delay Button Bytes</color>");
			lastButtonCountVideo = currentButtonCountVideo;
			lastButtonCountPhoto = currentButtonCountPhoto;
			canCheckButton = true;
		}
	}

	#region thumbnail image
	
	/// <summary>
	/// Flips the destination and applies it at once, which may send a disableSDSave command.
	/// </summary>
	public void DragToggle(){
		dragToggle = !dragToggle;
		ToggleDevice(dragToggle);
	}

	public void ResetDragToggle() {
		dragToggle = false;
		ToggleDevice(dragToggle);
	}

	private bool firmwareDoesSupportDisableSdSave {
		get {
			if (ConnectedDroneType.type == ConnectedDroneType.EType.Streaming2016) 
			{
				return manager.FW_Version_Date >= 20160817;
			} 
			else 
			{
				return true;
			}
		}
	}

	/// <summary>
	/// Always records the chosen destination. The disableSDSave command, with 1 for phone and 0 for
	/// SD, is sent only when the firmware rule passes; otherwise only the local flag changes.
	/// </summary>
	void ToggleDevice(bool b) {		

		bool disableApplies;
		if (ConnectedDroneType.type == ConnectedDroneType.EType.Streaming2016) 
		{
			disableApplies = manager.FW_Version_Date >= 20160817;
		} else {
			disableApplies = true;
		}

		toggleRecordingToIOSDevice = b;

		if (disableApplies) 
		{
			if (toggleRecordingToIOSDevice) 
			{           
				manager.Call_disableSDSave(1);
			}
			else 
			{
				manager.Call_disableSDSave(0);
			}
		}
	}
	
    /// <summary>
    /// Expects at least two toggle graphics, and two sprites in each sprite array. Index 0 is the
    /// phone button and index 1 is the SD button.
    /// </summary>
    void ToggleDeviceDisplay(bool b)
    {
        if (toggleGraphic.Length > 0)
        {
			if (isUsing2016Toggle) 
			{
				if (b) {
                    toggleGraphic[0].SetActive(false);
					toggleGraphic[1].SetActive(true);
				} else {
                    toggleGraphic[0].SetActive(true);
					toggleGraphic[1].SetActive(false);
				}
			} else {
				if (b) {
					toggleGraphic[0].GetComponent<Image>().sprite = deviceButtonGraphic[0];
					toggleGraphic[1].GetComponent<Image>().sprite = sdCardButtonGraphic[1];
				} else {
					toggleGraphic[0].GetComponent<Image>().sprite = deviceButtonGraphic[1];
					toggleGraphic[1].GetComponent<Image>().sprite = sdCardButtonGraphic[0];
				}
			}
        }
    }
	
	/// <summary>
	/// Index 0 of mediaMode and mediaToggleGraphics is the video mode and index 1 is the photo
	/// mode. The ready flags also decide which capture button ShowHideHud may re-show.
	/// </summary>
	public void ToggleMediaMode(bool isVideo){
		if (isVideo) {
			mediaMode[0].SetActive(true);
			mediaMode[1].SetActive(false);
			mediaToggleGraphics[0].SetActive(true);
			mediaToggleGraphics[1].SetActive(false);
			
			isPhotoReady = false;
			isVideoReady = true;
		} else {
			mediaMode[0].SetActive(false);
			mediaMode[1].SetActive(true);
			mediaToggleGraphics[0].SetActive(false);
			mediaToggleGraphics[1].SetActive(true);
			
			isPhotoReady = true;
			isVideoReady = false;
		}
	}

	// Update is called once per frame
	void Update () {
		
		if(manager != null){
			// These values are cached so that CreateFlightLog has a last known distance.
			flightDistance = manager.Telemetry_GPS_distance_travelled;
			numSats = manager.Telemetry_GPS_NumSats;
		}
        
        sdFull = SDInidcatorUI.SDFull;

		// A total space of zero or less means there is no usable card, so the phone is forced as
		// the destination every frame.
		if (manager.Telemetry_SDSpace_TotalSpace <= 0) {
			//display ios device
			if (!toggleRecordingToIOSDevice) {
				ToggleDevice(true);
			}
			ToggleDeviceDisplay(toggleRecordingToIOSDevice);
			forceToggle = true;
		} else {
            
            if (forceToggle) {
                if (SDdisplay != null) {
					SDdisplay.SetActive(true);
				}
				forceToggle = false;
				if (toggleRecordingToIOSDevice) {
					ToggleDevice(false);
				}				
			}
			
			ToggleDeviceDisplay(toggleRecordingToIOSDevice);
			
			// doRecord is cleared first, because StopRecordingVideo does not change it itself.
			if ((!toggleRecordingToIOSDevice) && (doRecord) && (sdFull)) {
				doRecord = false;
				StopRecordingVideo();
			}
		}
		
		// The destination switch is hidden and disabled while recording, so the destination cannot
		// change mid-recording.
		if (doRecord) {
			recordModeToggle.interactable = false;
			recordModeToggle.enabled = false;
			recordModeToggle.GetComponent<CanvasGroup>().alpha = 0;
		} else {
			recordModeToggle.interactable = true;
			recordModeToggle.enabled = true;
			recordModeToggle.GetComponent<CanvasGroup>().alpha = 1;
		}
		
        // The full-card panel is raised automatically only while the SD display is absent or
        // hidden.
        if ((!toggleRecordingToIOSDevice) && (sdFull) && (!firstTimeFull)) {
			if (!SDdisplay || (SDdisplay && !SDdisplay.activeInHierarchy)) {
                firstTimeFull = true;
                if (fullCard) {
					fullCard.SetActive(true);
                }
			}
		}
		
		UpdatePhotoVideoButtonPressCounts();
		if (canCheckButton) {
			
			// I won't change these as for now, we will handle button presses completely in the rf controller.
			// probably should break these out of this class in the future.
			
			if(currentButtonCountPhoto > lastButtonCountPhoto) {
				lastButtonCountPhoto = currentButtonCountPhoto;
				CapturePhoto (true); // inform it button is triggered (so we need not send a beep
				Debug.Log ("<color=red>PHOTO BUTTON PRESSED ON RF CONTROLLER</color>");
			}
			if(currentButtonCountVideo > lastButtonCountVideo) {
				
				// Start and stop are both presses, so only an odd number of missed presses changes
				// state. For example, last 3 and current 6 gives 3 presses and one toggle; current
				// 5 gives 2 presses and no change.
				int droppedButtonPressCount = currentButtonCountVideo - lastButtonCountVideo;
				
				lastButtonCountVideo = currentButtonCountVideo;
				
				// start/stop seen as one button press - just to match up with button. 
				if(droppedButtonPressCount % 2 == 1) {
					StartRecording();
					Debug.Log ("<color=red>VIDEO BUTTON PRESSED ON RF CONTROLLER</color>");
				}
				
			}
			
		}
		
		// The recording flag is pushed only to animators that are active in the hierarchy.
		if (anim.gameObject.activeInHierarchy) {
			anim.SetBool("Recording", doRecord);
		}

        if (animatorLeftEye != null)
        {
            if (animatorLeftEye.gameObject.activeInHierarchy)
            {
                animatorLeftEye.SetBool("Recording", doRecord);
            }
		}
		if (animatorRightEye != null) {
			
			if (animatorRightEye.gameObject.activeInHierarchy) {
				animatorRightEye.SetBool("Recording", doRecord);
			}
		}
		
		// One-second debounce for ClickRecordButton, reset once the counter reaches 1 second.
		if (!canClickRecord) {
			counter += Time.deltaTime;
			if (counter >= 1f) {
				canClickRecord = true;
				counter = 0f;
			}
		}

		// A takeoff state of 2 or more counts as flying, and anything lower clears the flag so
		// that the next takeoff stamps a new time.
		if (m_HasBegunFlying) {
			if(manager.Telemetry_TakeoffState < 2) {
				m_HasBegunFlying = false;
			}
		} else {
			if(manager.Telemetry_TakeoffState >= 2) {
				m_HasBegunFlying = true;
				m_DayTime = DateTime.Now.ToString("HH:mm:ss");
				Debug.Log("TIME : " + m_DayTime);
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Returns false when there is no RtspLiveVideoView in the scene.
	/// </summary>
	bool VideoStreamIsPlaying() {
		RtspLiveVideoView view = FindObjectOfType<RtspLiveVideoView>();
		
		return ( (view != null) ? view.isPlaying : false );
	}
	
	#region photo and videos
	
	/// <summary>
	/// Only sends the toggle request to the manager; doRecord is not changed here.
	/// </summary>
	public void ClickRecordButton(){
		if(canClickRecord){
			manager.Call_toggleVideoRecording();
			canClickRecord = false;
		}
	}
	
    /// <summary>
    /// The beep coroutine starts only when recording to the phone begins, and it ends on its own
    /// once doRecord goes false.
    /// </summary>
    public void ToggleRecordingWithTxBeeps() {
		
		// Start or stop recording
		StartRecording();
		
		// Send tx beeps every 1 second while we're recording
		if(doRecord && toggleRecordingToIOSDevice) {
			StartCoroutine(SendTxBeepNotificationUntilEndOfRecording());
		}
	}
	
	/// <summary>
	/// Toggles recording: one call starts it and the next stops it. When the SD card is full, the
	/// full-card panel is shown and the call returns before doRecord changes.
	/// </summary>
	public void StartRecording() {

		if ((!toggleRecordingToIOSDevice) && sdFull) {
			if (fullCard) {
				fullCard.SetActive(true);
			}
			return;
		}

		doRecord = !doRecord;

        // Swaps the take and stop icons only when both child objects were found in Awake.
        if (m_VideoStopObj && m_VideoTakeObj) {
            m_VideoTakeObj.SetActive(!doRecord);
            m_VideoStopObj.SetActive(doRecord);
        }
		
		if (doRecord) {

            if (settingsButton != null)
            {
                settingsButton.SetActive(false);
            }

			if (!toggleRecordingToIOSDevice) {
				// Convert.ToInt32(true) sends 1 to start the SD card recording.
				manager.Call_ToggleSaveVideoToSDCard(Convert.ToInt32(doRecord));
			} else {
				
				bool shouldStartRecording = VideoStreamIsPlaying();
				
				if (shouldStartRecording) {
					
					Debug.Log("SVSA-468 CAN START RECORDING");

					// SetFileName also starts the thumbnail coroutine and records the full path
					// for export.
					string filePath = Application.persistentDataPath + SetFileName();

					Debug.Log("startSaveStream() attempt to open: " + filePath);

					int settingIndex;

					// The same index choice is repeated in StopRecordingVideo, so both read the
					// same quality entry.
					if (ConnectedDroneType.type == ConnectedDroneType.EType.Streaming2016) {
						settingIndex = FindObjectOfType<RtspLiveVideoView>().VideoStreamingQuality;
					} else {
						settingIndex = VideoViewerSettings.selectedQualitySetting;
					}

					int setupResult = muxer_setup_file_to_save(filePath,
						manager.StreamingQualitySettings[settingIndex].fps,
						manager.StreamingQualitySettings[settingIndex].w,
						manager.StreamingQualitySettings[settingIndex].h,
						manager.StreamingQualitySettings[settingIndex].bitrate);

					// Raised only after the muxer file has been set up; StopRecordingVideo lowers
					// it before finalising.
					RtspLiveVideoView.saveVideo = true;
					
				} else {
					
					Debug.Log("SVSA-468 CAN ***NOT*** START RECORDING");
					
					// Refused starts are reverted here, so they are not counted below.
					doRecord = false; // turn off the button because we can't record right now!
					
				}
				
			}
			
		} else {
		
           StopRecordingVideo();

		}
		
		
		// Only starts are counted, not stops.
		if (doRecord) {
            videoNumber++;

			if(IsInFlight()) {
				videosTakenDuringFlight++;
			}
		}
		
		
		Debug.Log ("Video is recording: " + doRecord);
		
		
		anim.SetBool("Recording", doRecord);
	}

	/// <summary>
	/// The beep is sent whether or not the photo was actually taken.
	/// </summary>
	public void CapturePhotoWithTxBeep() 
	{
		Debug.Log("capture phot with beep called");
		
		CapturePhoto();
			
		// Send tx beep
		if(mavlinkComms) 
		{
			mavlinkComms.SetTxToBeep();
		}
	}
	
	public void CapturePhoto() 
	{
		// Passing false makes the SD path send the take-picture command itself.
		CapturePhoto(false); // always inform we came here from the button
	}
	
	/// <summary>
	/// On the SD path, a photo is refused when the card is full; presses that came from the
	/// controller skip the SD command but are still counted. On the phone path, a capture coroutine
	/// starts only while the stream is playing.
	/// </summary>
	private void CapturePhoto(bool isTriggeredByTxButton) {
		bool canTakePhoto = false;
		
		if ((!toggleRecordingToIOSDevice) ) {
			
			if (sdFull) {
				
				if (fullCard) {
					fullCard.SetActive(true);
				}
				
				return ;
			}

			if (!isTriggeredByTxButton) {

				int camTypeInt;

				// The command argument is 0 for Streaming2016 drones and 1 for all other types.
				if (ConnectedDroneType.type == ConnectedDroneType.EType.Streaming2016) {
					camTypeInt = 0;
				} else {
					camTypeInt = 1;
				}

				manager.Call_TakePicturetoSDCard(camTypeInt);
			}
			
			canTakePhoto = true;
		} else {
			
			bool couldTakePhoto = VideoStreamIsPlaying();
			
			Debug.Log("SVSA-468 CAN TAKE PHOTO? streamIsPlaying = " + couldTakePhoto);

		    if (couldTakePhoto)
		    {
                Debug.Log("Captured photo to device");
			    StartCoroutine(TakePhoto());
				canTakePhoto = true;
		    }

		}
		
		// These counters feed the photo file names and the flight log.
		if (canTakePhoto) {
			photoNumber++;

			if(IsInFlight()) {
				photosTakenDuringFlight++;
			}

			Debug.Log ("Captured photo");
		}
		
		
	}
	
	/// <summary>
	/// Stops recording on the current destination but leaves doRecord unchanged, so callers clear
	/// it themselves.
	/// </summary>
	void StopRecordingVideo () {

        if (settingsButton != null)
        {
            settingsButton.SetActive(true);
        }
		
		Debug.Log("RECORD Takeoff State : " + manager.Telemetry_TakeoffState);

        if (exitButton != null)
        {
            Debug.Log("ENABLE!");
        }

		if (!toggleRecordingToIOSDevice) {
			
			manager.Call_ToggleSaveVideoToSDCard(Convert.ToInt32(false));

		} else {
			
           // The order matters: the save flag is cleared, the calling thread blocks for 500 ms,
           // and only then is the file finalised.
           RtspLiveVideoView.saveVideo = false;

           Thread.Sleep(500);

			//close the movie file saving algorithm
           muxer_finalise_save_file();

            // The index is recomputed the same way as in StartRecording, and is used here only for
            // logging.
            int settingIndex;

            if (ConnectedDroneType.type == ConnectedDroneType.EType.Streaming2016) {
                settingIndex = FindObjectOfType<RtspLiveVideoView>().VideoStreamingQuality;
            } else {
                settingIndex = VideoViewerSettings.selectedQualitySetting;
            }

            Debug.Log ("Name: "+manager.StreamingQualitySettings[settingIndex].name);
            Debug.Log ("FPS: "+manager.StreamingQualitySettings[settingIndex].fps);
            Debug.Log ("Width: "+manager.StreamingQualitySettings[settingIndex].w);
            Debug.Log ("Height"+manager.StreamingQualitySettings[settingIndex].h);
			Debug.Log ("Bitrate: "+manager.StreamingQualitySettings[settingIndex].bitrate);
			Debug.Log ("Resolution: "+manager.StreamingQualitySettings[settingIndex].resolution);

		}
		
		anim.SetBool("Recording", false);
	}
	
	/// <summary>
	/// Hands the last phone recording, found by the path set in SetFileName, to MediaExporter under
	/// a timestamped mp4 name.
	/// </summary>
	void ExportToCameraRoll() {
		
		bool isExported = false;
		
		System.String videoTimestamp = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");
		
		isExported = MediaExporter.ExportFile(currentExportingVideo, "DroneVideo" + videoTimestamp + ".mp4", MediaExporter.EMedium.Video, null);
		
	}
	
	/// <summary>
	/// Returns a name with a leading slash, to be appended to persistentDataPath. The same
	/// dateString goes into the thumbnail name, so the thumbnail and the video can be paired.
	/// </summary>
	String SetFileName () {
		string extension = "mp4";
        string dateString = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");

        StartCoroutine(TakeThumbnail(dateString));
        // overwriting time stamp in filename as all thumbnails should have video start time in file name
        var name = "/SkyViper_Video_" + dateString + "." + extension;

		Debug.Log ("Set MovieName: " + Application.persistentDataPath + name);
		
		currentExportingVideo = Application.persistentDataPath + name;
		
		return name;
	}

	/// <summary>
	/// Hides the HUD and messages and waits for end of frame, so that the captured image holds only
	/// the feed. It then writes a PNG thumbnail and restores the HUD.
	/// </summary>
	IEnumerator TakeThumbnail(string s) {

        if (FPVController.FPVActive)
        {
            ActivateFPVHUD(false);
        }
        else
        {
            ShowHideHud(false);
        }
		
		foreach(GameObject item in messages) {
			item.GetComponent<CanvasGroup>().alpha = 0;
		}

		if (SDdisplay != null)
		{
			SDdisplay.SetActive(false);
		}

        if (inflightMapController)
        {
            inflightMapController.HideFullScreenMapView();
        }

		yield return new WaitForEndOfFrame();
		bytes = GetBytes();

		var fileName = "/SkyViper_Thumb_" + s + ".png";

		System.IO.File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);

		Debug.Log ("Thumbnail Saved: " + Application.persistentDataPath + fileName);
		
		foreach(GameObject item in messages) {
			item.GetComponent<CanvasGroup>().alpha = 1;
		}
		
        if (FPVController.FPVActive)
        {
            ActivateFPVHUD(true);
        }
        else
        {
            ShowHideHud(true);
        }
	}

	/// <summary>
	/// In FPV mode, a vertically flipped copy of the feed texture is encoded when the feed is a
	/// Texture2D. Otherwise the whole screen is read, which is only valid after WaitForEndOfFrame.
	/// </summary>
	byte[] GetBytes () {

        if (FPVController.FPVActive)
        {
            Texture2D texture = feed.texture as Texture2D;

            if (texture != null)
            {

                Texture2D tex = FlipTexture(texture);

                using (new DestructibleObj(tex))
                {
                    return tex.EncodeToPNG();
                }

            }


        }

        float width = Screen.width;
        float height = Screen.height;

        var tex2 = new Texture2D((int)width, (int)height, TextureFormat.RGB24, false);

        tex2.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex2.Apply();
        var bytes = tex2.EncodeToPNG();

        Destroy(tex2);

        return bytes;
	}

	/// <summary>
	/// Copies the texture with its rows reversed. For example, with a height of 4, row 0 takes
	/// source row 3; GetPixel needs a readable source.
	/// </summary>
	Texture2D FlipTexture (Texture2D tex) {
		var w = tex.width;
		var h = tex.height;
		var newTex = new Texture2D(w, h, tex.format, false);

		for(var x = 0; x < w; x++) {
			for(var y = 0; y < h; y++) {
				newTex.SetPixel(x, y, tex.GetPixel(x, h - y - 1));
			}
		}

		newTex.Apply();

		return newTex;
	}
	
	/// <summary>
	/// Halves the height by keeping the even source rows. For example, a height of 5 gives
	/// floor(2.5) = 2 rows, taken from rows 0 and 2.
	/// </summary>
	Texture2D SquashTexture (Texture2D tex) {
		var w = tex.width;
		var h = Mathf.FloorToInt(tex.height * 0.5f);
		var newTex = new Texture2D(w, h, tex.format, false);
		
		for(var x = 0; x < w; x++) {
			for(var y = 0; y < h; y++) {
				newTex.SetPixel(x, y, tex.GetPixel(x, y * 2));
			}
		}
		
		newTex.Apply();
		
		return newTex;
	}
	
	/// <summary>
	/// Restores the HUD and message opacity, skipping missing objects and groups.
	/// </summary>
	void Flicker () {
		ShowHideHud(true);
		
		foreach(GameObject item in messages) {
			if(item) {
                CanvasGroup canvasGroup = item.GetComponent<CanvasGroup>();
                if (canvasGroup)
                {
                    canvasGroup.alpha = 1;
                }
			}
		}	
	}
	
	/// <summary>
	/// Hiding turns off both top bars; showing picks the bar for the drone type, as Start does.
	/// </summary>
	void ShowHideHud (bool b) {
		
		foreach(GameObject item in hud) {
			if(item) {
				item.SetActive(b);
			}
		}
        if (b)
        {
           
            bool gps = ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS;
            if (gps)
            {
				NonGPSTopBar.SetActive(false);
                GPSTopBar.SetActive(true);
            }
		    else 
		    {
			    GPSTopBar.SetActive(false);
                NonGPSTopBar.SetActive(true);
		    }

        }
        else 
        {
			    GPSTopBar.SetActive(false);
		        NonGPSTopBar.SetActive(false);
        }        
		
		if (isPhotoReady) {
			photoButton.SetActive(b);
		}

		if(isVideoReady) {
			videoButton.SetActive(b);
		}

	}

    /// <summary>
    /// A call with true must follow a call with false, because the snapshot array is only created
    /// on false. Restoring then puts each object back to its saved state instead of forcing it on.
    /// </summary>
    public void ActivateFPVHUD(bool on) {

		if(!on) {
			m_FPVObjActivity = new bool[m_FPVObjectsToTurnOff.Length];
		}

		for(int i = 0; i < m_FPVObjectsToTurnOff.Length; i++) {
			if(m_FPVObjectsToTurnOff[i]){
				if(!on) {
					m_FPVObjActivity[i] = m_FPVObjectsToTurnOff[i].activeSelf;
					m_FPVObjectsToTurnOff[i].SetActive(on);
				} else {
					m_FPVObjectsToTurnOff[i].SetActive(m_FPVObjActivity[i]);
				}
			}
		}
    }
	
	/// <summary>
	/// The photo is captured from the FOV camera at 2048x1152 in FPV mode, or from the screen
	/// otherwise, and a 256x256 low-resolution copy is saved as well. Because the names are built
	/// after the yield, they use the photoNumber already incremented by CapturePhoto; for example,
	/// 3 becomes 4.
	/// </summary>
	IEnumerator TakePhoto () {
		
		canCapture = false;
		
		string dateString = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");

		if (SDdisplay != null)
		{
			SDdisplay.SetActive(false);
		}

        if (inflightMapController)
        {
            inflightMapController.HideFullScreenMapView();
        }

		if (FPVController.FPVActive)
		{
			ActivateFPVHUD(false);
		}
		else
		{
			ShowHideHud(false);
		}
		
		foreach(GameObject item in messages) {
			item.GetComponent<CanvasGroup>().alpha = 0;
		}

		bool fpvWasAvtive = FPVController.FPVActive;

		if (fpvWasAvtive)
		{
		    yield return new WaitForEndOfFrame();
			
		    Debug.Log("Saving Thumbnail");
			
		    if (fovCam != null)
		    {
			    // Points the FOV camera's image at the live feed before rendering it.
			    fovCam.texture = feed.texture;
		    }

            var tex = new Texture2D(2048, 1152, TextureFormat.RGB24, false);
			tex.hideFlags = HideFlags.DontSave;
			
            fovPhotoCam.Render();
		    // ReadPixels reads from the active render texture, so it is set for the read and then
		    // cleared.
		    RenderTexture.active = fovPhotoCam.targetTexture;
		    tex.ReadPixels(new Rect(0, 0, 2048, 1152), 0, 0);

		    RenderTexture.active = null;
		    byte[] texBytes = tex.EncodeToPNG();
		    var fileName = "/SkyViper_Photo_" + dateString + photoNumber.ToString() + ".png";
		    System.IO.File.WriteAllBytes(Application.persistentDataPath + fileName, texBytes);
			
			tex.Apply(true, true);
			texBytes = null; // just giving buffer in vain hope this will get collected sometime.
			Destroy(tex);
		} else {
			yield return new WaitForEndOfFrame();

            Debug.Log("Saving Thumbnail");

			var tex = new Texture2D(w, h, TextureFormat.RGB24, false);
			tex.hideFlags = HideFlags.DontSave;
			tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
			
			
			
			tex.Apply();
			bytes = tex.EncodeToPNG();
			var fileName = "/SkyViper_Photo_" + dateString + photoNumber.ToString() + ".png";
			System.IO.File.WriteAllBytes(Application.persistentDataPath + fileName, bytes);
			
			tex.Apply(true, true);
			bytes = null; // just giving buffer in vain hope this will get collected sometime.
			Destroy(tex);
		}
		
		// The low-resolution camera renders the current feed through the lowRes image.
		lowRes.texture = feed.texture;
		
		Texture2D screenShot = new Texture2D(256,256, TextureFormat.RGB24, false);
		
		lowResCamera.Render();
		RenderTexture.active = lowResCamera.targetTexture;
		screenShot.ReadPixels(new Rect(0, 0, 256, 256), 0, 0);
		RenderTexture.active = null;
		
		var lowResBytes = screenShot.EncodeToPNG();
		var lowfilename = "/SkyViper_LowRes_" + dateString + photoNumber.ToString() + ".png";
		System.IO.File.WriteAllBytes(Application.persistentDataPath + lowfilename, lowResBytes);
		
		// The HUD stays hidden until the unloading of unused assets finishes.
		GC.Collect();
		yield return Resources.UnloadUnusedAssets();
		
		// The saved FPV state is used, so the restore matches whatever was hidden even if FPV mode
		// changed meanwhile.
		if (fpvWasAvtive)
		{
			ActivateFPVHUD(true);
		}
		else
		{
			ShowHideHud(true);
		}
		
		foreach(GameObject item in messages) {
			item.GetComponent<CanvasGroup>().alpha = 1;
		}
		
		canCapture = true;
	}
	
	#endregion

    #region flight logs

    /// <summary>
    /// Builds one flight record from the counters gathered during the flight. The uid is stamped to
    /// the second, latitude and longitude are set to 0, and the flight time is taken from a
    /// FlightTimeUI found in the scene.
    /// </summary>
    public void CreateFlightLog ()
    {
		DateTime now = DateTime.Now;
		FlightActivity flight = new FlightActivity();
		flight.dateTime = now.ToString("MM/dd/yyyy");
		flight.dayTime = m_DayTime;
		flight.uid = now.ToString("MM-dd-yyyy-HH-mm-ss");

		if(manager != null) {
			flightDistance = manager.Telemetry_GPS_distance_travelled;
		}
        flight.distance = flightDistance;
        flight.flightTime = FindObjectOfType<FlightTimeUI>().flightTime;
        flight.lat = 0;

		flight.lon = 0;
        
        flight.location = MapPreloadManager.GetLocation(manager);

		flight.maxAlititude = maxAltitude;

		flight.picturesTaken = photosTakenDuringFlight;
		flight.videoTaken = videosTakenDuringFlight;

		FlightActivityController.NewFlightActivity(flight);
		FlightTelemetryLogManager.EndLogFor(flight);
    }

    #endregion
	
	/// <summary>
	/// Stops any active recording and sends disableSDSave(0) where the firmware allows it, leaving
	/// the drone saving to its card.
	/// </summary>
	void OnDisable () {
        if (doRecord)
        {
            StopRecordingVideo(); // turn off global lock whenever we expect the feed to not be feeding any more!			
        }
		
		if((manager != null) && firmwareDoesSupportDisableSdSave) {
  			manager.Call_disableSDSave(0);
  		}
	}
	
	#region background threads
	
	/// <summary>
	/// Beeps the transmitter about once a second until doRecord goes false; the last check happens
	/// after the wait.
	/// </summary>
	IEnumerator SendTxBeepNotificationUntilEndOfRecording() {
		
		while(doRecord) {
			if(mavlinkComms) {
				mavlinkComms.SetTxToBeep();
			}
			
			yield return new WaitForSeconds(1f);
		}
	}
	#endregion
	
	#region telemetry
	
	/// <summary>
	/// StreamingGPS drones count as flying only in states 1 or 2; other drones count as flying in
	/// any state of 2 or more. For example, state 3 is in flight for a non-GPS drone but not for a
	/// GPS one.
	/// </summary>
	private bool IsInFlight()
	{
		int takeoffState = JSONInstance.GetInstance().Telemetry_TakeoffState;
		return ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS ? takeoffState == 1 || takeoffState == 2 : takeoffState >= 2;
	}
	
	#endregion
}
