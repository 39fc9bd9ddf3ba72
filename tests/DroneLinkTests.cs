using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>The drone link (area B) run through the host against the drone stand-in on 127.0.0.2.</summary>
[FreshApp]
public class DroneLinkTests : IDisposable
{
	const string Address = "127.0.0.2";
	/// <summary>
	/// xUnit builds a new instance of the class for each test, so each test gets its own Drone and
	/// SD folder.
	/// </summary>
	readonly DroneFixture fixture = new DroneFixture(Address);
	/// <summary>
	/// Read through the fixture each time because TheLinkReconnectsAfterTheDroneRestarts replaces
	/// fixture.Drone with a new instance.
	/// </summary>
	Drone drone { get { return fixture.Drone; } }
	/// <summary>
	/// GetInstanceIfExists does not create the singleton, so App can be null until the host has run
	/// JSONManager.
	/// </summary>
	static JSONInstance App { get { return JSONInstance.GetInstanceIfExists(); } }

	public void Dispose() { fixture.Dispose(); }

	/// <summary>
	/// Passed with --ssid on every Run; it stays null until Connect or a test sets it.
	/// </summary>
	string ssid;

	// The phone on that drone's Wi-Fi: the drone type detected from it, JSONManager pumping the link until it is connected with telemetry.
	void Connect(string ssid)
	{
		// Stored first so that this very Run already reports the new SSID to the host.
		this.ssid = ssid;
		Run("--call", "ConnectedDroneType.DetectFromSsid=" + ssid);
		// One 0.1 s run is not always enough to connect and get telemetry, so Until keeps running
		// frames.
		Until(() => App.isSocketConnected && App.TelemetryValid);
	}

	// The host with JSONManager in the scene, the phone on the drone's Wi-Fi, then the given options.
	string Run(params string[] args)
	{
		// The drone address, SSID, JSONManager and 0.1 s of frames always come first, and the
		// test's own options are appended after them.
		return HostRun.Run(new[] { "--drone", Address, "--ssid", ssid, "JSONManager", "--run", "0.1" }.Concat(args).ToArray());
	}

	// Runs frames in short steps until the app shows what is wanted.
	void Until(Func<bool> shown)
	{
		// Gives at most 40 extra runs of 0.2 s, 8 s of frame time, and the final Assert reports a
		// failure if the condition never held.
		for (int i = 0; i < 40 && !shown(); i++) Run("--run", "0.2");
		Assert.True(shown());
	}

	static string Get(string output, string path)
	{
		// The host prints each --get as a line "get: <path> = <value>"; the first line for the
		// path is used.
		string line = output.Split('\n').FirstOrDefault(l => l.StartsWith("get: " + path + " = "));
		// The whole output is the failure message, so a missing line shows what the host printed.
		Assert.True(line != null, output);
		// Splitting on '\n' alone leaves any '\r' of a CRLF line end, which TrimEnd removes.
		return line.Substring(("get: " + path + " = ").Length).TrimEnd('\r');
	}

	[Fact]
	public void TheWiFiNameGivesTheDroneType()
	{
		// Each case is "SSID=expected type". The prefix picks the type: for example SKYVIPER17_4
		// gives Streaming2017 and SKYVIPER_5 gives Streaming2016, while a network without a drone
		// prefix gives None.
		foreach (var c in new[] { "SKYVIPERPRO_1=ProSeries", "SKYVIPERGPS_2=StreamingGPS", "SKYVIPER__3=Streaming2015", "SKYVIPER17_4=Streaming2017", "SKYVIPER_5=Streaming2016", "HomeWiFi=None" })
		{
			string[] kv = c.Split('=');
			Assert.Contains("call: ConnectedDroneType.DetectFromSsid = " + kv[1], HostRun.Run("--ssid", kv[0], "--call", "ConnectedDroneType.DetectFromSsid=" + kv[0]));
		}
		// With a mandatory update flagged, even a 2017 drone's SSID is detected as None; the flag
		// is cleared again later in the same run.
		string output = HostRun.Run("--set", "AppUpdateCheck.mandatoryUpdateIsRequired=true", "--call", "ConnectedDroneType.DetectFromSsid=SKYVIPER17_4",
			"--set", "AppUpdateCheck.mandatoryUpdateIsRequired=false");
		Assert.Contains("call: ConnectedDroneType.DetectFromSsid = None", output);
	}

