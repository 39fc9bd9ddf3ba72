/*
 * Builds a scrollable media library of recorded videos and captured photos from the files in
 * Application.persistentDataPath. Refresh empties the button list, scans the folder for paired
 * Video_/Thumb_ files and for Photo_ files, and then FindOldMedia adds other PNG and MOV files and
 * rebuilds the buttons for the current filter through ListView, PopulatePhotoList or
 * PoplauteVideoList. Each PhotoData takes an index from the shared photoIndex counter, and each
 * button carries that index, so Update's Cull can load thumbnails for buttons near the screen and
 * destroy the textures of buttons scrolled away. LoadPhoto coroutines run one at a time through
 * the shared www field, and Update also polls every SDTIMEOUT seconds whether to show the SD
 * import button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

public class PopulateLibrary : MonoBehaviour
{
    /// <summary>
    /// Seconds; used both as the delay before ResetClear turns culling back on and as the polling
    /// interval for the SD import button check.
    /// </summary>
    private const float SDTIMEOUT = 0.5f;

    public bool is2017;
    public Animator anim;
    bool vidPressed;
    bool picPressed;

    public GameObject libraryButton;
    public GameObject selectionButton;
    public float librarySpacing = 2f;
    public CanvasGroup group;

    /// <summary>
    /// pictures and videoThumbnail hold every PhotoData that Cull may load or unload; their
    /// photoIndex values come from one counter, so an index names a single entry across both lists.
    /// </summary>
    public List<PhotoData> pictures = new List<PhotoData>();
    public List<PhotoData> videoThumbnail = new List<PhotoData>();
    public List<VideoData> videos = new List<VideoData>();

    public int currentMediaLength;
    /// <summary>
    /// Only mediaLibrary[0] is refilled by the list builders, so at least one Media entry must be
    /// assigned before any of them runs; other entries are built from as they stand.
    /// </summary>
    public List<Media> mediaLibrary = new List<Media>();
    public List<string> librarys = new List<string>();
    public List<Media> demoLibrary = new List<Media>();

    public FilterState filter;

    public List<LibraryButton> buttons = new List<LibraryButton>();
    /// <summary>
    /// Running counter handed out as PhotoData.photoIndex; set to 0 before each scan, so indices
    /// restart on every refresh.
    /// </summary>
    public int photoIndex;
    public Texture2D[] textures;

    public List<int> displayedLibs = new List<int>();
    public int VideoCount { get; private set; }
    public int PictureCount { get; private set; }
    /// <summary>
    /// True between ClearOnClose and ResetClear; Update skips Cull while it is set, so the freshly
    /// emptied lists are not reloaded.
    /// </summary>
    public bool clearing;
    /// <summary>
    /// Set to the path of tempPhoto.png when FindOldMedia meets that file, then used as the
    /// thumbnail path for each MOV video found in that scan.
    /// </summary>
    public string pathOfTemp = String.Empty;
    public GameObject warning;

    [SerializeField]
    GameObject m_SDImportButton;
    PlayBackController m_PlayBackController;
    /// <summary>
    /// Counts down to zero between SD checks in UpdateShowSDImportButton.
    /// </summary>
    float m_SDCheckTimer = 0f;

    void Start()
    {
        PlayerPrefs.SetInt("HasSetTempTexture", 0);

        // The flag was set to 0 just above, so this branch always runs and tempPhoto.png is
        // rewritten from the tempTexture resource on every Start, before FindOldMedia looks for
        // it.
        if (PlayerPrefs.GetInt("HasSetTempTexture") != 1)
        {
            Texture2D original = Resources.Load("tempTexture") as Texture2D;

            byte[] photo = original.EncodeToPNG();
            string filePath = "/tempPhoto.png";


            File.WriteAllBytes(Application.persistentDataPath + filePath, photo);
            PlayerPrefs.SetInt("HasSetTempTexture", 1);
        }


        photoIndex = 0;
        // Raycasts are blocked and every media toggle is switched off before the first scan fills
        // the list.
        BlockButtons(true);
        MediaButtonToggle[] media = FindObjectsOfType<MediaButtonToggle>();

        foreach (MediaButtonToggle m in media)
        {
            m.Off();
        }
        Refresh();
    }

    public void Refresh()
    {
        // Videos are scanned first, so their thumbnails take the lowest indices and photos
        // continue from there; FindCapturedPhotos ends by rebuilding the visible list, so it must
        // run last.
        ClearButtons();

        photoIndex = 0;
        FindRecordedVideos();

        PlayBackController playBack = FindObjectOfType<PlayBackController>();

        if (null != playBack)
        {
            // The playback controller, if one is in the scene, is set back to no mode before
            // photos are scanned.
            playBack.PlayBack = PlayBackMode.None;
        }

        FindCapturedPhotos();
    }

    /// <summary>
    /// Puts a newly loaded texture on every LibraryButton in the scene whose filePath equals
    /// currentFile and shows it in image; if no button matches, image is left unchanged.
    /// </summary>
    public void GetPhotoTaken(string currentFile, UnityEngine.UI.RawImage image, Texture2D texture)
    {
        LibraryButton[] libs = FindObjectsOfType<LibraryButton>();

        foreach (LibraryButton l in libs)
        {
            if (l.filePath == currentFile)
            {
                l.text = texture;
                image.texture = l.text;
            }
        }
    }

    /// <summary>
    /// Destroys only the LibraryButton components and empties the list; the button GameObjects
    /// themselves are destroyed by the child loops in the list builders.
    /// </summary>
    void ClearButtons()
    {
        foreach (LibraryButton l in buttons)
        {
            Destroy(l);
        }
        buttons.Clear();
    }


    /// <summary>
    /// Rebuilds the panel with one button per video. Stopping all coroutines aborts pending
    /// LoadPhoto calls, and www is set to null so the next LoadPhoto does not wait on a request
    /// that will never finish.
    /// </summary>
    public void PoplauteVideoList()
    {
        StopAllCoroutines();
        www = null;
        filter = FilterState.Videos;
        // A PlayBackController must be in the scene, since Stop is called on the lookup result
        // without a null check.
        FindObjectOfType<PlayBackController>().Stop();
        for (int i = 0; i < transform.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount and GetChild stay stable
            // while this loop runs.
            Destroy(transform.GetChild(i).gameObject);

        }

        mediaLibrary[0].videos.Clear();
        for (int i = 0; i < videos.Count; i++)
        {
            mediaLibrary[0].videos.Add(videos[i]);
        }

        mediaLibrary[0].videoThumbnail.Clear();
        for (int i = 0; i < videoThumbnail.Count; i++)
        {
            videoThumbnail[i].currentLoad = null; // a load stopped above will not finish
            mediaLibrary[0].videoThumbnail.Add(videoThumbnail[i]);
        }

        // Photos are cleared, so only video buttons are built below.
        mediaLibrary[0].photo.Clear();

        int j = 0;
        RectTransform panel = GetComponent<RectTransform>();

        // The content height grows by 50 units per entry: with 4 videos, offsetMin.y becomes -200.
        // offsetMax is assigned its own value.
        panel.offsetMin = new Vector2(panel.offsetMin.x, -(50 * (mediaLibrary[0].videos.Count)));
        panel.offsetMax = new Vector2(panel.offsetMax.x, panel.offsetMax.y);

        ClearButtons();
        foreach (var m in mediaLibrary)
        {
            // m.videos[i] and m.videoThumbnail[i] are read in parallel, so the thumbnail list must
            // be at least as long and in matching order; the scans add both from one sorted
            // listing, where Thumb_X and Video_X fall into the same relative positions.
            for (int i = 0; i < m.videos.Count; i++)
            {
                // Rises once per button built; nothing in this class resets it.
                currentMediaLength++;
                GameObject go = Instantiate(selectionButton, GetComponent<RectTransform>().localPosition, Quaternion.identity);
                go.name = selectionButton.name + " : " + j.ToString();
                go.transform.SetParent(transform);
                go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                // Shows the thumbnail texture if it is already loaded; a null texture is filled in
                // later by Cull through LoadPhoto.
                go.transform.Find("selection_display").GetComponent<RawImage>().texture = m.videoThumbnail[i].photo;
                go.transform.Find("video_image").GetComponent<CanvasGroup>().alpha = 1;
                go.AddComponent<LibraryButton>();
                // thumbnailIndex links the button back to its PhotoData, so Cull can find what to
                // load or unload for it.
                go.GetComponent<LibraryButton>().thumbnailIndex = m.videoThumbnail[i].photoIndex;
                go.GetComponent<LibraryButton>().s = m.videos[i].video;
                go.GetComponent<LibraryButton>().filePath = m.videos[i].filePath;
                go.GetComponent<LibraryButton>().thumbnailFilePath = m.videoThumbnail[i].filePath;
                // j numbers the buttons one after another across all Media entries and also
                // appears in the GameObject name.
                go.GetComponent<LibraryButton>().index = j;
                go.GetComponent<LibraryButton>().playBackMode = PlayBackMode.Video;
                buttons.Add(go.GetComponent<LibraryButton>());
                j++;
            }
        }
    }

    /// <summary>
    /// Same rebuild as the video list but for photos only; mediaLibrary[0].videos is emptied, so
    /// the panel height below counts photos alone.
    /// </summary>
    public void PopulatePhotoList()
    {
        StopAllCoroutines();
        www = null;
        filter = FilterState.Photos;
        FindObjectOfType<PlayBackController>().Stop();
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);

        }

        mediaLibrary[0].videos.Clear();

        mediaLibrary[0].photo.Clear();
        for (int i = 0; i < pictures.Count; i++)
        {
            pictures[i].currentLoad = null; // a load stopped above will not finish
            mediaLibrary[0].photo.Add(pictures[i]);
        }

        int j = 0;
        RectTransform panel = GetComponent<RectTransform>();

        // For example, 6 photos and no videos give offsetMin.y = -300.
        panel.offsetMin = new Vector2(panel.offsetMin.x, -(50 * (mediaLibrary[0].photo.Count + mediaLibrary[0].videos.Count)));
        panel.offsetMax = new Vector2(panel.offsetMax.x, panel.offsetMax.y);

        ClearButtons();
        foreach (var m in mediaLibrary)
        {
            for (int i = 0; i < m.photo.Count; i++)
            {
                currentMediaLength++;
                GameObject go = Instantiate(selectionButton, GetComponent<RectTransform>().localPosition, Quaternion.identity);
                go.name = selectionButton.name + " : " + j.ToString();
                go.transform.SetParent(transform);
                go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                // This texture may still be null; Cull starts LoadPhoto once the button is on
                // screen.
                go.transform.Find("selection_display").GetComponent<RawImage>().texture = m.photo[i].photo;
                go.AddComponent<LibraryButton>();
                go.GetComponent<LibraryButton>().thumbnailIndex = m.photo[i].photoIndex;
                go.GetComponent<LibraryButton>().filePath = m.photo[i].filePath;
                go.GetComponent<LibraryButton>().index = j;
                go.GetComponent<LibraryButton>().playBackMode = PlayBackMode.Photo;
                buttons.Add(go.GetComponent<LibraryButton>());
                j++;
            }
        }
    }

    bool ListContainsSubString(List<string> list, string subString)
    {
        // True when any entry contains subString, because List.Find returns null when nothing
        // matches. An empty subString matches any entry.
        return list.Find(entry => entry.Contains(subString)) == null ? false : true;
    }

    void FindRecordedVideos()
    {
        // Keeps only Video_ and Thumb_ files that have a partner: for "Video_Library2_7.x" the
        // name without extension becomes "Thumb_Library2_7", and the video is kept only if some
        // file path contains that text; thumbnails are checked the other way round.
        int i = 1;
        VideoCount = 0;
        videos.Clear();
        videoThumbnail.Clear();
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);
        List<string> directory = new List<string>(Directory.GetFiles(Application.persistentDataPath));
        // Sorting puts the matching Thumb_ and Video_ files in the same order, so the i-th video
        // and the i-th thumbnail belong together.
        directory.Sort();

        foreach (string file in directory)
        {
            if (file.Contains("Video_") && ListContainsSubString(directory, Path.GetFileNameWithoutExtension(file).Replace("Video_", "Thumb_")))
            {
                // GetFiles already returns full paths, so Path.Combine returns file unchanged.
                string filePath = Path.Combine(Application.persistentDataPath, file);
                VideoData v = new VideoData();
                v.video = "file://" + filePath;
                v.filePath = filePath;

                // The last '_'-separated segment of the full path that contains "Library" becomes
                // libraryID: ".../Video_Library2_7.x" splits into ".../Video", "Library2" and
                // "7.x", giving "Library2".
                var split = filePath.Split(new char[] { '_' });
                foreach (var s in split)
                {
                    if (s.Contains("Library"))
                    {
                        v.libraryID = s;
                    }
                }

                videos.Add(v);
                VideoCount++;
                // Finding any media hides the warning object; this class never shows it again.
                warning.SetActive(false);
            }
            if (file.Contains("Thumb_") && ListContainsSubString(directory, Path.GetFileNameWithoutExtension(file).Replace("Thumb_", "Video_")))
            {
                i++;
                PhotoData p = new PhotoData();
                // Thumbnails take their index from the shared photoIndex, so it never collides
                // with the photos scanned afterwards.
                p.photoIndex = photoIndex;
                photoIndex++;

                // The texture stays null until Cull loads it.
                p.photo = null;
                string filePath = Path.Combine(Application.persistentDataPath, file);
                p.filePath = filePath;

                videoThumbnail.Add(p);
            }
        }

        if (videos.Count > 0 && videoThumbnail.Count > 0)
        {
            PlayBackController playBack = FindObjectOfType<PlayBackController>();
            playBack.Stop();
            MediaPlayerCtrl m = GameObject.Find("Media").GetComponent<MediaPlayerCtrl>();
            m.UnLoad();
            m.Stop();
            m.m_strFileName = videos[0].video;
            m.Load(videos[0].video);
        }
    }

    void FindCapturedPhotos()
    {
        PictureCount = 0;
        pictures.Clear();
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);

        foreach (string file in Directory.GetFiles(Application.persistentDataPath))
        {
            // A file counts as a photo when its full path contains "Photo_".
            if (file.Contains("Photo_"))
            {
                string filePath = Path.Combine(Application.persistentDataPath, file);
                PhotoData p = new PhotoData();
                p.photoIndex = photoIndex;
                photoIndex++;

                p.photo = null;
                p.filePath = filePath;
                // Other photos get a low-resolution twin path, for example Photo_Library1_3.png
                // becomes LowRes_Library1_3.png, which LoadPhoto uses in preference;
                // LibraryScreenShot_ and SD_ files keep only their full path.
                if (!filePath.Contains("LibraryScreenShot_") && !filePath.Contains("SD_"))
                {
                    p.lowResFilePath = filePath.Replace("Photo_", "LowRes_");
                }

                var split = filePath.Split(new char[] { '_' });
                foreach (var s in split)
                {
                    if (s.Contains("Library"))
                    {
                        p.libraryID = s;
                    }
                }
                pictures.Add(p);
                PictureCount++;
                warning.SetActive(false);
            }
        }


        // FindOldMedia adds more entries and then rebuilds the buttons, so it must come after both
        // scans.
        FindOldMedia();
    }

    /// <summary>
    /// Searches all subfolders for PNG and MOV files whose paths do not contain the listed
    /// substrings, keeps counting with photoIndex, and then rebuilds the list for the current
    /// filter.
    /// </summary>
    public void FindOldMedia()
    {
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath);

        foreach (string file in Directory.GetFiles(Application.persistentDataPath, "*.png", SearchOption.AllDirectories))
        {
            // The substring checks are case-sensitive and test the whole path, so a folder name
            // containing "sd" excludes every file beneath it.
            if (!file.Contains("SkyViper") && !file.Contains("tempPhoto") && !file.Contains("sd") && !file.Contains("google"))
            {
                string filePath = Path.Combine(Application.persistentDataPath, file);
                PhotoData p = new PhotoData();
                p.photoIndex = photoIndex;
                photoIndex++;

                p.photo = null;
                p.filePath = filePath;
                pictures.Add(p);
                PictureCount++;
                warning.SetActive(false);

            }
            // tempPhoto.png is skipped above but its path is kept here for use as the MOV
            // thumbnail.
            if (file.Contains("tempPhoto"))
            {
                pathOfTemp = file;
            }
        }

        foreach (string file in Directory.GetFiles(Application.persistentDataPath, "*.mov", SearchOption.AllDirectories))
        {
            if (!file.Contains("SkyViper") && !file.Contains("sd"))
            {
                string filePath = Path.Combine(Application.persistentDataPath, file);
                VideoData v = new VideoData();
                v.video = "file://" + filePath;
                v.filePath = filePath;

                videos.Add(v);
                VideoCount++;
                warning.SetActive(false);
            }

            // Each kept MOV file gets one video entry and one thumbnail entry, so both lists grow
            // together for the parallel reads in the list builders.
            if (!file.Contains("SkyViper") && !file.Contains("sd"))
            {
                PhotoData p = new PhotoData();
                p.photoIndex = photoIndex;
                photoIndex++;

                p.photo = null;
                // The thumbnail points at the tempPhoto.png path recorded during the PNG scan
                // above.
                if (pathOfTemp != null)
                {
                    p.filePath = pathOfTemp;
                }
                else
                {
                    p.filePath = pictures[0].filePath;
                }

                videoThumbnail.Add(p);
            }
        }

        // Rebuilds the visible list with the builder that matches the filter; each builder then
        // sets filter to its own value.
        if (filter == FilterState.All)
        {
            ListView();
        }

        if (filter == FilterState.Photos)
        {
            PopulatePhotoList();
        }

        if (filter == FilterState.Videos)
        {
            PoplauteVideoList();
        }
    }

    /// <summary>
    /// Shows all videos and then all photos in one list, after the same stop, destroy and refill
    /// steps as the single-type builders.
    /// </summary>
    public void ListView()
    {
        StopAllCoroutines();
        www = null;
        filter = FilterState.All;
        FindObjectOfType<PlayBackController>().Stop();
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);

        }

        mediaLibrary[0].videos.Clear();
        for (int i = 0; i < videos.Count; i++)
        {
            mediaLibrary[0].videos.Add(videos[i]);
        }

        mediaLibrary[0].videoThumbnail.Clear();
        for (int i = 0; i < videoThumbnail.Count; i++)
        {
            videoThumbnail[i].currentLoad = null; // a load stopped above will not finish
            mediaLibrary[0].videoThumbnail.Add(videoThumbnail[i]);
        }

        mediaLibrary[0].photo.Clear();
        for (int i = 0; i < pictures.Count; i++)
        {
            pictures[i].currentLoad = null; // a load stopped above will not finish
            mediaLibrary[0].photo.Add(pictures[i]);
        }

        int j = 0;
        RectTransform panel = GetComponent<RectTransform>();

        // For example, 2 videos and 3 photos give offsetMin.y = -250.
        panel.offsetMin = new Vector2(panel.offsetMin.x, -(50 * (mediaLibrary[0].photo.Count + mediaLibrary[0].videos.Count)));
        panel.offsetMax = new Vector2(panel.offsetMax.x, panel.offsetMax.y);

        ClearButtons();
        foreach (var m in mediaLibrary)
        {
            for (int i = 0; i < m.videos.Count; i++)
            {
                currentMediaLength++;
                GameObject go = Instantiate(selectionButton, GetComponent<RectTransform>().localPosition, Quaternion.identity);
                go.name = selectionButton.name + " : " + j.ToString();
                go.transform.SetParent(transform);
                go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                // Unlike the video-only list, no thumbnail texture is assigned here; Cull loads it
                // once the button comes on screen.
                go.transform.Find("video_image").GetComponent<CanvasGroup>().alpha = 1;
                go.AddComponent<LibraryButton>();
                go.GetComponent<LibraryButton>().thumbnailIndex = m.videoThumbnail[i].photoIndex;
                go.GetComponent<LibraryButton>().s = m.videos[i].video;
                go.GetComponent<LibraryButton>().filePath = m.videos[i].filePath;
                go.GetComponent<LibraryButton>().thumbnailFilePath = m.videoThumbnail[i].filePath;
                go.GetComponent<LibraryButton>().index = j;
                go.GetComponent<LibraryButton>().playBackMode = PlayBackMode.Video;
                buttons.Add(go.GetComponent<LibraryButton>());
                j++;
            }

            // Photo buttons continue the j numbering after the videos.
            for (int i = 0; i < m.photo.Count; i++)
            {
                currentMediaLength++;
                GameObject go = Instantiate(selectionButton, GetComponent<RectTransform>().localPosition, Quaternion.identity);
                go.name = selectionButton.name + " : " + j.ToString();
                go.transform.SetParent(transform);
                go.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                go.AddComponent<LibraryButton>();
                go.GetComponent<LibraryButton>().thumbnailIndex = m.photo[i].photoIndex;
                go.GetComponent<LibraryButton>().filePath = m.photo[i].filePath;
                go.GetComponent<LibraryButton>().index = j;
                go.GetComponent<LibraryButton>().playBackMode = PlayBackMode.Photo;
                buttons.Add(go.GetComponent<LibraryButton>());
                j++;
            }
        }
    }

    /// <summary>
    /// 0 selects photo, 1 video and -1 none; any other value leaves the mode unchanged. The
    /// controller is looked up once and then cached.
    /// </summary>
    public void SetPlayBackType(int i)
    {
        if (m_PlayBackController == null)
        {
            m_PlayBackController = FindObjectOfType<PlayBackController>();
        }
        switch (i)
        {
            case 0:
                m_PlayBackController.PlayBack = PlayBackMode.Photo;
                break;
            case 1:
                m_PlayBackController.PlayBack = PlayBackMode.Video;
                break;
            case -1:
                m_PlayBackController.PlayBack = PlayBackMode.None;
                break;
        }
    }

    public void BlockButtons(bool b)
    {
        group.blocksRaycasts = b;
    }

    /// <summary>
    /// Lets raycasts pass through the library, then switches off and fades out every
    /// MediaButtonToggle in the scene.
    /// </summary>
    public void ForceClose()
    {
        BlockButtons(false);
        MediaButtonToggle[] media = FindObjectsOfType<MediaButtonToggle>();

        foreach (MediaButtonToggle m in media)
        {
            m.Off();
            m.FadeOut();
        }
    }

    void Update()
    {
        // Culling runs only while the library is at least partly visible and not during the pause
        // after a clear.
        if (group.alpha > 0 && !clearing)
        {
            Cull();
        }

        UpdateShowSDImportButton();
    }


    /// <summary>
    /// Buttons whose world y lies between -100 and Screen.height count as visible and get their
    /// thumbnails loaded; buttons outside that range have their textures destroyed to free memory.
    /// Buttons are matched to entries in both videoThumbnail and pictures by photoIndex.
    /// </summary>
    void Cull()
    {
        foreach (LibraryButton lib in buttons)
        {
            if (lib.GetComponent<RectTransform>().position.y > -100 && lib.GetComponent<RectTransform>().position.y < Screen.height)
            {
                foreach (PhotoData video in videoThumbnail)
                {
                    if (video.photoIndex == lib.thumbnailIndex)
                    {
                        // Skips entries that are already loading or loaded, so each visible
                        // thumbnail starts at most one LoadPhoto.
                        if (video.currentLoad != null) continue;

                        if (video.photo != null) continue;

                        video.currentLoad = StartCoroutine(LoadPhoto(video, lib));

                    }
                }

                foreach (PhotoData picture in pictures)
                {
                    if (picture.photoIndex == lib.thumbnailIndex)
                    {
                        if (picture.currentLoad != null) continue;

                        if (picture.photo != null) continue;

                        picture.currentLoad = StartCoroutine(LoadPhoto(picture, lib));

                    }
                }
            }
            else
            {
                foreach (PhotoData video in videoThumbnail)
                {
                    if (video.photoIndex == lib.thumbnailIndex)
                    {
                        // An entry that is still loading is left alone and unloaded on a later
                        // frame, after its load ends.
                        if (video.currentLoad != null) continue;
                        if (video.photo == null) continue;

                        Texture2D p = video.photo;
                        Destroy(p);
                        video.photo = null;
                        lib.transform.Find("selection_display").GetComponent<RawImage>().texture = null;
                        lib.text = null;
                    }
                }

                foreach (PhotoData picture in pictures)
                {
                    if (picture.photoIndex == lib.thumbnailIndex)
                    {
                        if (picture.currentLoad != null) continue;
                        if (picture.photo == null) continue;

                        Texture2D p = picture.photo;
                        Destroy(p);
                        picture.photo = null;
                        lib.transform.Find("selection_display").GetComponent<RawImage>().texture = null;
                        lib.text = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared by every LoadPhoto; while it is non-null, other LoadPhoto coroutines wait, so only
    /// one file request runs at a time.
    /// </summary>
    WWW www = null;

    IEnumerator LoadPhoto(PhotoData data, LibraryButton lib)
    {
        while (www != null) { yield return null; }

        string filePathToLoad = String.Empty;

        // The low-res file is used when FindCapturedPhotos set one.
        if (String.IsNullOrEmpty(data.lowResFilePath))
        {
            filePathToLoad = data.filePath;
        }
        else
        {
            filePathToLoad = data.lowResFilePath;
        }

        www = new WWW("file:///" + filePathToLoad);
        yield return www;

        Texture2D tex = www.texture;
        // Released at once, so the next waiting coroutine can start.
        www = null;

        data.photo = tex;
        tex.name = filePathToLoad;
        // Unity's null check also fails for a destroyed component, so a button removed by
        // ClearButtons during the load is left untouched.
        if (lib != null)
        {
            var t = lib.transform.Find("selection_display").GetComponent<RectTransform>();

            // For paths without "2015_", the display's y scale is set by file kind, negative for
            // LowRes_ files and positive for the rest; "2015_" paths keep their current scale.
            if (!filePathToLoad.Contains("2015_"))
            {
                t.localScale = new Vector3(t.localScale.x, filePathToLoad.Contains("LowRes_") ? -Mathf.Abs(t.localScale.y) : Mathf.Abs(t.localScale.y), 1);
            }
            lib.transform.Find("selection_display").GetComponent<RawImage>().texture = tex;
        }

        // Clearing currentLoad lets Cull unload this entry once it scrolls out of view.
        data.currentLoad = null;
    }

    /// <summary>
    /// Stops all loads, destroys every loaded thumbnail and photo texture and empties both lists;
    /// culling stays off for SDTIMEOUT seconds, until ResetClear runs.
    /// </summary>
    public void ClearOnClose()
    {
        clearing = true;
        StopAllCoroutines();

        foreach (PhotoData v in videoThumbnail)
        {
            Texture2D p = v.photo;
            if (p != null)
            {
                Destroy(p);
            }
            v.photo = null;
        }
        videoThumbnail.Clear();

        foreach (PhotoData picture in pictures)
        {
            Texture2D p = picture.photo;
            if (p != null)
            {
                Destroy(p);
            }
            picture.photo = null;
        }
        pictures.Clear();

        Invoke("ResetClear", SDTIMEOUT);
    }

    void ResetClear()
    {
        clearing = false;
    }

    void UpdateShowSDImportButton()
    {
        // Runs the check at most once every SDTIMEOUT seconds. Adding instead of assigning carries
        // the overshoot forward: a timer at 0.01 minus a 0.03 frame gives -0.02, and the next
        // check sets it to 0.48.
        if (m_SDCheckTimer > 0f)
        {
            m_SDCheckTimer -= Time.deltaTime;
            return;
        }

        m_SDCheckTimer += SDTIMEOUT;

        string ssid = null;
        if (WiFiManager.WiFiIsConnected())
        {
            ssid = WiFiManager.GetCurrentNetworkSsid();
        }

        // The button can show only on a connected network whose SSID contains "SKYVIPER" or "PRO"
        // and does not contain "__".
        if (!string.IsNullOrEmpty(ssid))
        {
            if (ssid.Contains("SKYVIPER") || ssid.Contains("PRO"))
            {
                if (!ssid.Contains("__"))
                {
                    var json = JSONInstance.GetInstance();
                    // Requests the SD space, then reads both telemetry values inside SDSpaceLock.
                    json.Call_getSDSpace();

                    float availableSpace = 0f;
                    float totalSpace = 0f;

                    lock (json.SDSpaceLock)
                    {
                        availableSpace = json.Telemetry_SDSpace_FreeSpacePercent;
                        totalSpace = json.Telemetry_SDSpace_TotalSpace;
                    }

                    // Hidden when both values are -1 or both are 0; for example, 40 percent free
                    // with a nonzero total shows it.
                    m_SDImportButton.SetActive(!((availableSpace == -1f && totalSpace == -1f) || (availableSpace == 0f && totalSpace == 0f)));
                    return;
                }
            }
        }

        // Every other case hides the button: no connection, an empty SSID, or a name that does not
        // match.
        m_SDImportButton.SetActive(false);
    }
}
