using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TrueNorth.Geographic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The drone on 127.0.0.5; the app asks for telemetry 5 times a second, as in its test mode (JSONInstance.TestMode).</summary>
public class HudDrone : DroneFixture
{
	/// <summary>
	/// The single Drone for the whole class; Dispose stops it and deletes its SD folder only after
	/// the last test.
	/// </summary>
	public HudDrone() : base("127.0.0.5") { }
}

/// <summary>Area G: the in-flight HUD, the GPS drone's status and the Pro series screens.</summary>
[FreshApp]
public class HudTests : IClassFixture<HudDrone>
{
	const string Pro = "ProSeries", Gps = "StreamingGPS";
	/// <summary>
	/// The same Drone object in every test, so state set by one test stays unless another test
	/// changes it.
	/// </summary>
	readonly Drone drone;

	public HudTests(HudDrone fixture) { drone = fixture.Drone; }

	/// <summary>
	/// GetInstance rather than GetInstanceIfExists, since Run needs an instance to set the
	/// telemetry rate on.
	/// </summary>
	static JSONInstance App { get { return JSONInstance.GetInstance(); } }

	/// <summary>The app's scene on this drone type: the drone's address, the type, the telemetry pump, then the rest.</summary>
	static string Run(string type, params string[] args)
	{
		// Reflection sets the private TELEMETRY_FREQUENCY on the singleton before each host run,
		// so telemetry is asked for every 0.2 s.
		typeof(JSONInstance).GetField("TELEMETRY_FREQUENCY", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(JSONInstance.GetInstance(), 0.2f);
		// The type is forced instead of detected from an SSID, so a run needs --ssid only when a
		// screen reads it.
		return HostRun.Run(new[] { "--drone", "127.0.0.5", "--set", "ConnectedDroneType.type=" + type, "JSONManager" }.Concat(args).ToArray());
	}

	/// <summary>Changes the drone's state and runs frames until the app's telemetry shows it.</summary>
	void Then(Action<Drone> change, Func<JSONInstance, bool> shown)
	{
		// Made under lock(drone), the same lock every other Drone read and write in this class
		// takes.
		lock (drone) change(drone);
		// Allows up to 10 s of wall-clock time for the change to reach telemetry.
		Wait(() => shown(App), 10);
	}

	/// <summary>The drone in this state, seen by the app's telemetry before the scene under test starts.</summary>
	void Fly(string type, Action<Drone> state, Func<JSONInstance, bool> shown)
	{
		// The model matches the forced type: gps for StreamingGPS, and the 2016 layout for any
		// other type.
		lock (drone) drone.Model = type == Gps ? "gps" : "2016";
		Run(type);
		// TelemetryValid is also required, so a default field value that happens to match cannot
		// pass before telemetry has arrived.
		Then(state, a => a.TelemetryValid && shown(a));
	}

	static void Wait(Func<bool> done, double seconds = 5)
	{
		var clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < seconds) Engine.Run(0.05f);
		Assert.True(done());
	}
	T Of<T>(Func<Drone, T> f) { lock (drone) return f(drone); }

	/// <summary>The object at that path from a root object, active or not.</summary>
	static GameObject Obj(string path)
	{
		// Splits at the first '/' only. For example "S/compassEnd" finds the root object S, then
		// compassEnd below it.
		string[] parts = path.Split(new[] { '/' }, 2);
		GameObject root = Engine.SceneObjects().First(g => g.transform.parent == null && g.name == parts[0]);
		// Transform.Find also finds inactive children, so panels hidden with --inactive can still
		// be checked.
		return parts.Length == 1 ? root : root.transform.Find(parts[1]).gameObject;
	}
	static T Get<T>(string path) where T : Component { return Obj(path).GetComponent<T>(); }
	static string Text(string path) { return Get<Text>(path).text; }
	static string Tmp(string path) { return Get<TMPro.TextMeshProUGUI>(path).text; }
	static bool On(string path) { return Obj(path).activeSelf; }
	/// <summary>
	/// For example, Under("P", "a", "b") gives "P/a,P/b", the comma list that --inactive takes.
	/// </summary>
	static string Under(string root, params string[] children) { return string.Join(",", children.Select(c => root + "/" + c)); }
	/// <summary>
	/// The 1e-5 tolerance allows for float telemetry coordinates being compared with the doubles
	/// given to the Drone.
	/// </summary>
	static bool Near(float a, double b) { return Math.Abs(a - b) < 1e-5; }

	// ---- 10. the phone's position, TestMagVar (9), the small screens; 6. the notification queue ----

	[Fact]
	public void GpsShowsThePhonePositionInDegreesMinutesSecondsWithItsHemispheres()
	{
		string output = HostRun.Run("--location", "-33.8688,151.2093", "GPS", "--run", "0.1", "--dump");
		// Worked through: a negative latitude gives S, and 0.8688 × 60 = 52.128 minutes, with
		// 0.128 × 60 = 7.68 seconds.
		Assert.Contains("Text=\"S 33° 52' 7.68\"\nE 151° 12' 33.50\"\"", output.Replace("\r", ""));
		output = HostRun.Run("--location", "51.5,-0.125", "GPS", "--run", "0.1", "--dump");
		// 0.125 × 60 = 7.5 minutes, that is 7' 30.00"; the negative longitude gives W.
		Assert.Contains("Text=\"N 51° 30' 0.00\"\nW 0° 7' 30.00\"\"", output.Replace("\r", ""));
	}

