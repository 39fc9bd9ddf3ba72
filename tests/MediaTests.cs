/*
 * Tests the media screens, flight activity, flight log and SD import by building a scene from
 * argument lists passed to HostRun.Run, then checking the live objects and the text printed by
 * "--dump". Arguments apply in order, so "--run" steps advance time between clicks, calls and
 * dumps, and a dump shows the scene at that point. A data folder must be filled (MediaFolder,
 * ThreeFlights or HostRun.NewData) before the run that reads it. The scene from the last run stays
 * live, so later Engine.Run, ExecuteEvents and direct method calls act on it and can be checked
 * with One and Tiles.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Area I: the media library, the viewer, export, delete, the slideshow, the SD card import (drone stand-in on
/// 127.0.0.4), the flight activity and flight log screens, on data folders made here.</summary>
[FreshApp]
public class MediaTests
{
	// The media screen as the scene holds it: viewer (PlayBackController on "Viewer", the player on "Media"), the library panel.
	static readonly string[] Library = (
		"--add Media=MediaPlayerCtrl+RawImage --add NextMedia=RawImage+AnimEventsMedia+Animator --add PreviousMedia=RawImage+AnimEventsMedia+Animator " +
		"--set NextMedia.stateEvent=Swipe,OpenMedia,0.25 --set PreviousMedia.stateEvent=Swipe,OpenMedia,0.25 " +
		"--prefab Tile/selection_display=RawImage --prefab Tile/video_image=CanvasGroup " +
		"--add Viewer/thumbnail=RawImage --add Viewer/playButton=Image+Animator --add Viewer/deletedGraphic=Image --add Viewer/hud0=CanvasGroup " +
		"--add Viewer/snapShotButton/button_inactive/i_connect_drone_symbol=Image --add Viewer/exportText=TranslatedText " +
		"--add Viewer=PlayBackController+MediaSwipe --set PlayBackController.hud=1 --set MediaSwipe.thumbnail=Viewer/thumbnail " +
		"--set MediaSwipe.next=NextMedia --set MediaSwipe.previous=PreviousMedia " +
		"--add MediaCanvas/library_panel=CanvasGroup+MediaButtonToggle --add MediaCanvas/warning=RectTransform --add MediaCanvas/sd_import=Button " +
		"--add MediaCanvas/library_panel/library_slider=PopulateLibrary --set PopulateLibrary.mediaLibrary={} --set PopulateLibrary.selectionButton=Tile " +
		"--set PopulateLibrary.group=MediaCanvas/library_panel --set PopulateLibrary.warning=MediaCanvas/warning " +
		"--set PopulateLibrary.m_SDImportButton=MediaCanvas/sd_import --add Tabs/photos=MediaLibraryButton --set MediaLibraryButton.photo=true " +
		"--set MediaLibraryButton.buttons=3 --set MediaLibraryButton.buttons[1].green=0,1,0 --set MediaLibraryButton.buttons[1].white=1,1,1 " +
		"--set MediaLibraryButton.buttons[0].green=0,1,0 --set MediaLibraryButton.buttons[0].white=1,1,1").Split(' ');

	/// <summary>
	/// Puts the extra arguments after the scene's, because HostRun.Run applies its arguments in
	/// sequence and steps such as "--click" need the objects the scene arguments create first.
	/// </summary>
	static string[] With(string[] scene, params string[] more) { return scene.Concat(more).ToArray(); }

	/// <summary>
	/// Encodes a blank texture of the given size. The tests tell files apart by width: 64 for a
	/// photo, 16 for its low-res twin and 32 for a video thumbnail, which is how the slideshow test
	/// proves a full photo was shown.
	/// </summary>
	static void Png(string path, int w, int h) { File.WriteAllBytes(path, new Texture2D(w, h).EncodeToPNG()); }

	/// <summary>A fresh data folder: two photos with their low-res twins, and videos (1 MB = 2 s) with their thumbnails.</summary>
	static string MediaFolder(int photos = 2, params int[] videoKB)
	{
		// Each call gives a new folder and makes it the app's data folder, so files from earlier
		// tests never appear; the same call alone, as later in the tests, empties the library.
		string d = HostRun.NewData();
		// Photo numbers start at 1 and follow a literal "0", so photos 1 to 3 get days 01 to 03
		// and sort in that order.
		for (int i = 1; i <= photos; i++)
		{
			Png(Path.Combine(d, "SkyViper_Photo_May_0" + i + "_2024_10_00_00.png"), 64, 36);
			Png(Path.Combine(d, "SkyViper_LowRes_May_0" + i + "_2024_10_00_00.png"), 16, 9);
		}
		for (int i = 0; i < videoKB.Length; i++)
		{
			// The size is videoKB × 1000 bytes: 600 gives 600000 bytes, which the player reports
			// as a 1200 ms duration at the stated 1 MB = 2 s.
			File.WriteAllBytes(Path.Combine(d, "SkyViper_Video_June_0" + (i + 1) + "_2024_12_00_00.mp4"), new byte[videoKB[i] * 1000]);
			// The thumbnail carries the same day number as its video, which is how the library
			// pairs them.
			Png(Path.Combine(d, "SkyViper_Thumb_June_0" + (i + 1) + "_2024_12_00_00.png"), 32, 18);
		}
		return d;
	}

	/// <summary>
	/// FindObjectOfType returns the first match, so this is used only for components the scene
	/// holds once.
	/// </summary>
	static T One<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }
	static LibraryButton[] Tiles() { return UnityEngine.Object.FindObjectsOfType<LibraryButton>(); }
	/// <summary>
	/// Requires a space after the path so "/Media" does not match "/MediaCanvas" lines, and takes
	/// the last match so a repeated dump yields its newest line. Last throws when no line matches,
	/// failing the test.
	/// </summary>
	static string Line(string output, string path) { return output.Split('\n').Last(l => l.StartsWith(path + " ")).Trim(); }
	/// <summary>
	/// Reads Animator's private "currentState" field by reflection, so an animation state can be
	/// checked without playing it.
	/// </summary>
	static string State(Animator a) { return (string)typeof(Animator).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a); }

	// ---- 1. the library ----

	[Fact]
	public void LibraryListsPhotosAndVideosWithTheirThumbnailsAndTheTabsFilterIt()
	{
		// Two photos and two videos of 600 and 700 KB give four tiles.
		string d = MediaFolder(2, 600, 700);
		// One second gives every visible tile time to load its thumbnail before the dump.
		string output = HostRun.Run(With(Library, "--run", "1", "--dump"));
		Assert.Equal(2, Tiles().Count(t => t.playBackMode == PlayBackMode.Video));
		Assert.Equal(2, Tiles().Count(t => t.playBackMode == PlayBackMode.Photo));
		// thumbnails of the tiles on screen: the low-res twin of a photo, the Thumb_ of a video
		Assert.Equal(2, output.Split('\n').Count(l => l.Contains("selection_display active RawImage=" + d + "/SkyViper_LowRes_")));
		Assert.Equal(2, output.Split('\n').Count(l => l.Contains("selection_display active RawImage=" + d + "/SkyViper_Thumb_June")));
		// The empty-library warning stays hidden while there is at least one item.
		Assert.Contains("/MediaCanvas/warning inactive", output);

		// Tabs/photos has photo=true, so a click on it filters the library to photos only.
		HostRun.Run(With(Library, "--run", "0.2", "--click", "MediaLibraryButton", "--run", "0.2"));
		Assert.Equal(FilterState.Photos, One<PopulateLibrary>().filter);
		Assert.True(Tiles().All(t => t.playBackMode == PlayBackMode.Photo) && Tiles().Length == 2);
		MediaLibraryButton tab = One<MediaLibraryButton>();
		Assert.Equal(Color.green, tab.buttons[1].text.color);      // the Photos tab (index 1) shows as pressed
		Assert.Equal(Color.white, tab.buttons[0].text.color);
		// Turns the same tab into the video tab and clicks it directly, staying in the current
		// scene instead of starting a new run.
		tab.photo = false; tab.video = true;
		ExecuteEvents.Execute(tab.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Engine.Run(0.2f);
		Assert.Equal(FilterState.Videos, One<PopulateLibrary>().filter);
		Assert.True(Tiles().All(t => t.playBackMode == PlayBackMode.Video) && Tiles().Length == 2);
		// A second click on the already active tab returns the filter to All, as the next asserts
		// show.
		ExecuteEvents.Execute(tab.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Engine.Run(0.6f);
		Assert.Equal(FilterState.All, One<PopulateLibrary>().filter);
		Assert.Equal(4, Tiles().Length);

		// a tile off screen lets its thumbnail go
		LibraryButton first = Tiles().First();
		Assert.NotNull(first.transform.Find("selection_display").GetComponent<RawImage>().texture);
		// Moves the tile far below the screen; within 0.1 s the tile drops its thumbnail texture.
		first.transform.position = new Vector3(0, -500, 0);
		Engine.Run(0.1f);
		Assert.Null(first.transform.Find("selection_display").GetComponent<RawImage>().texture);

		// The photo filter is chosen 0.02 s in, while thumbnails are still loading, and each of
		// the two photo tiles must still end up with a texture.
		HostRun.Run(With(Library, "--run", "0.02", "--call", "PopulateLibrary.PopulatePhotoList", "--run", "1"));   // picked while thumbnails load
		Assert.True(Tiles().All(t => t.transform.Find("selection_display").GetComponent<RawImage>().texture != null) && Tiles().Length == 2);

		// A fresh empty folder gives the library nothing to list.
		HostRun.NewData();
		output = HostRun.Run(With(Library, "--run", "0.2", "--dump"));
		Assert.Empty(Tiles());
		// With the library panel inactive, the viewer still reads the counts; they show as three
		// zero-padded digits.
		HostRun.Run(With(Library, "--inactive", "MediaCanvas/library_panel", "--run", "0.1"));                  // the viewer finds the library all the same
		Assert.Equal("000", GameObject.Find("Viewer/TotalVideos").GetComponent<Text>().text);
		Assert.Contains("/MediaCanvas/warning active", output);
	}

	/// <summary>
	/// Sends pointer down then up with one event object, which the viewer treats as a tap.
	/// </summary>
	static void Tap(GameObject go)
	{
		var e = new PointerEventData(EventSystem.current);
		ExecuteEvents.Execute(go, e, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(go, e, ExecuteEvents.pointerUpHandler);
	}

	// ---- 2. opening an item, swipes and taps ----

	[Fact]
	public void ATileOpensItsVideoOrPhotoInTheViewerAndSwipesAndTapsDriveIt()
	{
		// Two photos and one 600 KB video; the first tile clicked opens the video.
		string d = MediaFolder(2, 600);
		string output = HostRun.Run(With(Library, "--run", "0.2", "--click", "LibraryButton", "--run", "0.4", "--dump"));
		MediaPlayerCtrl player = One<MediaPlayerCtrl>();
		PlayBackController viewer = One<PlayBackController>();
		Assert.Equal(PlayBackMode.Video, viewer.PlayBack);
		Assert.Equal("file://" + Path.Combine(d, "SkyViper_Video_June_01_2024_12_00_00.mp4"), player.m_strFileName);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.READY, player.GetCurrentState());
		// 600000 bytes at 1 MB = 2 s give 1200 ms.
		Assert.Equal(1200, player.GetDuration());
		Assert.Contains("/Viewer/thumbnail active RawImage=" + d + "/SkyViper_Thumb_June_01", output);
		// The swipe target for the next item already shows an image from the folder before any
		// swipe.
		Assert.Contains("/NextMedia active RawImage=" + d + "/SkyViper_", output);      // the next tile, preloaded
		// On a video the first tap plays and the second pauses.
		Tap(viewer.gameObject);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, player.GetCurrentState());
		Tap(viewer.gameObject);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, player.GetCurrentState());

		// Filters to photos, opens a tile, then dumps three times: after opening, after a tap on
		// MediaSwipe, and after a 150-pixel drag to the left.
		output = HostRun.Run(With(Library, "--run", "0.2", "--click", "MediaLibraryButton", "--run", "0.3", "--click", "LibraryButton", "--run", "0.3",
			"--dump", "--click", "MediaSwipe", "--dump", "--drag", "MediaSwipe", "-150,0", "--dump"));
		// Splitting on "/Media active" leaves each dump's text after its /Media line, so dumps[1]
		// starts with the image the viewer shows and dumps[1] to dumps[3] match the three dumps in
		// order.
		string[] dumps = output.Split(new[] { "/Media active" }, StringSplitOptions.None);
		Assert.Equal(PlayBackMode.Photo, One<PlayBackController>().PlayBack);
		// The viewer loads the 64-pixel photo file, not its "LowRes" twin.
		Assert.StartsWith(" RawImage=" + d + "/SkyViper_Photo_May_0", dumps[1]);        // the photo itself, not its low-res twin
		Assert.Contains("/Viewer/hud0 active CanvasGroup=1", dumps[1]);
		Assert.Contains("/Viewer/hud0 active CanvasGroup=0", dumps[2]);                 // a tap on a photo hides the HUD
		Assert.Contains("/Viewer/thumbnail active", dumps[3]);
		// Right after a swipe MediaSwipe is disabled; 0.6 s later it is enabled again.
		Assert.False(One<MediaSwipe>().enabled);                                        // swipes rest for half a second
		Engine.Run(0.6f);
		Assert.True(One<MediaSwipe>().enabled);

		// 5 items (videos 0-1, photos 2-4): item 2 open, a left swipe opens item 3, two right swipes item 1; the last item goes nowhere
		d = MediaFolder(3, 600, 700);
		// Each swipe is followed by 0.6 s, longer than the half-second rest, so the next swipe is
		// not ignored, then the index, file and dump are printed.
		string[] shown = { "--run", "0.6", "--get", "PlayBackController.currentListIndex", "--get", "PlayBackController.currentFile", "--dump" };
		string[] left = With(new[] { "--drag", "MediaSwipe", "-200,0" }, shown), right = With(new[] { "--drag", "MediaSwipe", "200,0" }, shown);
		// Runs one left swipe, two right swipes, then a left swipe from the item opened by "Tile :
		// 4", giving four printed indexes.
		string[] items = HostRun.Run(With(Library, new[] { "--run", "0.2", "--click", "Tile : 1" }.Concat(left).Concat(right).Concat(right)
			.Concat(new[] { "--click", "Tile : 4" }).Concat(left).ToArray())).Split(new[] { "currentListIndex = " }, StringSplitOptions.None);
		// Splitting on "currentListIndex = " and taking the first character of each part reads the
		// four indexes, which works only while they are single digits. The last read stays 4,
		// since there is no item after the last.
		Assert.Equal("2,1,0,4", string.Join(",", items.Skip(1).Select(i => i[0])));
		// Index 2 holds the second photo: the two videos come first at 0 and 1, then the photos in
		// name order.
		Assert.Contains("currentFile = " + d + "/SkyViper_Photo_May_02", items[1]);
		Assert.Equal("/Media active RawImage=" + d + "/SkyViper_Photo_May_02_2024_10_00_00.png", Line(items[1], "/Media"));
		Assert.Contains("currentFile = " + d + "/SkyViper_Video_June_01", items[3]);
		// At index 0 currentFile is the video, but /Media shows that video's thumbnail PNG.
		Assert.Equal("/Media active RawImage=" + d + "/SkyViper_Thumb_June_01_2024_12_00_00.png", Line(items[3], "/Media"));
	}

	// ---- 3. playing a video ----

	[Fact]
	public void PlaybackPlaysSeeksLoopsShufflesCountsAndTakesAScreenshot()
	{
		// Videos of 600 and 650 KB last 1200 and 1300 ms, so the timecode check accepts either.
		string d = MediaFolder(2, 600, 650);
		// The MediaSwipe click after opening the video starts playback.
		string output = HostRun.Run(With(Library, "--run", "0.2", "--click", "LibraryButton", "--run", "0.2", "--click", "MediaSwipe", "--run", "0.3", "--dump"));
		MediaPlayerCtrl player = One<MediaPlayerCtrl>();
		PlayBackController viewer = One<PlayBackController>();
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, player.GetCurrentState());
		// The timecode shows minutes, seconds and milliseconds: 1200 ms reads "00:01:200".
		Assert.Matches("/Viewer/timecode active Text=\"00:00:[0-9]{3} / 00:01:[23]00\"", output);
		Assert.Contains("/Viewer/CurrentVideo active Text=\"001\"", output);
		Assert.Contains("/Viewer/TotalVideos active Text=\"002\"", output);
		Assert.Contains("/Viewer/TotalPhotos active Text=\"002\"", output);

		int at = player.GetSeekPosition();
		// Fast-forward is held for 0.1 s between two toggles, and the position must move more than
		// 300 ms beyond where it was.
		viewer.FFToggle();
		Engine.Run(0.1f);
		viewer.FFToggle();
		Assert.True(player.GetSeekPosition() > at + 300);                               // 100 ms a frame on top of playing
		at = player.GetSeekPosition();
		viewer.RWToggle();
		Engine.Run(0.1f);
		viewer.RWToggle();
		Assert.True(player.GetSeekPosition() < at);

		// The play button's Image is reused as the target for the loop and shuffle toggles, which
		// set it to toggleColour when on.
		Image loopButton = viewer.playButton.GetComponent<Image>();
		viewer.LoopToggle(loopButton);
		Assert.True(player.m_bLoop);
		Assert.Equal(viewer.toggleColour, loopButton.color);
		// Seeking 50 ms before the end lets the video reach its end within 0.2 s; with loop on it
		// restarts and plays from under 300 ms.
		player.SeekTo(player.GetDuration() - 50);
		Engine.Run(0.2f);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, player.GetCurrentState());
		Assert.True(player.GetSeekPosition() < 300);                                    // looped
		// Loop goes off before shuffle goes on, so the end of the video is handled by shuffle
		// alone.
		viewer.LoopToggle(loopButton);
		viewer.ShuffleToggle(loopButton);
		player.SeekTo(player.GetDuration() - 50);
		Engine.Run(0.2f);                                                               // at the end, shuffle starts a library video
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, player.GetCurrentState());
		// The new file name must be one of the library's videos, in the same form that
		// PopulateLibrary stores.
		Assert.Contains(player.m_strFileName, One<PopulateLibrary>().videos.Select(v => v.video));
		viewer.ShuffleToggle(loopButton);

		viewer.Stop();
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED, player.GetCurrentState());
		// After Stop, a slider change plays the video to show the frame and is paused again within
		// 0.2 s.
		viewer.OnSliderChanged(0.5f);                                                    // the slider shows a frame: play, then pause
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING, player.GetCurrentState());
		Engine.Run(0.2f);
		Assert.Equal(MediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED, player.GetCurrentState());

		// The finally block puts back 1920 × 1080, so later tests get the same screen size
		// whatever ScreenShot does.
		Screen.SetResolution(320, 180, true);                                           // a small phone screen keeps the PNG quick
		try { viewer.ScreenShot(); Engine.Run(0.1f); }
		finally { Screen.SetResolution(1920, 1080, true); }
		// Single fails if the screenshot is missing or written twice.
		string shot = Directory.GetFiles(d, "AlvoRio_Photo_*_LibraryScreenShot_.png").Single();
		One<PopulateLibrary>().Refresh();
		// After Refresh, the screenshot is a library picture with no low-res twin.
		Assert.Contains(One<PopulateLibrary>().pictures, p => p.filePath == shot && p.lowResFilePath == null);
	}

	// ---- 4. export ----

	[Fact]
	public void ExportCopiesTheVideoOrPhotoToThePhonesPublicFolderAndAFailedExportClosesThePanel()
	{
		// One photo and one 600 KB video; the first tile opens the video.
		string d = MediaFolder(1, 600);
		string output = HostRun.Run(With(Library, "--run", "0.2", "--click", "LibraryButton", "--run", "0.2",
			"--call", "PlayBackController.Export", "--run", "0.2", "--dump", "--run", "1", "--dump"));
		// The export copies into Public/Movies under the data folder with a numbered name; the
		// full 600000 bytes must arrive.
		string movie = Path.Combine(d, "Public", "Movies", "AlvoRio0", "00001.mp4");
		Assert.Equal(600000, new FileInfo(movie).Length);
		Assert.Contains(movie, File.ReadAllText(Path.Combine(d, "Public", "MediaStore.txt")));      // handed to the media scanner
		// The first dump is 0.2 s after export and shows the panel with the success text; the
		// second, one second later, shows it closed.
		string[] dumps = output.Split(new[] { "/Media active" }, StringSplitOptions.None);
		Assert.Contains("/Viewer/exportText active Text=\"Export successful\"", dumps[1]);
		Assert.Contains("/Viewer/exportPanel active", dumps[1]);
		Assert.Contains("/Viewer/exportPanel inactive", dumps[2]);

		PlayBackController viewer = One<PlayBackController>();
		// Switches the open viewer to the photo by setting its mode and file directly. Pictures
		// are numbered apart from movies, so this copy is also 00001.
		viewer.PlayBack = PlayBackMode.Photo;
		viewer.currentFile = Path.Combine(d, "SkyViper_Photo_May_01_2024_10_00_00.png");
		viewer.Export();
		Engine.Run(0.2f);
		Assert.True(File.Exists(Path.Combine(d, "Public", "Pictures", "AlvoRio0", "00001.png")));

		// Exporting a file that does not exist must close the panel within 0.3 s and leave only
		// the earlier copy.
		viewer.currentFile = Path.Combine(d, "gone.png");                             // removed meanwhile: the copy fails
		viewer.Export();
		Engine.Run(0.3f);
		Assert.False(viewer.exportPanel.activeSelf);
		Assert.Single(Directory.GetFiles(Path.Combine(d, "Public", "Pictures", "AlvoRio0")));
	}

	// ---- 5. delete ----

	[Fact]
	public void DeleteRemovesTheFileAndItsThumbnailAndShowsTheEmptyWarningAfterTheLast()
	{
		// One photo and one video; deleting the open video removes both the video and its
		// thumbnail, leaving one tile and a video count of 0.
		string d = MediaFolder(1, 600);
		HostRun.Run(With(Library, "--run", "0.2", "--click", "LibraryButton", "--run", "0.2", "--call", "PlayBackController.Delete", "--run", "0.2"));
		Assert.Empty(Directory.GetFiles(d, "SkyViper_Video_*"));
		Assert.Empty(Directory.GetFiles(d, "SkyViper_Thumb_*"));
		Assert.Single(Tiles());
		Assert.Equal(0, One<PopulateLibrary>().VideoCount);

		// With a single photo, deleting it empties the library: the warning shows and the library
		// panel fades back in.
		d = MediaFolder(1);
		string output = HostRun.Run(With(Library, "--run", "0.2", "--click", "LibraryButton", "--run", "0.2", "--call", "PlayBackController.Delete",
			"--run", "0.6", "--dump"));
		Assert.Empty(Directory.GetFiles(d, "SkyViper_Photo_*"));
		Assert.Contains("/MediaCanvas/warning active", output);
		Assert.Contains("/MediaCanvas/library_panel/anim active Animator=FadeIn", output);   // back to the (empty) library

		// Three photos: after deleting the one opened by "Tile : 0", the viewer holds what is now
		// the first button's file, and that file exists.
		d = MediaFolder(3);
		HostRun.Run(With(Library, "--run", "0.2", "--click", "Tile : 0", "--run", "0.2", "--call", "PlayBackController.Delete", "--run", "0.2"));
		Assert.Equal(One<PopulateLibrary>().buttons[0].filePath, One<PlayBackController>().currentFile);   // the next item opens, not the deleted one
		Assert.True(File.Exists(One<PlayBackController>().currentFile));
	}

	[Fact]
	public void DeleteMediaShowsTheDeleteButtonsAfterAThreeSecondHoldAndHidesThemAfterAnother()
	{
		// EndDeleteMode first hides the two delete buttons. Then: a hold with a dump, a hold with
		// the timer preset to 2.8 and advanced 0.3 s, release, and a second hold with the timer
		// preset to 0.2.
		string output = HostRun.Run("DeleteMedia", "--set", "DeleteMedia.deleteButton=2", "--call", "DeleteMedia.EndDeleteMode",
			"--call", "DeleteMedia.OnMouseDown", "--run", "0.1", "--dump", "--set", "DeleteMedia.timer=2.8", "--run", "0.3", "--call", "DeleteMedia.OnMouseUp",
			"--run", "0.1", "--dump", "--call", "DeleteMedia.OnMouseDown", "--set", "DeleteMedia.timer=0.2", "--run", "0.3", "--dump");
		// Split on "/DeleteMedia active", dumps[1] to dumps[3] are the three dumps in order.
		string[] dumps = output.Split(new[] { "/DeleteMedia active" }, StringSplitOptions.None);
		Assert.Contains("deleteButton1 inactive", dumps[1]);
		Assert.Contains("deleteButton1 active", dumps[2]);
		Assert.Contains("deleteButton1 inactive", dumps[3]);
	}

	// ---- 6. slideshow ----

	[Fact]
	public void SlideShowShowsASavedPhotoOrElseABundledShot()
	{
		// Two saved photos 64 pixels wide; beautyShots=2 sets the length of the bundled list.
		MediaFolder(2);
		HostRun.Run("SlideShow+RawImage", "--set", "SlideShow.beautyShots=2", "--run", "0.1");
		// A width of 64 shows a saved full photo was chosen, not a low-res twin or a bundled shot.
		Assert.Equal(64, One<SlideShow>().GetComponent<RawImage>().texture.width);
		// loadedPhotos holds four names that are not files; with 0.05 s per image and fast fades,
		// 0.4 s covers several changes.
		HostRun.Run("SlideShow+RawImage", "--add", "Second=RawImage", "--set", "SlideShow.secondaryImage=Second", "--set", "SlideShow.loadedPhotos=a;b;c;d",
			"--set", "SlideShow.displayTime=0.05", "--set", "SlideShow.fadeSpeed=20", "--run", "0.4");
		Assert.Equal(64, GameObject.Find("Second").GetComponent<RawImage>().texture.width);  // the slideshow goes on over the 2 photos
		// With an empty folder the slideshow falls back to a texture whose name starts with
		// "beautyShots".
		HostRun.NewData();
		HostRun.Run("SlideShow+RawImage", "--set", "SlideShow.beautyShots=2", "--run", "0.1");
		Assert.StartsWith("beautyShots", One<SlideShow>().GetComponent<RawImage>().texture.name);
	}

	// ---- 10. manual media and the e-mail example ----

	[Fact]
	public void ManualsMediaOpensItsUrlAndTheEMailExampleBuildsAMailtoWithTheAttachment()
	{
		// LoadAndPlay hands its URL to the host, which prints it after "open: ".
		Assert.Contains("open: http://127.0.0.1:8000/manual.mp4", HostRun.Run("ManualsMedia", "--set", "ManualsMedia.URL=http://127.0.0.1:8000/manual.mp4",
			"--call", "ManualsMedia.LoadAndPlay"));
		string d = HostRun.NewData();
		// Types a recipient, answers two prompts Yes and one No, then sends; the answers lead the
		// example to write an attachment file in the data folder.
		string output = HostRun.Run("ExportToEMailTest", "--run", "0.05", "--call", "GUI.Type=To,pilot@example.com",
			"--run", "0.05", "--call", "GUI.Click=Yes", "--run", "0.05", "--call", "GUI.Click=Yes", "--run", "0.05", "--call", "GUI.Click=No", "--run", "0.05",
			"--call", "GUI.Click=Send", "--run", "0.05");
		Assert.True(File.Exists(Path.Combine(d, "my_attachment.txt")));
		// The mailto link encodes "@" as %40 and spaces as %20, and quotes the attachment's full
		// path.
		Assert.Contains("open: mailto:pilot%40example.com?subject=Message%20subject&body=Message%20body&attachment=\"" + Path.Combine(d, "my_attachment.txt") + "\"", output);
	}

	// ---- 8. flight activity ----

	static string Flight(string date, string time, string uid, int photos, int videos, int seconds, float miles, float feet)
	{
		// InvariantCulture keeps "." as the decimal point whatever the thread culture. Doubled
		// braces print literal JSON braces, and the uid is used twice, also as the prefix of the
		// location.
		return string.Format(CultureInfo.InvariantCulture, "{{\"dateTime\":\"{0}\",\"dayTime\":\"{1}\",\"uid\":\"{2}\",\"location\":\"{2}town\"," +
			"\"picturesTaken\":{3},\"videoTaken\":{4},\"flightTime\":{5},\"distance\":{6},\"maxAlititude\":{7}}}", date, time, uid, photos, videos, seconds, miles, feet);
	}

	static string[] ThreeFlights()
	{
		// Starts a new data folder, so the three flights are the only ones stored.
		HostRun.NewData();
		// Flights a, b and c fall on three days in that order. Totals: 125 + 65 + 30 = 220 s
		// (03:40), 0.5 + 0.25 + 1 = 1.75 mi, top altitude 25.5 ft.
		return new[] { "--call", "FlightActivityController.NewFlightActivity=" + Flight("05/01/2024", "00:15:00", "a", 3, 1, 125, 0.5f, 12.5f),
			"--call", "FlightActivityController.NewFlightActivity=" + Flight("05/02/2024", "14:30:00", "b", 2, 0, 65, 0.25f, 20f),
			"--call", "FlightActivityController.NewFlightActivity=" + Flight("05/03/2024", "09:05:00", "c", 0, 2, 30, 1f, 25.5f) };
	}

	/// <summary>
	/// Builds the flight activity scene: a Row prefab for each flight, a Bar prefab for
	/// swipe-to-delete, a Totals block and a NoData panel that starts hidden.
	/// </summary>
	static readonly string[] ActivityScreen = (
		"--scene provideo_flight_activity --prefab Row=Animator --prefab Bar=FlightActivityBar+Animator --add List=RectTransform --add NoData=RectTransform " +
		"--prefab Row/date_title=Text --prefab Row/location_title=Text --prefab Row/flight_time_title=Text --prefab Row/distance_title=Text " +
		"--prefab Row/altitude_title=Text --prefab Row/photo_title=Text --prefab Row/video_title=Text --add Totals/flights_title=Text " +
		"--add Totals/air_time_title=Text --add Totals/distance_title=Text --add Totals/altitude_title=Text --add Totals/photo_title=Text --add Totals/video_title=Text " +
		"--add Activity=FlightActivityController --set FlightActivityController.dataObject=Row --set FlightActivityController.deleteObject=Bar " +
		"--set FlightActivityController.totalValues=Totals --set FlightActivityController.parentTransform=List --set FlightActivityController.noData=NoData " +
		"--inactive NoData").Split(' ');

	[Fact]
	public void FlightActivityStoresFlightsNewestFirstListsThemWithTotalsAndASwipeDeletesTheRightOne()
	{
		// The flights are added before the screen is built, so the list reads them from storage.
		string output = HostRun.Run(With(ThreeFlights(), With(ActivityScreen, "--run", "0.1", "--dump")));
		// LoadedList returns the newest first, so c comes before b and a.
		Assert.Equal("c,b,a", string.Join(",", FlightActivityController.LoadedList().Select(f => f.uid)));
		Assert.Contains("/Totals/flights_title active Text=\"3\"", output);
		Assert.Contains("/Totals/air_time_title active Text=\"03:40\"", output);
		Assert.Contains("/Totals/altitude_title active Text=\"25.50ft.\"", output);
		// Flight a's 125 s shows as minutes and seconds, "02:05".
		Assert.Contains("/List/Row(Clone)/flight_time_title active Text=\"02:05\"", output);
		Assert.Contains("/NoData inactive", output);

		FlightActivityBar[] bars = UnityEngine.Object.FindObjectsOfType<FlightActivityBar>();
		// The bar reads Input.mousePosition, not the event, so it is set before each event: a
		// press at x 300, then a drag to x 150.
		Input.mousePosition = new Vector3(300, 100, 0);
		ExecuteEvents.Execute(bars[0].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
		Input.mousePosition = new Vector3(150, 100, 0);
		ExecuteEvents.Execute(bars[0].gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.dragHandler);
		// A 150-pixel drag to the left moves the bar to SwipeOut.
		Assert.Equal("SwipeOut", State(bars[0].GetComponent<Animator>()));
		// Undo plays SwipeIn on the display panel.
		bars[0].Undo();
		Assert.Equal("SwipeIn", State(bars[0].displayPanel.GetComponent<Animator>()));

		// Both bars are found by index before any delete, so deleting index 0 (c) and then index 1
		// (b) leaves a.
		FlightActivityBar c = bars.Single(b => b.index == 0), b1 = bars.Single(b => b.index == 1);
		c.Delete();                                                                     // the newest (c), then b: a is left
		b1.Delete();
		Assert.Equal("a", string.Join(",", FlightActivityController.LoadedList().Select(f => f.uid)));

		HostRun.NewData();
		// The static list still holds a from above; clearing it makes the next load read the new
		// empty folder.
		FlightActivityController.flightActivity.Clear();                               // a fresh app start, no file yet
		Assert.Contains("/NoData active", HostRun.Run(With(ActivityScreen, "--run", "0.1", "--dump")));
	}

	[Fact]
	public void AFlightFileOfAnOlderAppIsSortedByItsMonthFirstDatesInAnyCulture()
	{
		// The thread culture is restored in finally so later tests are not affected.
		CultureInfo culture = Thread.CurrentThread.CurrentCulture;
		// en-GB reads day first, so parsing a stored value with 13 in its middle field as a
		// day-first date would misread or reject it.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
		try
		{
			HostRun.NewData();
			HostRun.Run("--call", "FlightActivityController.NewFlightActivity=" + Flight("05/13/2024", "10:00:00", "may13", 0, 0, 1, 0, 0),
				"--call", "FlightActivityController.NewFlightActivity=" + Flight("05/02/2024", "10:00:00", "may2", 0, 0, 1, 0, 0));
			// Deleting the key makes LoadedList sort the stored file again, as it would for a file
			// left unsorted.
			PlayerPrefs.DeleteKey("FlightActivityController.hasPerformedFinalSort");       // not sorted yet, as an older app left it
			// The expected order, newest first, holds only if both values are read month first.
			Assert.Equal("may13,may2", string.Join(",", FlightActivityController.LoadedList().Select(f => f.uid)));
		}
		finally { Thread.CurrentThread.CurrentCulture = culture; }
	}

	// ---- 9. flight log screen ----

	static readonly string[] LogScreen = (
		"--prefab Entry/m_DeletedUI=CanvasGroup --prefab Entry=FlightLogEntryUI+CanvasGroup --add Logs/Grid=VerticalLayoutGroup+ContentSizeFitter " +
		"--add Logs=FlightLogScroller --set FlightLogScroller.m_Prefab=Entry --set FlightLogScroller.m_WaitForDeleteMaxTime=0.3 " +
		"--inactive Logs/m_ExportProcessGameObject,Logs/m_ExportingIndicatorGameObject,Logs/m_ExportedIndicatorGameObject").Split(' ');

	/// <summary>
	/// Builds a pointer event at horizontal position x, the only coordinate the log scroller's
	/// swipe checks here.
	/// </summary>
	static PointerEventData At(float x) { return new PointerEventData(EventSystem.current) { position = new Vector2(x, 0) }; }

	[Fact]
	public void FlightLogListsFlightsWithTotalsExportsATelemetryLogAndDeletesBySwipeOrButton()
	{
		// ThreeFlights switches to a new data folder, so HostRun.Data is read after it.
		string[] flights = ThreeFlights();
		string d = HostRun.Data;
		// Two appends then EndLogFor for b write b's telemetry log.
		string output = HostRun.Run(With(flights, "--call", "FlightTelemetryLogManager.AppendToLog=alt 1;", "--call", "FlightTelemetryLogManager.AppendToLog=alt 2;",
			"--call", "FlightTelemetryLogManager.EndLogFor={\"uid\":\"b\"}"));
		string log = (string)typeof(FlightTelemetryLogManager).GetMethod("PathFor", BindingFlags.NonPublic | BindingFlags.Static)
			.Invoke(null, new object[] { new FlightActivity { uid = "b" } });                // log_b.txt in the data folder of its first use
		// The chunks are stored one after another with nothing added between them.
		Assert.Equal("alt 1;alt 2;", File.ReadAllText(log));

		// Rows list the newest first, so Box 0 is c, Box 1 is b and Box 2 is a.
		output = HostRun.Run(With(LogScreen, "--run", "0.1", "--dump"));
		Assert.Contains("/Logs/Grid/Box : 0/m_Time active Text=\"09:05 am\"", output);
		Assert.Contains("/Logs/Grid/Box : 1/m_Time active Text=\"02:30 pm\"", output);
		// Times use a 12-hour clock, so a's 00:15 shows as "12:15 am".
		Assert.Contains("/Logs/Grid/Box : 2/m_Time active Text=\"12:15 am\"", output);
		// a's 0.5 mi × 5280 = 2640 ft, shown with a thousands separator and two decimals.
		Assert.Contains("/Logs/Grid/Box : 2/m_Distance active Text=\"2,640.00 ft.\"", output);
		// Only b has a telemetry log, so only its row shows the export button.
		Assert.Contains("/Logs/Grid/Box : 1/m_ExportButtonGameObject active", output);
		Assert.Contains("/Logs/Grid/Box : 0/m_ExportButtonGameObject inactive", output);
		Assert.Contains("/Logs/m_MaxAltitude active Text=\"25.5 ft.\"", output);
		Assert.Contains("/Logs/m_Airtime active Text=\"03:40\"", output);
		Assert.Contains("/Logs/m_Distance active Text=\"1.75 mi\"", output);

		FlightLogScroller scroller = One<FlightLogScroller>();
		FlightLogEntryUI[] rows = scroller.GetComponentsInChildren<FlightLogEntryUI>();
		// Exporting b copies its log unchanged into Public/Documents under the data folder and
		// shows the exported indicator.
		rows[1].HandleTelemetryLogExportButtonClick();
		Engine.Run(0.2f);
		Assert.Equal("alt 1;alt 2;", File.ReadAllText(Path.Combine(d, "Public", "Documents", "AlvoRio_FlightLogs", "FlightLog-b.txt")));
		Assert.True(GameObject.Find("Logs/m_ExportedIndicatorGameObject").activeSelf);

		// swipe the newest (c) left past a quarter of its width; undo brings it back, a second swipe deletes it after the wait
		for (int i = 0; i < 2; i++)
		{
			// From x 10 to x -50 the row moves 60 pixels left and ends in the deleted state.
			scroller.OnPointerDown(At(10));
			scroller.OnDrag(At(-15));
			scroller.OnDrag(At(-50));
			scroller.OnPointerUp(At(-50));
			Assert.True(rows[0].InDeletedState);
			// The first pass is undone and followed by 0.4 s, past the 0.3 s wait, so c stays. The
			// second pass is left to run out.
			if (i == 0) { scroller.UndoAllButton(); Assert.False(rows[0].InDeletedState); Engine.Run(0.4f); }
		}
		Engine.Run(1f);
		Assert.False(rows[0].Active);
		Assert.Equal("b,a", string.Join(",", FlightActivityController.LoadedList().Select(f => f.uid)));
		// After c is removed, the totals are those of b and a: 2 flights and b's 20 ft top
		// altitude.
		Assert.Equal("2", GameObject.Find("Logs/m_FlightsMade").GetComponent<Text>().text);     // the totals follow a timed delete
		Assert.Equal("20.0 ft.", GameObject.Find("Logs/m_MaxAltitude").GetComponent<Text>().text);

		// The delete button removes b at once along with its log file, leaving a's 12.5 ft.
		rows[1].DeleteButton();                                                         // b, with its telemetry log
		Engine.Run(0.6f);
		Assert.False(File.Exists(log));
		Assert.Equal("12.5 ft.", GameObject.Find("Logs/m_MaxAltitude").GetComponent<Text>().text);

		// Two debug flights plus a make three rows, and none is listed twice.
		scroller.AddDebugFlights(2);
		Engine.Run(0.1f);
		Assert.Equal(3, scroller.GetComponentsInChildren<FlightLogEntryUI>().Length);   // each flight once
		Assert.Equal("3", GameObject.Find("Logs/m_FlightsMade").GetComponent<Text>().text);
	}

	// ---- 7. SD card import, against the drone stand-in ----

	// The SD import panel: GetSDLibrary on the grid its tiles go into; what it shows around them lives beside it.
	const string SdObjects = "seperator newProgressBar newProgressBarFill importButton importSelected importWarning newImportBar newFileBar " +
		"disconnectWarning disconnectSDWarning normalExit importExit cancelWarning disconnect m_ImportingProcess m_ImportingSuccessful";
	/// <summary>
	/// Each name in SdObjects becomes a RectTransform under SDCanvas and is set on the GetSDLibrary
	/// field of the same name, together with the warning, text and three sliders. Four windows
	/// start inactive.
	/// </summary>
	static readonly string[] SdScreen = (
		"--prefab SDTile/selection_display=RawImage --prefab SDTile/video_image=CanvasGroup --prefab SDTile/Selection=RectTransform " +
		"--add SDCanvas/warning/text=TranslatedText --add SDCanvas/importText=TranslatedText --add SDCanvas/progressBar=Slider " +
		"--add SDCanvas/importBar=Slider --add SDCanvas/fileProgressBar=Slider --add SDCanvas/sd_panel=CanvasGroup " +
		"--add SDCanvas/sd_panel/grid=GridLayoutGroup+GetSDLibrary --set GetSDLibrary.mediaLibrary={} --set GetSDLibrary.selectionButton=SDTile " +
		"--set GetSDLibrary.group=SDCanvas/sd_panel" + string.Concat(SdObjects.Split(' ').Select(f => " --add SDCanvas/" + f + "=RectTransform")) +
		string.Concat((SdObjects + " warning importText progressBar importBar fileProgressBar").Split(' ').Select(f => " --set GetSDLibrary." + f + "=SDCanvas/" + f)) +
		" --inactive SDCanvas/disconnect,SDCanvas/importWarning,SDCanvas/cancelWarning,SDCanvas/disconnectSDWarning").Split(' ');

	/// <summary>
	/// Fills a buffer of the given size with zeros after a fixed header that carries h and then w
	/// as two bytes each, high byte first.
	/// </summary>
	static byte[] Jpeg(int w, int h, int size)
	{
		var b = new byte[size];
		new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3 }.CopyTo(b, 0);
		return b;
	}

	/// <summary>
	/// Steps the engine 0.1 s at a time until done holds or the time is up, then asserts done, so a
	/// condition that never comes true fails the test.
	/// </summary>
	static void RunUntil(Func<bool> done, float seconds)
	{
		for (float t = 0; t < seconds && !done(); t += 0.1f) Engine.Run(0.1f);
		Assert.True(done());
	}

	[Fact]
	public void SdImportListsTheCardCopiesAllOrTheSelectedToThePhoneAndADroneThatStopsAnsweringShowsTheDisconnectWindow()
	{
		// The fixture is disposed when the block ends, even if an assert fails.
		using (var drone = new DroneFixture("127.0.0.4"))
		{
			// The card holds two photos, one video and a JPEG for that video.
			drone.Put("picture_0001.jpg", Jpeg(1280, 720, 30000));
			drone.Put("picture_0002.jpg", Jpeg(1280, 720, 40000));
			drone.Put("record_0001_0010.mp4", new byte[600000]);
			drone.Put("record_0001_0000.jpg", Jpeg(320, 180, 5000));
			// The phone folder starts with no media, so every file found later came from the card.
			string d = MediaFolder(0);
			HostRun.Run(With(Library, With(SdScreen, "--drone", "127.0.0.4", "--ssid", "SKYVIPER_PRO_0001", "--set", "ConnectedDroneType.type=ProSeries",
				"JSONManager", "--run", "0.1")));
			// IsConnected is private, so it is read by reflection; the connection gets up to 8 s.
			MethodInfo connected = typeof(JSONInstance).GetMethod("IsConnected", BindingFlags.Instance | BindingFlags.NonPublic);
			RunUntil(() => (bool)connected.Invoke(JSONInstance.GetInstance(), null), 8);
			GetSDLibrary sd = One<GetSDLibrary>();
			sd.Refresh();
			// Three tiles: two photos and the video, which shows its JPEG.
			RunUntil(() => UnityEngine.Object.FindObjectsOfType<HighlightButton>().Length == 3, 5);
			// The card's three JPEGs are saved to the phone folder as previews.
			Assert.Equal(3, Directory.GetFiles(d, "sd*_*.jpg").Length);                    // the card's photos and video thumbnail, to show
			Assert.True(GameObject.Find("MediaCanvas/sd_import").activeSelf);              // the drone reports a card

			HighlightButton video = UnityEngine.Object.FindObjectsOfType<HighlightButton>().Single(h => h.mediaType == PlayBackMode.Video);
			Engine.RunStarts();
			// Clicking the video tile puts only that tile in the selection and shows the "import
			// selected" control.
			ExecuteEvents.Execute(video.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
			Assert.Equal(new[] { video }, sd.selected);
			Engine.Run(0.1f);
			Assert.True(sd.importSelected.activeSelf);
			sd.ImportSelected();
			// The import warning shows within a second and hides again when the import ends.
			RunUntil(() => sd.importWarning.activeSelf, 1);
			RunUntil(() => !sd.importWarning.activeSelf, 5);
			// Only the video and its thumbnail arrive; no card photo is imported and the temporary
			// file is removed.
			Assert.Equal(600000, new FileInfo(Directory.GetFiles(d, "SkyViper_Video_*.mp4").Single()).Length);   // remuxed to .mp4
			Assert.Single(Directory.GetFiles(d, "SkyViper_Thumb_*.jpg"));
			Assert.Empty(Directory.GetFiles(d, "SkyViper_Photo_SD_*"));
			Assert.False(File.Exists(Path.Combine(d, "tempImport.mp4")));

			// Two full imports. Before the second, the drone stops answering during an import, and
			// after 5.5 s the disconnect window shows and the panel closes. The test then waits
			// for reconnection with no transfer running, reopens the panel and refreshes it.
			for (int i = 0; i < 2; i++)
			{
				if (i == 1)                                                                     // the drone stops answering mid-import
				{
					lock (drone.Drone)
					{
						sd.ImportAll();
						Engine.Run(5.5f);
					}
					Assert.True(sd.disconnect.activeSelf, "disconnect window");
					Assert.False(sd.gameObject.activeInHierarchy, "panel closed");
					RunUntil(() => (bool)connected.Invoke(JSONInstance.GetInstance(), null) && !JSONInstance.GetInstance().File_Transfering, 8);
					sd.group.gameObject.SetActive(true);                                        // opened again later
					sd.Refresh();
					RunUntil(() => UnityEngine.Object.FindObjectsOfType<HighlightButton>().Length == 3, 5);
				}
				sd.ImportAll();
				RunUntil(() => sd.importWarning.activeSelf, 1);
				RunUntil(() => !sd.importWarning.activeSelf, 5);
				// The counter and the bar end at 3, one step for each of the three files.
				Assert.Equal("Importing 3 of 3", sd.importText.text);
				Assert.Equal(3f, sd.importBar.value);                                          // the bar moves with every file
			}
			// Two completed imports of two photos each give four files, so a repeat import adds
			// new files instead of replacing the old ones.
			Assert.Equal(4, Directory.GetFiles(d, "SkyViper_Photo_SD_*.jpg").Length);

			lock (drone.Drone)                                                                  // closed while a file is still coming: it is cancelled
			{
				sd.ImportAll();
				Engine.Run(0.2f);
				// Closing the panel 0.2 s into an import cancels the transfer in progress.
				sd.ClearOnClose();
				Engine.Run(2f);
				Assert.True(JSONInstance.GetInstance().File_Transfer_Cancel, "transfer cancelled");
			}
		}
	}

	[Fact]
	public void TheImportButtonShowsOnlyOnNetworksWithACard()
	{
		// Three runs with different SSIDs: on the first the control is active; on the second its
		// Image is disabled.
		Assert.Contains("/ImportButtonController active", HostRun.Run("--ssid", "ALVORIO_PRO_01", "ImportButtonController+Button", "--run", "0.05", "--dump"));
		HostRun.Run("--ssid", "SKYVIPER_0001", "ImportButtonController+Button+Image", "--run", "0.05");
		Assert.False(One<ImportButtonController>().GetComponent<Image>().enabled);
		// A switch from the third SSID to that of the first run must enable the Image again and
		// make the Button interactable.
		HostRun.Run("--ssid", "SKYVIPER_PRO__01", "ImportButtonController+Button+Image", "--run", "0.05", "--ssid", "ALVORIO_PRO_01", "--run", "0.05");
		Assert.True(One<ImportButtonController>().GetComponent<Image>().enabled);           // back once a network with a card connects
		Assert.True(One<ImportButtonController>().GetComponent<Button>().interactable);
	}
}
