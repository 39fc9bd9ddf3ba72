using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SRF;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VideoLibrary;

//* UI class which handles the import
public class GetSDLibrary : MonoBehaviour
{
	//* Used for alternative display methods depending on whether the control scheme is 2017 or not
	public bool is2017 = false;

	//* Grid to display media in
	public GridLayoutGroup m_Grid = null;

	[Header("Layout")]
	//* Space between media
	public float librarySpacing = 2.0f;

	//* Animator for the UI
	public Animator anim = null;

	//* flag for whether video pressed
	private bool vidPressed = false;

	//* flag for whether photo pressed
	private bool picPressed = false;

	[Header("Prefabs")]
	//* prefab for a library button
	public GameObject libraryButton = null;

	//* prefab for a selectable media button
	public GameObject selectionButton = null;

	//* canvas group of the UI
	public CanvasGroup group = null;

	//* used to set the number of buttons in library before creation
	[HideInInspector]
	public int currentMediaLength = 0;

	//* current filter state
	public FilterState filter = FilterState.All;

	//* list holding the pictures to be displayed
	[HideInInspector]
	public List<PhotoData> pictures = new List<PhotoData>();

	//* index of photo to be displayed to ensure proper ordering of display
	public int photoIndex = 0;

	//* texture to hold the video thumbnails
	public Texture2D[] textures = null;

	//* list holding the video thumbnails
	[HideInInspector]
	public List<PhotoData> videoThumbnail = new List<PhotoData>();

	//* list holding the videos
	[HideInInspector]
	public List<VideoData> videos = new List<VideoData>();

	//* list of all video and thumbnails
	[HideInInspector]
	public List<Media> mediaLibrary = new List<Media>();

	//* used to hold the names of all the directories in storage
	[HideInInspector]
	public List<string> librarys = new List<string>();

	//* list holding the commpiled data between libraries for displaying as many as possible
	[HideInInspector]
	public List<Media> demoLibrary = new List<Media>();

	//* list of all the library buttons
	[HideInInspector]
	public List<LibraryButton> buttons = new List<LibraryButton>();

	//* list of all the libraries currently displayed
	public List<int> displayedLibs = new List<int>();

	//* string showing the path of the thumbnail used to create a video
	public string pathOfTemp = string.Empty;

	//* list of currently selected media in the library
	public List<HighlightButton> selected = new List<HighlightButton>();

	//* flag indicating if sd button has been pressed
	public bool clearing = false;

	//* handle to the JSON Instance
	private JSONInstance manager = null;

	//* string array containing list of all pictures
	public string[] sdPicturesList = null;

	//* Struct containing list of all the videos and their associated thumbnails
	public VideoFileList[] sdVideoList = null;

	//* string containing currently connected ssid
	private string ssidOnStart = string.Empty;

	[Header("UI")]
	//* Warning to indicate there are no items in the directory
	public GameObject warning = null;

	//* Seperator used to space out the import and selected import buttons
	public GameObject seperator = null;

	//* progress bar indicating progress of the total transfer import
	public Slider progressBar = null;

	//* new case progress bar
	public RectTransform newProgressBar = null;

	//* new case progress bar fill
	public RectTransform newProgressBarFill = null;

	[Header("Buttons")]
	//* sd import button
	public GameObject importButton = null;

	//* sd import selected button
	public GameObject importSelected = null;

	[Header("Importing")]
	//* text indicating warning UI
	public GameObject importWarning = null;

	//* progress bar indicating progress of the total import
	public Slider importBar = null;

	//* progress bar for the individual file being transfered
	public Slider fileProgressBar = null;

	//* new case import progress bar
	public RectTransform newImportBar = null;

	//* new case file bar progress bar
	public RectTransform newFileBar = null;

	//* test indicating current file being transfered
	public Text importText = null;

	//* flag to indicate whether the system is finding files. Used to pause repopulating the library
	private bool finding = false;

	//* warning shown when disconnected from the sd
	public GameObject disconnectWarning = null;

	//* warning shown when the sd reports no space data
	public GameObject disconnectSDWarning = null;
	private float SDTimer = 0.0f;

	//* exit button shown while not importing
	public GameObject normalExit = null;

	//* exit button shown while importing
	public GameObject importExit = null;

	//* cancel warning window
	public GameObject cancelWarning = null;

	//* handle to the local library
	public PopulateLibrary populateLibrary = null;

	//* disconnect window
	public GameObject disconnect = null;

	private bool m_IsImporting = false;

	private bool m_DisconnectedWhileImporting = false;

	[SerializeField]
	private GameObject m_ImportingProcess = null;

	[SerializeField]
	private GameObject m_ImportingSuccessful = null;

	private WWW www;
	