	[Fact]
	public void TestMagVarShowsTheDeclinationOfThePositionTypedIn()
	{
		string output = HostRun.Run("TestMagVar", "--call", "GUI.Type=Latitude,-33.8688", "--call", "GUI.Type=Longitude,151.2093", "--call", "GUI.Click=Calculate", "--run", "0.05", "--dump");
		// The expected value comes from the same MagVar call. Degrees become radians through
		// 0.0174532925, the OLE date plus 2415018.5 gives the Julian day, and 57.29578 turns the
		// result back into degrees.
		double expected = 57.29578 * new MagVar().SGMagVar(0.0174532925f * -33.8688f, 0.0174532925f * 151.2093f, 0.84f, (long)(DateTime.Now.ToOADate() + 2415018.5), 10, null);
		string shown = output.Split('\n').Last(l => l.StartsWith("gui Label=")).Trim();
		// Substring(11) drops the 10-character "gui Label=" and one more character, and Trim
		// removes any quotes left; the comparison is to 3 decimal places.
		Assert.Equal(expected, double.Parse(shown.Substring(11).Trim('"'), CultureInfo.InvariantCulture), 3);
	}

	[Fact]
	public void ControlsButtonShowsTheHelpOfTheConnectedDroneType()
	{
		ConnectedDroneType.type = ConnectedDroneType.EType.ProSeries;
		string output = HostRun.Run("ControlsButton", "--inactive", "controls2016,controlsPro,controls2017,controlsGPS", "--click", "ControlsButton", "--dump");
		// After the click only the ProSeries help is active; the GPS help stays hidden.
		Assert.Contains("/ControlsButton/controlsPro active", output);
		Assert.Contains("/ControlsButton/controlsGPS inactive", output);
		ConnectedDroneType.type = ConnectedDroneType.EType.None;
	}

	[Fact]
	public void IldSliderMovesTheEyeViewsApartAndMatchHeightWithWidthSquaresTheRect()
	{
		HostRun.Run("ILDController", "--set", "ILDController.leftEye.anchoredPosition=-100,5", "--set", "ILDController.rightEye.anchoredPosition=100,5",
			"--run", "0.05", "--set", "Slider.maxValue=30", "--set", "Slider.value=12", "--run", "0.05");
		// Slider value 12 moves each eye 12 further out: -100 becomes -112 and 100 becomes 112,
		// with y unchanged.
		Assert.Equal(new Vector2(-112, 5), Get<RectTransform>("ILDController/leftEye").anchoredPosition);
		Assert.Equal(new Vector2(112, 5), Get<RectTransform>("ILDController/rightEye").anchoredPosition);
		string output = HostRun.Run("MatchHeightWithWidthUI", "--set", "RectTransform.sizeDelta=300,100", "--run", "0.05", "--call", "RectTransform.get_sizeDelta");
		// The height follows the width, so 300 × 100 becomes 300 × 300.
		Assert.Contains("call: RectTransform.get_sizeDelta = (300.0, 300.0)", output);
	}

	[Fact]
	public void DebugMessageControllerShowsACopyOfTheNextMessageAtEachPress()
	{
		string output = HostRun.Run("D=DebugMessageController", "--set", "D.MessagesToShow=3", "--run", "0.05",
			"--call", "GUI.Click=next message", "--run", "0.05", "--call", "GUI.Click=next message", "--run", "0.05", "--dump");
		// Each press shows a clone of the next message and hides the previous clone, while the
		// template objects stay inactive.
		Assert.Contains("/D/MessagesToShow0(Clone) inactive", output);
		Assert.Contains("/D/MessagesToShow1(Clone) active", output);
		Assert.Contains("/D/MessagesToShow1 inactive", output);
	}

	[Fact]
	public void NotificationQueueShowsOneAtATimeLowestPriorityNumberFirst()
	{
		string output = HostRun.Run("NotificationQueue", "CanvasGroup", "Image", "--run", "0.05", "--call", "NotificationQueue.Add=CanvasGroup,20",
			"--call", "NotificationQueue.Add=Image,10", "--run", "0.05", "--dump", "--call", "NotificationQueue.Remove=Image", "--run", "0.05", "--dump");
		// Splitting at the root's dump line separates the two dumps; dumps[0] holds only what was
		// printed before the first one.
		string[] dumps = output.Split(new[] { "/NotificationQueue active" }, StringSplitOptions.None);
		// Image, at priority 10, shows before CanvasGroup at 20.
		Assert.True(dumps[1].Contains("/CanvasGroup inactive") && dumps[1].Contains("/Image active"));
		Assert.True(dumps[2].Contains("/CanvasGroup active") && dumps[2].Contains("/Image inactive"));
		// Calling Add in the test continues the host's scene; priority 5 puts Image ahead of the
		// CanvasGroup now shown.
		GameObject a = Obj("CanvasGroup"), b = Obj("Image");
		Get<NotificationQueue>("NotificationQueue").Add(b, 5);   // back, and ahead of the one shown
		Assert.True(b.activeSelf && !a.activeSelf);
		b.SetActive(false);                                      // it faded out by itself: the next one shows
		// One step is enough for the queue to notice the object went inactive.
		Engine.Step(0.02f);
		Assert.True(a.activeSelf);
	}

	// ---- 1. battery ----

	[Fact]
	public void BatteryShowsTheProTableInItsColourAndQueuesTheWarningAfterFiveSeconds()
	{
		Fly(Pro, d => d.Battery = 35, a => a.Telemetry_Power == 35);
		Run(Pro, "NotificationQueue", "B=BatteryIndicatorUI", "--set", "B.isPro=true", "--set", "B.indicationGameObjects=4", "--set", "B.green=0,1,0",
			"--set", "B.orange=1,0.5,0", "--set", "B.red=1,0,0", "--inactive", "B/batteryWarning", "--run", "4.6");
		// For the Pro type, telemetry power 35 shows 20%, in orange, with only the first of four
		// indicators on.
		Assert.Equal("20%", Text("B/percent"));
		Assert.Equal(new Color(1, 0.5f, 0), Get<Text>("B/percentIcon").color);
		Assert.True(On("B/indicationGameObjects0") && !On("B/indicationGameObjects1") && !On("B/batteryWarning"));
		Engine.Run(0.6f);
		// The extra 0.6 s passes five seconds, so the warning is now queued and shown.
		Assert.True(On("B/batteryWarning"));
		Assert.Equal(11, Get<BatteryIndicatorUI>("B").checkPercentage);
	}

