/*
 * Runs the main menu scene through HostRun against a local web server and a DroneFixture, and
 * checks which menu panels, buttons and preferences result from each network name, saved
 * preference and update state. WebStand is shared by the whole "menuCD" collection: it serves a
 * fresh temp folder on port 8020 for as long as the collection runs, and Clear puts it back to an
 * up-to-date server before each test. MenuStage builds the host argument list (leading options,
 * the fixed menu scene, then per-test steps), finds scene objects by slash path and steps frames
 * until a condition holds. Each test first clears the server, then resets the app's statics with
 * MenuStage.Fresh, then starts a drone, and calls Fresh again before any second launch of the app.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit creates one WebStand for every class marked [Collection("menuCD")], disposes it after the
/// last of their tests, and runs that collection's tests one at a time, so the single server on
/// port 8020 is never used by two tests at once.
/// </summary>
[CollectionDefinition("menuCD")]
public class MenuCDCollection : ICollectionFixture<WebStand> { }

/// <summary>The web services stand-in on port 8020, serving a temp folder, for the main menu and update tests.</summary>
public class WebStand : IDisposable
{
	/// <summary>
	/// The GUID in the folder name gives each fixture its own empty folder under the temp path, so
	/// files from an earlier run cannot leak in.
	/// </summary>
	public readonly string Root = Path.Combine(Path.GetTempPath(), "webroot-" + Guid.NewGuid().ToString("N"));
	public readonly WebServices Web;
	/// <summary>
	/// The folder has to exist before WebServices.Start gets it as its root; the starting version
	/// "1.0" is the same one Clear restores.
	/// </summary>
	public WebStand() { Directory.CreateDirectory(Root); Web = WebServices.Start(8020, Root, "1.0"); }
	/// <summary>
	/// The server is stopped before its folder is deleted; any failure of the recursive delete is
	/// swallowed so teardown itself cannot fail a test.
	/// </summary>
	public void Dispose() { Web.Stop(); try { Directory.Delete(Root, true); } catch { } }

	/// <summary>The app is up to date and the folder holds nothing.</summary>
	public void Clear()
	{
		// With version "1.0", no minimum and mandatory false, the version check reports
		// NoUpdateAvailable, which AppUpdateCheckAgainstTheVersionServerAndItsCache expects first;
		// tests that raise version or minimum depend on the constructor calling this before the
		// next test.
		Web.version = "1.0"; Web.minimum = null; Web.mandatory = false;
		// Only files at the top of the folder are deleted; subfolders are left as they are.
		foreach (string f in Directory.GetFiles(Root)) File.Delete(f);
	}
}

/// <summary>What the main menu scene holds, and the statics one run of the app would start with.</summary>
public static class MenuStage
{
	/// <summary>
	/// Drone is the address DroneFixture listens on and --drone points the app at; Web is the base
	/// URL of the WebStand server.
	/// </summary>
	public const string Drone = "127.0.0.7", Web = "http://127.0.0.1:8020";

	/// <summary>
	/// The --inactive value is a single comma-separated string: the two controller objects, then
	/// each panel name prefixed with "MainMenuController/", for example
	/// "MainMenuController/SupportPanel".
	/// </summary>
	static readonly string[] scene =
	{
		"--scene", "provideo_mainmenu", "--drone", Drone, "--web", Web,
		"DronePingCheck", "WiFiConnectionController", "ConnectWifiDrone", "DetectConnectedDrone",
		"StreamingGps17MainMenuController+FirmwareUpdate", "UbloxDownloadMainMenuController+UbloxDownload+FirmwareDownload+AppUpdateCheck",
		"MainMenuController/inflightButtons0=Button+GoToLevel", "MainMenuController=MainMenuController",
		"--set", "MainMenuController.inflightButtons=1", "--set", "StreamingGps17MainMenuController.infographicsGPS=1",
		"--inactive", "StreamingGps17MainMenuController,UbloxDownloadMainMenuController," + string.Join(",", new[] { "SupportPanel", "passwordSetupSuccessful", "changePassword", "firmwareCheck2017", "firmwareCheck2017H",
			"checking2017Firmware", "checking2017HFirmware", "maiden", "fwCheck", "rePairController", "infographicPro", "Infographic2017", "hoverInfo",
			"usingDataMessageToUpdate", "usingDataMessageToStream", "streamingOffline", "streaming2015Online", "streaming2016Online",
			"streaming2017Online", "streamingProOnline", "streamingGPSOnline", "whatIsMyPassword" }.Select(p => "MainMenuController/" + p).ToArray()),
	};

	/// <summary>Host arguments: the options that must come first (--ssid, --pref), the main menu scene, then the rest.</summary>
	public static string[] Menu(string[] first, params string[] then)
	{
		// Concat keeps the order of each array, so the options in first precede the scene and the
		// steps in then (extra objects, --run, --call) follow it; an empty first gives just the
		// scene and then.
		return first.Concat(scene).Concat(then).ToArray();
	}

	/// <summary>The object at that slash path (active or not).</summary>
	public static GameObject At(string path)
	{
		// Matches the full path from the root, so "MainMenuController/maiden" finds only a maiden
		// directly under a root MainMenuController; the result is null when nothing matches, and
		// every call walks all scene objects.
		return Engine.SceneObjects().FirstOrDefault(g => PathOf(g.transform) == path);
	}
	/// <summary>
	/// Recurses up to the root and joins names with "/", so a child menuPanel of the root
	/// MainMenuController gives "MainMenuController/menuPanel".
	/// </summary>
	static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
	/// <summary>
	/// A missing object fails the test with "no &lt;path&gt;" instead of a NullReferenceException;
	/// activeInHierarchy counts an object as inactive when any of its parents is inactive, even if
	/// its own flag is on.
	/// </summary>
	public static bool Active(string path)
	{
		GameObject go = At(path);
		Assert.True(go != null, "no " + path);
		return go.activeInHierarchy;
	}

	/// <summary>Runs frames until the condition holds (at most that many seconds); returns it.</summary>
	public static bool Until(Func<bool> condition, float seconds)
	{
		// The deadline is wall-clock time while each step runs 0.05 s of engine time; the
		// condition is tested once more after the loop, so one that turns true on the last step
		// still returns true, and with zero seconds it is tested without stepping.
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition() && DateTime.Now < end) Engine.Run(0.05f);
		return condition();
	}

	/// <summary>
	/// Fresh puts back the static state that outlives a HostRun.Run in this process, as a new
	/// launch would have it: drone type None, no finished or skipped firmware update, no mandatory
	/// app update, UbloxDownload data null.
	/// </summary>
	public static void Fresh()
	{
		HostRun.NewData();
		ConnectedDroneType.type = ConnectedDroneType.EType.None;
		MainMenuController.fwUpdateComplete = false;
		FirmwareUpdateController.fwUpdateSkipped = false;
		typeof(AppUpdateCheck).GetProperty("mandatoryUpdateIsRequired").SetValue(null, false, null);
		// Invoking the type initializer runs FirmwareDownload's static field initialisers and
		// static constructor again, returning its statics to their declared values.
		typeof(FirmwareDownload).TypeInitializer.Invoke(null, null);
		// Each private static field of these two controllers is replaced with a new instance of
		// its own declared type, which needs that type to be a value type or to have a public
		// parameterless constructor, or CreateInstance throws.
		foreach (Type t in new[] { typeof(UbloxDownloadMainMenuController), typeof(StreamingGps17MainMenuController) })
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic)) f.SetValue(null, Activator.CreateInstance(f.FieldType));
		typeof(UbloxDownload).GetProperty("data").SetValue(null, null, null);
	}
}

[FreshApp]
[Collection("menuCD")]
public class MenuTests : IDisposable
{
	readonly WebStand web;
	readonly DroneFixture drone;
	const string M = "MainMenuController/";

	/// <summary>
	/// xUnit builds a new instance for each test, so this order runs before every test: reset the
	/// server, reset the statics, then start a drone at MenuStage.Drone.
	/// </summary>
	public MenuTests(WebStand web)
	{
		this.web = web;
		web.Clear();
		MenuStage.Fresh();
		drone = new DroneFixture(MenuStage.Drone);
	}

	/// <summary>
	/// Only the drone is disposed here; the WebStand belongs to the collection and lives on.
	/// </summary>
	public void Dispose() { drone.Dispose(); }

	/// <summary>
	/// Finds the first MainMenuController in the scene; before a run there is none and the helpers
	/// below throw.
	/// </summary>
	static MainMenuController Menu() { return UnityEngine.Object.FindObjectOfType<MainMenuController>(); }
	/// <summary>
	/// Reads only the first inflight button, which the scene's --set of inflightButtons=1 gives one
	/// entry.
	/// </summary>
	static bool InflightInteractable() { return Menu().inflightButtons[0].interactable; }
	static string Run(string[] first, params string[] then) { return HostRun.Run(MenuStage.Menu(first, then)); }

	[Fact]
	public void WithoutADroneNetworkTheMenuIsOfflineWithThePasswordLaneOnAFirstRun()
	{
		// With no SSID option and no VirginFlow preference, the menu is expected to keep the
		// password panel up with the menu panel hidden.
		Run(new string[0], "--run", "0.5");
		Assert.True(MenuStage.Active(M + "whatIsMyPassword"));
		Assert.False(MenuStage.Active(M + "menuPanel"));
		Assert.Equal(0f, Menu().offlineGroup.alpha);
		Assert.False(InflightInteractable());

		// The drone is stopped before the second launch, so the drone network name is present but
		// no drone answers, and the menu must show the offline panel and group.
		drone.Drone.Stop();
		Run(new[] { "--pref", "VirginFlow=1", "--ssid", "SKYVIPER2016" }, "--run", "1");
		Assert.False(MenuStage.Active(M + "whatIsMyPassword"));
		Assert.True(MenuStage.Active(M + "streamingOffline") && MenuStage.Active(M + "menuPanel"));
		Assert.Equal(1f, Menu().offlineGroup.alpha);
		Assert.True(MenuStage.Active("UbloxDownloadMainMenuController"));
		Assert.False(InflightInteractable());
	}

	[Fact]
	public void A2015Or2016DroneOnTheNetworkShowsItsOnlineMenuAndMarksTheFirstRun()
	{
		// Two launches without Fresh between them: the first is a 2015 network and sets
		// VirginFlow, the second a 2016 network and sets FirstRun.
		Run(new[] { "--ssid", "SKYVIPER__2015" }, "--run", "1");
		Assert.True(MenuStage.Active(M + "streaming2015Online") && MenuStage.Active(M + "menuPanel"));
		Assert.False(MenuStage.Active(M + "streamingOffline") || MenuStage.Active(M + "whatIsMyPassword"));
		Assert.True(InflightInteractable());
		Assert.Equal(1, PlayerPrefs.GetInt("VirginFlow"));

		Run(new[] { "--ssid", "SKYVIPER2016" }, "--run", "1");
		Assert.True(MenuStage.Active(M + "streaming2016Online") && MenuStage.Active(M + "hoverInfo"));
		Assert.False(MenuStage.Active(M + "streaming2015Online"));
		Assert.Equal(1, PlayerPrefs.GetInt("FirstRun"));
	}

	[Fact]
	public void AProDroneShowsTheMaidenFlightThenChecksTheFirmwareBeforeItsMenu()
	{
		drone.Drone.Model = "2016";
		// Adds a maiden panel with MaidenFlightController and a disabled FirmwareUpdateCheck
		// child, and links the two with --set, so the firmware check waits behind the
		// maiden-flight terms.
		Run(new[] { "--ssid", "SKYVIPERPRO1" }, M + "maiden=MaidenFlightController", M + "maiden/check=FirmwareUpdateCheck", "--set", "FirmwareUpdateCheck.enabled=false",
			"--set", "MaidenFlightController.firmwareUpdateCheck=" + M + "maiden/check", "--run", "0.5");
		Assert.True(MenuStage.Active(M + "maiden"));
		Assert.False(MenuStage.Active(M + "fwCheck") || MenuStage.Active(M + "streamingProOnline"));
		// Accepting the terms lets the flow continue; Until then steps frames for up to 8 real
		// seconds until the pro online panel shows.
		UnityEngine.Object.FindObjectOfType<MaidenFlightController>().AcceptTerms();
		Assert.True(MenuStage.Until(() => MenuStage.Active(M + "streamingProOnline"), 8));
		Assert.False(MenuStage.Active(M + "maiden"));
		Assert.Equal(1, PlayerPrefs.GetInt("MaidenFlight"));

		DroneFixture.EndJsonLink();  // the app starts again
		// Fresh after closing the JSON link makes the second launch start with the same statics a
		// new process would.
		MenuStage.Fresh();

		// The saved MaidenFlight=1 skips the maiden panel, and fwCheck starts inactive, so the
		// menu must reach the online panel and set fwUpdateComplete itself.
		Run(new[] { "--ssid", "SKYVIPERPRO1", "--pref", "MaidenFlight=1" }, M + "fwCheck=FirmwareUpdateCheck", "--inactive", M + "fwCheck");
		Assert.True(MenuStage.Until(() => MenuStage.Active(M + "streamingProOnline"), 8));
		Assert.True(MenuStage.Active(M + "infographicPro") && MainMenuController.fwUpdateComplete);
		Assert.Equal(1, PlayerPrefs.GetInt("FirstRunPro"));
	}

	[Fact]
	public void A2017DroneOnItsDefaultWiFiModeOpensThePasswordChange()
	{
		// No --run step is passed, so all frames here come from Until.
		Run(new[] { "--ssid", "SKYVIPER17_1" });
		Assert.True(MenuStage.Until(() => MenuStage.Active(M + "changePassword"), 8));
		Assert.False(MenuStage.Active(M + "checking2017Firmware") || MenuStage.Active(M + "streaming2017Online"));
	}

	[Fact]
	public void AGpsDroneRunsItsStartUpFlowAndShowsItsMenuOnceTheFirmwareIsCurrent()
	{
		// The saved preferences and the --set skip the GPS drone's terms, infographic and first
		// automatic trip to the inflight scene; 0.3 s is short enough that the GPS online panel
		// has not appeared yet, which the next lines check before waiting for it.
		Run(new[] { "--ssid", "SKYVIPERGPS_1", "--pref", "StreamingGps17MainMenuController.termsAccepted=1", "--pref", "StreamingGps17MainMenuController.infographicSeen=1" },
			"--set", "StreamingGps17MainMenuController.hasGoneToInflightSceneAutomaticallyFirstTime=true", "--run", "0.3");
		Assert.True(MenuStage.Active("StreamingGps17MainMenuController") && InflightInteractable());
		Assert.False(MenuStage.Active(M + "streamingGPSOnline") || MenuStage.Active("UbloxDownloadMainMenuController"));
		Assert.True(MenuStage.Until(() => MenuStage.Active(M + "streamingGPSOnline"), 8));
	}

	[Fact]
	public void GoToSceneLoadsTheConnectedDronesSceneThroughLoading()
	{
		// The output must name the Loading scene and later the 2016 inflight scene; searching the
		// second name from the first one's index checks their order.
		string output = Run(new[] { "--ssid", "SKYVIPER2016" }, "--in", "Loading", "LoadLevel", "--run", "0.5", "--call", "MainMenuController.GoToScene", "--run", "0.5");
		int loading = output.IndexOf("scene: Loading");
		Assert.True(loading >= 0 && output.IndexOf("scene: str2016_inflight", loading) > loading, output);
	}

	[Fact]
	public void ACachedMandatoryAppUpdateKeepsTheDroneUndetectedWithTheWebDownAndShowsItsPrompt()
	{
		const string prompt = "UbloxDownloadMainMenuController/appMandatoryUpdatePromptGameObject";
		// Index 5 of this array holds the cached response, which the second launch replaces while
		// keeping the other options.
		string[] start = { "--pref", "VirginFlow=1", "--ssid", "SKYVIPER2016", "--pref", "AppUpdateCheck.cachedResponse=[\"1.1\",\"1.1\",\"1\"]" };
		// A second --web after the scene's own points the app at port 8199, where the WebStand
		// does not listen, so only the cached response can decide the update.
		Run(start, "--web", "http://127.0.0.1:8199", "--set", prompt + ".activeSelf=false", "--run", "0.5");
		Assert.True(MenuStage.Until(() => MenuStage.Active(prompt), 4));
		Assert.True(MenuStage.Active(M + "streamingOffline") && !InflightInteractable());
		Assert.Equal(ConnectedDroneType.EType.None, ConnectedDroneType.type);

		MenuStage.Fresh();
		start[5] = "AppUpdateCheck.cachedResponse=[\"1.0.0\",\"1.0.0\",\"0\"]";
		// With the second cached response the same offline server does not block detection, and
		// the 2016 online menu with an interactable inflight button must appear.
		Run(start, "--web", "http://127.0.0.1:8199", "--run", "0.5");
		Assert.True(MenuStage.Active(M + "streaming2016Online") && InflightInteractable());
	}

	[Fact]
	public void WhenTheDroneStopsAnsweringTheMenuGoesOfflineAndLooksForTheDroneAgain()
	{
		Run(new[] { "--ssid", "SKYVIPER2016", "--pref", "VirginFlow=1" }, "--run", "0.5");
		Assert.True(InflightInteractable());
		// Once the drone stops answering, the menu goes offline within 3 s but keeps the detected
		// drone type until the network changes.
		drone.Drone.Stop();
		Assert.True(MenuStage.Until(() => MenuStage.Active(M + "streamingOffline"), 3));
		Assert.False(InflightInteractable());
		Assert.Equal(ConnectedDroneType.EType.Streaming2016, ConnectedDroneType.type);

		// Switching to a non-drone network clears the detected type; restoring the name and
		// starting a new Drone with the fixture's data must bring the online menu back within 4 s.
		com.pellato.wifimanager.WiFiManager.Ssid = "HomeNet";
		Assert.True(MenuStage.Until(() => ConnectedDroneType.type == ConnectedDroneType.EType.None, 3));
		com.pellato.wifimanager.WiFiManager.Ssid = "SKYVIPER2016";
		drone.Drone = Drone.Start(MenuStage.Drone, drone.Sd);
		Assert.True(MenuStage.Until(() => InflightInteractable() && MenuStage.Active(M + "streaming2016Online"), 4));
	}

	[Fact]
	public void MobileDataAndFlightModeWarnings()
	{
		// phone is the "--set" flag and wifi the prefix of the Wi-Fi manager's static fields, so
		// each pair sets one of its values before the menu scene is built.
		const string phone = "--set", wifi = "com.pellato.wifimanager.WiFiManager.";
		Run(new[] { "--ssid", "SKYVIPER2016", phone, wifi + "MobileData=true" }, "--run", "0.5");
		Assert.True(MenuStage.Active(M + "usingDataMessageToStream"));
		// Flight mode on top of mobile data must hide the streaming-over-data warning.
		Run(new[] { "--ssid", "SKYVIPER2016", phone, wifi + "MobileData=true", phone, wifi + "FlightMode=true" }, "--run", "0.5");
		Assert.False(MenuStage.Active(M + "usingDataMessageToStream"));

		// The phone's make and model are both in the menu's Android lists, so
		// CheckAndroidMakeAndModel hides infoButton; the three PlatformDependantGameObject calls
		// each print an "open:" line or show the help object.
		string output = Run(new[] { phone, wifi + "Manufacturer=samsung", phone, wifi + "Model=SM-G930F" },
			"--set", "MainMenuController.androidMake=HTC;samsung", "--set", "MainMenuController.androidModel=SM-G930F", "PlatformDependantGameObject",
			"--call", "MainMenuController.CheckAndroidMakeAndModel=MainMenuController/infoButton",
			"--call", "PlatformDependantGameObject.OpenWifi", "--call", "PlatformDependantGameObject.OpenSettings", "--call", "PlatformDependantGameObject.DisplayHelp");
		GameObject roamingHelp = MenuStage.At(M + "infoButton");
		Assert.False(roamingHelp.activeSelf);
		Assert.True(MenuStage.Active("PlatformDependantGameObject/help"));
		Assert.Contains("open: android.settings.WIFI_SETTINGS", output);
		Assert.Contains("open: android.settings.DATA_ROAMING_SETTINGS", output);
		// With mobile data now on, the same make and model check shows the roaming help again;
		// after ChangeDataHandlingBool(true) the data roaming check hides it.
		com.pellato.wifimanager.WiFiManager.MobileData = true;
		Menu().CheckAndroidMakeAndModel(roamingHelp);
		Assert.True(roamingHelp.activeSelf);
		Menu().ChangeDataHandlingBool(true);
		Menu().CheckAndroidDataRoaming(roamingHelp);
		Assert.False(roamingHelp.activeSelf);
	}

	[Fact]
	public void MenuPanelVirginFlowOfflineGroupAndPause()
	{
		// --dump after MenuOpenClose prints the menu animator's state; ResetVirginFlow(false) then
		// keeps the password lane, and OnApplicationPause(true) is expected to store RePairDone.
		string output = Run(new[] { "--pref", "VirginFlow=1" }, "MenuToggle=Image", "--set", "MainMenuController.transform.localPosition.x=5", "--run", "0.3", "--call", "MainMenuController.MenuOpenClose=MenuToggle", "--dump",
			"--call", "MainMenuController.ResetVirginFlow=false", "--run", "0.3", "--call", "MainMenuController.OnApplicationPause=true");
		Assert.Contains("menuAnim active Animator=MenuOpen", output);
		// Opening the menu mirrors the toggle image to an x scale of -1; a second MenuOpenClose
		// turns it back to 1.
		Assert.Equal(-1f, MenuStage.At("MenuToggle").transform.localScale.x);
		Assert.Equal(5f, Menu().transform.localPosition.x);
		Assert.True(MenuStage.Active(M + "whatIsMyPassword"));
		Assert.Equal(1, PlayerPrefs.GetInt("RePairDone"));
		Menu().MenuOpenClose(MenuStage.At("MenuToggle").GetComponent<Image>());
		Assert.Equal(1f, MenuStage.At("MenuToggle").transform.localScale.x);
		// ResetVirginFlow(true) plus 0.3 s of frames must swap the password lane for the offline
		// panel.
		Menu().ResetVirginFlow(true);
		Engine.Run(0.3f);
		Assert.True(MenuStage.Active(M + "streamingOffline") && !MenuStage.Active(M + "whatIsMyPassword"));
	}

	[Fact]
	public void AppUpdateCheckAgainstTheVersionServerAndItsCache()
	{
		// Each call launches a new host with only TestAppUpdateCheck against the given URL, clicks
		// its server button, waits 1.5 s and dumps the GUI text; the lambda's web parameter is
		// that URL, not the fixture.
		Func<string, string> check = web => HostRun.Run("--web", web, "TestAppUpdateCheck+AppUpdateCheck",
			"--call", "GUI.Click=Check server for available update", "--run", "1.5", "--dump");
		Assert.Contains("gui Label=\"Server check completed - result=NoUpdateAvailable\"", check(MenuStage.Web));
		// Version 1.1 with minimum 1.0 reports an optional update; raising the minimum to 1.1
		// makes it mandatory.
		web.Web.version = "1.1"; web.Web.minimum = "1.0";
		Assert.Contains("result=OptionalUpdateAvailable", check(MenuStage.Web));
		web.Web.minimum = "1.1";
		Assert.Contains("result=MandatoryUpdateAvailable", check(MenuStage.Web));
		// Checked right after the mandatory result: while a mandatory update is pending, a drone
		// network name is not detected as a drone.
		Assert.Equal(ConnectedDroneType.EType.None, ConnectedDroneType.DetectFromSsid("SKYVIPER2016"));

		// Nothing listens on port 8029, so the server check fails.
		string output = check("http://127.0.0.1:8029");
		Assert.Contains("gui Label=\"Server check failed\"", output);
		// The run without --web still reads the cached response, which the earlier mandatory
		// server reply left behind, and the store button prints the store page it opens.
		output = HostRun.Run("TestAppUpdateCheck+AppUpdateCheck", "--call", "GUI.Click=Check cached response for available update",
			"--call", "GUI.Click=Go to store", "--run", "0.1", "--dump");
		Assert.Contains("Cached response check completed - result=MandatoryUpdateAvailable", output);
		Assert.Contains("open: market://details?id=com.example.droneapp", output);
	}

	[Fact]
	public void SmallMenuHelpersOpenLinksShowTheBuildAndFollowTheNetwork()
	{
		// One run holds all the small helpers: two link openers, the build label, the help panel,
		// the flight manual button and a Pinger with one success target.
		string output = HostRun.Run("--ssid", "SKYVIPER_1", "--web", MenuStage.Web, "Hyperlink", "OpenWebPage", "BuildNumberDisplay", "HelpPanelController",
			"FlightManualButtonController+Button+GoToLevel", "Pinger", "--set", "Pinger.m_OnSuccess=1", "--set", "Hyperlink.link=https://example.org/manual",
			"--run", "0.5", "--call", "Hyperlink.OpenLink", "--call", "OpenWebPage.OpenPage", "--dump");
		Assert.Contains("open: https://example.org/manual", output);
		Assert.Contains("open: http://www.toycompany.example/sites/product/index.html", output);
		Assert.Contains("/BuildNumberDisplay/text active Text=\"Build: " + Application.version + "\"", output);
		// The dump must list the help panel's iOS child as inactive.
		Assert.Contains("/HelpPanelController/iOS inactive", output);
		Assert.False(UnityEngine.Object.FindObjectOfType<FlightManualButtonController>().GetComponent<Button>().interactable);
		Assert.True(MenuStage.Active("Pinger/m_OnSuccess0"));
	}
}