	private int m_CloseIndex = 0;

	private void OnEnable()
	{
		// Update uses manager, so it relies on OnEnable having run first.
		manager = JSONInstance.GetInstance();
		manager.DoTelemetry = false;
		ssidOnStart = WiFiManager.GetCurrentNetworkSsid ();
		m_CloseIndex = 0;
	}

	//* called when sd is pressed
	//* clears all buttons and waits for sd acquisition
	public void Refresh()
	{
		// Leftover sdpic and sdthumb files are deleted before the new copy. Otherwise
		// FindRecordedVideos and FindCapturedPhotos would pick them up alongside the fresh files.
		warning.SetActive(true);
		selected.Clear();
		DeleteOldMedia();
		importButton.SetActive(false);
		StartCoroutine(WaitForMediaList());
		ssidOnStart = WiFiManager.GetCurrentNetworkSsid ();
	}

	//* coroutine to handle acquisition of media
	private IEnumerator WaitForMediaList()
	{
		ClearButtons();

		manager.Call_GetVideoList();
		manager.Call_getPicsList();

		// Yields every frame for as long as either list request is unfinished.
		while (!manager.GetVideoListCompleted || !manager.GetPicListCompleted)
		{
			yield return null;
		}

		sdPicturesList = manager.PictureList;
		sdVideoList = manager.VideoList;
		photoIndex = 0;

		if (sdPicturesList.Length > 0 || sdVideoList.Length > 0)
		{
			warning.transform.GetComponentInChildren<Text>().text = "TXT_LoadingFromSD";
		}

		StartCoroutine(CopySDMedia());
	}

	//* destroys all library buttons
	private void ClearButtons()
	{
		foreach (LibraryButton button in buttons)
		{
			// This destroys the LibraryButton component only; its GameObject is left in place.
			Destroy(button);
		}

		buttons.Clear();
	}

	//* coroutine to handle copying from sd
	private IEnumerator CopySDMedia()
	{
		m_IsImporting = true;
		finding = true;
		int filesTransfereds = 0;

		if(is2017)
		{
			newProgressBar.gameObject.SetActive(true);
			newProgressBarFill.localScale = new Vector3(0.0f,1,1);
		}
		else
		{
			progressBar.gameObject.SetActive(true);
			progressBar.maxValue = sdPicturesList.Length + sdVideoList.Length;
			progressBar.value = 0;
		}

		for (int i = 0; i < sdPicturesList.Length; i++)
		{
			// The name must contain "sdpic", and its second '_' field must be the index into
			// sdPicturesList. For example, i = 3 gives "sdpic_3_3.jpg", and FindCapturedPhotos
			// parses "3" from it as sdIndex.
			string picSaveName = Application.persistentDataPath + "/sdpic_" + i + "_" + filesTransfereds + ".jpg";
			manager.Call_GetFile(sdPicturesList[i], picSaveName, 2, 1);

			while (manager.File_Transfering)
			{
				fileProgressBar.maxValue = manager.File_Size;
				fileProgressBar.value = manager.File_BytesReceived;
				yield return null;
			}

			if(is2017)
			{
				// Uses the count before this file is added. For example, with 4 files the fill
				// shows 0, 1/4, 2/4 and 3/4 after each one. This line is reached only inside a
				// loop, so the divisor is at least 1.
				float progress = (float)filesTransfereds / (float)(sdPicturesList.Length + sdVideoList.Length);
				newProgressBarFill.localScale = new Vector3(progress,1,1);
			}
			else
			{
				progressBar.value++;
			}

			filesTransfereds++;
		}

		int filesTransferedPostPics = 0;

		for (int i = 0; i < sdVideoList.Length; i++)
		{
			// Same scheme as the pictures: "sdthumb_" plus i. The second field maps back into
			// sdVideoList for import.
			string thumbSaveName = Application.persistentDataPath + "/sdthumb_" + i + "_" + filesTransferedPostPics + ".jpg";
			manager.Call_GetFile(sdVideoList[i].Thumb_Filename, thumbSaveName, 4, 1);

			while (manager.File_Transfering)
			{
				fileProgressBar.maxValue = manager.File_Size;
				fileProgressBar.value = manager.File_BytesReceived;
				yield return null;
			}

			if(is2017)
			{
				float progress = (float)(filesTransfereds + filesTransferedPostPics) / (float)(sdPicturesList.Length + sdVideoList.Length);
				newProgressBarFill.localScale = new Vector3(progress,1,1);
			}
			else
			{
				progressBar.value++;
			}

			filesTransferedPostPics++;
		}

		// Both bar sets are hidden whatever is2017 is, so both must be assigned.
		progressBar.gameObject.SetActive(false);
		newProgressBar.gameObject.SetActive(false);

		finding = false;

		FindRecordedVideos();
		m_IsImporting = false;
	}