	[Fact]
	public void BatteryOutsideProIsLinearAndTheShownPercentNeverRises()
	{
		Fly(Pro, d => d.Battery = 39, a => a.Telemetry_Power == 39);
		// isPro is left unset here, so the Pro drone type alone does not pick the Pro table.
		Run(Pro, "B=BatteryIndicatorUI", "--set", "B.indicationGameObjects=4", "--run", "0.05");
		Assert.Equal("75%", Text("B/percent"));
		Assert.True(On("B/indicationGameObjects2"));
		Then(d => d.Battery = 41, a => a.Telemetry_Power == 41);
		Engine.Run(0.05f);
		// Power 41 would give more than 75%, but the shown percent stays at 75% while the
		// indicator moves to the fourth object.
		Assert.Equal("75%", Text("B/percent"));
		Assert.True(On("B/indicationGameObjects3"));
	}

	// ---- 2. altitude, vertical speed, distance, units ----

	[Fact]
	public void AltitudeAndClimbSpeedInTheUnitsSettingAndTheFlightsMaxAltitude()
	{
		// A fresh data folder, so IS_METERS and the other prefs start unset.
		HostRun.NewData();
		Fly(Pro, d => d.Altitude = 1000, a => a.Telemetry_Altitude == 1000);
		Run(Pro, "--pref", "IS_METERS=1", "UnitsSettingsUi", "V=VerticalSpeedIndicatorUI+Image", "--set", "V/controller.enabled=false", "--run", "0.05");
		Then(d => d.Altitude = 1010, a => a.Telemetry_Altitude == 1010);   // a slow climb: 10 cm a sample (0.2 s)
		Engine.Run(0.05f);
		Assert.Equal("1.14", Text("V/value"));
		// Altitude 1010 shows as 10.1 m, and 400 below shows as 4.0.
		Assert.Equal("10.1", Text("V/currentAltitiude"));
		Assert.Equal("m", Text("V/UnitText"));
		Then(d => d.Altitude = 400, a => a.Telemetry_Altitude == 400);
		Engine.Run(0.05f);
		Assert.Equal("4.0", Text("V/currentAltitiude"));
		// maxAltitude keeps the 10.1 m peak after the drop to 4.0.
		Assert.Equal(10.1f, Get<LiveViewPost2015Controller>("V/controller").maxAltitude, 3);
	}

	[Fact]
	public void VerticalSpeedShowsZeroBeforeTelemetryArrives()
	{
		HostRun.Run("V=VerticalSpeedIndicatorUI+Image", "--set", "V/controller.enabled=false");
		// With an update frequency of zero, the next step still shows 0.00 and an empty fill.
		App.Telemetry_UpdateFrequency = 0;
		Engine.Step(0.02f);
		Assert.Equal("0.00", Text("V/value"));
		Assert.Equal(0f, Get<Image>("V").fillAmount);
	}

	[Fact]
	public void DistanceFromTheFenceCentreInFeetThenMetres()
	{
		HostRun.NewData();
		Fly(Pro, d => { d.GpsPacket = "position"; d.GpsSats = 7; d.Altitude = 3000; d.Latitude = 51.374935; },
			a => a.Telemetry_GPS_NumSats == 7 && a.Telemetry_Altitude == 3000 && Near(a.Telemetry_GPS_LAT, 51.374935));
		Then(d => { d.GpsPacket = "home"; d.HomeLatitude = 51.374935; d.HomeLongitude = d.Longitude; }, a => a.Telemetry_GPS_home_set && Near(a.Telemetry_GPS_home_LAT, 51.374935));
		Then(d => { d.GpsPacket = "position"; d.Latitude = 51.375835; }, a => Near(a.Telemetry_GPS_LAT, 51.375835));   // 100 m north, 30 m up
		Run(Pro, "G=GeofenceRadiusSetting", "InflightMapController", "F=FenceRadiusController", "UnitsSettingsUi", "D=DistanceIndicatorUI",
			"--set", "F.settingGameObject=G", "--set", "F.mavlinkFlightComms=none", "--inactive", "F/mavlinkFlightComms,G/mavlinkFlightComms", "--run", "0.1");
		// From home, 100 m north and 30 m up is about 104.4 m in a straight line, shown as 342 ft,
		// and 104 m after ChangeUnits.
		Assert.Equal("342", Text("D/numberText"));
		Assert.Equal("ft", Text("D/unitsText"));
		Get<UnitsSettingsUi>("UnitsSettingsUi").ChangeUnits();
		Engine.Step(0.02f);
		Assert.Equal("104", Text("D/numberText"));
		Assert.Equal("m", Text("D/unitsText"));
		// ChangeUnits switched to metres and saved IS_METERS as 1.
		Assert.Equal(1, PlayerPrefs.GetInt("IS_METERS"));
	}

	// ---- 3. flight time ----

