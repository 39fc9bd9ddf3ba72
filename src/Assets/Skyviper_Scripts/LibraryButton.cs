/*
 * Acts as one entry in a media library: clicking it closes the library, shows its photo or video
 * in the player and preloads the photos or video thumbnails of its neighbours into the next and
 * previous preview images. The click runs SetClickedMedia, which hands the file to MediaPlayerCtrl
 * and PlayBackController, and then SetSiblingMedia. Textures are read from disk by the LoadPhoto
 * coroutine and cached in text. The www field keeps this button's loads running one at a time.
 * StartUp must run before playback calls, because it resolves the scene objects they use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LibraryButton : MonoBehaviour, IPointerClickHandler
{
	public bool is2017;
	public PlayBackMode playBackMode;
	public Texture2D text;
	public string s;
	public int index;
	public string filePath;
	public string thumbnailFilePath;
	public int thumbnailIndex;


	private string imagePath;
	public RawImage nextMedia;
	public RawImage previousMedia;

	private MediaPlayerCtrl mediaPlayerControl;
	private PlayBackController playbackController;
	
	private WWW www;

	public void Start()
	{
		StartUp();
	}

	void StartUp()
	{
		// GameObject.Find matches by name, and a missing object makes GetComponent throw.
		nextMedia = GameObject.Find("NextMedia").GetComponent<RawImage>();
		previousMedia = GameObject.Find("PreviousMedia").GetComponent<RawImage>();

		mediaPlayerControl = FindObjectOfType<MediaPlayerCtrl>();
		playbackController = FindObjectOfType<PlayBackController>();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		FindObjectOfType<PopulateLibrary>().ClearOnClose();
		FindObjectOfType<PopulateLibrary>().ForceClose();

		if (playBackMode == PlayBackMode.Video)
		{
			playbackController.thumbnail.SetActive(true);
		}
		else
		{
			playbackController.thumbnail.SetActive(false);
		}

		SetClickedMedia();
		SetSiblingMedia();
	}

	public void SetClickedMedia()
	{
		www = null;

		// Resolves references again so they are set even if this runs before Start.
		StartUp();

		if (playBackMode == PlayBackMode.Photo)
		{
			if (filePath.Contains("LowRes_"))
			{
				mediaPlayerControl.Stop();
			}
			mediaPlayerControl.UnLoad();

			playbackController.PlayBack = playBackMode;
			playbackController.SetPhotoIndex(index);

			// The load is asynchronous, so SetTexture below receives null on a first click.
			// LoadPhoto later sets the photo texture itself.
			if (text == null)
			{
				StartCoroutine(LoadPhoto(filePath, null));
			}
			mediaPlayerControl.SetTexture(text, playBackMode);
			playbackController.currentFile = filePath;
			playbackController.currentListIndex = index;
		}
		else
		{
			if (text == null)
			{
				StartCoroutine(LoadPhoto(thumbnailFilePath, null));
			}

			playbackController.Stop();

			playbackController.PlayBack = playBackMode;
			playbackController.thumbnail.GetComponent<RawImage>().texture = text;
			playbackController.currentFile = filePath;
			playbackController.currentThumbnailFile = thumbnailFilePath;
			playbackController.currentListIndex = index;
			mediaPlayerControl.SetTexture(text, playBackMode);

			// While the thumbnail is still loading, this waits each frame until text is set and
			// then passes it to the player.
			if (text == null)
			{
				StartCoroutine(GetVideoImage());
			}

			mediaPlayerControl.UnLoad();

			mediaPlayerControl.Stop();

			Debug.Log("LIBRARY Loading  Video : " + s);
			mediaPlayerControl.m_strFileName = s;
			
			mediaPlayerControl.Load(s);
		}
	}

	IEnumerator GetVideoImage()
	{
		while (text == null)
		{
			yield return null;
		}
		mediaPlayerControl.SetTexture(text, playBackMode);
	}

	public void ForceLoadPhoto(RawImage image)
	{
		Debug.Log("Forced Load");
		if (playBackMode == PlayBackMode.Photo)
		{
			if (text == null)
			{
				StartCoroutine(LoadPhoto(filePath, image));
			}
		}
		else
		{
			if (text == null)
			{
				StartCoroutine(LoadPhoto(thumbnailFilePath, image));
			}
		}
	}

	void ForcePlay()
	{
		playbackController.TogglePlayPause();
	}

	//Load images
	IEnumerator LoadPhoto(string filePath, RawImage target)
	{
		// Waits until any earlier load on this button finishes. www is cleared at the start of
		// SetClickedMedia and after each load.
		while (www != null)
		{
			yield return null;
		}

		using (www = new WWW("file:///" + filePath))
		{
			yield return www;
			Texture2D tex = www.texture;
			tex.name = filePath;
			www = null;
			text = tex;
			Debug.Log("TARGET: " + target);
			Debug.Log("Load Image End: " + index);
			// A null target means the clicked media, which goes to the player or the video
			// thumbnail. Otherwise the texture goes to a sibling preview image.
			if (target == null)
			{
				if (playBackMode == PlayBackMode.Photo)
				{
					mediaPlayerControl.SetTexture(text, playBackMode);
				}
				else
				{
					playbackController.thumbnail.GetComponent<RawImage>().texture = text;
				}
			}
			else
			{
				target.texture = tex;
			}
		}
	}

	//Load siblings
	internal void SetSiblingMedia()
	{
		List<LibraryButton> libraryButtons = FindObjectOfType<PopulateLibrary>().buttons;

		int nextIndex = index + 1;
		int previousIndex = index - 1;

		// With 5 buttons and index 4, next is 5, which matches no button, and previous is 3. With
		// index 0, previous stays 0, so the previous preview shows this button's own texture. With
		// index 2, the buttons at 0 and 4 lose their textures.
		if (index == libraryButtons.Count - 1)
		{
			nextIndex = libraryButtons.Count;
			previousIndex = index - 1;
		}
		if (index == 0)
		{
			nextIndex = index + 1;
			previousIndex = 0;
		}

		for (int i = 0; i < libraryButtons.Count; i++)
		{
			if (libraryButtons[i].index == nextIndex)
			{
				libraryButtons[i].ForceLoadPhoto(nextMedia);
				// This can still be null while the load runs. LoadPhoto assigns the preview
				// texture when it finishes.
				nextMedia.texture = libraryButtons[i].text;
				nextMedia.GetComponent<AnimEventsMedia>().index = nextIndex;
			}
			if (libraryButtons[i].index == previousIndex)
			{
				libraryButtons[i].ForceLoadPhoto(previousMedia);
				previousMedia.texture = libraryButtons[i].text;
				previousMedia.GetComponent<AnimEventsMedia>().index = previousIndex;
			}
			if (libraryButtons[i].index < previousIndex || libraryButtons[i].index > nextIndex)
			{
				libraryButtons[i].DestroySiblingTexture();
			}
		}
	}

	private void OnDestroy()
	{
		
		if (text != null)
		{
			// Keeps the texture if the player is still displaying it, so destroying the button
			// does not blank the player.
			if ((mediaPlayerControl == null)
				|| (!mediaPlayerControl.IsCurrentTexture(text)))
			{
				Debug.Log("UnLoad Image: " + index + " T2D: " + text);
				Destroy(text);
				text = null;
			}
		}
	}
	
	public void DestroySiblingTexture()
	{
		if (text != null)
		{
			Debug.Log("UnLoad Image: " + index + " T2D: " + text);
			Destroy(text);
			text = null;
		}
	}
}