	[Fact]
	public void JSONManagerConnectsAsksTheDeviceParametersAndSendsHeartbeats()
	{
		Connect("SKYVIPER17_4");
		// The status text is read through the host's --get, as the app prints it, rather than from
		// the App property.
		Assert.Equal("Connected", Get(Run("--get", "JSONInstance.singleton.SocketStatusMessage"), "JSONInstance.singleton.SocketStatusMessage"));
		// Device parameters arrive separately from telemetry, so the test waits for them on their
		// own.
		Until(() => App.DeviceParametersValid);
		Assert.Equal(20170615, App.FW_Version_Date);
		Assert.True(drone.Heartbeats >= 1);
	}

	[Fact]
	public void NoDroneNetworkMeansNoConnection()
	{
		// Set directly rather than through Connect, because Connect would wait for a connection
		// that never comes.
		ssid = "HomeWiFi";
		string output = Run("--call", "ConnectedDroneType.DetectFromSsid=HomeWiFi", "--run", "1", "--get", "JSONInstance.singleton.SocketStatusMessage");
		Assert.Equal("Socket is null", Get(output, "JSONInstance.singleton.SocketStatusMessage"));
		// No heartbeat reached the Drone, so the app never opened a link to it.
		Assert.Equal(0, drone.Heartbeats);
	}

	[Fact]
	public void TheLinkReconnectsAfterTheDroneRestarts()
	{
		Connect("SKYVIPER17_4");
		// Stopping the Drone drops the socket, and the app has to notice that on its own.
		drone.Stop();
		Until(() => App.SocketStatusMessage == "Disconnected");
		// A new Drone on the same address and SD folder. drone now reads this new instance through
		// the fixture, so its heartbeat count starts again at zero.
		fixture.Drone = Drone.Start(Address, fixture.Sd);
		Until(() => App.SocketStatusMessage == "Connected");
		// Until stops at the first run where the count is 1, which shows the restored link is
		// sending heartbeats to the new Drone.
		Until(() => drone.Heartbeats == 1);
	}

	[Fact]
	public void TelemetryFollowsTheDroneIn2017Layout()
	{
		int gps = 0;
		// GetInstance is used here so there is an instance to subscribe to before the host runs
		// and any GPS data arrives.
		JSONInstance.GetInstance().onReceiveGpsData += () => gps++;
		drone.Model = "2017";
		drone.Altitude = 420;
		Connect("SKYVIPER17_4");
		// Waits for values the Drone sends without being told, so the whole 2017 telemetry packet
		// has been read before the field checks.
		Until(() => App.Telemetry_Strength == 200 && App.Telemetry_WifiChannel == 6);
		Assert.Equal(1234, App.Telemetry_DroneSvnVersion);
		Assert.Equal(420, App.Telemetry_Altitude);
		Assert.Equal(40, App.Telemetry_Power);
		Assert.Equal(31, App.Telemetry_RF_Strength);
		Assert.True(App.Telemetry_TxPairedState);
		// Compared to 4 decimal places, since the latitude is held as a float.
		Assert.Equal(51.374935f, App.Telemetry_GPS_LAT, 4);
		Assert.True(gps > 0);
		drone.Battery = 35;
		// A battery change on the live Drone reaches telemetry without reconnecting.
		Until(() => App.Telemetry_Power == 35);
	}