	[Fact]
	public void FlightTimeCountsWhileFlyingAndLandingLogsTheFlightAndResetsTheCounters()
	{
		HostRun.NewData();
		Fly(Pro, d => d.TakeoffState = 2, a => a.Telemetry_TakeoffState == 2);
		Run(Pro, "T=FlightTimeUI", "--set", "T/controllerpost2015.enabled=false", "--set", "T/controllerpost2015.photosTakenDuringFlight=3", "--run", "2.1");
		// TakeoffState 2 counts as flying for this type, and 2.1 s shows as 00:02.
		Assert.Equal("00:02", Text("T/timeText"));
		// Cleared before landing, so the check below shows that landing set it again.
		App.resetDistanceTravelled = false;
		Then(d => d.TakeoffState = 0, a => a.Telemetry_TakeoffState == 0);
		Engine.Run(0.05f);
		Assert.Equal("00:00", Text("T/timeText"));
		FlightActivity flight = FlightActivityController.flightActivity[0];
		// Real time also passes while waiting for telemetry, so the logged time is accepted
		// anywhere from 2 to 4 s.
		Assert.InRange(flight.flightTime, 2f, 4f);
		Assert.Equal(3, flight.picturesTaken);
		Assert.True(File.Exists(Path.Combine(HostRun.Data, "FlightActivity.viper")) && App.resetDistanceTravelled);
		Assert.Equal(0, Get<LiveViewPost2015Controller>("T/controllerpost2015").photosTakenDuringFlight);
	}

	[Fact]
	public void TheGpsDroneFliesFromTakeoffState1AndItsMavlinkLogIsSavedOnLanding()
	{
		// The GPS drone counts TakeoffState 1 as flying.
		Fly(Gps, d => d.TakeoffState = 1, a => a.Telemetry_TakeoffState == 1);
		// MavlinkFlightComms logs a line a second of real time from the start, so the flight lasts past its first lines.
		Run(Gps, "MavlinkFlightComms", "T=FlightTimeUI", "--set", "T/controllerpost2015.enabled=false", "--run", "3.1");
		Assert.Equal("00:03", Text("T/timeText"));
		Then(d => d.TakeoffState = 0, a => a.Telemetry_TakeoffState == 0);
		Engine.Run(0.05f);
		// Single() requires exactly one log_*.txt in this test's data folder.
		Assert.Contains("\"HEARTBEAT\"", File.ReadAllText(Directory.GetFiles(HostRun.Data, "log_*.txt").Single()));
	}

	// ---- 4. signal ----

	[Fact]
	public void SignalBarsFromRfAndWifiStrengthAndTheGpsStatus()
	{
		Fly(Pro, d => { d.RfStrength = 20; d.WifiStrength = 200; d.GpsPacket = "position"; d.GpsSats = 7; d.GpsStrength = 30; d.TakeoffState = 2; },
			a => a.Telemetry_RF_Strength == 20 && a.Telemetry_Strength == 200 && a.Telemetry_GPS_NumSats == 7 && a.Telemetry_GPS_Strength == 30 && a.Telemetry_TakeoffState == 2);
		// bars builds arguments such as "w/b0=Image" that create five Image objects under a root,
		// and list joins their paths with ';' for indicationGameObjects.
		Func<string, string[]> bars = root => Enumerable.Range(0, 5).Select(i => root + "/b" + i + "=Image").ToArray();
		Func<string, string> list = root => string.Join(";", Enumerable.Range(0, 5).Select(i => root + "/b" + i));
		// Three WiFiIndicatorUI objects: Wifi uses w's bars; Gps sets isGPS and uses g's; NoSats
		// sets isGPS and TextMeshPro, has no satellite or text objects, and uses h's.
		Run(Pro, bars("w").Concat(bars("g")).Concat(bars("h")).Concat(new[] { "R=RFIndicatorUI", "--set", "R.mavlinkComms=none", "--inactive", "R/mavlinkComms", "--set", "R.indicationGameObjects=5",
			"Wifi=WiFiIndicatorUI", "--set", "Wifi.indicationGameObjects=" + list("w"), "Gps=WiFiIndicatorUI", "--set", "Gps.isGPS=true",
			"--set", "Gps.indicationGameObjects=" + list("g"), "NoSats=WiFiIndicatorUI", "--set", "NoSats.isGPS=true", "--set", "NoSats.UseTextMeshPro=true", "--set", "NoSats.gpsSatsPro=none", "--set", "NoSats.textpro=none",
			"--set", "NoSats.indicationGameObjects=" + list("h"), "--run", "1.1" }).ToArray());
		Assert.True(On("R/indicationGameObjects2") && !On("R/indicationGameObjects4"));
		Assert.True(On("w/b2") && !On("w/b3"));
		Assert.True(On("g/b1") && !On("g/b2"));
		Assert.True(On("h/b1") && !On("h/b2"));   // with no satellite count or hold text
		Assert.Equal("7", Text("Gps/gpsSats"));
		Assert.Equal("GPS Hold: ON", Text("Gps/text"));
		Assert.Equal(new Color(0, 1, 0), Get<Text>("Gps/text").color);
		// The first GPS bar is coloured (1, 0.65, 0).
		Assert.Equal(new Color(1, .65f, 0), Get<Image>("g/b0").color);
	}

	[Fact]
	public void TheGpsDronesRfBarsComeFromMavlinkAndDropWhenItsTxIsNotPaired()
	{
		Fly(Gps, d => { d.RfStrength = 31; d.TxPaired = true; }, a => a.Telemetry_RF_Strength == 31);
		// For the GPS type the RF bars are driven through MavlinkFlightComms; RF 31 lights all
		// five.
		Run(Gps, "MavlinkFlightComms", "R=RFIndicatorUI", "--set", "R.indicationGameObjects=5", "--run", "1.15");
		Assert.True(On("R/indicationGameObjects4"));
		lock (drone) drone.TxPaired = false;
		Engine.Run(1.6f);
		// Within 1.6 s of the TX unpairing, only the first bar is still on.
		Assert.True(On("R/indicationGameObjects0") && !On("R/indicationGameObjects4"));
		// Restored because the next test that uses this shared Drone expects a paired TX.
		lock (drone) drone.TxPaired = true;
	}

	// ---- 5. flight mode and its messages ----