	//* finds the recorded videos in the SD
	private void FindRecordedVideos()
	{
		int count = 1;
		videos.Clear();
		videoThumbnail.Clear();
		DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);

		var info = Directory.GetFiles(Application.persistentDataPath);

		foreach (string file in info)
		{
			// Directory.GetFiles returns rooted paths, and Path.Combine returns a rooted second
			// argument unchanged, so path equals file. Contains therefore tests the whole path,
			// not just the name.
			string path = System.IO.Path.Combine(Application.persistentDataPath, file);

			if (path.Contains("sdthumb"))
			{
				char delimiter = '_';
				string[] substrings = System.IO.Path.GetFileName(path).Split(delimiter);

				VideoData data = new VideoData();
				data.video = string.Empty;
				data.filePath = string.Empty;
				// Every file whose path contains "sdthumb" must have an integer as the second '_'
				// field of its name. Otherwise int.Parse throws and the library is never built.
				data.sdIndex = int.Parse(substrings[1]);
				this.videos.Add(data);
				count++;
				PhotoData photoData = new PhotoData();
				// photoIndex is reset only in WaitForMediaList, and thumbnails take their numbers
				// before pictures. This keeps indices unique across both lists, which Cull needs
				// to match a LibraryButton's thumbnailIndex.
				photoData.photoIndex = photoIndex;
				this.photoIndex++;
				photoData.photo = null;
				photoData.filePath = path;
				photoData.sdIndex = int.Parse(substrings[1]);
				this.videoThumbnail.Add(photoData);

				warning.SetActive(false);
			}
		}

