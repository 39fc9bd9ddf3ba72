/*
 * Drives the app through HostRun.Run, which takes scene-building and timing arguments, and then
 * checks Unity objects, files in the data and SD directories, and counters kept by the drone
 * fixture at 127.0.0.6. All tests share one VideoDrone through IClassFixture. Settings a test
 * changes on the drone (SD space, counts, takeoff state, camera padding) are set back at its end,
 * and most tests call Connect first so the JSON socket already reaches the drone. The drone
 * property reads the fixture's current drone on each use, which matters because one test replaces
 * it mid-run. The 2015 camera tests stop the static camera worker before starting, and the
 * RTP/H.264 tests reach non-public pipeline classes through the New, Call and Get reflection
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The drone stand-in at 127.0.0.6 for the video tests, with the app's JSON socket connected to it.</summary>
public class VideoDrone : IDisposable
{
	/// <summary>
	/// Every HostRun.Run against the drone passes this address with --drone. The unreachable-camera
	/// case uses a different address so that nothing answers.
	/// </summary>
	public const string Address = "127.0.0.6";
	/// <summary>
	/// Created with the class fixture and disposed once after all VideoTests have run. Tests read
	/// its Drone and one test replaces it.
	/// </summary>
	public readonly DroneFixture Fixture = new DroneFixture(Address);

	public void Dispose() { Fixture.Dispose(); }
}

/// <summary>
/// Tests share the single VideoDrone instance xUnit creates for this class, so each test starts
/// from whatever drone state the previous one left; that is why tests reset values at their ends.
/// </summary>
[FreshApp]
public class VideoTests : IClassFixture<VideoDrone>
{
	const string A = VideoDrone.Address;
	readonly VideoDrone fixture;
	/// <summary>
	/// Read through the fixture on each use rather than cached. After the restart test assigns a
	/// new Drone to the fixture, later reads see the restarted one.
	/// </summary>
	Drone drone { get { return fixture.Fixture.Drone; } }

	public VideoTests(VideoDrone fixture) { this.fixture = fixture; }

	// ---- helpers --------------------------------------------------------------------------------

	static string[] Args(params object[] parts)
	{
		// Flattens its arguments into one list: string arrays are spliced in and single strings
		// appended, so Args(OnDrone(), LiveView, "--run", "2") becomes one flat array. Any other
		// argument type fails the cast and throws.
		return parts.SelectMany(p => p is string[] ? (string[])p : new[] { (string)p }).ToArray();
	}

	// The phone on a drone's Wi-Fi, that drone's type known, the JSON socket talking to the stand-in.
	string[] OnDrone(string ssid = "SKYVIPER17", string type = "Streaming2017")
	{
		// --set writes ConnectedDroneType.type before the app runs. Pairing an ssid from another
		// drone family with the default Streaming2017 type makes the app see a changed drone type.
		return Args("--drone", A, "--ssid", ssid, "--set", "ConnectedDroneType.type=" + type, "JSONManager");
	}

	// Waits (running JSONManager) until the app's JSON socket has reached this drone.
	void Connect()
	{
		JSONInstance j = JSONInstance.GetInstanceIfExists();
		// Nothing to do when the socket is up and the drone has counted at least one heartbeat.
		if (j != null && j.isSocketConnected && drone.Heartbeats > 0) return;
		// A socket marked connected while the drone has seen no heartbeat is closed and its flag
		// cleared, so the loop below opens a new one. Errors from closing are ignored.
		if (j != null && j.isSocketConnected) { try { j.CloseJSONSocket(); } catch { } j.isSocketConnected = false; }
		// Up to 20 runs of half a second each, about 10 s of app time, stopping as soon as the
		// socket is connected and heartbeats have arrived.
		for (int i = 0; i < 20 && !(JSONInstance.GetInstance().isSocketConnected && drone.Heartbeats > 0); i++)
			HostRun.Run(Args(OnDrone(), "--run", "0.5"));
		// If all 20 tries pass with no heartbeat, the test stops here.
		Assert.True(drone.Heartbeats > 0, "the app's JSON socket did not reach the drone");
	}

	// Stops the 2015 camera's worker thread, a static one that outlives the screen, as the app going to the background does.
	static void Quit2015Camera()
	{
		SkyViper2015CamComms.StopVideo();
		// Polls every 10 ms for up to 200 tries, about 2 s, and then returns whether or not the
		// video has stopped.
		for (int i = 0; i < 200 && SkyViper2015CamComms.VideoIsPlaying(); i++) Thread.Sleep(10);
	}

	/// <summary>
	/// Returns the first loaded object of type T, or null when there is none, so member access on a
	/// missing component throws.
	/// </summary>
	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }
	// An object's own active state by name or parent/child path; GameObject.Find, as Unity's, finds active objects only.
	static bool Active(string path) { return Engine.SceneObjects().First(g => path == g.name || path == g.transform.parent?.name + "/" + g.name).activeSelf; }
	/// <summary>
	/// Returns bare file names from HostRun.Data matched by a wildcard pattern, so tests can count
	/// the photos, videos or thumbnails written.
	/// </summary>
	static string[] DataFiles(string pattern) { return Directory.GetFiles(HostRun.Data, pattern).Select(Path.GetFileName).ToArray(); }

	/// <summary>
	/// Builds the inflight scene's RtspLiveVideoView with one connecting object and one raw image.
	/// Tests read element 0 of each, which appears in paths and dumps as connectingObjects0 and
	/// rawImagesForMovie0.
	/// </summary>
	static readonly string[] LiveView = { "--scene", "str2017_inflight", "RtspLiveVideoView", "--set", "RtspLiveVideoView.connectingObjects=1", "--set", "RtspLiveVideoView.rawImagesForMovie=1" };

	// What a flight screen's scene holds for LiveViewPost2015Controller / LiveView2017Controller.
	static string[] FlightScreen(string controller)
	{
		// Each name=Component+Component entry creates an object with those components. The map
		// controller is created inactive, and so is mavlinkComms for the Post2015 controller. The
		// three graphic fields are set to 2.
		return new[] {
			controller + "/recordModeToggle=Button+CanvasGroup", controller + "/exitButton=Button+GoToLevel+AudioSource",
			controller + "/toggleGraphic0=Image", controller + "/toggleGraphic1=Image", controller + "=" + controller,
			"--inactive", controller + "/inflightMapController" + (controller == "LiveView2017Controller" ? "" : "," + controller + "/mavlinkComms"),
			"--set", controller + ".toggleGraphic=2", "--set", controller + ".deviceButtonGraphic=2", "--set", controller + ".sdCardButtonGraphic=2" };
	}

	/// <summary>
	/// Creates an instance of a type named by string from the app's assembly, allowing non-public
	/// constructors. An unknown name gives a null Type, and CreateInstance then throws.
	/// </summary>
	static object New(string type, params object[] args) { return Activator.CreateInstance(typeof(RtspLiveVideoView).Assembly.GetType(type), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null); }
	static object Call(object o, string method, params object[] args)
	{
		// A Type argument selects the static methods of that type; any other object selects the
		// methods of its runtime type.
		Type t = o as Type ?? o.GetType();
		// Picks the first method with the given name and parameter count, so overloads are told
		// apart only by how many arguments they take. If no method matches, First throws.
		MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).First(x => x.Name == method && x.GetParameters().Length == args.Length);
		// Static calls get a null target. Value-type results come back boxed, hence the casts at
		// the call sites.
		return m.Invoke(o is Type ? null : o, args);
	}
	/// <summary>
	/// Reads a field, public or not, declared on the object's runtime type. The boxed result is
	/// cast by the caller.
	/// </summary>
	static object Get(object o, string field) { return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o); }

	/// <summary>
	/// Decoded once. Tests compare them byte for byte, start-code prefixed, with what the handlers
	/// and writers emit.
	/// </summary>
	static readonly byte[] Sps = Convert.FromBase64String("Z01AKZZUAoAtyA=="), Pps = Convert.FromBase64String("aO44gA==");
	/// <summary>
	/// Fills bytes with i*7+1, truncated to a byte, so the payload is not uniform, then overwrites
	/// byte 0 with the NAL header. 0x65 is an IDR slice (type 5) and 0x41 a non-IDR slice (type 1).
	/// </summary>
	static byte[] Nal(byte header, int length) { byte[] n = new byte[length]; for (int i = 0; i < length; i++) n[i] = (byte)(i * 7 + 1); n[0] = header; return n; }
	/// <summary>
	/// Prefixes the four-byte Annex B start code 00 00 00 01, the form the handlers and writers are
	/// expected to produce.
	/// </summary>
	static byte[] StartCoded(byte[] nal) { return new byte[] { 0, 0, 0, 1 }.Concat(nal).ToArray(); }

	// A short capture: SPS and PPS as single NAL units, an I-frame as three FU-A fragments, a P-frame as a single NAL unit.
	static readonly byte[] IFrame = Nal(0x65, 2500), PFrame = Nal(0x41, 300);
	static List<byte[]> Capture()
	{
		var payloads = new List<byte[]> { Sps, Pps };
		// Starts at 1 because an FU-A fragment leaves out the original NAL header byte; the
		// receiver rebuilds it from the two bytes prefixed below. Offsets 1, 1001 and 2001 give
		// fragments of 1000, 1000 and 499 bytes.
		for (int at = 1; at < IFrame.Length; at += 1000)
		{
			int size = Math.Min(1000, IFrame.Length - at);
			// FU header: start bit 0x80 on the first fragment, end bit 0x40 on the one that
			// reaches byte 2500, and NAL type 5 in the low bits. The three headers are 0x85, 0x05
			// and 0x45.
			byte header = (byte)((at == 1 ? 0x80 : 0) | (at + size == IFrame.Length ? 0x40 : 0) | 5);
			// 0x7C is the FU indicator: type 28 (FU-A) with NRI 3, matching the I-frame's NRI. The
			// rebuilt header, (0x7C & 0xE0) | 5, is 0x65 again.
			payloads.Add(new byte[] { 0x7C, header }.Concat(IFrame.Skip(at).Take(size)).ToArray());
		}
		payloads.Add(PFrame);
		// Six payloads in order: SPS, PPS, the three fragments, and the P-frame. Index 3 is the
		// middle fragment.
		return payloads;
	}

	// ---- live view and in-flight capture -------------------------------------------

	[Fact]
	public void RtspLiveVideoViewShowsTheDroneStreamAndPauseTearsItDownOnce()
	{
		Connect();
		// Taken as a baseline, because the shared drone also counts teardowns from earlier tests.
		int teardowns = drone.RtspTeardowns;
		// a 2016 drone: its TEARDOWN carries the session as SETUP gave it
		string output = HostRun.Run(Args(OnDrone("SKYVIPER16", "Streaming2016"), LiveView, "--run", "2"));
		RtspLiveVideoView view = Find<RtspLiveVideoView>();
		// The host output is the failure message, so a failed start shows the app's log.
		Assert.True(view.isPlaying, output);
		Assert.False(view.connectingObjects[0].activeSelf);
		Assert.Equal(Color.white, view.rawImagesForMovie[0].color);
		// the decoded picture is in the texture: opaque, its rows not all alike
		Color32[] pixels = ((Texture2D)view.rawImagesForMovie[0].texture).GetPixels32();
		Assert.Equal(255, pixels[0].a);
		Assert.NotEqual(pixels[0], pixels[pixels.Length - 1]);
		// The drone counts one playing session and, in a 2 s run, more than ten frames with at
		// least two I-frames.
		Assert.Equal(1, drone.RtspPlaying);
		Assert.True(drone.VideoFrames > 10 && drone.VideoIFrames >= 2);
		// asking for an I-frame sends the parameter it announces
		Call(view, "setParameterForceI");
		Assert.Equal("X-forceI: 1\r\n", drone.RtspLastBody);

		// Sent through SendMessage, as Unity delivers the pause callback. The view stops and shows
		// its connecting object again.
		view.SendMessage("OnApplicationPause", true);
		Assert.False(view.isPlaying);
		Assert.True(view.connectingObjects[0].activeSelf);
		// Leaving the scene after the pause adds no second TEARDOWN: the count rises by exactly
		// one, and the drone answers it with 200 OK.
		UnityEngine.SceneManagement.SceneManager.LoadScene("provideo_mainmenu");
		Engine.Run(0.2f);
		Assert.Equal(teardowns + 1, drone.RtspTeardowns);
		Assert.Equal("RTSP/1.0 200 OK", drone.RtspLastReply);
		Assert.Equal(0, drone.RtspPlaying);
	}

	[Fact]
	public void RtspLiveVideoViewRestartsWhenTheDroneAnswersAgainAndNotOnAnotherDronesWifi()
	{
		Connect();
		int setups = drone.RtspSetups;
		// SKYVIPERGPS-1 with the default Streaming2017 type makes the view log a changed drone
		// type and send no SETUP, so the setup count stays the same.
		string output = HostRun.Run(Args(OnDrone("SKYVIPERGPS-1"), LiveView, "--run", "0.5"));
		Assert.Contains("StartVideo() drone type has changed", output);
		Assert.Equal(setups, drone.RtspSetups);

		// the drone drops the connection before its whole DESCRIBE reply came: the start fails, the app goes on
		drone.RtspCutDescribe = true;
		// Runs on a background thread so a hang is bounded by the 30 s Join instead of blocking
		// the test run. Being a background thread, it does not keep the process alive.
		var run = new Thread(() => output = HostRun.Run(Args(OnDrone(), LiveView, "--run", "1.5"))) { IsBackground = true };
		run.Start();
		bool ended = run.Join(30000);
		// Cleared before the asserts, so a failed assert does not leave the drone cutting replies
		// for later tests.
		drone.RtspCutDescribe = false;
		Assert.True(ended, "the app hung on a cut DESCRIBE reply");
		Assert.Contains("SetupStreamingViaRTSP() exception 3", output);
		Assert.False(Find<RtspLiveVideoView>().isPlaying);

		// the drone goes silent 1 s after the stream is up and is back 1 s later; the app notices when a reply is 5 s late,
		// reconnects (3 s, then 2.5 s) and restarts the stream 3 s later
		DroneFixture f = fixture.Fixture;
		// The timers count from their creation, just before HostRun.Run starts, so 1 s and 2 s are
		// roughly relative to the start of the 8 s run.
		var silence = new System.Threading.Timer(_ => f.Drone.Stop(), null, 1000, Timeout.Infinite);
		// A new Drone on the same address and SD directory replaces the fixture's drone. From here
		// the drone property returns it, so the asserts below read the restarted drone's counters.
		var back = new System.Threading.Timer(_ => f.Drone = Drone.Start(A, f.Sd), null, 2000, Timeout.Infinite);
		// The dump at 8 s must show the connecting object active during the reconnect. The further
		// 10 s leaves time for the stream to restart.
		output = HostRun.Run(Args(OnDrone(), LiveView, "--run", "8", "--dump", "--run", "10"));
		silence.Dispose();
		back.Dispose();
		Assert.Contains("/RtspLiveVideoView/connectingObjects0 active", output);
		Assert.Contains("Warning: VideoStreamTimeout", output);
		RtspLiveVideoView view = Find<RtspLiveVideoView>();
		Assert.True(view.isPlaying);
		Assert.False(view.connectingObjects[0].activeSelf);
		Assert.Equal(1, drone.RtspPlaying);
		Assert.True(drone.VideoFrames > 0);
		// Pausing stops the stream so the next test starts with none playing.
		view.SendMessage("OnApplicationPause", true);
	}

	[Fact]
	public void PhotoToThePhoneWritesTheScreenshotAndLowResAndKeepsTheFpvView()
	{
		Connect();
		// Gives this test its own data directory, so the Single checks count only its files.
		HostRun.NewData();
		// An SD space of -1 makes the drone report no card, so the photo goes to the phone.
		drone.SdTotalSpace = -1;
		// Hud is created inactive and set as the controller's hud; FpvHud is the object turned off
		// for the first person view. The photo is taken 1.5 s in, leaving 3 s to write both PNGs.
		string output = HostRun.Run(Args(OnDrone(), LiveView, "FPVController", "Hud=Image", "FpvHud=Image", FlightScreen("LiveViewPost2015Controller"),
			"--set", "LiveViewPost2015Controller.hud=Hud", "--set", "LiveViewPost2015Controller.m_FPVObjectsToTurnOff=FpvHud", "--inactive", "Hud",
			"PhotoCounterUI2016", "--set", "PhotoCounterUI2016.m_Version=isPost2015",
			"--run", "1.5", "--call", "LiveViewPost2015Controller.CapturePhotoWithTxBeep", "--run", "3"));
		var controller = Find<LiveViewPost2015Controller>();
		Assert.Equal(1, controller.photoNumber);
		// The counter shows the photo number as two digits, so 1 shows as "01".
		Assert.Equal("01", Find<PhotoCounterUI2016>().countText.text);
		// The photo and the low-res file both end in photo number 1.
		Assert.Single(DataFiles("SkyViper_Photo_*1.png"));
		Assert.Single(DataFiles("SkyViper_LowRes_*1.png"));
		// the normal HUD stays hidden under the first person view; the view's own HUD is back
		Assert.False(Active("Hud"));
		Assert.True(Active("FpvHud"));
		Find<RtspLiveVideoView>().SendMessage("OnApplicationPause", true);
	}

	[Fact]
	public void PhotoToTheSdCardSendsTakePicture()
	{
		Connect();
		// 7600 reports a card with space, so the controller keeps saving to the drone and the
		// photo becomes a picture on its card.
		drone.SdTotalSpace = 7600;
		// Counted first, because the SD directory keeps pictures from earlier tests.
		int photos = Directory.GetFiles(fixture.Fixture.Sd, "picture_*.jpg").Length;
		HostRun.Run(Args(OnDrone(), FlightScreen("LiveView2017Controller"), "SDInidcatorUI", "--run", "4",
			"--call", "LiveView2017Controller.CapturePhoto", "--run", "0.5"));
		Assert.False(Find<LiveView2017Controller>().toggleRecordingToIOSDevice);
		Assert.Equal(1, Find<LiveView2017Controller>().photoNumber);
		// Exactly one new picture_*.jpg appears on the card.
		Assert.Equal(photos + 1, Directory.GetFiles(fixture.Fixture.Sd, "picture_*.jpg").Length);
	}

	[Fact]
	public void VideoToThePhoneRecordsTheReceivedFramesToAnMp4()
	{
		Connect();
		HostRun.NewData();
		drone.SdTotalSpace = -1;
		// StartRecording is called twice: the first call starts recording to the phone, and the
		// second, 2.5 s later, stops it. The two dumps show the indicator object active and then
		// inactive.
		string output = HostRun.Run(Args(OnDrone(), LiveView, FlightScreen("LiveViewPost2015Controller"),
			"VideoCounterUI2016", "RecordingIndicator", "--set", "RecordingIndicator.m_ActiveOnRecording=1",
			"--run", "1.5", "--call", "LiveViewPost2015Controller.StartRecording", "--run", "2.5", "--dump",
			"--call", "LiveViewPost2015Controller.StartRecording", "--run", "0.2", "--dump"));
		Assert.Contains("/VideoCounterUI2016/clipCountText active Text=\"01\"", output);
		// 2.5 s of recording reads as 00:01 or 00:02, depending on frame timing.
		Assert.Matches("/VideoCounterUI2016/recordTimeText active Text=\"00:0[12]\"", output);
		Assert.Matches("/RecordingIndicator/m_RecordTimeText active Text=\"00:0[12]\"", output);
		Assert.Contains("/RecordingIndicator/m_ActiveOnRecording0 active", output);
		Assert.Contains("/RecordingIndicator/m_ActiveOnRecording0 inactive", output);
		byte[] movie = File.ReadAllBytes(Path.Combine(HostRun.Data, DataFiles("SkyViper_Video_*.mp4").Single()));
		// The file starts with the start-coded SPS and then the PPS, with nothing before them.
		Assert.Equal(StartCoded(Sps).Concat(StartCoded(Pps)), movie.Take(22));
		int frames = 0;
		// Counts start codes followed by a slice header byte, 0x41 or 0x65, that is, P-frames and
		// I-frames. The bound i + 5 < length keeps i + 4 inside the array.
		for (int i = 0; i + 5 < movie.Length; i++) if (movie[i] == 0 && movie[i + 1] == 0 && movie[i + 2] == 0 && movie[i + 3] == 1 && (movie[i + 4] == 0x41 || movie[i + 4] == 0x65)) frames++;
		Assert.True(frames >= 20, "frames: " + frames);
		Assert.Single(DataFiles("SkyViper_Thumb_*.png"));
		Find<RtspLiveVideoView>().SendMessage("OnApplicationPause", true);
	}

	[Fact]
	public void RecordingToTheSdCardStopsWhenTheCardIsFull()
	{
		Connect();
		// A total space of 1, small enough that the 2 MiB file written below fills the card.
		drone.SdTotalSpace = 1;
		// Cleared so that wasRecording reflects only this test's start.
		drone.Recording = false;
		int videos = Directory.GetFiles(fixture.Fixture.Sd, "record_*.mp4").Length;
		bool wasRecording = false;
		// Fires 5.5 s after creation, about 1.5 s into the recording started at 4 s. It records
		// whether the drone is recording and writes 2 << 20 = 2,097,152 bytes to the card.
		var full = new System.Threading.Timer(_ => { wasRecording = drone.Recording; fixture.Fixture.Put("big.bin", new byte[2 << 20]); }, null, 5500, Timeout.Infinite);
		// fullCard is created inactive, so its being active afterwards is the app's reaction. The
		// second StartRecording call comes after the card has filled.
		HostRun.Run(Args(OnDrone(), FlightScreen("LiveViewPost2015Controller"), "--inactive", "LiveViewPost2015Controller/fullCard", "SDInidcatorUI",
			"--run", "4", "--call", "LiveViewPost2015Controller.StartRecording", "--run", "4", "--call", "LiveViewPost2015Controller.StartRecording"));
		full.Dispose();
		// Removed so later tests see the card's space again.
		File.Delete(Path.Combine(fixture.Fixture.Sd, "big.bin"));
		Assert.True(wasRecording);
		var controller = Find<LiveViewPost2015Controller>();
		// SDFull is static and outlives the screen, so it is reset below.
		Assert.True(SDInidcatorUI.SDFull);
		Assert.False(controller.doRecord);
		Assert.True(controller.fullCard.activeSelf);
		Assert.False(drone.Recording);
		// The recording, though stopped by the full card, still leaves exactly one new file on the
		// card.
		Assert.Equal(videos + 1, Directory.GetFiles(fixture.Fixture.Sd, "record_*.mp4").Length);
		SDInidcatorUI.SDFull = false;
		drone.SdTotalSpace = 7600;
	}

	[Fact]
	public void DragToggleSwitchesPhoneAndSdCardAndNoCardForcesThePhone()
	{
		Connect();
		drone.SdTotalSpace = 7600;
		HostRun.Run(Args(OnDrone(), FlightScreen("LiveViewPost2015Controller"), "SDInidcatorUI", "--run", "1.5"));
		var controller = Find<LiveViewPost2015Controller>();
		// With a card, the default is to record to the SD card, and the drone has not been told to
		// disable saving.
		Assert.False(controller.toggleRecordingToIOSDevice);
		Assert.Equal(0, drone.SdSaveDisabled);
		// Called directly on the live controller; the 0.3 s run gives time for the message to the
		// drone to go out.
		controller.DragToggle();
		Engine.Run(0.3f);
		Assert.True(controller.toggleRecordingToIOSDevice);
		Assert.Equal(1, drone.SdSaveDisabled);

		// With no card, two toggles still end on the phone, and saving on the drone stays
		// disabled.
		drone.SdTotalSpace = -1;
		HostRun.Run(Args(OnDrone(), FlightScreen("LiveViewPost2015Controller"), "SDInidcatorUI", "--run", "1.5",
			"--call", "LiveViewPost2015Controller.DragToggle", "--call", "LiveViewPost2015Controller.DragToggle", "--run", "0.3"));
		Assert.True(Find<LiveViewPost2015Controller>().toggleRecordingToIOSDevice);
		Assert.Equal(1, drone.SdSaveDisabled);
		drone.SdTotalSpace = 7600;
	}

	[Fact]
	public void ADroneWithNoSdCardKeepsTheLinkHidesSdImportAndPhotosGoToThePhone()
	{
		Connect();
		// Here a total space of 0 is used rather than -1. The JSON link must stay connected
		// through the 6 s run.
		drone.SdTotalSpace = 0;
		string output = HostRun.Run(Args(OnDrone(), FlightScreen("LiveView2017Controller"), "MediaCanvas/sd_import=Button", "PopulateLibrary",
			"--set", "PopulateLibrary.mediaLibrary={}", "--set", "PopulateLibrary.m_SDImportButton=MediaCanvas/sd_import", "--run", "6",
			"--call", "LiveView2017Controller.CapturePhoto", "--run", "0.5", "--get", "JSONInstance.singleton.SocketStatusMessage"));
		drone.SdTotalSpace = 7600;
		Assert.Contains("SocketStatusMessage = Connected", output);
		// The import button, not listed under --inactive, ends hidden.
		Assert.False(Active("MediaCanvas/sd_import"));
		Assert.Single(DataFiles("SkyViper_Photo_*.png"));
	}

	[Fact]
	public void RfControllerCountsGoingUpTakeAPhotoAndStartARecording()
	{
		Connect();
		HostRun.NewData();
		drone.SdTotalSpace = -1;
		// These are the counts the drone's controller reports. The prefs passed below hold the
		// same values, so at first nothing is new.
		drone.PhotoCount = 3;
		drone.VideoCount = 1;
		// the app has been on the drone's link (the menu) a while: its telemetry holds these counts
		HostRun.Run(Args(OnDrone(), "--run", "4"));
		// 2.5 s in, both counts rise by one. The change is made under the drone's lock so both
		// values change together, and the dump at 2.3 s comes just before it.
		var press = new System.Threading.Timer(_ => { lock (drone) { drone.PhotoCount = 4; drone.VideoCount = 2; } }, null, 2500, Timeout.Infinite);
		// --pref sets the stored last counts to the drone's current ones. A rise of one in each
		// count then takes one photo and starts one recording.
		HostRun.Run(Args("--pref", "lastPicCount=3", "--pref", "lastVidInt=1", OnDrone(), FlightScreen("LiveView2017Controller"), "--run", "2.3", "--dump", "--run", "3"));
		press.Dispose();
		var controller = Find<LiveView2017Controller>();
		Assert.Equal(1, controller.photoNumber);
		Assert.Equal(1, controller.videoNumber);
		Assert.True(controller.doRecord);
		// The stored counts follow the drone's new values.
		Assert.Equal(4, PlayerPrefs.GetInt("lastPicCount"));
		Assert.Equal(2, PlayerPrefs.GetInt("lastVidInt"));
		Assert.Single(DataFiles("SkyViper_Video_*.mp4"));
		drone.PhotoCount = drone.VideoCount = 0;
	}

	[Fact]
	public void LandingLogsTheFlightWithItsPhotos()
	{
		Connect();
		HostRun.NewData();
		drone.SdTotalSpace = 7600;
		// 2 is the flying state used here; the timer switches to 0 (landed) at 5 s, after the
		// photo taken at 4 s.
		drone.TakeoffState = 2;
		var land = new System.Threading.Timer(_ => drone.TakeoffState = 0, null, 5000, Timeout.Infinite);
		HostRun.Run(Args(OnDrone(), FlightScreen("LiveViewPost2015Controller"), "SDInidcatorUI", "FlightTimeUI", "--inactive", "FlightTimeUI/mavlinkComms",
			"--run", "4", "--call", "LiveViewPost2015Controller.CapturePhoto", "--run", "3"));
		land.Dispose();
		// LoadedList()[0] is the newest log. After the second log below, index 0 holds that log's
		// counts and the list has two entries.
		FlightActivity flight = FlightActivityController.LoadedList()[0];
		Assert.Equal(1, flight.picturesTaken);
		Assert.Equal(0, flight.videoTaken);
		Assert.True(flight.flightTime > 0.5f);
		Assert.Equal(8, flight.dayTime.Length);
		Assert.Equal(DateTime.Now.ToString("MM/dd/yyyy"), flight.dateTime);
		// The per-flight photo count is reset once the flight is logged.
		Assert.Equal(0, Find<LiveViewPost2015Controller>().photosTakenDuringFlight);

		// No drone arguments here: CreateFlightLog is called directly with the counts set, so the
		// log takes the controller's photo and video numbers.
		HostRun.Run(Args(FlightScreen("LiveView2017Controller"), "FlightTimeUI", "--inactive", "FlightTimeUI/mavlinkComms,FlightTimeUI/controllerpost2015",
			"--set", "LiveView2017Controller.photoNumber=2", "--set", "LiveView2017Controller.videoNumber=1", "--call", "LiveView2017Controller.CreateFlightLog"));
		flight = FlightActivityController.LoadedList()[0];
		Assert.Equal(2, flight.picturesTaken);
		Assert.Equal(1, flight.videoTaken);
		Assert.Equal(2, FlightActivityController.LoadedList().Count);
	}

	[Fact]
	public void SdIndicatorShowsFreeSpaceOrNoCard()
	{
		Connect();
		drone.SdTotalSpace = 7600;
		// At 1.5 s the card disappears; the dump at 1.3 s shows the state while the card is still
		// there.
		var remove = new System.Threading.Timer(_ => drone.SdTotalSpace = -1, null, 1500, Timeout.Infinite);
		string output = HostRun.Run(Args(OnDrone(), "SDInidcatorUI", "--run", "1.3", "--dump", "--run", "1.5"));
		remove.Dispose();
		drone.SdTotalSpace = 7600;
		// Free space is shown as a whole percentage.
		Assert.Matches("/SDInidcatorUI/space active Text=\"\\d+%\"", output);
		Assert.Contains("/SDInidcatorUI/noSDCard inactive", output);
		var indicator = Find<SDInidcatorUI>();
		// After removal, the no-card object shows, and both the card graphic and the objects
		// switched off on removal are hidden.
		Assert.True(indicator.noSDCard.activeSelf);
		Assert.False(indicator.sdCard.activeSelf);
		Assert.False(indicator.offWhenRemoved.activeSelf);
	}

	[Fact]
	public void ConnectingPanelButtonBlockAndExitButtonFollowTheScreen()
	{
		Connect();
		// the panel shows while the live view's texture is one colour (no stream on another drone's Wi-Fi), and hides once a picture is in it
		string[] panel = { "ConnectingPanel", "--set", "ConnectingPanel.m_RawImage=RtspLiveVideoView/rawImagesForMovie0", "--run", "1.5" };
		HostRun.Run(Args(OnDrone("SKYVIPERGPS-1"), LiveView, panel));
		Assert.True(Active("ConnectingPanel/m_ConnectingPanel"));
		// Black is the view's colour with no stream; white once frames arrive.
		Assert.Equal(Color.black, Find<RtspLiveVideoView>().rawImagesForMovie[0].color);
		HostRun.Run(Args(OnDrone(), LiveView, panel));
		Assert.False(Active("ConnectingPanel/m_ConnectingPanel"));
		Assert.Equal(Color.white, Find<RtspLiveVideoView>().rawImagesForMovie[0].color);
		Find<RtspLiveVideoView>().SendMessage("OnApplicationPause", true);

		// A plain block leaves its button not interactable; with an inactive media child, the
		// button is interactable.
		HostRun.Run("InflightButtonBlock+Button", "--run", "0.1");
		Assert.False(Find<InflightButtonBlock>().GetComponent<Button>().interactable);
		HostRun.Run("InflightButtonBlock+Button", "--inactive", "InflightButtonBlock/media", "--run", "0.1");
		Assert.True(Find<InflightButtonBlock>().GetComponent<Button>().interactable);

		// no leaving while flying or recording
		drone.TakeoffState = 2;
		// Shared arguments for the three exit attempts: both prompts start inactive and the exit
		// target is the main menu.
		string[] screen = Args(OnDrone(), FlightScreen("LiveViewPost2015Controller"), "GoToLevelInFlightScene+AudioSource",
			"--inactive", "GoToLevelInFlightScene/m_ExitPrompt,GoToLevelInFlightScene/m_RecordingPrompt", "--set", "GoToLevelInFlightScene.level=provideo_mainmenu", "--run", "1.5");
		// A click while flying shows the exit prompt and loads no scene.
		string output = HostRun.Run(Args(screen, "--click", "GoToLevelInFlightScene", "--run", "0.2"));
		Assert.True(Active("GoToLevelInFlightScene/m_ExitPrompt"));
		Assert.DoesNotContain("scene: Loading", output);
		drone.TakeoffState = 0;
		// Landed but recording: the recording prompt shows instead.
		output = HostRun.Run(Args(screen, "--set", "LiveViewPost2015Controller.doRecord=true", "--click", "GoToLevelInFlightScene", "--run", "0.2"));
		Assert.True(Active("GoToLevelInFlightScene/m_RecordingPrompt"));
		Assert.DoesNotContain("scene: Loading", output);
		// Landed and not recording, the click loads the main menu.
		output = HostRun.Run(Args(screen, "--click", "GoToLevelInFlightScene", "--run", "0.2"));
		Assert.Contains("scene: Loading", output);
	}

	[Fact]
	public void HalfScreenTestSavesTheSquashedHalfScreenOnT()
	{
		// The T key makes HalfScreenTest write TEST.png to the data directory.
		string output = HostRun.Run("HalfScreenTest", "--key", "T", "--run", "0.2");
		Assert.DoesNotContain("out of bounds", output);
		// the PNG's IHDR: width and height, big-endian, at bytes 16 and 20
		byte[] png = File.ReadAllBytes(Path.Combine(HostRun.Data, "TEST.png"));
		// Only the low two bytes of each four-byte field are read, which covers sizes below 65536.
		// The saved image is half the screen in each dimension.
		Assert.Equal(Screen.width / 2, (png[18] << 8) | png[19]);
		Assert.Equal(Screen.height / 2, (png[22] << 8) | png[23]);
	}

	// ---- the 2015 camera ------------------------------------------------------------

	[Fact]
	public void LiveVideoView2015ShowsTheCameraAndReportsAnUnreachableCameraOnce()
	{
		// Stops any camera worker left over from an earlier test, so this run starts its own.
		Quit2015Camera();
		var frames = new List<byte[]>();
		// The handler runs on the camera worker thread, hence the lock on the list.
		Action<byte[]> seen = f => { lock (frames) frames.Add(f); };
		SkyViper2015CamComms.onVideoDataAcquired += seen;
		LiveVideoView view;
		Texture texture;
		int frameCount;
		// The finally block resets the padding and unsubscribes from the static event even if a
		// step throws, so later tests see neither oversized pictures nor this handler.
		try
		{
			HostRun.Run("--drone", A, "LiveVideoView+RawImage", "--run", "3");
			view = Find<LiveVideoView>();
			texture = view.videoViewRawImage.texture;
			// pictures larger than the read buffer are dropped, the ones after them come on
			drone.CameraPadding = 300000;
			Engine.Run(1.5f);
			drone.CameraPadding = 0;
			// Frames seen so far; the background-and-back step must add at least five more.
			lock (frames) frameCount = frames.Count;
			// the app to the background and back: the video comes on again, on the same screen
			view.SendMessage("OnApplicationPause", true);
			view.SendMessage("OnApplicationFocus", true);
			Engine.Run(1.5f);
		}
		finally { drone.CameraPadding = 0; SkyViper2015CamComms.onVideoDataAcquired -= seen; }
		Assert.True(view.videoIsPlaying);
		Assert.False(view.connectingPanel.activeSelf);
		// The same texture object is reused after resuming rather than replaced.
		Assert.Same(texture, view.videoViewRawImage.texture);
		Assert.Equal(1, PlayerPrefs.GetInt("LibraryNumber"));
		Assert.Equal(320, view.videoViewRawImage.texture.width);
		lock (frames)
		{
			Assert.True(frames.Count >= frameCount + 5, "frames: " + frameCount + ", then " + frames.Count);
			// Every delivered frame starts with the JPEG marker FF D8 and is between 400 and 480
			// bytes long, so the padded pictures never reached the event.
			Assert.All(frames, f => Assert.True(f[0] == 0xFF && f[1] == 0xD8 && f.Length > 400 && f.Length < 480));
		}

		Quit2015Camera();
		string output = HostRun.Run("--drone", "127.0.0.7", "LiveVideoView+RawImage", "--run", "3");
		Assert.False(Find<LiveVideoView>().videoIsPlaying);
		Assert.Single(output.Split('\n'), l => l.Contains("LiveVideoView onVideoError"));
	}

	[Fact]
	public void LiveVideoView2015PhotoWritesTheScreenshotAndLowResAndCounts()
	{
		Quit2015Camera();
		HostRun.NewData();
		// The photo is taken 0.5 s in, leaving 4 s for writing.
		HostRun.Run("--drone", A, "LiveVideoView+RawImage", "PhotoCounterUI", "--run", "0.5", "--call", "LiveVideoView.StartCapturePhoto", "--run", "4");
		Assert.Equal(1, Find<LiveVideoView>().photos);
		Assert.Equal("01", Find<PhotoCounterUI>().countText.text);
		// Both file names carry Library1_0.
		Assert.Single(DataFiles("SkyViper_2015_Photo_*_Library1_0.png"));
		Assert.Single(DataFiles("SkyViper_2015_LowRes_*_Library1_0.png"));
	}

	[Fact]
	public void LiveRecordingControllerRecordsTheCameraAndLeavingLogsTheFlight()
	{
		Quit2015Camera();
		HostRun.NewData();
		// Camera frames sent before this test, so the upper bound below counts only this run.
		int before = drone.CameraFrames;
		// captueMode is set to Video, and the recording is toggled on at 1.5 s and off 1.5 s
		// later. Loading the main menu afterwards logs the flight.
		string output = HostRun.Run("--drone", A, "LiveVideoView+RawImage", "Audio=AudioSource", "LiveRecordingController", "VideoCounterUI",
			"FlightTimeUI", "--inactive", "FlightTimeUI/controllerpost2015,FlightTimeUI/mavlinkComms", "--set", "FlightTimeUI.is2015=true",
			"--set", "LiveRecordingController.videoRecordingGameObject=Audio", "--set", "LiveRecordingController.captueMode=Video",
			"--run", "1.5", "--call", "LiveRecordingController.ToggleRecordingVideo", "--run", "1.5", "--dump",
			"--call", "LiveRecordingController.ToggleRecordingVideo", "--run", "0.3", "--call", "UnityEngine.SceneManagement.SceneManager.LoadScene=provideo_mainmenu", "--run", "0.1");
		Assert.Contains("/VideoCounterUI/clipCountText active Text=\"01\"", output);
		Assert.Contains("/VideoCounterUI/recordTimeText active Text=\"00:01\"", output);
		string video = DataFiles("SkyViper_Video_*_Library1_.mp4").Single();
		// The file length is divided by 230,400 bytes, one 320 by 240 picture at 3 bytes a pixel;
		// for example, 2,304,000 bytes counts as 10 frames.
		long frames = new FileInfo(Path.Combine(HostRun.Data, video)).Length / (320 * 240 * 3);
		// The count must be at least 10 and no more than the frames the drone sent during the run.
		Assert.True(frames >= 10 && frames <= drone.CameraFrames - before, "frames recorded: " + frames);
		Assert.Single(DataFiles("SkyViper_Thumb_*_Library1_.png"));
		FlightActivity flight = FlightActivityController.LoadedList()[0];
		Assert.Equal(1, flight.videoTaken);
	}

	// ---- the RTP/H.264 pipeline classes --------------------------------------------

	[Fact]
	public void BothPacketHandlersJoinSingleAndFuANalUnits()
	{
		// The four NAL units both handlers should yield, each behind a start code.
		var expected = new[] { Sps, Pps, IFrame, PFrame }.Select(StartCoded).ToList();
		object ov = New("MediaPacketHandler");
		// With WaitForNextSyncFrame and no gap in sequence numbers, every unit is still delivered.
		var fv = new FV_MediaPacketHandler { missingPacketsBehaviour = FV_MediaPacketHandler.EMissingPacketsBehaviour.WaitForNextSyncFrame };
		var ovUnits = new List<byte[]>();
		var fvUnits = new List<FV_MediaPacketHandler.FV_NalUnit>();
		ushort seq = 100;
		foreach (byte[] payload in Capture())
		{
			// The handler returns a unit only once one is complete, so the three fragments yield a
			// single I-frame unit on the last one. Timestamps are seq/30 seconds.
			object unit = Call(ov, "HandleMediaPacket", payload.ToArray(), 0, payload.Length, seq / 30.0);
			// The unit's bytes are read from its non-public memoryStream field.
			if (unit != null) ovUnits.Add(((MemoryStream)Get(unit, "memoryStream")).ToArray());
			// The FV handler gets a zeroed 12-byte header ahead of the payload, skipped through an
			// offset of 12, as an RTP header would be.
			byte[] packet = new byte[12].Concat(payload).ToArray();
			var fvUnit = fv.HandleMediaPacket(packet, 12, payload.Length, seq, seq / 30.0, false);
			if (fvUnit != null) fvUnits.Add(fvUnit);
			seq++;
		}
		Assert.Equal(expected, ovUnits);
		// an aggregation packet (STAP-A) of the SPS and PPS: one unit of both, each after a start code, typed as the SPS
		byte[] stapA = new byte[] { 0x78, 0, (byte)Sps.Length }.Concat(Sps).Concat(new byte[] { 0, (byte)Pps.Length }).Concat(Pps).ToArray();
		object stapUnit = Call(ov, "HandleMediaPacket", stapA, 0, stapA.Length, seq / 30.0);
		Assert.Equal(StartCoded(Sps).Concat(StartCoded(Pps)), ((MemoryStream)Get(stapUnit, "memoryStream")).ToArray());
		Assert.Equal(7, Get(stapUnit, "type"));
		Assert.Equal(expected, fvUnits.Select(u => u.dataArray.Skip(u.dataStart).Take(u.dataLength).ToArray()));
		// SPS and the I-frame are sync frames; PPS and the P-frame are not.
		Assert.Equal(new[] { true, false, true, false }, fvUnits.Select(u => u.isSyncFrame));
	}

	[Fact]
	public void FVPacketHandlerMissedPacketPolicy()
	{
		// the I-frame's middle fragment is lost; then a P-frame, then an SPS
		List<byte[]> capture = Capture();
		// Removes index 3, the middle of the three I-frame fragments.
		capture.RemoveAt(3);
		foreach (var policy in new[] { FV_MediaPacketHandler.EMissingPacketsBehaviour.CarryOnRegardless, FV_MediaPacketHandler.EMissingPacketsBehaviour.AvoidSubmittingIncompletePackets, FV_MediaPacketHandler.EMissingPacketsBehaviour.WaitForNextSyncFrame })
		{
			var h = new FV_MediaPacketHandler { missingPacketsBehaviour = policy };
			var types = new List<int>();
			ushort seq = 0;
			foreach (byte[] payload in capture.Concat(new[] { Sps }))
			{
				// Skipping sequence number 3 lets the handler see the gap: the last fragment gets
				// 4, the P-frame 5 and the SPS 6. The flag passed is true only for the packet
				// after the gap.
				if (seq == 3) seq++;
				var unit = h.HandleMediaPacket(payload.ToArray(), 0, payload.Length, seq, seq, seq == 4);
				if (unit != null) types.Add(unit.type);
				seq++;
			}
			// CarryOnRegardless still passes the broken I-frame (type 5).
			// AvoidSubmittingIncompletePackets drops it but keeps the P-frame.
			// WaitForNextSyncFrame drops everything until the SPS.
			int[] expected = policy == FV_MediaPacketHandler.EMissingPacketsBehaviour.CarryOnRegardless ? new[] { 7, 8, 5, 1, 7 }
				: policy == FV_MediaPacketHandler.EMissingPacketsBehaviour.AvoidSubmittingIncompletePackets ? new[] { 7, 8, 1, 7 } : new[] { 7, 8, 7 };
			Assert.Equal(expected, types);
		}
	}

	[Fact]
	public void Live555PlayerPlaysTheDroneStreamThroughOVMoviePlayer()
	{
		drone.Streaming = true;
		var args = new List<string> { "--drone", A, "Live555Player", "--call", "Live555Player.InitVideoPlayer", "--call", "Live555Player.BeginForRecording" };
		// 30 rounds of MaintainVideoPlayer with 0.05 s runs between them, about 1.5 s of app time.
		for (int i = 0; i < 30; i++) args.AddRange(new[] { "--call", "Live555Player.MaintainVideoPlayer", "--run", "0.05" });
		string output = HostRun.Run(args.ToArray());
		Live555Player player = Find<Live555Player>();
		// Cleanup runs in the finally block even when an assert fails.
		try
		{
			Assert.Contains("RTP socket received", output);
			// A 1280-wide texture means a decoded frame came through.
			Assert.Equal(1280, player.movieRenderer.texture.width);
			// The counters' display strings are parsed as numbers and must be above zero; the
			// output serves as the failure message.
			Assert.True(float.Parse(player.videoReceiveFrameCounter.displayString) > 0, output);
			Assert.True(float.Parse(player.videoTextureUpdateFrameCounter.displayString) > 0);
		}
		finally { player.Cleanup(); }
	}

	[Fact]
	public void FVRtspStreamPlayerPlaysAndRecordsTheDroneStream()
	{
		// A zero-length run starts the app against the drone before the player is used directly
		// from the test.
		HostRun.Run("--drone", A, "--run", "0");
		drone.Streaming = true;
		var player = new FV_RtspStreamPlayer();
		player.Init(A);
		Texture2D texture = null;
		int updates = 0;
		// Keeps the last texture handed out so its width can be checked.
		player.onTextureChange += t => texture = t;
		player.StartStream();
		string file = Path.Combine(HostRun.NewData(), "fv.mp4");
		try
		{
			// 40 rounds of Update with 50 ms sleeps, about 2 s; recording starts at round 10.
			for (int i = 0; i < 40; i++)
			{
				player.Update();
				object moviePlayer = Get(player, "moviePlayer");
				// Once the non-public moviePlayer exists, its onUpdateVideoTexture field is
				// replaced with a callback that counts texture updates. This repeats each round
				// until an update is counted or round 20 is reached.
				if (moviePlayer != null && updates == 0 && i < 20) ((FieldInfo)moviePlayer.GetType().GetField("onUpdateVideoTexture")).SetValue(moviePlayer, (Action)(() => updates++));
				if (i == 10) player.StartRecording(file, false);
				Thread.Sleep(50);
			}
			Assert.True(player.IsStreaming());
			Assert.True(player.IsRecording());
			player.StopRecording();
			Assert.False(player.IsRecording());
		}
		finally { player.StopStream(); }
		Assert.Equal(1280, texture.width);
		Assert.True(updates > 0);
		// The file must be longer than 8 + 4 + 4000 = 4016 bytes.
		Assert.True(new FileInfo(file).Length > 8 + 4 + 4000, "recorded " + new FileInfo(file).Length);
	}

	[Fact]
	public void MovieFileWritersAndElementaryWritersWriteTheNalUnits()
	{
		string data = HostRun.NewData();
		HostRun.Run("--run", "0");
		// Five units: the capture's four plus the extra P-frame fed in below.
		var units = new[] { Sps, Pps, IFrame, PFrame, PFrame }.Select(StartCoded).ToArray();

		// OV: through OV_AvcMuxer; the end is reported to the Main Camera
		object ovWriter = New("OV_MovieFileWriter");
		// Open takes the SPS, the PPS and a 1280 by 720 size.
		Call(ovWriter, "Open", Sps, Pps, 1280, 720);
		object elementary = New("ElementryH264FileWriter");
		// The elementary writer writes unityComposedVideo.264 into the data directory.
		Call(elementary, "Open", data);
		object handler = New("MediaPacketHandler");
		int n = 0;
		foreach (byte[] payload in Capture().Concat(new[] { PFrame }))
		{
			object unit = Call(handler, "HandleMediaPacket", payload.ToArray(), 0, payload.Length, n++ / 30.0);
			if (unit == null) continue;
			Call(ovWriter, "HandleNalUnit", unit);
			Call(elementary, "HandleNalUnit", unit);
		}
		Call(elementary, "Close");
		// The elementary file holds all five units back to back.
		Assert.Equal(units.SelectMany(u => u).ToArray(), File.ReadAllBytes(Path.Combine(data, "unityComposedVideo.264")));
		Call(ovWriter, "SignalEnd");
		// The OV writer's movie is the only file under Public/Movies in the data directory.
		string movie = Directory.GetFiles(Path.Combine(data, "Public", "Movies")).Single();
		Call(ovWriter, "Close", true);
		// the writer submits a unit when the next one comes, and the last one at the end
		Assert.Equal(units.SelectMany(u => u).ToArray(), File.ReadAllBytes(movie));

		// FV: through FV_AvcMuxer, ends with onEnded; FV_ElementryH264FileWriter byte for byte
		var fvHandler = new FV_MediaPacketHandler();
		object fvWriter = New("FV_MovieFileWriter");
		string fvFile = Path.Combine(data, "fv.mp4");
		Call(fvWriter, "Open", fvFile, Sps, Pps, 1280, 720, false);
		object fvElementary = New("FV_ElementryH264FileWriter");
		Call(fvElementary, "Open", data);
		ushort seq = 0;
		foreach (byte[] payload in Capture())
		{
			// The sequence number and the timestamp both take seq, which is then incremented.
			var unit = fvHandler.HandleMediaPacket(payload.ToArray(), 0, payload.Length, seq, seq++, false);
			if (unit == null) continue;
			Call(fvWriter, "HandleFV_NalUnit", unit);
			Call(fvElementary, "HandleFV_NalUnit", unit);
		}
		Call(fvElementary, "Close");
		// The FV elementary writer opens the same file name, so the file now holds only the four
		// units of this capture.
		Assert.Equal(units.Take(4).SelectMany(u => u).ToArray(), File.ReadAllBytes(Path.Combine(data, "unityComposedVideo.264")));
		Call(fvWriter, "SignalEnd");
		// SignalEnd alone brings the FV writer to its Closed state, with no Close call.
		Assert.Equal("Closed", fvWriter.GetType().GetProperty("state").GetValue(fvWriter).ToString());
		Assert.Equal(units.Take(4).SelectMany(u => u).ToArray(), File.ReadAllBytes(fvFile));
	}

	[Fact]
	public void AudioPacketsReachTheirListenersOnTheMainThreadAndALawDecodes()
	{
		// A zero-length run starts the engine before the audio classes are created.
		HostRun.Run("--run", "0");
		object composer = New("FV_AudioPacketComposer");
		object player = New("FV_ALawAudioPlayer");
		// The player is added to the composer's non-public listener list.
		var listeners = (System.Collections.IList)Get(composer, "audioPacketListeners");
		listeners.Add(player);
		// Called from another thread with offset 1 and length 3, so the two 9s at the ends are not
		// part of the payload.
		var network = new Thread(() => Call(composer, "HandleAudioPacket", new byte[] { 9, 0xD5, 0x55, 0x2A, 9 }, 1, 3, 0.5));
		network.Start();
		network.Join();
		// Nothing reaches the player until the composer's Update runs on the test's thread.
		Assert.Null(Call(player, "DequeuePacket"));
		Call(composer, "Update");
		// A single Update hands over exactly the three payload bytes, and only once.
		Assert.Equal(new byte[] { 0xD5, 0x55, 0x2A }, (byte[])Call(player, "DequeuePacket"));
		Assert.Null(Call(player, "DequeuePacket"));
		// G.711 A-law: 0xD5 and 0x55 are +8 and -8, 0x2A is -32256, 0xAA +32256
		Type t = player.GetType();
		// ALawDecode is static, so it is called through the Type with a single byte argument.
		Assert.Equal(new short[] { 8, -8, -32256, 32256 }, new byte[] { 0xD5, 0x55, 0x2A, 0xAA }.Select(b => (short)Call(t, "ALawDecode", b)));
	}
}