	[Fact]
	public void FlightModeTextAndTheManualModePromptQueuedOnceUntilItResets()
	{
		Fly(Pro, d => d.TakeoffState = 2, a => a.Telemetry_TakeoffState == 2);
		Run(Pro, "NotificationQueue", "F=FlightModeText", "M=ManualModeWarning", "P=ManualModePromptReset", "--set", "M.manualModePrompt=P",
			"--set", "M.manualModeMessage=2", "--inactive", "P", "--run", "0.05");
		Assert.Equal("Auto Flight", Text("F/text"));
		Then(d => d.TakeoffState = 3, a => a.Telemetry_TakeoffState == 3);
		Engine.Run(0.05f);
		Assert.Equal("Manual Flight", Text("F/text"));
		Assert.True(On("P") && On("M/manualModeMessage0") && !On("M/manualModeMessage1"));   // from flight
		// After 3.05 s the prompt has closed, but displayMessage stays true, so the prompt is not
		// queued again until landing resets it.
		Engine.Run(3.05f);
		Assert.False(On("P"));
		Assert.True(Get<ManualModeWarning>("M").displayMessage);
		Then(d => d.TakeoffState = 0, a => a.Telemetry_TakeoffState == 0);
		Engine.Run(0.05f);
		// On the ground the mode text is empty and its background is hidden.
		Assert.Equal("", Text("F/text"));
		Assert.False(Get<Image>("F/background").enabled);
		Then(d => d.TakeoffState = 3, a => a.Telemetry_TakeoffState == 3);   // from the ground
		Engine.Run(0.05f);
		Assert.True(On("P") && On("M/manualModeMessage1") && !On("M/manualModeMessage0"));
	}

	[Fact]
	public void HeadFreeModeShowsItsToastsAndTheIconFlashesUntilTheDroneFollows()
	{
		Fly(Pro, d => d.HeadfreeMode = false, a => !a.Telemetry_HeadfreeMode);
		Run(Pro, "NotificationQueue", "H=HeadlessMessage", "off=CanvasGroup", "--set", "H.OffMessageGameObject=off", "I=HeadlessModeIcon",
			"--set", "I.activeColour=0,1,0", "--set", "I.inactiveColour=0.5,0.5,0.5", "--run", "0.05");
		var icon = Get<HeadlessModeIcon>("I");
		Assert.Equal(icon.inactiveColour, icon.image.color);
		// Pressing the icon and sending the command; until telemetry reports headfree mode, the
		// icon alternates between two colours.
		icon.HandleButtonPressed();
		App.Call_enterHeadfreeMode();
		var seen = new System.Collections.Generic.HashSet<Color>();
		for (int i = 0; i < 12; i++) { Engine.Step(0.05f); seen.Add(icon.image.color); }
		Assert.Equal(2, seen.Count);   // flashing while the drone has not switched yet
		Then(d => { }, a => a.Telemetry_HeadfreeMode);
		Engine.Run(0.05f);
		Assert.Equal(icon.activeColour, icon.image.color);
		Assert.True(On("H/messageGameObject"));
		// The toast hides itself within 3.1 s.
		Engine.Run(3.1f);
		Assert.False(On("H/messageGameObject"));
		App.Call_leaveHeadfreeMode();
		Then(d => { }, a => !a.Telemetry_HeadfreeMode);
		Engine.Run(0.05f);
		// Leaving headfree mode shows the off toast.
		Assert.True(On("off"));
	}

	[Fact]
	public void TheGpsDronesModeNameCalibrationPanelsLowBatteryRtlAndGpsHold()
	{
		// Flight mode 5 and a pre-arm compass text; the flags value is passed to the Drone as it
		// stands.
		Fly(Gps, d => { d.TakeoffState = 2; d.FlightMode = 5; d.StatusText = "PreArm: Check mag field"; d.EkfFlags = 0x33F; }, a => a.Telemetry_TakeoffState == 2);
		Run(Gps, "MavlinkFlightComms", "NotificationQueue", "C=CalibrationController", "M=GPSFlightMode", "H=GPSHoldMessage", "--set", "H.isGPS=true",
			"--inactive", "C/calibration,C/lowBatteryRTL", "--run", "0.8");
		Assert.Equal("GPS", Tmp("M/modeText"));
		Assert.True(On("C/calibration") && !On("C/accelerometerCalibration"));
		Assert.Equal("TXT_GPSHoldOn", Text("H/text"));
		Assert.True(On("H/messageGameObject"));
		// A low-battery text with mode 6 shows RTL and the low-battery RTL panel.
		lock (drone) { drone.StatusText = "Low battery"; drone.FlightMode = 6; }
		Engine.Run(0.8f);
		Assert.Equal("RTL", Tmp("M/modeText"));
		Assert.True(On("C/lowBatteryRTL") && !On("C/calibration"));
		lock (drone) drone.FlightMode = 5;   // the pilot takes back control
		Engine.Run(0.8f);
		Assert.True(On("C/lowBatteryRTLCancelled") && !On("C/lowBatteryRTL"));
		lock (drone) drone.StatusText = "3D Accel calibration needed";
		Engine.Run(0.8f);
		// A 3D accel text opens the accelerometer calibration panel.
		Assert.True(On("C/accelerometerCalibration"));
	}

	[Fact]
	public void CompassStripMovesToTheDronesHeading()
	{
		Fly(Pro, d => d.Magnetometer = 90, a => a.Telemetry_MAG_Y == 90);
		Run(Pro, "CompassController", "--run", "2");
		// The full position for 90° is 90/360 × -642 = -160.5; the range accepts anything from
		// -130 to that value.
		Assert.InRange(Get<CompassController>("CompassController").transform.localPosition.x, -160.5f, -130f);   // toward 90° of 360 along -642
	}

	// ---- 7. link lost ----