		FindCapturedPhotos();
	}

	//* finds the captured photos in the sd
	private void FindCapturedPhotos()
	{
		pictures.Clear();

		DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);

		var info = Directory.GetFiles(Application.persistentDataPath);
		foreach (string file in info)
		{

			string path = System.IO.Path.Combine(Application.persistentDataPath, file);
			if (path.Contains("sdpic"))
			{
				char delimiter = '_';
				string[] substrings = System.IO.Path.GetFileName(path).Split(delimiter);
				PhotoData photoData = new PhotoData();
				photoData.photoIndex = this.photoIndex;
				this.photoIndex++;
				photoData.photo = null;
				photoData.filePath = path;
				photoData.sdIndex = int.Parse(substrings[1]); ;
				var splitArray = path.Split(new string[] { "_" }, System.StringSplitOptions.None);

				pictures.Add(photoData);
				warning.SetActive(false);
			}
		}

		ListView();
	}


	//* creates the library from the directory contents
	public void ListView()
	{
		StopSDCoroutines(false);
		this.www = null;
		this.filter = FilterState.All;
		GameObject.FindObjectOfType<PlayBackController>().Stop();
		for (int x = 0; x < transform.childCount; x++)
		{
			Destroy(transform.GetChild(x).gameObject);
		}

		{
			#region Add Vidoes
			// Requires mediaLibrary to have at least one entry; with an empty list the indexer
			// throws.
			this.mediaLibrary[0].videos.Clear();
			for (int i = 0; i < this.videos.Count; i++)
			{
				this.mediaLibrary[0].videos.Add(this.videos[i]);
			}
			#endregion

			#region Add Video Thumbnails
			this.mediaLibrary[0].videoThumbnail.Clear();

			for (int i = 0; i < this.videoThumbnail.Count; i++)
			{
				this.mediaLibrary[0].videoThumbnail.Add(this.videoThumbnail[i]);
			}
			#endregion

			#region Add Pictures
			this.mediaLibrary[0].photo.Clear();
			for (int i = 0; i < this.pictures.Count; i++)
			{
				this.mediaLibrary[0].photo.Add(this.pictures[i]);
			}
			#endregion
		}

		int index = 0;

		RectTransform gridRectTransform = GetComponent<RectTransform>();
		// Extends the grid downward by 50 units per item. For example, 3 photos and 2 videos give
		// offsetMin.y = -250.
		gridRectTransform.offsetMin = new Vector2(gridRectTransform.offsetMin.x, -(50 * (mediaLibrary[0].photo.Count + mediaLibrary[0].videos.Count)));
		gridRectTransform.offsetMax = new Vector2(gridRectTransform.offsetMax.x, gridRectTransform.offsetMax.y);

		ClearButtons();


		// Every Media entry gets buttons, not only entry 0. Each entry's videoThumbnail must have
		// at least as many items as its videos.
		foreach (Media media in mediaLibrary)
		{
			for (int j = 0; j < media.videos.Count; j++)
			{
				currentMediaLength++;
				RectTransform r = GetComponent<RectTransform>();
				GameObject selectIndicator = GameObject.Instantiate(selectionButton, r.localPosition, Quaternion.identity);
				selectIndicator.transform.SetParent(m_Grid.transform);
				selectIndicator.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
				selectIndicator.transform.DeepFind("video_image").GetComponent<CanvasGroup>().alpha = 1.0f;

				LibraryButton libButton = selectIndicator.AddComponent<LibraryButton>();
				libButton.is2017 = is2017;
				// This links the button to PhotoData.photoIndex, which Cull uses to find the
				// texture to load or free.
				libButton.thumbnailIndex = media.videoThumbnail[j].photoIndex;
				libButton.s = media.videos[j].video;
				libButton.filePath = media.videos[j].filePath;
				libButton.thumbnailFilePath = media.videoThumbnail[j].filePath;
				libButton.index = index;
				libButton.playBackMode = PlayBackMode.Video;
				buttons.Add(libButton);
				index++;

				HighlightButton hb = selectIndicator.AddComponent<HighlightButton>();
				hb.is2017 = is2017;
				hb.highlightedColor = Color.cyan;
				hb.mediaType = PlayBackMode.Video;
				hb.myIndex = media.videoThumbnail[j].sdIndex;
			}

			for (int j = 0; j < media.photo.Count; j++)
			{
				currentMediaLength++;
				GameObject selectIndicator = GameObject.Instantiate(selectionButton, GetComponent<RectTransform>().localPosition, Quaternion.identity);
				selectIndicator.transform.SetParent(m_Grid.transform);
				selectIndicator.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

				LibraryButton libButton = selectIndicator.AddComponent<LibraryButton>();
				libButton.is2017 = is2017;
				libButton.thumbnailIndex = media.photo[j].photoIndex;
				libButton.filePath = media.photo[j].filePath;
				libButton.index = index;
				libButton.playBackMode = PlayBackMode.Photo;
				buttons.Add(selectIndicator.GetComponent<LibraryButton>());
				index++;

				HighlightButton hb = selectIndicator.AddComponent<HighlightButton>();
				hb.is2017 = is2017;
				hb.highlightedColor = Color.cyan;
				hb.mediaType = PlayBackMode.Photo;
				hb.myIndex = media.photo[j].sdIndex;

			}
		}

		importButton.SetActive(true);
	}

	//* sets the playback mode
	public void SetPlayBackType(int i)
	{
		if (i == 0)
		{
			FindObjectOfType<PlayBackController>().PlayBack = PlayBackMode.Photo;
		}

		if (i == 1)
		{
			FindObjectOfType<PlayBackController>().PlayBack = PlayBackMode.Video;
		}
	}

	//* prevents the UI from being clicked
	public void BlockButtons(bool b)
	{
		group.blocksRaycasts = b;
	}

	//* deactivates all UI
	public void ForceClose()
	{
		this.BlockButtons(false);
		MediaButtonToggle[] toggles = FindObjectsOfType<MediaButtonToggle>();

		foreach (MediaButtonToggle toggle in toggles)
		{
			toggle.Off();
			toggle.FadeOut();
		}
	}

	//* Update is called once per frame
	//* Updates progress, checks for disconnection and culling
	void Update()
	{
		// CloseObj sets 1, the next Update raises it to 2, and the Update after that deactivates
		// the parent. Closing is therefore deferred by two frames.
		if (m_CloseIndex == 2)
		{
			m_CloseIndex = 0;
			gameObject.transform.parent.gameObject.SetActive(false);
		}
		if (m_CloseIndex == 1)
		{
			m_CloseIndex++;
		}

		// A lost connection only raises the window while copying or importing.
		if (!manager.IsConnected())
		{
			if (finding)
			{
				ShowDisconnectWindow();
			}
		}

		if (group.alpha > 0)
		{
			if (!clearing)
			{
				Cull();
			}
		}

		if (selected.Count > 0)
		{
			importSelected.SetActive(true);
		}
		else
		{
			importSelected.SetActive(false);
		}

		seperator.SetActive(importSelected.activeInHierarchy && importButton.activeInHierarchy);

		if (sdPicturesList.Length > 0 || sdVideoList.Length > 0)
		{
			UpdateSDData();
		}
		else
		{
			importButton.SetActive(false);
		}

		if (finding)
		{
			importExit.SetActive(true);
			normalExit.SetActive(false);
		}
		else
		{
			importExit.SetActive(false);
			normalExit.SetActive(true);
		}
	}

	//* displays the disconnect window and resets the library
	private void ShowDisconnectWindow(bool force = false)
	{
		disconnect.SetActive(true);
		importWarning.SetActive(false);
		FindObjectOfType<PopulateLibrary>().BlockButtons(true);
		GameObject go = GameObject.Find("exit_warning");

		// GameObject.Find only returns active objects. While the exit warning is shown, the
		// library is left intact unless force is set.
		if (go == null || force)
		{
			GameObject t_LibObj = GameObject.Find("library_panel");
			if (null != t_LibObj)
			{
				Animator t_Animator = t_LibObj.GetComponent<Animator>();
				if (null != t_Animator)
				{
					t_Animator.Play("FadeIn", -1, 0.0f);
				}
			}
			DeleteOldMedia();
			GameObject t_ImportingProgress = GameObject.Find("importing_progress");
			if (t_ImportingProgress != null)
			{
				t_ImportingProgress.SetActive(false);
			}
			ClearOnClose();
		}
	}

	//* updates telemetry data used for disconnect
	private void UpdateSDData()
	{
		SDTimer += Time.deltaTime;
		// Requests SD space at most once per second. A TotalSpace of -1 shows the SD warning.
		if (SDTimer >= 1.0f)
		{
			SDTimer = 0.0f;
			JSONInstance.GetInstance().Call_getSDSpace();

		}

		int space = JSONInstance.GetInstance().Telemetry_SDSpace_TotalSpace;
		if (space == -1)
		{
			disconnectSDWarning.SetActive(true);
		}
		else
		{
			disconnectSDWarning.SetActive(false);
		}
	}

	//* Culling function, also makes requests to load textures
	void Cull()
	{
		foreach (LibraryButton lib in buttons)
		{
			// Buttons in this screen-space band get their texture loaded; buttons outside it have
			// it freed.
			if (lib.GetComponent<RectTransform>().position.y > -100.0f && lib.GetComponent<RectTransform>().position.y < Screen.height)
			{
				foreach (PhotoData data in videoThumbnail)
				{
					if (data.photoIndex == lib.thumbnailIndex)
					{
						// A load starts only if no texture exists and none is pending, so one
						// PhotoData never has two loads.
						if (data.photo == null && data.currentLoad == null)
						{
							data.currentLoad = StartCoroutine(LoadPhoto(data, lib));

						}
					}
				}

				foreach (PhotoData data in pictures)
				{
					if (data.photoIndex == lib.thumbnailIndex)
					{
						if (data.photo == null && data.currentLoad == null)
						{
							data.currentLoad = StartCoroutine(LoadPhoto(data, lib));

						}

					}
				}
			}
			else
			{
				foreach (PhotoData data in videoThumbnail)
				{
					if (data.photoIndex == lib.thumbnailIndex)
					{
						// A texture is freed only when no load is pending, so LoadPhoto never
						// writes into an entry that was just cleared.
						if (data.photo != null && data.currentLoad == null)
						{

							Texture2D texture = data.photo;
							Destroy(texture);
							data.photo = null;
							lib.transform.Find("selection_display").GetComponent<RawImage>().texture = null;
							lib.text = null;
						}
					}
				}

				foreach (PhotoData data in pictures)
				{
					if (data.photoIndex == lib.thumbnailIndex)
					{
						if (data.photo != null && data.currentLoad == null)
						{

							Texture2D texture = data.photo;
							Destroy(texture);
							data.photo = null;
							lib.transform.Find("selection_display").GetComponent<RawImage>().texture = null;
							lib.text = null;
						}
					}
				}
			}
		}
	}

	//* coroutine to load photo
	private IEnumerator LoadPhoto(PhotoData data, LibraryButton lib)
	{
		// The shared www field allows only one file read at a time. Each load waits until the
		// previous one sets it back to null.
		while (www != null)
		{
			yield return null;
		}
		www = new WWW("file:///" + data.filePath);
		yield return www;
		Texture2D tex = www.texture;
		tex.name = data.filePath;
		www = null;
		data.photo = tex;

		// Unity's overloaded null check is also true for a destroyed button.
		if (lib != null)
		{
			lib.transform.Find("selection_display").GetComponent<RawImage>().texture = tex;
		}

		data.currentLoad = null;
	}

	//* cancels any ongoing coroutines
	private void StopSDCoroutines(bool cancel)
	{
		StopAllCoroutines();
		if (cancel)
		{
			finding = false;
			clearing = false;
			selected.Clear();
			sdPicturesList = new string[0];
			sdVideoList = new VideoFileList[0];
		}
	}

	//* clears the video textures
	public void ClearOnClose()
	{
		clearing = true;
		// Empties the SD lists and the selection together with stopping the coroutines.
		StopSDCoroutines(true);

		foreach (PhotoData data in videoThumbnail)
		{
			var texture = data.photo;
			if (texture != null)
			{
				Destroy(texture);
			}
			data.photo = null;
		}

		foreach (PhotoData data in pictures)
		{
			var texture = data.photo;
			if (texture != null)
			{
				Destroy(texture);
			}
			data.photo = null;
		}

		//* run by the lasting JSON object: closing the panel would stop it here before the transfer is cancelled
		FindObjectOfType<JSONThreadCloser>().StartCoroutine(ResetClear());
	}

	//* coroutine called to ensure download is cancled before returning to library
	private IEnumerator ResetClear()
	{
		cancelWarning.SetActive(false);
		transform.parent.gameObject.SetActive(false);
		populateLibrary.Refresh();
		// Waits 1.5 seconds before checking for a transfer to cancel. It then yields until the
		// transfer has stopped.
		yield return new WaitForSeconds(1.5f);


		if (manager.File_Transfering)
		{
			manager.CancelFileTransfer();

			while (manager.File_Transfering)
			{
				yield return null;
			}
		}

		// While clearing is true, Update skips Cull.
		clearing = false;
	}

	//* imports all media
	public void ImportAll()
	{
		// Requests are ignored while copying from the SD or while another import runs.
		if (!finding)
		{
			StartCoroutine(TransferToLocalLocation());
		}
	}

	//* imports selected media
	public void ImportSelected()
	{
		if (!finding)
		{
			StartCoroutine(ImportSelectedToLocalLocation());
		}
	}

	//* coroutine to transfer all files from sd
	IEnumerator TransferToLocalLocation()
	{
		// First, start the usual import
		return Transfer(sdPicturesList, sdVideoList);
	}

	//* coroutine to handle transfer of selected from sd
	IEnumerator ImportSelectedToLocalLocation()
	{
		// Second, start smaller import for selected built from import all function
		List<string> selectedPictures = new List<string>();
		List<VideoFileList> selectedVideos = new List<VideoFileList>();

		for (int i = 0; i < selected.Count; i++)
		{
			if (selected[i].mediaType == PlayBackMode.Photo)
			{
				// myIndex is the sdIndex parsed from the copied file name, which is the loop index
				// into sdPicturesList or sdVideoList. StopSDCoroutines(true) empties these lists
				// and selected together, so selections never outlive the lists they index.
				selectedPictures.Add(sdPicturesList[selected[i].myIndex]);
			}
			else if (selected[i].mediaType == PlayBackMode.Video)
			{
				selectedVideos.Add(sdVideoList[selected[i].myIndex]);
			}
		}

		// Neither this method nor TransferToLocalLocation contains a yield. The selection is
		// therefore read into arrays as soon as the method is called, before StartCoroutine runs
		// anything.
		return Transfer(selectedPictures.ToArray(), selectedVideos.ToArray());
	}

	//* coroutineGeneral purpose transferring function which used both import and importSelected functionality
	IEnumerator Transfer(string[] pictureFiles, VideoFileList[] videoFiles)
	{
		finding = true;
		m_DisconnectedWhileImporting = false;

		// This local shadows the buttons field. FindObjectsOfType returns only active
		// HighlightButtons, and only those are locked and later unlocked.
		HighlightButton[] buttons = FindObjectsOfType<HighlightButton>();

		foreach (HighlightButton hb in buttons)
		{
			hb.GetComponent<HighlightButton>().canClick = false;
		}

		int currentIndex = 0;

		// The index is appended directly after the seconds. For example, seconds "09" and index 12
		// give "0912".
		string dateTime = DateTime.Now.ToString("MMMM_dd_yyyy_H_mm_ss");

		//* Text indicator
		importWarning.SetActive(true);
		m_ImportingProcess.SetActive(true);
		m_ImportingSuccessful.SetActive(false);

		int maxFiles = pictureFiles.Length + videoFiles.Length;

		if(is2017)
		{
			newImportBar.localScale = new Vector3(0,1,1);
		}
		else
		{
			importBar.maxValue = maxFiles;
			// DoTransfer adds one for each finished counted file. Slider clamps its value to
			// maxValue.
			importBar.value = 1;
		}

		for (int i = 0; i < pictureFiles.Length; i++)
		{
			string picSaveName = Application.persistentDataPath + "/SkyViper_Photo_SD_" + dateTime + currentIndex.ToString() + ".jpg";
			yield return DoTransfer(pictureFiles[i], picSaveName, 2, 1, currentIndex, maxFiles);
			currentIndex++;
		}

		for (int i = 0; i < videoFiles.Length; i++)
		{
			string tempVidSaveName = Application.persistentDataPath + "/tempImport.mp4";
			string videoExtension = ".mp4";        // Video file will be mp4 no matter what now.
			string vidSaveName = Application.persistentDataPath + "/SkyViper_Video_" + dateTime + currentIndex.ToString() + videoExtension;
			string thumbSaveName = Application.persistentDataPath + "/SkyViper_Thumb_" + dateTime + currentIndex.ToString() + ".jpg";


			// The same temp path is reused for every video, so it is removed after each remux.
			string transferSaveFileName = tempVidSaveName;            // Always save video data to a temp file for remuxing
			yield return DoTransfer(videoFiles[i].Filename, transferSaveFileName, 0, 1, currentIndex, maxFiles);
			FFmpegRemuxer remuxer = new FFmpegRemuxer();              // Remux the video for metadata and extension. 
			remuxer.BeginRemuxing(tempVidSaveName, vidSaveName);

			// Waits while the remuxer reports InProgress. The temp file is deleted afterwards
			// whatever status it ends with.
			while (remuxer.remuxerStatus == FFmpegRemuxer.RemuxerStatus.InProgress)
			{
				yield return null;
			}

			try
			{
				System.IO.File.Delete(tempVidSaveName);
			}
			catch (Exception e)
			{
				// A failed delete is only logged and the import continues.
				Debug.LogError("Exception " + e + " thrown on deletion of " + tempVidSaveName);
			}

			// A cur of -1 skips the text, the bars and the importBar increment, so a video and its
			// thumbnail count as one file in maxFiles.
			yield return DoTransfer(videoFiles[i].Thumb_Filename, thumbSaveName, 4, 1, -1, maxFiles);

			currentIndex++;
		}

		m_ImportingProcess.SetActive(false);
		m_ImportingSuccessful.SetActive(true);
		yield return new WaitForSeconds(1.0f);

		importWarning.SetActive(false);

		foreach (HighlightButton hb in buttons)
		{
			hb.GetComponent<HighlightButton>().canClick = true;
		}

		finding = false;
	}


	//* coroutine  Transfers a specific file
	IEnumerator DoTransfer(string filename, string saveName, int fileType, int fileTag, int cur, int max)
	{
		if (cur != -1)
		{
			// Shows a 1-based number capped at max. For example, cur 2 of max 5 shows 3 and 5.
			int curNum = cur + 1;
			int curCap = Mathf.Clamp(curNum, 0, max);
			string template = Translator.Translate("TXT_Importing");
			importText.text = string.Format(template, curCap.ToString(), max.ToString());
		}

		bool bytesRead = false;
		int prevBytes = -1;

		manager.Call_GetFile(filename, saveName, fileType, fileTag);

		int prevBytesReceived = 0;
		// The timeout restarts whenever the byte count changes in either direction. Five seconds
		// without any change counts as a disconnect.
		float timeoutTimer = 0.0f;

		while (manager.File_Transfering)
		{
			int bytesReceived = manager.File_BytesReceived;

			if (bytesReceived != prevBytesReceived)
			{
				// We're making progress, so we're not disconnected
				prevBytesReceived = bytesReceived;
				timeoutTimer = 0.0f;
			}
			else
			{
				// No changes, so let's start increasing our timeout counter
				timeoutTimer += UnityEngine.Time.deltaTime;
				// If it's been five seconds, we're disconnected
				if (timeoutTimer >= 5.0f)
				{
					// Set before the teardown so the end of this coroutine skips the importBar
					// increment. ShowDisconnectWindow(true) also runs ClearOnClose, which resets
					// finding.
					m_DisconnectedWhileImporting = true;
					ShowDisconnectWindow(true);
					// This stops Transfer, but the current coroutine keeps running until its next
					// yield. The break lets it fall straight through to the end.
					StopAllCoroutines();
					group.gameObject.SetActive(false);
					PopulateLibrary lib = GameObject.FindObjectOfType<PopulateLibrary>();
					if (null != lib)
					{
						lib.BlockButtons(true);
						lib.Refresh();
					}
					break;
				}
			}

			if (cur != -1)
			{
				int curVal = 0;

				// The first reading is kept as a baseline and the file bar shows 0 until a later
				// reading is lower than it. Only after that drop is the live byte count used, so a
				// count that never falls below the first reading keeps this file at 0.
				if (!bytesRead)
				{
					if (prevBytes == -1)
					{
						prevBytes = manager.File_BytesReceived;
					}

					else
					{
						int curBytes = manager.File_BytesReceived;

						if (prevBytes > curBytes)
						{
							curVal = curBytes;
							bytesRead = true;
						}
					}
				}

				else
				{
					curVal = manager.File_BytesReceived;
				}

				// Float division does not throw, so a File_Size of 0 gives NaN or infinity here
				// instead of an exception.
				float progress = (float)curVal / (float)manager.File_Size;

				if(is2017)
				{
					newFileBar.localScale = new Vector3(progress,1,1);
					// Maps this file's progress into its slice of the whole import. For example,
					// cur 1, max 4 and progress 0.5 give Lerp(0.25, 0.5, 0.5) = 0.375.
					float curProgressBase = (float)cur / (float)max;
					float curProgressTop = (float)(cur + 1) / (float)max;
					float importProgress = Mathf.Lerp(curProgressBase, curProgressTop, progress);
					newImportBar.localScale = new Vector3(importProgress,1,1);
				}
				else
				{
					fileProgressBar.maxValue = manager.File_Size;
					fileProgressBar.value = manager.File_BytesReceived;
				}
			}

			yield return null;
		}

		if (cur != -1)
		{
			if (!m_DisconnectedWhileImporting && !is2017)
			{
				importBar.value++;
			}
		}
	}

	//* deletes the temporary media copied from the sd
	public void DeleteOldMedia()
	{
		videos.Clear();
		videoThumbnail.Clear();
		DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);

		var info = Directory.GetFiles(Application.persistentDataPath);
		foreach (string file in info)
		{

			string path = System.IO.Path.Combine(Application.persistentDataPath, file);
			if (path.Contains("sdthumb"))
			{
				VideoData data = new VideoData();
				data.video = string.Empty;
				data.filePath = string.Empty;
				this.videos.Add(data);

				PhotoData photoData = new PhotoData();
				photoData.photoIndex = this.photoIndex;
				this.photoIndex++;
				photoData.photo = null;
				photoData.filePath = path;
				this.videoThumbnail.Add(photoData);

			}
		}

		pictures.Clear();

		foreach (string file in info)
		{

			string path = System.IO.Path.Combine(Application.persistentDataPath, file);
			if (path.Contains("sdpic"))
			{

				PhotoData photoData = new PhotoData();
				photoData.photoIndex = this.photoIndex;
				this.photoIndex++;
				photoData.photo = null;
				photoData.filePath = path;
				var splitArray = path.Split(new string[] { "_" }, System.StringSplitOptions.None);

				pictures.Add(photoData);

			}
		}

		for (int x = 0; x < transform.childCount; x++)
		{
			Destroy(transform.GetChild(x).gameObject);
		}

		{
			#region Add Vidoes
			this.mediaLibrary[0].videos.Clear();
			for (int i = 0; i < this.videos.Count; i++)
			{
				this.mediaLibrary[0].videos.Add(this.videos[i]);
			}
			#endregion

			#region Add Video Thumbnails
			this.mediaLibrary[0].videoThumbnail.Clear();

			for (int i = 0; i < this.videoThumbnail.Count; i++)
			{
				this.mediaLibrary[0].videoThumbnail.Add(this.videoThumbnail[i]);
			}
			#endregion

			#region Add Pictures
			this.mediaLibrary[0].photo.Clear();
			for (int i = 0; i < this.pictures.Count; i++)
			{
				this.mediaLibrary[0].photo.Add(this.pictures[i]);
			}
			#endregion
		}

		int index = 0;

		RectTransform gridRectTransform = GetComponent<RectTransform>();
		gridRectTransform.offsetMin = new Vector2(gridRectTransform.offsetMin.x, -(50 * (mediaLibrary[0].photo.Count + mediaLibrary[0].videos.Count)));
		gridRectTransform.offsetMax = new Vector2(gridRectTransform.offsetMax.x, gridRectTransform.offsetMax.y);

		ClearButtons();

		// Deletes the files listed in every Media entry, not only those just rebuilt into entry 0.
		foreach (Media media in mediaLibrary)
		{
			for (int j = 0; j < media.videos.Count; j++)
			{

				try
				{
					// Only IOException is caught. File.Delete does not throw for a missing file,
					// but other exceptions propagate.
					System.IO.File.Delete(media.videoThumbnail[j].filePath);
				}
				catch (System.IO.IOException exception)
				{
					Debug.LogError(exception);
				}
			}

			for (int j = 0; j < media.photo.Count; j++)
			{
				try
				{
					System.IO.File.Delete(media.photo[j].filePath);
				}
				catch (System.IO.IOException exception)
				{
					Debug.LogError(exception);
				}
			}
		}
	}

	//* if we're disabling this thing, every started coroutine should be killed
	void OnDisable()
	{
		StopAllCoroutines();
		PopulateLibrary populate = FindObjectOfType<PopulateLibrary>();

		if(populate != null)
		{
			// Re-enables raycasts on the local library whenever this panel is disabled.
			populate.BlockButtons(true);
		}
	}

	public void CloseObj()
	{
		m_CloseIndex = 1;
	}
}