	[Fact]
	public void CommandsReachTheDroneAndTheirRepliesAreKept()
	{
		string j = "JSONInstance.singleton.";
		Connect("SKYVIPER17_4");
		// All commands go into one host run followed by 3 s of frames. Recording starts with
		// ToggleSaveVideoToSDCard=1 and stops with =0 in the same run, which should leave exactly
		// one record file.
		Run("--call", j + "Call_TakePicturetoSDCard=1", "--call", j + "Call_ToggleSaveVideoToSDCard=1", "--call", j + "Call_startStream",
			"--call", j + "Call_setStreamingVideoQuality=6", "--call", j + "Call_setFlip=1", "--call", j + "Call_setMirror=1", "--call", j + "Call_disableSDSave=1",
			"--call", j + "Call_SyncDateTime=2024,5,6,7,8,9,+01:00", "--call", j + "Call_setWiFiChannel=11", "--call", j + "Call_autoLaunch",
			"--call", j + "Call_enterHeadfreeMode", "--call", j + "Call_setMagneticDeclination=-3", "--call", j + "Call_getStreamInfo",
			"--call", j + "Call_ToggleSaveVideoToSDCard=0", "--run", "3");
		// Waits until both the new Wi-Fi channel shows in telemetry and the recording file exists
		// on the card.
		Until(() => App.Telemetry_WifiChannel == 11 && Directory.GetFiles(fixture.Sd, "record_0001_*.mp4").Length == 1);
		Assert.True(File.Exists(Path.Combine(fixture.Sd, "picture_0001.jpg")));
		Assert.Single(Directory.GetFiles(fixture.Sd, "record_0001_*.mp4"));
		Assert.True(drone.Streaming && !drone.Recording);
		Assert.Equal(new[] { 716800, 30, 0 }, new[] { drone.StreamBitrate, drone.StreamFps, drone.StreamResolution });
		// TakeoffState 2 follows Call_autoLaunch, and -3 is the declination value sent.
		Assert.Equal(new[] { 1, 1, 1, 2, -3 }, new[] { drone.Flip, drone.Mirror, drone.SdSaveDisabled, drone.TakeoffState, drone.MagneticDeclination });
		Assert.True(drone.HeadfreeMode);
		// SyncDateTime's comma-separated year, month, day, hour, minute, second and offset arrive
		// at the Drone as this text.
		Assert.Equal("2024-05-06 07:08:09 (UTC+01:00)", drone.ClockSetTo);
		Assert.Equal("take_picture_to_sd_card_response", App.TP.type);
		Assert.Equal("toggle_save_video_to_sd_card_response", App.TSVR.type);
		Assert.Equal("PoseidonX.4.0", App.SVR.rtspname);
		Assert.Equal(1, App.StreamJSONCommandIssued);
		Assert.Equal(1, App.GVSR.flip);
		Assert.Equal("set_flight_response", App.UFWR.type);
	}