	[Fact]
	public void LinkLostShowsTheDronePanelOffItsNetworkAndTheTxPanelWithoutRf()
	{
		Fly(Pro, d => d.RfStrength = 0, a => a.Telemetry_RF_Strength == 0);
		// RF 0 while the phone is on the drone's SSID.
		Run(Pro, "--ssid", "SKYVIPERPRO_1234", "D=Disconnect", "--set", "D.mavlinkComms=none", "--inactive", "D/mavlinkComms,D/droneDisconnect,D/txDisconnect", "--run", "0.05");
		Get<Disconnect>("D").SendMessage("CheckWiFi");   // what it repeats every second from 5 s on
		Get<Disconnect>("D").SendMessage("CheckTX");
		Assert.True(On("D/txDisconnect") && !On("D/droneDisconnect"));
		com.pellato.wifimanager.WiFiManager.Ssid = "HomeNet";
		Get<Disconnect>("D").SendMessage("CheckWiFi");
		// Once the phone is on another network, the drone panel replaces the TX panel.
		Assert.True(On("D/droneDisconnect") && !On("D/txDisconnect") && !On("D/lowBatteryWarning"));
		// Restored for later tests on the shared Drone.
		lock (drone) drone.RfStrength = 31;
	}

	[Fact]
	public void TheGpsDroneWaitsForItsTxBeforeShowingItLost()
	{
		Fly(Gps, d => { d.RfStrength = 31; d.TxPaired = false; }, a => true);
		// Set before the run. CheckTX then shows nothing while the TX has never paired, and shows
		// the TX panel only after it has paired and then dropped.
		Disconnect.SetToWaitForStreamingWithGpsTxConnection(true);
		Run(Gps, "--ssid", "SKYVIPERGPS_1", "MavlinkFlightComms", "D=Disconnect", "--set", "D.isGps=true", "--inactive", "D/droneDisconnect,D/txDisconnect", "--run", "0.7");
		var check = Get<Disconnect>("D");
		check.SendMessage("CheckTX");
		Assert.False(On("D/txDisconnect"));
		lock (drone) drone.TxPaired = true;
		Engine.Run(0.7f);
		check.SendMessage("CheckTX");
		lock (drone) drone.TxPaired = false;
		Engine.Run(0.7f);
		check.SendMessage("CheckTX");
		Assert.True(On("D/txDisconnect"));
		// Restored for later tests on the shared Drone.
		lock (drone) drone.TxPaired = true;
	}

	// ---- 8. return to home ----

	[Fact]
	public void ReturnToHomeIsPossibleOnceHomeIsSetAndItsButtonFlashesUntilTheDroneReturns()
	{
		Fly(Pro, d => { d.GpsPacket = "position"; d.GpsSats = 0; d.TakeoffState = 2; d.ReturnToHome = false; },
			a => a.Telemetry_GPS_NumSats == 0 && !a.Telemetry_GPS_home_set && a.Telemetry_TakeoffState == 2 && !a.Telemetry_ReturnToHomeMode);
		Run(Pro, "NotificationQueue", "InflightMapController", "I=ReturnToHomeIcon", "M=ReturnToHomeMessage");
		Button button = Get<ReturnToHomeIcon>("I").button;
		// Two distinct sprites let the test tell, by reference, which one the button shows as
		// highlighted.
		Func<Sprite> sprite = () => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
		Sprite highlighted = sprite(), pressed = sprite();
		button.spriteState = new SpriteState { highlightedSprite = highlighted, pressedSprite = pressed };
		Engine.Run(0.05f);
		// With no satellites and no home yet, the button stays disabled.
		Assert.False(button.interactable);
		// The home packet comes first, then position with 7 satellites, so both home set and
		// satellite count are in telemetry.
		Then(d => { d.GpsSats = 7; d.GpsPacket = "home"; }, a => a.Telemetry_GPS_home_set);
		Then(d => d.GpsPacket = "position", a => a.Telemetry_GPS_NumSats == 7);
		Engine.Run(0.05f);
		Assert.True(button.interactable);
		Assert.Same(highlighted, button.spriteState.highlightedSprite);
		Get<ReturnToHomeIcon>("I").HandleButtonPressed();
		Get<InflightMapController>("InflightMapController").CallReturnToHome();
		Engine.Step(0.02f);
		Assert.Same(pressed, button.spriteState.highlightedSprite);   // flashing, waiting for the drone
		Then(d => { }, a => a.Telemetry_ReturnToHomeMode);
		Engine.Run(0.05f);
		Assert.Same(pressed, button.spriteState.highlightedSprite);
		Assert.True(On("M/messageGameObject"));
		// Auto land ends RTL mode and lands, after which the message hides and the button is
		// disabled.
		App.Call_autoLand();
		Then(d => { }, a => !a.Telemetry_ReturnToHomeMode && a.Telemetry_TakeoffState == 0);
		Engine.Run(0.05f);
		Assert.False(On("M/messageGameObject") || button.interactable);
	}

