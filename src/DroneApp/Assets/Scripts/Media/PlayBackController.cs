/*
 * Plays the library's videos and photos through a MediaPlayerCtrl and keeps the HUD, counters and
 * timecode in step with it every frame. Button handlers set flags (play toggle, fast-forward or
 * rewind scan, shuffle, loop, export wait), and Update reads those flags once per frame. A scan
 * moves the shared timer by 100 each frame and seeks to it. Update also refreshes the index and
 * timecode texts and shows or hides button groups for the current mode. Deleting removes the
 * current files, refreshes the PopulateLibrary found in Start, runs a fade coroutine and selects a
 * neighbouring library button. Holding Shift and pressing D keeps deleting until both library
 * counts reach zero.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.IO;

public class PlayBackController : MonoBehaviour
{
	public bool is2017;

	public MediaPlayerCtrl mediaControl;

	private PlayBackMode m_PlayBack;
	public PlayBackMode PlayBack
	{
		get{ return m_PlayBack; }
		set{ m_PlayBack = value; }
	}

	private bool ffToggle;
	private bool rwToggle;
	private bool shuffle;
	private bool loop;
	public Text timecode;
	public Text fullLength;
	public int timer;
	private int currentVideoIndex;
	private int currentPhotoIndex;

	public Color toggleColour;

	private bool shuffleOnce;
	public bool manualScrub;

	public GameObject playButton;
	public GameObject stopButton;
	public GameObject thumbnail;

	private bool isWatingForExport;

	public string currentFile;
	public string currentThumbnailFile;
	public int currentListIndex;

	public GameObject deletedGraphic;
	public GameObject exportPanel;
	public Text exportText;

	public Media currentMedia;

	private bool hudIsShown = true;
	public GameObject[] hud;
	public CanvasGroup playBackButtons;
	public CanvasGroup photoButtons;
	public Button snapShotButton;
	public bool showSnapShot;

	private bool holdDelete;

	public Button yesButton;
	private bool toggle;
	public Sprite playSprite;
	public Sprite pauseSprite;
	private bool hidden;
	private bool scrubToggle;
	private bool takingSnap;

	private bool isPlaying;

	public Text TotalVideos;
	public Text CurrentVideo;
	public Text TotalPhotos;
	public Text CurrentPhoto;

	private PopulateLibrary m_Library;

	private bool m_Deleting;

	private bool m_DELETINGALL;


	void Awake()
	{
	}

	void Start()
	{
		// Update reads m_Library without a null check, so three searches run here in turn: a
		// scene-wide search, a fixed hierarchy path, and then a scan of every GameObject's
		// children.
		m_Library = FindObjectOfType<PopulateLibrary>();
		if (m_Library == null)
		{
			GameObject libraryObject = GameObject.Find("MediaCanvas2017/Mask/library_panel/library_slider");
			if (libraryObject != null)
				m_Library = libraryObject.GetComponent<PopulateLibrary>();
		}
		if (m_Library == null)
		{
			GameObject[] objects = FindObjectsOfType<GameObject>();
			for (int i = 0; i < objects.Length; ++i)
			{
				// Passing true here includes inactive children, which the earlier FindObjectOfType
				// search does not return.
				m_Library = objects[i].GetComponentInChildren<PopulateLibrary>(true);
				if (m_Library != null)
					break;
			}
		}
	}

	private void HideThumbnail(){ thumbnail.SetActive (false); }

	/// <summary>
	/// Here toggle being true means playing. Nothing happens outside Video mode or while the player
	/// is NOT_READY. Starting playback hides the thumbnail after 0.1 s, and pausing cancels that
	/// pending hide. Both branches end any fast-forward or rewind scan.
	/// </summary>
	public void TogglePlayPause()
	{
		if (PlayBack != PlayBackMode.Video)
			return;
		if (mediaControl.GetCurrentState () == MediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY)
			return;

		if (!toggle)
		{
			toggle = true;
			Invoke ("HideThumbnail", 0.1f);
			mediaControl.Play();
			isPlaying = true;
			if (!is2017) 
			{
				playButton.GetComponent<Image> ().sprite = playSprite;
				playButton.GetComponent<Animator> ().Play ("PlayFade");
			}
			StopScan();
		}
		else
		{
			toggle = false;
			CancelInvoke ("HideThumbnail");
			if (!is2017) 
			{
				playButton.GetComponent<Image> ().sprite = pauseSprite;
				playButton.GetComponent<Animator> ().Play ("PlayFade");
			}
			// After 0.5 s the button returns to its idle play sprite.
			this.Invoke(this.PlaySpriteIdle, 0.5f);
			mediaControl.Pause();
			isPlaying = false;
			StopScan();
		}
	}

	/// <summary>
	/// Nothing happens while the player is playing or paused. In any other state it toggles now and
	/// again 0.1 s later, so toggle returns to its starting value and the player is started and
	/// then paused.
	/// </summary>
	public void OnSliderChanged(float movement)
	{
		MediaPlayerCtrl.MEDIAPLAYER_STATE state = mediaControl.GetCurrentState();
		if (state == MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED || state == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
			return;
		TogglePlayPause();
		this.Invoke(this.TogglePlayPause, 0.1f);
	}

	public void PlaySpriteIdle()
	{
		Image image = playButton.GetComponent<Image> ();
		if (image != null)
			image.sprite = playSprite;
		Animator animator = playButton.GetComponent<Animator>();
		if (animator != null)
			animator.Play("PlayIdleFull");

	}

	public void Stop()
	{
		if(PlayBack == PlayBackMode.Video)
		{
			toggle = false;
			playButton.GetComponent<Image>().sprite = playSprite;
			mediaControl.Stop();
			isPlaying = false;
			StopScan();
			
			Animator animator = playButton.GetComponent<Animator>();
			if (animator != null)
				animator.Play("PlayIdleFull");
		}
	}

	/// <summary>
	/// Moves the timer 100 forward per frame, in GetDuration units (read as milliseconds by
	/// TimeCodeText). Example: duration 5000 and timer 4950 gives 4950 &lt; 4900, which is false,
	/// so the scan stops and SafeSeek still seeks to 4950.
	/// </summary>
	private void FastForward()
	{
		if(PlayBack == PlayBackMode.Video)
		{
			if(timer < mediaControl.GetDuration() - 100)
			{
				timer += 100;
			}
			else
			{
				StopScan();
			}

			SafeSeek(timer);
		}
		else
		{
			StopScan();
		}
	}

	/// <summary>
	/// Mirrors FastForward. Example: timer 50 fails the &gt;= 100 test, so the scan stops at 50
	/// without going below zero.
	/// </summary>
	private void Rewind()
	{
		if(PlayBack == PlayBackMode.Video)
		{
			if(timer >= 100)
			{
				timer -= 100;
			}
			else
			{
				StopScan();
			}

			SafeSeek(timer);
		}
		else
		{
			StopScan();
		}
	}

	void Update()
	{
		if (PlayBack == PlayBackMode.Photo) 
		{
			thumbnail.SetActive (false);
		} 
		else 
		{
			// In Video mode the thumbnail stays visible whenever the player is neither playing nor
			// paused.
			bool notPlaying = mediaControl.GetCurrentState () != MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING;
			notPlaying = notPlaying && mediaControl.GetCurrentState() != MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED;
			if (PlayBack == PlayBackMode.Video && notPlaying) 
			{
				thumbnail.SetActive(true);
			}
		}

		//Stop Scanning if its at end of timer.
		if(ffToggle)
			FastForward();
		if(rwToggle)
			Rewind();

		if (is2017) 
		{
			timecode.text = TimeCodeText (mediaControl.GetSeekPosition ());
			fullLength.text = TimeCodeText (mediaControl.GetDuration ());
		} 
		else 
		{
			timecode.text = TimeCodeText (mediaControl.GetSeekPosition ()) + " / " + TimeCodeText (mediaControl.GetDuration ());
		}

		// currentListIndex is zero-based and is shown one-based with three digits, so index 4
		// shows as "005".
		int currentVideoListIndex = currentListIndex + 1;
		int maxVideos = m_Library.VideoCount;
		CurrentVideo.text = currentVideoListIndex.ToString("D3");
		TotalVideos.text = maxVideos.ToString("D3");

		// With the Photos filter the list holds only photos, so the position is used as it is.
		// Otherwise photos come after the videos: with 10 videos, list position 13 is photo 3.
		int currentPhotoListIndex = m_Library.filter == FilterState.Photos ? currentVideoListIndex 			: currentVideoListIndex - maxVideos;
		CurrentPhoto.text = currentPhotoListIndex.ToString("D3");
		TotalPhotos.text = m_Library.PictureCount.ToString("D3");

		// Shuffle only starts when no scan is running and the seek position exactly equals the
		// duration.
		if(!rwToggle && !ffToggle && shuffle && mediaControl.GetSeekPosition() == mediaControl.GetDuration())
		{
			DoShuffle();
		}

		//Turn off HUD button check
		if (!takingSnap) 
		{
			UpdateHUD();
		}

		UpdateExport();

		if (!m_DELETINGALL && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.D))
		{
			m_DELETINGALL = true;
		}

		// m_Deleting is cleared only at the end of the DeletedGraphic coroutine, so delete-all
		// removes one item per fade cycle.
		if (m_DELETINGALL && !m_Deleting)
		{
			Delete();
			if (m_Library.PictureCount == 0 && m_Library.VideoCount == 0)
				m_DELETINGALL = false;
		}
	}

	/// <summary>
	/// In Video mode the playback buttons and HUD show only while paused. Photo mode makes the
	/// snapshot icon transparent and disables the snapshot button; the Video branch makes it opaque
	/// and clickable again only when showSnapShot is false.
	/// </summary>
	private void UpdateHUD()
	{
		if(PlayBack == PlayBackMode.Video)
		{
			if(!toggle)
			{
				ShowCanvasGroup(playBackButtons,true);
				ShowHideHud(true);
			}
			else
			{
				ShowCanvasGroup(playBackButtons,false);
				ShowHideHud(false);
			}
			
			ShowCanvasGroup(photoButtons,false);

			if(!showSnapShot)
			{
				snapShotButton.transform.Find("button_inactive").transform.Find("i_connect_drone_symbol").GetComponent<Image>().color = new Color(0,0,0,1);
				snapShotButton.interactable = true;
			}
		}
		else if(PlayBack == PlayBackMode.Photo)
		{
			ShowCanvasGroup(photoButtons,hudIsShown);

			if(!hidden)
			{
				ShowCanvasGroup(playBackButtons,false);
			}

			snapShotButton.transform.Find("button_inactive").transform.Find("i_connect_drone_symbol").GetComponent<Image>().color = new Color(0,0,0,0);
			snapShotButton.interactable = false;
		}
		else
		{		
			ShowCanvasGroup(playBackButtons,false);
			ShowCanvasGroup(photoButtons,false);
		}
	}

	private void ShowCanvasGroup(CanvasGroup group, bool show)
	{
		if (show)
		{
			group.alpha = 1;
			group.blocksRaycasts = true;
		}
		else
		{
			group.alpha = 0;
			group.blocksRaycasts = false;
		}
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so the index is always below Count.
	/// shuffleOnce is cleared only when an item is loaded. With an empty list nothing loads, and
	/// the flag stays set.
	/// </summary>
	private void DoShuffle()
	{
		if(!shuffleOnce)
		{
			shuffleOnce = true;

			if(PlayBack == PlayBackMode.Video)
			{
				currentVideoIndex = UnityEngine.Random.Range(0, m_Library.videos.Count);	
					
				for(int i = 0; i < m_Library.videos.Count; i++)
				{
					if(i == currentVideoIndex)
					{
						mediaControl.Stop();

						mediaControl.m_strFileName = m_Library.videos[i].video;
						mediaControl.Load(m_Library.videos[i].video);
						mediaControl.Play();

						shuffleOnce = false;
					}
				}
			}
			else
			{
				currentPhotoIndex = UnityEngine.Random.Range(0, m_Library.pictures.Count);
					
				for(int i = 0; i < m_Library.pictures.Count; i++)
				{
					if(i == currentPhotoIndex)
					{
						mediaControl.GetComponent<RawImage>().texture = m_Library.pictures[i].photo;

						shuffleOnce = false;
					}
				}
			}
		}
	}

	public void StopAndUnloadMedia()
	{
		Stop ();
		mediaControl.Stop ();
	}

	/// <summary>
	/// Seeks only inside [0, duration). A position at or past the end is ignored.
	/// </summary>
	private void SafeSeek(int timer)
	{
		if (timer >= 0 && timer < mediaControl.GetDuration())
			mediaControl.SeekTo(timer);
	}

	/// <summary>
	/// Starts the scan from the current playback position. Turning fast-forward on always turns
	/// rewind off.
	/// </summary>
	public void FFToggle()
	{
		timer = mediaControl.GetSeekPosition();
		rwToggle = false;
		ffToggle = !ffToggle;
		SafeSeek(timer);
	}

	public void RWToggle()
	{
		timer = mediaControl.GetSeekPosition();
		ffToggle = false;
		rwToggle = !rwToggle;
		SafeSeek(timer);
	}

	/// <summary>
	/// The image is tinted with toggleColour while shuffle is on and reset to white when it is off.
	/// </summary>
	public void ShuffleToggle(Image image)
	{
		shuffle = !shuffle;

		if(shuffle)
			image.color = toggleColour;
		else
			image.color = new Color(1,1,1,1);
	}

	public void LoopToggle(Image image)
	{
		loop = !loop;
		// Looping is delegated to the player through m_bLoop.
		mediaControl.m_bLoop = loop;

		if(loop)
			image.color = toggleColour;
		else
			image.color = new Color(1,1,1,1);
	}

	private void StopScan()
	{
		ffToggle = false;
		rwToggle = false;
	}

	public void SetVideoIndex(int i)
	{
		currentVideoIndex = i;
	}

	public void SetPhotoIndex(int i)
	{
		currentPhotoIndex = i;
	}

	/// <summary>
	/// Negative times clamp to zero. Example: 125430 gives 125 s, which is 2 min 5 s, so the result
	/// is "02:05" when is2017 is set and "02:05:430" otherwise.
	/// </summary>
	private string TimeCodeText(int time)
	{
		if(is2017)
		{
			int timeTicks = Mathf.Max(0, time);
			if (timeTicks == 0)
				return "00:00";
			int timeSeconds = timeTicks / 1000;
			int minutes = timeSeconds / 60;
			int seconds = timeSeconds % 60;
			return string.Format("{0:00}:{1:00}", minutes, seconds);
		}
		else
		{
			int timeTicks = Mathf.Max(0, time);
			if (timeTicks == 0)
				return "00:00:000";
			int timeSeconds = timeTicks / 1000;
			int minutes = timeSeconds / 60;
			int seconds = timeSeconds % 60;
			int ms = timeTicks % 1000;
			return string.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, ms);
		}
	}

	/// <summary>
	/// isWatingForExport is set only when ExportFile reports that the export started. UpdateExport
	/// then polls it each frame.
	/// </summary>
	public void Export()
	{
		if(PlayBack == PlayBackMode.Video)
		{
			bool exportStarted = MediaExporter.ExportFile(currentFile, "AlvoRio0", MediaExporter.EMedium.Video, null);
			if (exportStarted)
				isWatingForExport = true;
		}
		else
		{
			bool exportStarted = MediaExporter.ExportFile (currentFile, "AlvoRio0", MediaExporter.EMedium.Photo, null);
			if (exportStarted)
				isWatingForExport = true;
		}
	}

	/// <summary>
	/// While exporting, the panel shows a localisation key. When the export finishes without an
	/// access error, success shows the success key, hides the panel after 1 s and calls Finalise,
	/// while failure hides the panel at once. An access error resets the text, hides the panel and
	/// finalises.
	/// </summary>
	private void UpdateExport()
	{
		if(isWatingForExport) 
		{
			if (MediaExporter.isExporting)
			{
				exportPanel.SetActive (true);
				if (PlayBack == PlayBackMode.Video)
					exportText.text = "TXT_ExportingVideo";
				else
					exportText.text = "TXT_ExportingPhoto";
			}
			else 
			{
				if (!MediaExporter.AccessError)
				{
					isWatingForExport = false;
					if(MediaExporter.wasSuccessful)
					{
						exportText.text = "TXT_ExportSuccess";
						Invoke("HideExport",1);
						MediaExporter.Finalise();
					}
					else
					{
						exportPanel.SetActive(false);
					}
				}
				else
				{
					isWatingForExport = false;
					exportText.text = "TXT_Exporting";
					exportPanel.SetActive(false);
					MediaExporter.Finalise();
				}
			}
		}
	}

	public void HideExport()
	{
		exportPanel.SetActive(false);
	}

	/// <summary>
	/// The yes button stays disabled until DeletedGraphic finishes. A video deletion also removes
	/// its thumbnail file. Afterwards the button just before the deleted index is selected, or
	/// index 0 when the first item was deleted.
	/// </summary>
	public void Delete()
	{
		m_Deleting = true;
		yesButton.interactable = false;
		PopulateLibrary dataControl = FindObjectOfType<PopulateLibrary>();

		if(PlayBack == PlayBackMode.Video)
		{
			File.Delete(currentFile);
			File.Delete(currentThumbnailFile);

			dataControl.Refresh();
		}
		else if(PlayBack == PlayBackMode.Photo)
		{
			File.Delete(currentFile);

			dataControl.Refresh();
		}

		StartCoroutine(DeletedGraphic());

		LibraryButton[] LibraryObjects = FindObjectsOfType<LibraryButton>();

		// When no library buttons remain, the library view is faded via MediaButtonToggle.
		if(LibraryObjects.Length == 0)
		{
			MediaButtonToggle libManage = FindObjectOfType<MediaButtonToggle>();

			if(null != libManage)
			{
				libManage.FadeToggle();
			}
		}
		else
		{
			LibraryButton libButton;

			if (currentListIndex > 0)
				libButton = dataControl.buttons.Find(b => b.index == currentListIndex - 1);
			else
				libButton = dataControl.buttons.Find(b => b.index == 0);

			if (libButton != null)
			{
				libButton.SetClickedMedia();
				libButton.SetSiblingMedia ();
			}
		}
	}

	/// <summary>
	/// Fades in at 5 per second (about 0.2 s), holds for 0.1 s, then fades out at 10 per second.
	/// The final color is set explicitly because the loop can overshoot below zero.
	/// </summary>
	private IEnumerator DeletedGraphic()
	{
		ShowHideHud(false);
		float alpha = 0;
		while(alpha < 1)
		{
			alpha += 5*Time.deltaTime;
			deletedGraphic.GetComponent<Image>().color = new Color(1,1,1,alpha);
			yield return null;
		}

		yield return new WaitForSeconds(0.1f);

		while(alpha > 0)
		{
			alpha -= 10*Time.deltaTime;
			deletedGraphic.GetComponent<Image>().color = new Color(1,1,1,alpha);
			yield return null;
		}

		deletedGraphic.GetComponent<Image>().color = new Color(1,1,1,0);
		yesButton.interactable = true;

		LibraryButton[] LibraryButtonsAfterDel = FindObjectsOfType<LibraryButton>();

		// When the library is empty after deletion, the PopulateLibrary warning object is shown.
		if(LibraryButtonsAfterDel.Length == 0)
		{
			MediaButtonToggle libManage = FindObjectOfType<MediaButtonToggle>();
			if(null != libManage) 
			{
				libManage.FadeToggle();
			}

			PopulateLibrary PopulateLibrary = FindObjectOfType<PopulateLibrary>();

			if(null != PopulateLibrary)
				PopulateLibrary.warning.SetActive(true);
		}

		ShowHideHud(true);
		m_Deleting = false;
	}

	/// <summary>
	/// The current mode and playing state are saved first and restored at the end. takingSnap stops
	/// Update from re-showing the HUD during capture.
	/// </summary>
	private IEnumerator TakePhoto()
	{
		PlayBackMode pre = PlayBack;
		bool wasPlaying = false; 
		if (mediaControl != null)
			wasPlaying = mediaControl.GetCurrentState () == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING;

		takingSnap = true;
		String library = "_LibraryScreenShot_";
		string s = System.DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss") + library;
		ShowHideHud(false);
		// Waiting for the end of the frame lets ReadPixels read a fully rendered frame with the
		// HUD already hidden.
		yield return new WaitForEndOfFrame();
		float w = Screen.width; float h = Screen.height;
		Texture2D tex = new Texture2D((int)w, (int)h, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
		tex.Apply();

		byte[] bytes = tex.EncodeToPNG();
		Destroy (tex);
		string fileName = "/AlvoRio_Photo_" + s +".png";

		// The file name is made unique by a timestamp down to the second, so two captures in the
		// same second share a name.
		File.WriteAllBytes(Application.persistentDataPath+fileName, bytes);
		ShowHideHud(true);

		takingSnap = false;
		if (wasPlaying && mediaControl != null)
			mediaControl.Play ();
		PlayBack = pre;
	}

	public void ScreenShot()
	{
		StartCoroutine (TakePhoto ());
	}

	/// <summary>
	/// hud entries without a CanvasGroup are skipped. hudIsShown records the last request, which
	/// photo mode uses to show or hide photoButtons.
	/// </summary>
	public void ShowHideHud(bool b)
	{
		for(int i = 0; i < hud.Length; i++)
		{
			CanvasGroup cg = hud[i].GetComponent<CanvasGroup>();
			
			if(null == cg)
				continue;

			if(!b)
			{
				cg.alpha = 0;
				cg.interactable = false;
			}
			else
			{
				cg.alpha = 1;
				cg.interactable = true;
			}
		}

		hudIsShown = b;
	}

	/// <summary>
	/// Counts hidden groups against visible ones and returns true when the hidden groups are at
	/// least as many. It also returns true when no hud entry has a CanvasGroup.
	/// </summary>
	public bool IsCanvasHidden()
	{
		int hid = 0;

		for(int i = 0; i < hud.Length; i++)
		{
			CanvasGroup cg = hud[i].GetComponent<CanvasGroup>();
			
			if(null == cg)
				continue;

			if(cg.alpha == 0)
				hid--;
			else
				hid++;
		}
		return hid <= 0 ? true : false;
	}
}