	[Fact]
	public void SdCardListsAndDownloads()
	{
		var bytes = new byte[300000];
		// A seeded 300000-byte picture, so the downloaded copy can be compared byte for byte.
		new Random(4).NextBytes(bytes);
		fixture.Put("picture_0001.jpg", new byte[] { 1, 2, 3 });
		fixture.Put("picture_0002.jpg", bytes);
		fixture.Put("record_0003_0015.mp4", new byte[] { 4, 5 });
		// The thumbnail for record_0003, which the video list pairs with that video.
		fixture.Put("record_0003_0000.jpg", new byte[] { 6 });
		// NewData gives a fresh folder for the downloads, and HostRun also uses it as the host's
		// data folder from here on.
		string j = "JSONInstance.singleton.", save = HostRun.NewData();
		Connect("SKYVIPER17_4");
		Run("--call", j + "Call_getSDSpace", "--call", j + "Call_getPicsList", "--call", j + "Call_GetVideoList",
			"--call", j + "Call_GetFile=picture_0002.jpg," + Path.Combine(save, "p2.jpg") + ",2,1", "--run", "3");
		// Waits for both lists, for the end of the transfer and for the SD space reply before
		// checking any of them.
		Until(() => App.GetPicListCompleted && App.GetVideoListCompleted && !App.File_Transfering && App.Telemetry_SDSpace_TotalSpace == 7600);
		Assert.True(App.GetPicListSuccess);
		Assert.Equal(new[] { "picture_0001.jpg", "picture_0002.jpg" }, App.PictureList);
		// The video's length, 15, matches the 0015 in its file name.
		Assert.Equal("record_0003_0015.mp4 record_0003_0000.jpg 15", string.Join(" ", App.VideoList.Select(v => v.Filename + " " + v.Thumb_Filename + " " + v.LengthInSeconds)));
		Assert.Equal(new[] { 0, 100 }, new[] { App.Telemetry_SDSpace_ErrorCode, App.Telemetry_SDSpace_FreeSpacePercent });
		Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(save, "p2.jpg")));

		// Cancelling in the same run as the request leaves no local file.
		Run("--call", j + "Call_GetFile=picture_0001.jpg," + Path.Combine(save, "p1.jpg") + ",2,1", "--call", j + "CancelFileTransfer", "--run", "1");
		Until(() => !App.File_Transfering);
		Assert.False(File.Exists(Path.Combine(save, "p1.jpg")));
		// A name that is not on the card ends the transfer without a file, and the reply's
		// filesize is -1.
		Run("--call", j + "Call_GetFile=picture_0009.jpg," + Path.Combine(save, "p9.jpg") + ",2,1", "--run", "1");
		Until(() => !App.File_Transfering);
		Assert.False(File.Exists(Path.Combine(save, "p9.jpg")));
		Assert.Equal(-1, App.DFR.filesize);
	}

	[Fact]
	public void ListsEndAtAPartialNameAndComeBackEmptyFromAnEmptyCard()
	{
		fixture.Put("picture_0001.jpg", new byte[] { 1 });
		// picture_12.jpg and record_1.mp4 lack the four-digit numbering, and the lists end there.
		fixture.Put("picture_12.jpg", new byte[] { 2 });
		fixture.Put("record_0002_0007.mp4", new byte[] { 3 });
		fixture.Put("record_1.mp4", new byte[] { 4 });
		string j = "JSONInstance.singleton.";
		Connect("SKYVIPER_5");
		Run("--call", j + "Call_getPicsList", "--call", j + "Call_GetVideoList", "--run", "1");
		Until(() => App.GetPicListCompleted && App.GetVideoListCompleted);
		Assert.Equal(new[] { "picture_0001.jpg" }, App.PictureList);
		Assert.Equal("record_0002_0007.mp4", App.VideoList.Single().Filename);

		// Points the Drone at a new empty folder instead of deleting the files, so the second
		// listing sees an empty card.
		drone.SdFolder = Directory.CreateDirectory(Path.Combine(fixture.Sd, "empty")).FullName;
		Run("--call", j + "Call_getPicsList", "--call", j + "Call_GetVideoList", "--run", "1");
		Until(() => App.GetPicListCompleted && App.GetVideoListCompleted);
		// An empty card still counts as a successful listing, with empty lists.
		Assert.True(App.GetPicListSuccess);
		Assert.Empty(App.PictureList);
		Assert.Empty(App.VideoList);
	}

	[Fact]
	public void MavlinkStatusAndSettingsForTheGpsDrone()
	{
		drone.Model = "gps";
		drone.FlightMode = 5;
		drone.StatusText = "PreArm: Check mag field";
		drone.RfStrength = 22;
		drone.TxButtonPresses = 1;
		// A background task waits up to 5 s for the Drone's second HTTP request, then records a
		// VIDEOTOG press under the drone's lock, so the press lands while the host is running.
		var press = System.Threading.Tasks.Task.Run(() => { SpinWait.SpinUntil(() => drone.HttpRequests >= 2, 5000); lock (drone) { drone.TxButton = "VIDEOTOG"; drone.TxButtonPresses = 2; } });
		string m = "MavlinkFlightComms.";
		// One host run does everything: MavlinkFlightComms with logging on for 1.6 s, then the
		// fence, flight mode, home and beep commands and 1.5 s more, then the state reads, and
		// finally it ends the flight log for uid mav.
		string output = HostRun.Run("--drone", Address, "--ssid", "SKYVIPERGPS_2", "--call", "ConnectedDroneType.DetectFromSsid=SKYVIPERGPS_2", "MavlinkFlightComms",
			"--call", m + "SetIsLogging=true", "--run", "1.6", "--call", m + "SetFenceRadiusAndAltitude=30,10", "--call", m + "SetFlightMode=6",
			"--call", m + "SetHomeLatLong=51.5,-0.12", "--call", m + "SetTxToBeep", "--run", "1.5",
			"--get", m + "currentFlightMode", "--get", m + "ekfStatusIsGood", "--get", m + "calibrationRequired", "--get", m + "rfStrength",
			"--get", m + "txVideoButtonPressCount", "--call", "FlightTelemetryLogManager.EndLogFor={\"uid\":\"mav\"}");
		// Waiting surfaces any exception from the task before the asserts.
		press.Wait();
		Assert.Equal(new[] { "6", "True", "True", "22", "1" }, new[] { "currentFlightMode", "ekfStatusIsGood", "calibrationRequired", "rfStrength", "txVideoButtonPressCount" }.Select(f => Get(output, m + f)).ToArray());
		Assert.Equal(91, drone.Params["FENCE_RADIUS"]);
		Assert.Equal(30, drone.Params["FENCE_ALT_MAX"]);
		// Rounded to 5 places, since the home coordinates come back as doubles.
		Assert.Equal(new[] { 51.5, -0.12 }, new[] { Math.Round(drone.HomeLatitude, 5), Math.Round(drone.HomeLongitude, 5) });
		Assert.Equal(1, drone.TxBeeps);
		// The log file for uid mav begins with a HEARTBEAT JSON object.
		Assert.StartsWith("{\"HEARTBEAT\":{", File.ReadAllText(FlightTelemetryLogManager.GetLogPathFor(new FlightActivity { uid = "mav" })));
	}

	[Fact]
	public void ChangePasswordChecksTheEntryAndPasswordChangeSendsItToo()
	{
		string c = "ChangePassword.", p = "PasswordChange.";
		Connect("SKYVIPER17_4");
		string output = Run("ChangePassword",
			"--set", c + "m_InputField.text=abc", "--set", c + "m_ConfirmInputField.text=abc", "--call", c + "SetPassword", "--get", c + "m_ErrorText.text",
			"--set", c + "m_InputField.text=newpass1", "--set", c + "m_ConfirmInputField.text=newpass2", "--call", c + "SetPassword", "--get", c + "m_ErrorText.text",
			"--get", "ConnectedDroneType.type",
			"--set", c + "m_ConfirmInputField.text=newpass1", "--call", c + "SetPassword", "--get", c + "m_ErrorBox.activeSelf",
			"--get", c + "passwordHasBeenEntered", "--get", "ConnectedDroneType.type", "--run", "1");
		// Each get value is the last space-separated word of its line. In order they are: the
		// error for abc, the error for unequal entries, the type before the change, the error box
		// closed, the password taken, and the type reset to None after the change.
		Assert.Equal(new[] { "TXT_Error1", "TXT_Error2", "Streaming2017", "False", "True", "None" }, output.Split('\n').Where(l => l.StartsWith("get: ")).Select(l => l.Trim().Split(' ').Last()).ToArray());
		// Until keeps running the host with this fixture's ssid while the new password travels to
		// the Drone.
		Until(() => drone.WifiPassword == "newpass1");

		// PasswordChange first gets unequal entries, then equal ones before a second ApplyChange;
		// only secret99 should reach the Drone.
		Run("PasswordChange", "--call", p + "StartChange", "--set", p + "newPassword.text=secret99", "--set", p + "confirmPassword.text=secret9",
			"--run", "0.1", "--call", p + "ApplyChange", "--set", p + "confirmPassword.text=secret99", "--run", "0.1", "--call", p + "ApplyChange", "--run", "1");
		Until(() => drone.WifiPassword == "secret99");
	}

	[Fact]
	public void FactoryTestScreenShowsTheReportAndUnblocks()
	{
		drone.Model = "2016";
		drone.Buttons = 4;
		// A 2016 layout with Buttons at 4 and the controller GPS packet carrying stick roll 120,
		// all shown on the test screen.
		drone.GpsPacket = "controller";
		drone.StickRoll = 120;
		Connect("SKYVIPERPRO_1");
		Until(() => App.Telemetry_DroneSvnVersion == 1234 && App.Telemetry_Controller_Roll == 120);
		// A second host run places TestAppController on an object named TestApp Canvas, unblocks
		// and dumps; the dump holds the report text checked below.
		string output = HostRun.Run("--drone", Address, "--ssid", ssid, "JSONManager", "TestApp Canvas=TestAppController", "--run", "0.3", "--call", "TestAppController.Unblock", "--run", "0.5", "--dump",
			"--get", "TestAppController.autoLaunch.color");
		Assert.DoesNotContain("Exception", output);
		Assert.Contains("Connected: True\nFirmware Date: 20170615\n", output);
		Assert.Contains("Auto Button:  O", output);
		Assert.Contains("Controller Roll: 120", output);
		Assert.Contains("Drone SVN version number: 1234", output);
		// With Buttons at 4, the auto-launch indicator shows as O and is coloured pure green.
		Assert.Equal("RGBA(0.000, 1.000, 0.000, 1.000)", Get(output, "TestAppController.autoLaunch.color"));
		Until(() => drone.Unblocked == 1);
	}

	[Fact]
	public void GetVersionNumberShowsTheDroneSvnVersionFrom2016Telemetry()
	{
		drone.Model = "2016";
		Connect("SKYVIPER_5");
		// Both SVN versions come from the 2016 telemetry layout, so the test waits until both have
		// been read.
		Until(() => App.Telemetry_DroneSvnVersion == 1234 && App.Telemetry_TXSvnVersion == 567);
		Assert.Contains("/GetVersionNumber/versionNumber active Text=\"1234\"", Run("GetVersionNumber", "--run", "0.1", "--dump"));
		Assert.Equal(3, App.Telemetry_DroneVersion);
	}
}