	[Fact]
	public void ReturnToPilotSendsHomeOnceTheDroneIsLocatedAndAPointTwoMetresTowardTheDrone()
	{
		// Dated 2017-10-01, which lets return to pilot work in this test; the 2017-09-09 test
		// below gets no pilot option.
		FirmwareUpdate.RxFwDateString = "2017-10-01";
		Fly(Gps, d => { d.TakeoffState = 0; d.HomeSet = false; }, a => a.Telemetry_TakeoffState == 0);
		Run(Gps, "MavlinkFlightComms", "ReturnToPilotPosition", "--run", "0.05");
		var rtl = Get<ReturnToPilotPosition>("ReturnToPilotPosition");
		Vector2 pilot = new Vector2(-0.0915f, 51.3745f), located = new Vector2(-0.091f, 51.375f);
		// The first call is on the ground and records only the pilot's position.
		rtl.HandleLocationData(false, Vector2.zero, true, pilot, false, Vector2.zero);
		Then(d => d.TakeoffState = 1, a => a.Telemetry_TakeoffState == 1);
		rtl.HandleLocationData(false, Vector2.zero, true, pilot, false, Vector2.zero);   // launched before a fix: home follows the pilot
		Assert.True(rtl.canRtlToHome && rtl.canRtlToPilot);
		Assert.Equal(pilot, rtl.homePosition);
		rtl.HandleLocationData(true, located, true, pilot, false, Vector2.zero);          // the drone is located: home goes out
		Wait(() => Of(d => d.HomeSet));
		double lat = Of(d => d.HomeLatitude), lon = Of(d => d.HomeLongitude);
		Assert.Equal(51.3745, lat, 5);
		Assert.Equal(-0.0915, lon, 5);
		rtl.SetRtlDestinationToPilot();
		Wait(() => Of(d => d.HomeLatitude != lat));
		// Turns degrees into metres at 111195 m per degree, scaling east by cos(51.3745°), about
		// 0.624. The drone sits 0.0005° north and east of the pilot, so a point 2 m toward it has
		// positive north and east.
		double north = (Of(d => d.HomeLatitude) - 51.3745) * 111195, east = (Of(d => d.HomeLongitude) + 0.0915) * 111195 * Math.Cos(51.3745 * Math.PI / 180);
		Assert.InRange(Math.Sqrt(north * north + east * east), 1.4, 2.6);
		Assert.True(north > 0 && east > 0, "toward the drone, north-east of the pilot");
	}

	[Fact]
	public void ReturnToPilotNeedsRxFirmwareOfSeptember2017AndElseUsesTheDronesHome()
	{
		FirmwareUpdate.RxFwDateString = "2017-09-09";
		lock (drone) drone.HomeSet = false;
		Run(Gps, "MavlinkFlightComms", "ReturnToPilotPosition", "--run", "0.05");
		var rtl = Get<ReturnToPilotPosition>("ReturnToPilotPosition");
		var home = new Vector2(-0.2f, 51.2f);
		// Passes a drone position, a pilot position and the drone's own home all at once.
		rtl.HandleLocationData(true, new Vector2(-0.091f, 51.375f), true, new Vector2(-0.0915f, 51.3745f), true, home);
		Assert.False(rtl.canRtlToPilot);
		Assert.Equal(home, rtl.homePosition);
		rtl.SetRtlDestinationToHome();
		rtl.SetRtlDestinationToPilot();
		Engine.Run(0.8f);
		// Setting the pilot as destination is refused, so no home reached the Drone in 0.8 s.
		Assert.False(Of(d => d.HomeSet));
		// Cleared so later tests start without an Rx firmware date.
		FirmwareUpdate.RxFwDateString = null;
	}

	// ---- 9. Pro series ----

	static readonly string Pages = "acc," + Under("S", "ubloxDownloadController", "accelPanel", "compassStart", "compassYaw", "compassPitch", "compassRoll", "compassEnd");

	[Fact]
	public void ProSafetyCalibratesAccelerometerThenCompassStageByStageThenUnblocksAndRemembersTheDrone()
	{
		HostRun.NewData();
		Fly(Pro, d => { d.RfStrength = 31; d.MagCalibrationStage = 3; d.Unblocked = 0; d.DroneSvnVersion = 1234; },
			a => a.Telemetry_MagnetometerCalibrationStage == 3 && a.Telemetry_DroneSvnVersion == 1234 && a.Telemetry_RF_Strength == 31);
		Run(Pro, "--ssid", "SKYVIPERPRO_1234", "acc=Text", "S=ProSafetyMessage", "--set", "S.accelComplete=acc", "--set", "S.ubloxDownloadController=none",
			"--inactive", Pages, "--run", "0.05", "--call", "ProSafetyMessage.HandleAuthorisationDialogueDismissed", "--run", "1.1");
		Assert.True(On("acc") && !On("S/accelPanel") && On("S/compassStart"));
		Get<ProSafetyMessage>("S").StartAutomateCompassCalibration();
		Then(d => { }, a => a.Telemetry_MagnetometerCalibrationStage == 0);   // the drone took the calibrate command
		Then(d => d.MagCalibrationStage = 1, a => a.Telemetry_MagnetometerCalibrationStage == 1);
		Engine.Run(0.05f);
		// Stage 1 marks yaw complete while pitch is still empty.
		Assert.Equal("COMPLETE", Tmp("S/compassYawComplete"));
		Assert.Equal("", Tmp("S/compassPitchComplete"));
		Then(d => d.MagCalibrationStage = 2, a => a.Telemetry_MagnetometerCalibrationStage == 2);
		Then(d => d.MagCalibrationStage = 3, a => a.Telemetry_MagnetometerCalibrationStage == 3);
		Wait(() => On("S/compassEnd"));
		Assert.Equal("COMPLETE", Tmp("S/compassRollComplete"));
		// Unblocked reaches 2, and the SSID and SVN version are remembered in prefs for the next
		// test to use.
		Wait(() => Of(d => d.Unblocked == 2));
		Assert.Equal("SKYVIPERPRO_1234", PlayerPrefs.GetString("ssidOfDroneWithKnownCompassCalibration"));
		Assert.Equal(1234, PlayerPrefs.GetInt("svnVersionOfDroneWithKnownCompassCalibration"));
	}

