/*
 * Runs xUnit tests of the app's firmware, file, u-blox and app-update flows against a simulated
 * drone and a local web stand, then checks UI state, drone state and stored downloads. xUnit
 * builds a new instance for each test, so each test gets a fresh menu stage, a cleared web root
 * and its own drone fixture, which Dispose releases afterwards. Scenes start through HostRun with
 * command-line style arguments. Tests then poll with MenuStage.Until or advance time with
 * Engine.Run, and inspect components found in the scene. Image builds firmware files whose header
 * MD5 matches their body, so they can be served or stored as resources.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

[FreshApp]
[Collection("menuCD")]
public class UpdateTests : IDisposable
{
	readonly WebStand web;
	readonly DroneFixture drone;
	/// <summary>
	/// Passed as a single argument by the first two tests to load the firmware test screen.
	/// </summary>
	const string TestUI = "FirmwareUpdateTestUI+FirmwareUpdate+UbloxUpdate";

	/// <summary>
	/// The web root and stage are reset before the fixture is built on MenuStage.Drone, and the
	/// short flash and reboot times are set before any test body runs.
	/// </summary>
	public UpdateTests(WebStand web)
	{
		this.web = web;
		web.Clear();
		MenuStage.Fresh();
		drone = new DroneFixture(MenuStage.Drone);
		drone.Drone.FlashSeconds = 0.3;
		drone.Drone.RebootSeconds = 0.2;
	}

	public void Dispose() { drone.Dispose(); }

	/// <summary>
	/// Prepends this test's drone and web endpoints, so Run(TestUI) passes "--drone",
	/// MenuStage.Drone, "--web", MenuStage.Web, TestUI; the returned HostRun output is what tests
	/// search for dumped gui labels.
	/// </summary>
	static string Run(params string[] args) { return HostRun.Run(new[] { "--drone", MenuStage.Drone, "--web", MenuStage.Web }.Concat(args).ToArray()); }

	/// <summary>
	/// Unity's FindObjectOfType returns the first active loaded object of T, so these tests expect
	/// one instance of each component they look up.
	/// </summary>
	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	[Fact]
	public void TestScreenUploadsFirmwareOverHttpAndTheDroneThenReportsItsDate()
	{
		// Both boards start at a 2017 date, so the 2018 dates asserted at the end can only come
		// from the new firmware.
		drone.Drone.RxBuildDate = drone.Drone.TxBuildDate = "2017-12-01";
		Run(TestUI);
		var ui = Find<FirmwareUpdateTestUI>();
		ui.StartUpdateRx();
		// A slider at exactly 1 marks the end of the receiver transfer; Until gives up after 5 s
		// and returns false.
		Assert.True(MenuStage.Until(() => ui.sliderFwFlight.value == 1f, 5));
		Assert.Equal("upgrade finished", ui.textStatus.text);
		ui.StartUpdateTx();
		Assert.True(MenuStage.Until(() => ui.sliderFwTx.value == 1f, 5));
		Assert.Equal("Finished transfer to transmitter", ui.textStatus.text);

		Engine.Run(0.5f);  // the boards reboot into the new firmware
		string[] dates = null;
		// The handler is subscribed before RetrieveVersionInfo, so the callback cannot be missed;
		// it reports sonix, rx and tx in that order.
		Find<FirmwareUpdate>().onFirmwareVersionRetrieved += (sonix, rx, tx) => dates = new[] { sonix, rx, tx };
		ui.RetrieveVersionInfo();
		Assert.True(MenuStage.Until(() => dates != null, 3));
		Assert.Equal(new[] { "2018-03-09", "2018-03-12", "2018-02-21" }, dates);
	}

	[Fact]
	public void FileUploadLandsOnTheSdCardWithItsProgressShownThenCompletesAndACancelIsNoFailure()
	{
		Run(TestUI);
		var updater = Find<FirmwareUpdate>();
		var ui = Find<FirmwareUpdateTestUI>();
		// The counters show that a cancel raises onCancelled, not onUpdateFailed, and does not
		// count as a second completion.
		int failed = 0, cancelled = 0, completed = 0;
		updater.onUpdateFailed += m => failed++;
		updater.onCancelled += () => cancelled++;
		updater.onUpdateComplete += () => completed++;
		ui.StartUpdateFS();
		// The status is read with no wait, so StartUpdateFS sets it before returning.
		Assert.Equal("Uploading file 'test_file' to SD card", ui.textStatus.text);
		Assert.True(MenuStage.Until(() => ui.textStatus.text == "file upload complete" && updater.progress > 0.99f && completed == 1, 5));
		Assert.True(File.Exists(Path.Combine(drone.Sd, "test_file")));
		ui.StartUpdateFS();
		// The second upload is cancelled right after it starts.
		ui.CancelUpdate();
		Assert.True(MenuStage.Until(() => cancelled == 1, 5));
		Assert.Equal("Upload cancelled", ui.textStatus.text);
		Assert.Equal(0, failed);
		Assert.Equal(1, completed);
	}

	/// <summary>A firmware image as the drone reads it: header (build date, svn version, MD5 of the body), "--", body.</summary>
	static byte[] Image(string date, int svn = 0)
	{
		// The date is part of the body, so images with different dates get different MD5 values.
		byte[] body = Encoding.ASCII.GetBytes("firmware body " + date + "\n");
		// BitConverter gives uppercase pairs such as "AB-CD"; removing the dashes leaves a plain
		// 32-character hex digest.
		string md5 = BitConverter.ToString(MD5.Create().ComputeHash(body)).Replace("-", "");
		// The svn line appears only when svn > 0; Image("2018-01-01", 1300) yields "build date:
		// 2018-01-01\nsvn version: 1300\nMD5: <hex>\n--\n" followed by the body.
		return Encoding.ASCII.GetBytes("build date: " + date + "\n" + (svn > 0 ? "svn version: " + svn + "\n" : "") + "MD5: " + md5 + "\n--\n").Concat(body).ToArray();
	}

	/// <summary>
	/// Files written to web.Root are served by the stand under the same name.
	/// </summary>
	void Serve(string name, byte[] bytes) { File.WriteAllBytes(Path.Combine(web.Root, name), bytes); }

	[Fact]
	public void FirmwareDownloadTakesWhatIsNewerThanTheBundledCopy()
	{
		// The sonix image is dated after the bundled copy, while the second file is older;
		// afterwards the Rx date is still 2018-03-12.
		Serve("sonix-2018-06-12.bin", Image("2018-06-12"));
		Serve("arducopter-2018-01-05.abin", Image("2018-01-05"));
		string output = Run("TestFirmwareDownload+FirmwareDownload", "--call", "GUI.Click=Check for available update", "--run", "1.5",
			"--call", "GUI.Click=Download update", "--run", "1.5", "--dump");
		Assert.Contains("gui Label=\"Download completed\"", output);
		Assert.Equal(Image("2018-06-12"), FirmwareDownload.LoadFileContents(FirmwareDownload.EComponent.Sonix));
		Assert.Equal("2018-03-12", FirmwareDownload.GetFileDateString(FirmwareDownload.EComponent.Rx));

		// Rerunning the static constructor clears FirmwareDownload's static state, so the next run
		// must rebuild its dates from what the download stored.
		typeof(FirmwareDownload).TypeInitializer.Invoke(null, null);
		Run("TestFirmwareDownload+FirmwareDownload", "--run", "0.1");
		Assert.Equal("2018-06-12", FirmwareDownload.GetFileDateString(FirmwareDownload.EComponent.Sonix));
		Assert.Equal("2018-02-21", FirmwareDownload.GetFileDateString(FirmwareDownload.EComponent.Tx));

		output = HostRun.Run("--web", "http://127.0.0.1:8029", "TestFirmwareDownload+FirmwareDownload", "--call", "GUI.Click=Check for available update", "--run", "1", "--dump");
		Assert.Contains("gui Label=\"Check failed\"", output);

		File.Delete(Path.Combine(web.Root, "sonix-2018-06-12.bin"));  // listed, then gone when fetched: its error page is no firmware
		Serve("sonix-2018-07-01.bin", Image("2018-07-01"));
		// The check lists the newer 2018-07-01 file, and the file is deleted before the download
		// click.
		Run("TestFirmwareDownload+FirmwareDownload", "--call", "GUI.Click=Check for available update", "--run", "1.5");
		File.Delete(Path.Combine(web.Root, "sonix-2018-07-01.bin"));
		GUI.Click("Download update");
		Engine.Run(1.5f);
		// After the failed fetch, the stored sonix copy is still the complete 2018-06-12 image.
		Assert.Equal("2018-06-12", FirmwareDownload.GetFileDateString(FirmwareDownload.EComponent.Sonix));
		Assert.Equal(Image("2018-06-12"), FirmwareDownload.LoadFileContents(FirmwareDownload.EComponent.Sonix));
	}

	/// <summary>
	/// Loads the FirmwareCheck scene with the ota widgets inactive and sets the wanted version and
	/// alternate image path. The empty entry maps to "FirmwareUpdateCheck/ota/", and TrimEnd strips
	/// the trailing slash of the joined string, so the ota object itself also starts inactive.
	/// </summary>
	static FirmwareUpdateController FirmwareCheck(int wanted, string alt = "Firmware/skyviper2017")
	{
		HostRun.Run(MenuStage.Menu(new[] { "--ssid", "SKYVIPER17_1" }, "--scene", "FirmwareCheck", "FirmwareUpdateCheck",
			"--inactive", string.Join(",", new[] { "spinner", "updatingText", "finishedText", "continueButton", "error", "" }.Select(p => "FirmwareUpdateCheck/ota/" + p).ToArray()).TrimEnd('/'),
			"--set", "FirmwareUpdateController.path=Firmware/skyviper2017", "--set", "FirmwareUpdateController.versionNumber=" + wanted, "--set", "FirmwareUpdateController.path_alt=" + alt));
		var ota = MenuStage.At("FirmwareUpdateCheck/ota").GetComponent<FirmwareUpdateController>();
		// The controller is returned only once its object is active, up to 8 s.
		Assert.True(MenuStage.Until(() => ota.gameObject.activeInHierarchy, 8));
		return ota;
	}

	[Fact]
	public void JsonDroneFirmwareUpdateSendsTheImageAndWaitsForTheNewVersion()
	{
		// The drone reports 1100 and the controller wants 1240, so an update is needed; afterwards
		// the drone must report 1240.
		drone.Drone.DroneSvnVersion = 1100;
		var ota = FirmwareCheck(1240);
		ota.StartFirmwareUpdate();
		Assert.True(MenuStage.Until(() => ota.finishedText.activeSelf, 12));
		Assert.True(MainMenuController.fwUpdateComplete && drone.Drone.DroneSvnVersion == 1240);
		// A finished update also leaves the MaidenFlight preference at 1.
		Assert.Equal(1, PlayerPrefs.GetInt("MaidenFlight"));

		DroneFixture.EndJsonLink();  // the app starts again: no link, no telemetry yet
		ota = FirmwareCheck(1300);
		// Game time runs 40 times faster, so the controller's waits and its retry finish within
		// the 12 s poll.
		Time.timeScale = 40;
		ota.StartFirmwareUpdate();
		Assert.True(MenuStage.Until(() => ota.error.activeSelf, 12));
		Assert.False(ota.gameObject.activeSelf || ota.finishedText.activeSelf);
		Assert.Equal(3, drone.Drone.Upgrades);  // the first update, then this one and its retry
		ota.SkipFirmwareUpdate();
		Assert.True(FirmwareUpdateController.fwUpdateSkipped && !MenuStage.Active("FirmwareUpdateCheck"));

		string resources = Resources.root;  // the retry sends the alternate image
		// Directory.CreateDirectory returns the Firmware folder, and its Parent, the new Resources
		// folder under HostRun.Data, becomes the resource root.
		Resources.root = Directory.CreateDirectory(Path.Combine(HostRun.Data, "Resources/Firmware")).Parent.FullName;
		// The primary image is copied unchanged, so only the alternate one, built with svn 1300,
		// can bring the drone to 1300.
		File.Copy(Path.Combine(resources, "Firmware/skyviper2017.bytes"), Path.Combine(Resources.root, "Firmware/skyviper2017.bytes"));
		File.WriteAllBytes(Path.Combine(Resources.root, "Firmware/skyviper2017_alt.bytes"), Image("2018-01-01", 1300));
		try
		{
			DroneFixture.EndJsonLink();
			ota = FirmwareCheck(1300, "Firmware/skyviper2017_alt");
			Time.timeScale = 40;
			ota.StartFirmwareUpdate();
			Assert.True(MenuStage.Until(() => ota.finishedText.activeSelf, 12));
			Assert.Equal(1300, drone.Drone.DroneSvnVersion);
		}
		finally { Resources.root = resources; }

		DroneFixture.EndJsonLink();  // the drone goes away once the update screen is up: an error, not an endless wait
		ota = FirmwareCheck(1400);
		// The drone stops after the update screen is up.
		drone.Drone.Stop();
		Time.timeScale = 40;
		ota.StartFirmwareUpdate();
		Assert.True(MenuStage.Until(() => ota.error.activeSelf, 40));  // six tries, each given 5 s
		// On the error path the spinner is hidden as well.
		Assert.False(ota.spinner.activeSelf);
	}

	[Fact]
	public void AfterAUbloxDownloadTheProSafetyFlowEndsWithTheDroneHoldingItAndGettingItsUtcTime()
	{
		// Short names T, D, U and S are bound to new objects and then used in --set; U starts
		// inactive, and closing the tutorials at 0.05 s starts the safety flow.
		string[] pro = { "T=ProTutorials", "D=UbloxDownloadMainMenuController+UbloxDownload+FirmwareDownload+AppUpdateCheck", "U=Transform", "--inactive", "U",
			"U/C=UbloxUpdateController+UbloxUpdate+SetUtcTime", "S=ProSafetyMessage", "--set", "S.tutorials=T", "--set", "S.ubloxUpdateControllerGameObject=U",
			"--run", "0.05", "--call", "ProTutorials.SetClosed", "--run", "1" };
		byte[] ubx = { 0xB5, 0x62, 0x13, 0x40, 1, 2 };
		// This payload is later compared byte for byte with what the drone receives.
		Serve(WebServices.UbloxFileName, ubx);
		Assert.Contains("gui Label=\"Download completed\"", Run("TestUbloxDownload+UbloxDownload", "--call", "GUI.Click=Start download", "--run", "1", "--dump"));
		Run(pro);
		// The wait holds until the drone has both the u-blox data and a UTC time.
		Assert.True(MenuStage.Until(() => drone.Drone.UbloxData.Length > 0 && drone.Drone.TimeUtcMicroseconds > 0, 5));
		Assert.Equal(ubx, drone.Drone.UbloxData);

		MenuStage.Fresh();  // no downloaded data: nothing is sent
		// The drone's buffer is emptied, so any upload on this run would be visible.
		drone.Drone.UbloxData = new byte[0];
		Assert.DoesNotContain("Uploading u-blox data", Run(pro));
		Engine.Run(1f);
		Assert.Empty(drone.Drone.UbloxData);

		var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 8028);  // a server that never answers
		silent.Start();
		try
		{
			// The download is disabled after 0.5 s against the silent server, and the dumped label
			// must then read "Download failed".
			Assert.Contains("gui Label=\"Download failed\"", HostRun.Run("--web", "http://127.0.0.1:8028", "TestUbloxDownload+UbloxDownload",
				"--call", "GUI.Click=Start download", "--run", "0.5", "--set", "UbloxDownload.enabled=false", "--run", "0.5", "--dump"));
		}
		finally { silent.Stop(); }
	}

	[Fact]
	public void MainMenuUpdateFlowAsksForTheAppTheGpsDataAndNewerFirmwareThenDownloadsThem()
	{
		// The server's version 1.1 is above its minimum of 1.0, and the optional app prompt, not
		// the mandatory one, is expected first.
		web.Web.version = "1.1"; web.Web.minimum = "1.0";
		Serve("sonix-2018-06-12.bin", Image("2018-06-12"));
		Serve(WebServices.UbloxFileName, new byte[] { 0xB5, 0x62, 1 });
		string[] prompts = { "commonDialogueGameObject", "appOptionalUpdatePromptGameObject", "appMandatoryUpdatePromptGameObject", "ubloxDownloadQuestionGameObject",
			"firmwareDownloadQuestionGameObject", "connectToInternetPromptGameObject", "downloadProgressIndicatorGameObject", "firmwareDownloadFailureRetryQuestionGameObject",
			"droneConnectionPromptGameObject", "droneDisconnectionPromptGameObject", "streamingGps17MainMenuController" };
		// Both subscription prefs are 1 and every prompt starts inactive, so each Active check
		// below reflects a step the controller took.
		Run("--pref", "UbloxDownload.subscription=1", "--pref", "FirmwareDownload.subscription=1", "U=UbloxDownloadMainMenuController+UbloxDownload+FirmwareDownload+AppUpdateCheck",
			"--inactive", string.Join(",", prompts.Select(p => "U/" + p).ToArray()));
		var menu = Find<UbloxDownloadMainMenuController>();
		Assert.True(MenuStage.Until(() => MenuStage.Active("U/appOptionalUpdatePromptGameObject"), 5));
		menu.HandleAppNoButtonClicked();
		Assert.True(MenuStage.Until(() => MenuStage.Active("U/ubloxDownloadQuestionGameObject"), 5));
		menu.HandleUbloxYesButtonClicked();
		Assert.True(MenuStage.Until(() => MenuStage.Active("U/firmwareDownloadQuestionGameObject"), 5));
		menu.HandleFirmwareYesButtonClicked();
		Assert.True(MenuStage.Until(() => MenuStage.Active("U/droneConnectionPromptGameObject"), 5));
		// Once the connection prompt shows, the u-blox data is held and the transmitter progress
		// bar is full.
		Assert.True(UbloxDownload.hasData && menu.downloadProgressBarTx.localScale.x == 1f);
		Assert.Equal("2018-06-12", FirmwareDownload.GetFileDateString(FirmwareDownload.EComponent.Sonix));
	}

	[Fact]
	public void GpsDroneWithAnOlderTxFirmwareIsUpdatedOnceDisarmedThenGoesInFlight()
	{
		const string S = "StreamingGps17MainMenuController";
		drone.Drone.TxBuildDate = "2018-01-10";
		// With TakeoffState 1 the update button stays disabled; clearing it at 234 must enable the
		// button within 3 s.
		drone.Drone.TakeoffState = 1;
		HostRun.Run(MenuStage.Menu(new[] { "--ssid", "SKYVIPERGPS_1", "--pref", S + ".termsAccepted=1", "--pref", S + ".infographicSeen=1" },
			"--set", S + ".inflightLevelName=gps_inflight", "--in", "Loading", "LoadLevel"));
		Assert.True(MenuStage.Until(() => MenuStage.Active(S + "/firmwareUpdateConfirmationPromptGameObject"), 8));
		var gps = Find<StreamingGps17MainMenuController>();
		Engine.Run(1.5f);
		Assert.False(gps.firmwareUpdateConfirmationUpdateButton.interactable);
		drone.Drone.TakeoffState = 0;
		Assert.True(MenuStage.Until(() => gps.firmwareUpdateConfirmationUpdateButton.interactable, 3));
		gps.HandleFirmwareUpdateConfirmationButtonClicked();
		Assert.True(MenuStage.Until(() => MenuStage.Active(S + "/txPowerCyclePromptGameObject"), 5));
		Engine.Run(5f);  // the Tx reboots, then the app reads its new date
		gps.HandleTxRebootContinueButtonClicked();
		Assert.True(MenuStage.Until(() => MenuStage.Active(S + "/firmwareUpdateSuccessMessageGameObject"), 5));
		// The transmitter now reports the served image's date in place of 2018-01-10.
		Assert.Equal("2018-02-21", drone.Drone.TxBuildDate);
		gps.HandleFirmwareUpdateSuccessMessageContinueButtonClicked();
		// Continuing from the success message loads the level set in inflightLevelName.
		Assert.True(MenuStage.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "gps_inflight", 3));
	}

	[Fact]
	public void RePairButtonFollowsTheGpsControllerPairingAndAcceptingTermsStartsTheFirmwareCheck()
	{
		drone.Drone.TxPaired = false;
		// FirmwareUpdateCheck starts disabled, so the final assertion can only pass if AcceptTerms
		// enables it.
		Run("--set", "ConnectedDroneType.type=StreamingGPS", "RePairController", "MaidenFlightController", "--set", "FirmwareUpdateCheck.enabled=false", "--run", "0.5");
		var button = Find<RePairController>().button;
		Assert.False(button.interactable);
		drone.Drone.TxPaired = true;
		// The button becomes usable only after the drone reports the controller as paired.
		Assert.True(MenuStage.Until(() => button.interactable, 3));
		Find<MaidenFlightController>().AcceptTerms();
		Assert.True(Find<FirmwareUpdateCheck>().enabled);
	}
}