	[Fact]
	public void ProSafetyWaitsWhileConnectingAndSkipsTheCalibrationForTheDroneItKnows()
	{
		HostRun.NewData();
		Fly(Pro, d => { d.Unblocked = 0; d.DroneSvnVersion = 1234; }, a => a.Telemetry_DroneSvnVersion == 1234);
		// The prefs name this SSID and version, so calibration is skipped. Pages.Substring(4)
		// drops "acc," because this test creates no acc object.
		Run(Pro, "--ssid", "SKYVIPERPRO_1234", "--pref", "ssidOfDroneWithKnownCompassCalibration=SKYVIPERPRO_1234", "--pref", "svnVersionOfDroneWithKnownCompassCalibration=1234",
			"Connecting=Image", "S=ProSafetyMessage", "--set", "S.messages=1", "--set", "S.tutorials=1", "--set", "S.ubloxDownloadController=none",
			"--inactive", "S/messages0,S/tutorials0," + Pages.Substring(4), "--run", "0.05");
		// The messages wait while the Connecting object is active.
		Assert.False(On("S/messages0"));
		Obj("Connecting").SetActive(false);
		Engine.Step(0.02f);
		Assert.True(On("S/messages0"));
		Get<ProSafetyMessage>("S").HandleAuthorisationDialogueDismissed();
		// The tutorials show instead of the accelerometer panel.
		Assert.True(On("S/tutorials0") && !On("S/accelPanel"));
		Wait(() => Of(d => d.Unblocked == 2));
	}

	[Fact]
	public void ProTutorialsHideOnceCompletedAndClosingSavesThatAndSignalsTheEnd()
	{
		HostRun.NewData();
		HostRun.Run("ProTutorials", "--run", "0.05");
		var tutorials = Get<ProTutorials>("ProTutorials");
		bool ended = false;
		tutorials.onTutorialEnded += () => ended = true;
		tutorials.SetClosed();
		Engine.Step(0.02f);
		Assert.True(ended && !On("ProTutorials"));
		Assert.Equal(1, PlayerPrefs.GetInt("TutorialCompleted"));
		// A second run reads TutorialCompleted from the same data folder, so ProTutorials starts
		// inactive.
		Assert.Contains("/ProTutorials inactive", HostRun.Run("ProTutorials", "--run", "0.05", "--dump"));
	}

	[Fact]
	public void ProLaunchChecksSatellitesPowerAndCalibrationThenLaunchesLandsAndSendsTheDeclinationOnce()
	{
		Fly(Pro, d => { d.TakeoffState = 0; d.GpsPacket = "position"; d.GpsSats = 3; d.Battery = 35; d.MagneticDeclination = 99; d.PosHoldMode = true; },
			a => a.Telemetry_GPS_NumSats == 3 && a.Telemetry_TakeoffState == 0 && a.Telemetry_Power == 35);
		Run(Pro, "P=ProSeriesFeatures", "--inactive", Under("P", "gpsMessage", "powerMessage", "callibrationMessage", "manualFlightMessage"), "--run", "0.05");
		var pro = Get<ProSeriesFeatures>("P");
		pro.AutoLaunchLand();
		// Too few satellites: the GPS message shows.
		Assert.True(On("P/gpsMessage"));
		Then(d => d.GpsSats = 7, a => a.Telemetry_GPS_NumSats == 7);
		Engine.Step(0.02f);
		pro.AutoLaunchLand();
		// Power 35 is too low: the power message shows.
		Assert.True(On("P/powerMessage"));
		Then(d => d.Battery = 41, a => a.Telemetry_Power == 41);
		Engine.Step(0.02f);
		pro.AutoLaunchLand();
		Assert.True(On("P/callibrationMessage"));
		// Starting the compass calibration clears the last check, so the next AutoLaunchLand
		// launches.
		pro.StartCompasssCalibration();
		pro.AutoLaunchLand();
		Then(d => { }, a => a.Telemetry_TakeoffState == 2);
		Engine.Step(0.02f);
		Assert.Equal("AutoHover", Tmp("P/flightModeText"));
		pro.AutoLaunchLand();
		Then(d => { }, a => a.Telemetry_TakeoffState == 0);
		Engine.Step(0.02f);
		Assert.Equal("atRest", Tmp("P/flightModeText"));
		// On the ground, toggling to manual flight shows its message and turns position hold off.
		pro.FlightModeToggle();
		Assert.True(On("P/manualFlightMessage"));
		Wait(() => Of(d => !d.PosHoldMode));
		// The expected declination comes from the same MagVar call at the telemetry position,
		// rounded to whole degrees.
		int expected = Mathf.RoundToInt(Mathf.Rad2Deg * (float)new MagVar().SGMagVar(Mathf.Deg2Rad * App.Telemetry_GPS_LAT, Mathf.Deg2Rad * App.Telemetry_GPS_LON, 0.84f,
			(long)(DateTime.Now.ToOADate() + 2415018.5), 10, null));
		Assert.Equal(expected, Of(d => d.MagneticDeclination));
		lock (drone) drone.MagneticDeclination = 99;
		Engine.Run(0.6f);
		Assert.Equal(99, Of(d => d.MagneticDeclination));   // sent once, on the first fix
	}

	[Fact]
	public void StreamingPreFlightMessagesShowOnceConnectedUntilDismissed()
	{
		// Runs with no drone; preFlightMessages starts hidden while the connecting child is
		// active.
		HostRun.Run("S=StreamingPreFlightMessages", "--inactive", "S/preFlightMessages", "--run", "0.05");
		Assert.False(On("S/preFlightMessages"));
		Obj("S/connecting").SetActive(false);
		Engine.Step(0.02f);
		Assert.True(On("S/preFlightMessages"));
		// Dismissing hides the messages, and by the next step the component has removed itself.
		Get<StreamingPreFlightMessages>("S").HandleAuthorisationDialogueDismissed();
		Engine.Step(0.02f);
		Assert.False(On("S/preFlightMessages"));
		Assert.Null(Obj("S").GetComponent<StreamingPreFlightMessages>());
	}
}
