/*
 * Integration tests for the saved-maps screen and the in-flight map, run against a local web
 * service and a simulated drone. MapsStand is one fixture shared by both test classes: it starts
 * the web service on a temporary root and records every request line. It also builds, on first
 * demand, a data folder with two saved areas, and hands each caller its own copy. Maps supplies
 * the shared helpers. They build host command lines that carry the data folder, web URL and drone
 * address. They step engine frames until a condition holds, and list the cached tile files.
 * MapsFlightTests links the drone with a model, home and position before running scenes that read
 * its telemetry. The request log and the saved folder outlive single tests, so request checks
 * compare counts taken before and after an action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Area H: the web services stand-in on port 8010 and a data folder holding two saved overlapping map areas,
/// "Home" (location Westminster) and "Park" (location Hyde Park), saved once through the host.</summary>
public class MapsStand : IDisposable
{
	/// <summary>
	/// Maps.With adds these to every run, so the port in the URL has to match the one passed to
	/// WebServices.Start below.
	/// </summary>
	public const string WebUrl = "http://127.0.0.1:8010", DroneAddress = "127.0.0.3";
	/// <summary>
	/// A unique folder per fixture, so repeated runs never share web files. Dispose deletes it.
	/// </summary>
	readonly string root = Path.Combine(Path.GetTempPath(), "mapsweb-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// The web callback appends to this list, possibly from another thread, so both the writer and
	/// Requests lock it.
	/// </summary>
	readonly List<string> requests = new List<string>();
	/// <summary>
	/// Data folders registered through Track. Dispose deletes them all.
	/// </summary>
	readonly List<string> folders = new List<string>();
	public readonly WebServices Web;
	/// <summary>
	/// Null until the first SavedAreas call, which then reuses it. HomeTiles and HomeSliderMax are
	/// taken after the first save only.
	/// </summary>
	public string Saved { get; private set; }
	public string[] HomeTiles { get; private set; }
	public float HomeSliderMax { get; private set; }

	public MapsStand()
	{
		Directory.CreateDirectory(root);
		Web = WebServices.Start(8010, root);
		// Each request line reported by the service is appended under the list's lock.
		Web.log = r => { lock (requests) requests.Add(r); };
	}

	/// <summary>
	/// Counts the recorded requests whose text contains the fragment. The count is cumulative over
	/// every test in the collection, so callers compare it against a baseline.
	/// </summary>
	public int Requests(string part) { lock (requests) return requests.Count(r => r.Contains(part)); }

	/// <summary>A copy of the two-area data folder (made on first use: the phone at Home, save; the map moved to Park, save).</summary>
	public string SavedAreas()
	{
		// The two saves cost a full tile download each, so they run once per fixture.
		if (Saved == null)
		{
			string data = Maps.Fresh(this);
			Maps.Run(data, Maps.Screen("--location", "51.5,-0.12", "--pref", "Location=Westminster", "--run", "0.1"));
			Maps.Save("Home");
			// Read before the second save, so it lists only Home's tiles. Its later length is the
			// size of one saved block.
			HomeTiles = Maps.Tiles(data);
			HomeSliderMax = UnityEngine.Object.FindObjectOfType<SaveLoadMap>().loading.maxValue;
			// SetLocation takes longitude then latitude. The new centre is close enough that
			// Park's block overlaps Home's.
			Maps.Continue(data, "--call", "SearchArea.SetLocation=-0.123,51.501", "--pref", "Location=Hyde Park");
			Maps.Save("Park");
			Saved = data;
		}
		// Each caller gets a private copy, so a test that deletes an area leaves the master folder
		// intact.
		string copy = Maps.Fresh(this);
		foreach (string file in Directory.GetFiles(Saved, "*", SearchOption.AllDirectories))
		{
			// Strips the master path and its separator. For example, "<Saved>/a/b.png" becomes
			// "a/b.png" under the copy.
			string to = Path.Combine(copy, file.Substring(Saved.Length + 1));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(file, to);
		}
		return copy;
	}

	public void Track(string folder) { folders.Add(folder); }

	public void Dispose()
	{
		// Stops the web service and ends the drone's JSON link before removing the folders.
		Web.Stop();
		DroneFixture.EndJsonLink();
		// Failures are swallowed, so one undeletable folder does not stop the rest from being
		// removed.
		foreach (string f in folders.Concat(new[] { root })) try { Directory.Delete(f, true); } catch { }
	}
}

/// <summary>
/// Both test classes join this xUnit collection. They share one MapsStand and do not run in
/// parallel with each other.
/// </summary>
[CollectionDefinition("maps")]
public class MapsCollection : ICollectionFixture<MapsStand> { }

/// <summary>
/// The drone fixture listens on the same address that Maps.With passes as --drone.
/// </summary>
public class MapsDrone : DroneFixture { public MapsDrone() : base(MapsStand.DroneAddress) { } }

public static class Maps
{
	/// <summary>The saved-maps screen as a scene holds it: the map, the preloader, the search, the saved-area list (rows from
	/// the Row prefab: name button, swipe-to-delete, a 600x100 row at the screen centre), the scroller.</summary>
	public static string[] Screen(params string[] more)
	{
		// The caller's options are appended after the screen's objects and settings. The row
		// prefab is 600x100, and the list content sits at 960,540, so the first row lies at the
		// screen centre where the drag tests act.
		return new[] {
			"--prefab", "Row=MapNameButtonUI+DeleteMap+CanvasGroup", "--prefab", "Row/m_DeletedUI=CanvasGroup",
			"--set", "Row.isGPS=true", "--set", "Row.sizeDelta=600,100", "--set", "Row/m_MainRow.sizeDelta=600,100",
			"OnlineMaps", "MapTilePreloading", "SearchArea", "SaveLoadMap", "SaveLoadMap/deleteMapButtonGameObject=Button",
			"LoadedMapsScroller/Content=VerticalLayoutGroup+ContentSizeFitter", "LoadedMapsScroller=LoadedMapsScroller",
			"--set", "MapTilePreloading.doesUsePreloadedMap=true", "--set", "SaveLoadMap.mapNameButtonPrefab=Row",
			"--set", "SaveLoadMap.mapNameButtonParent=LoadedMapsScroller/Content", "--set", "LoadedMapsScroller/Content.position=960,540,0",
		}.Concat(more).ToArray();
	}

	/// <summary>A fresh data folder and a fresh app start (the saved-area metadata not yet loaded).</summary>
	public static string Fresh(MapsStand stand)
	{
		// Clears the private static metadata cache through reflection. The next run then reads the
		// saved-area list from its own data folder instead of keeping a previous test's areas.
		typeof(MapPreloadManager).GetField("metadata", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		string data = HostRun.NewData();
		// Registered so Dispose removes it.
		stand.Track(data);
		return data;
	}

	/// <summary>
	/// Prepends the data folder, web URL and drone address to the caller's arguments.
	/// </summary>
	static string[] With(string data, string[] args) { return new[] { "--data", data, "--web", MapsStand.WebUrl, "--drone", MapsStand.DroneAddress }.Concat(args).ToArray(); }
	/// <summary>
	/// Run starts the scene afresh and returns the host's result. Continue adds options to the
	/// scene already running.
	/// </summary>
	public static string Run(string data, params string[] args) { return HostRun.Run(With(data, args)); }
	/// <summary>More options on the running scene (no reset).</summary>
	public static void Continue(string data, params string[] args) { Host.Run(With(data, args)); }

	/// <summary>
	/// Steps the engine 0.05 s at a time until the condition holds or the wall-clock deadline
	/// passes. The final call to condition counts a success that arrives on the last step.
	/// </summary>
	public static bool Until(Func<bool> condition, float seconds = 10)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition() && DateTime.Now < end) Engine.Run(0.05f);
		return condition();
	}

	/// <summary>
	/// Returns the first active object of that type in the running scene.
	/// </summary>
	public static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	/// <summary>Saves the visible area under that name through the name prompt and waits for the download to complete.</summary>
	public static void Save(string name)
	{
		// Acts on HostRun.Data, the folder of the current run. The prompt is opened, filled and
		// then submitted, in that order.
		Continue(HostRun.Data, "--call", "SaveLoadMap.SaveMap", "--set", "SaveLoadMap.mapNamePromptInputField.text=" + name, "--call", "SaveLoadMap.HandleMapNamePromptEntered");
		// The downloading text ends on this key when all tiles are stored. Saving may take up to
		// 30 s.
		Assert.True(Until(() => Find<SaveLoadMap>().downloadingText.text == "TXT_DownloadComplete", 30), "the area's tiles did not download");
	}

	public static string[] Tiles(string data)
	{
		// No cache folder means nothing was ever downloaded, so the result is an empty array.
		string cache = Path.Combine(data, "OnlineMapsTileCache");
		if (!Directory.Exists(cache)) return new string[0];
		// Paths are made relative to the cache and sorted, so two listings can be compared with
		// Assert.Equal.
		return Directory.GetFiles(cache, "*.png", SearchOption.AllDirectories).Select(f => f.Substring(cache.Length + 1)).OrderBy(f => f).ToArray();
	}

	/// <summary>
	/// The tolerance is absolute, 1e-4 degrees by default.
	/// </summary>
	public static void Near(double expected, double actual, double within = 1e-4) { Assert.InRange(actual, expected - within, expected + within); }
}

/// <summary>Area H without the drone: find a place, save, list, load and delete map areas.</summary>
[FreshApp]
[Collection("maps")]
public class MapsTests
{
	/// <summary>
	/// xUnit injects the shared fixture of the "maps" collection.
	/// </summary>
	readonly MapsStand stand;
	public MapsTests(MapsStand stand) { this.stand = stand; }

	/// <summary>
	/// The map of whichever scene is running at the time.
	/// </summary>
	static OnlineMaps Map { get { return OnlineMaps.instance; } }

	[Fact]
	public void SearchCentresOnThePhoneThenOnTheFoundPlaceWithAMarker()
	{
		string data = Maps.Fresh(stand);
		// The phone's location is given as latitude,longitude. The map's position.x is longitude
		// and position.y is latitude.
		Maps.Run(data, "--location", "51.5,-0.12", "OnlineMaps", "MapTilePreloading", "SearchArea", "Text", "--run", "0.1");
		Maps.Near(-0.12, Map.position.x);
		Maps.Near(51.5, Map.position.y);
		Assert.Equal(16, Map.zoom);

		// The search reads its query from the Text object. The found place gets a marker labelled
		// with that query, the map centres on it, and the zoom stays at 16.
		Maps.Continue(data, "--set", "Text.text=Big Ben", "--call", "SearchArea.DoSearch=Text");
		Assert.True(Maps.Until(() => Map.markers.Count == 1, 10), "no marker for the found place");
		Assert.Equal("Big Ben", Map.markers[0].label);
		Maps.Near(51.50073, Map.markers[0].position.y);
		Maps.Near(-0.12462, Map.position.x);
		Maps.Near(51.50073, Map.position.y);
		Assert.Equal(16, Map.zoom);
	}

	[Fact]
	public void APlaceTheSearchDoesNotKnowLeavesTheMapWhereItIs()
	{
		string data = Maps.Fresh(stand);
		// A baseline is needed because the request log is shared with earlier tests.
		int asked = stand.Requests("address=Atlantis");
		Maps.Run(data, "--location", "48.8566,2.3522", "OnlineMaps", "MapTilePreloading", "SearchArea", "Text", "--run", "0.1",
			"--set", "Text.text=Atlantis", "--call", "SearchArea.DoSearch=Text");
		// No marker is expected, so the test waits for the request itself. The extra 0.3 s then
		// lets the reply be handled before checking that nothing moved.
		Assert.True(Maps.Until(() => stand.Requests("address=Atlantis") > asked, 10), "the search was not asked");
		Engine.Run(0.3f);
		Assert.Empty(Map.markers);
		Maps.Near(2.3522, Map.position.x);
		Maps.Near(48.8566, Map.position.y);
	}

	[Fact]
	public void SavingAnAreaDownloadsTheZoom16BlockAndItsChildrenToZoom19AndASecondAreaSharesTheOverlap()
	{
		string data = stand.SavedAreas();
		// A relative tile path has the form provider/0/zoom/x/y.png, so part 2 is the zoom.
		var perZoom = stand.HomeTiles.GroupBy(t => t.Split(Path.DirectorySeparatorChar)[2]).ToDictionary(g => g.Key, g => g.Count());
		// Six tiles at zoom 16, and each level has four times the one above: 6, 24, 96, 384, which
		// makes 510.
		Assert.Equal(new Dictionary<string, int> { { "16", 6 }, { "17", 24 }, { "18", 96 }, { "19", 384 } }, perZoom);
		// The loading slider's maximum equals Home's total of 6+24+96+384 = 510 tiles.
		Assert.Equal(510, stand.HomeSliderMax);
		string[] both = Maps.Tiles(data);
		Assert.Subset(new HashSet<string>(both), new HashSet<string>(stand.HomeTiles));
		// The bounds follow from two blocks of 510. At least one tile is new (511), and at least
		// one is shared (1019 = 2×510−1).
		Assert.InRange(both.Length, 511, 1019);   // the second area's block overlaps the first: shared tiles are stored once

		// A fresh run reads the saved metadata. Names and locations come back in save order.
		Maps.Run(data, Maps.Screen("--run", "0.1"));
		Assert.Equal(new[] { "Home", "Park" }, MapPreloadManager.GetPreloadNames());
		Assert.Equal(new[] { "Westminster", "Hyde Park" }, MapPreloadManager.GetPreloadLocations());
	}

	[Fact]
	public void AnEmptyMapNameIsRefused()
	{
		string data = Maps.Fresh(stand);
		// An empty name is submitted, and then 0.3 s passes before the checks.
		Maps.Run(data, Maps.Screen("--location", "51.5,-0.12", "--run", "0.1", "--call", "SaveLoadMap.SaveMap",
			"--set", "SaveLoadMap.mapNamePromptInputField.text=", "--call", "SaveLoadMap.HandleMapNamePromptEntered", "--run", "0.3"));
		// The prompt stays open, no download starts, and neither the metadata file nor any tile is
		// written.
		Assert.True(Maps.Find<SaveLoadMap>().mapNamePromptGameObject.activeSelf);
		Assert.False(Maps.Find<MapTilePreloading>().isPreloading);
		Assert.Equal("", Maps.Find<SaveLoadMap>().downloadingText.text);
		Assert.False(File.Exists(Path.Combine(data, "mapPreloadMetadata.bin")));
		Assert.Empty(Maps.Tiles(data));
	}

	[Fact]
	public void SavedAreasAreListedAndLoadingOneMovesTheMapThereAndMakesItsLocationCurrent()
	{
		string data = stand.SavedAreas();
		Maps.Run(data, Maps.Screen("--run", "0.1"));
		var list = Maps.Find<SaveLoadMap>();
		// One row per saved area, in save order. Delete stays disabled until an area is loaded.
		Assert.Equal(new[] { "Home", "Park" }, list.mapNameButtons.Select(b => b.text.text));
		Assert.False(list.deleteMapButtonGameObject.GetComponent<Button>().interactable);

		// Every row is a clone named "Row(Clone)", so the second is renamed to make the call reach
		// it. The later "Row(Clone)" call then finds the first row.
		Maps.Continue(data, "--set", "SaveLoadMap.mapNameButtons[1].name=ParkRow", "--call", "SaveLoadMap.HandleMapNameButtonClick=ParkRow", "--run", "0.1");
		Maps.Near(-0.123, Map.position.x);
		Maps.Near(51.501, Map.position.y);
		Assert.Equal(16, Map.zoom);
		// loadedMapIndex is the row's position in the list. Picking an area also hides the list
		// and enables delete.
		Assert.Equal(1, list.loadedMapIndex);
		Assert.False(list.mapNamesGameObject.activeSelf);
		Assert.True(list.deleteMapButtonGameObject.GetComponent<Button>().interactable);
		Maps.Continue(data, "--call", "SaveLoadMap.HandleMapNameButtonClick=Row(Clone)");
		Assert.Equal(0, list.loadedMapIndex);
		Assert.Equal("Westminster", PlayerPrefs.GetString("Location"));   // Home's location is now the current one (the next saved area's)
	}

	[Fact]
	public void DeletingTheLoadedAreaAfterConfirmationRemovesOnlyTheTilesNoOtherAreaUses()
	{
		string data = stand.SavedAreas();
		// Park is loaded first, because delete acts on the loaded area. The first press only asks
		// for confirmation.
		Maps.Run(data, Maps.Screen("--run", "0.1", "--set", "SaveLoadMap.mapNameButtons[1].name=ParkRow",
			"--call", "SaveLoadMap.HandleMapNameButtonClick=ParkRow", "--call", "SaveLoadMap.HandleDeleteButtonClick"));
		var list = Maps.Find<SaveLoadMap>();
		Assert.True(list.deleteConfirmationGameObject.activeSelf);
		Maps.Continue(data, "--call", "SaveLoadMap.HandleDeleteConfirmationYesClick");
		Assert.False(list.deleteConfirmationGameObject.activeSelf);
		Assert.True(list.deletingPanel.activeSelf);
		// Every Home tile is among the cached tiles, so the difference counts the tiles only Park
		// uses. Those are the only tiles to delete.
		Assert.Equal(Maps.Tiles(data).Length - stand.HomeTiles.Length, (int)list.deletingProgressSlider.maxValue);
		Assert.True(Maps.Until(() => !list.deletingPanel.activeSelf));
		Assert.Equal(stand.HomeTiles, Maps.Tiles(data));
		Assert.Equal(new[] { "Home" }, list.mapNameButtons.Select(b => b.text.text));
		// -1 means no area is loaded after the deletion.
		Assert.Equal(-1, list.loadedMapIndex);

		// Clearing the metadata cache makes the next run read the list from disk, which shows the
		// deletion was persisted. The new folder itself is unused.
		Maps.Fresh(stand);
		Maps.Run(data, Maps.Screen("--run", "0.1"));
		Assert.Equal(new[] { "Home" }, MapPreloadManager.GetPreloadNames());
	}

	[Fact]
	public void SwipingARowAsideOffersDeleteUndoPutsItBackAndDeleteRemovesTheArea()
	{
		string data = stand.SavedAreas();
		// the second row sits below the first, as the list lays them out
		Maps.Run(data, Maps.Screen("--run", "0.1", "--set", "SaveLoadMap.mapNameButtons[1].transform.localPosition=0,-100,0",
			"--drag", "EventTrigger", "-600,0,4", "--run", "0.5"));
		DeleteMap home = Maps.Find<SaveLoadMap>().mapNameButtons[0].GetComponent<DeleteMap>();
		Assert.True(home.InDeletedState);
		Assert.Equal(-600f, home.MainRow.localPosition.x);
		// Only the dragged row is swiped. The lower row is unaffected.
		Assert.False(Maps.Find<SaveLoadMap>().mapNameButtons[1].GetComponent<DeleteMap>().InDeletedState);

		Maps.Continue(data, "--call", "DeleteMap.UndoDelete", "--run", "0.5");
		Assert.False(home.InDeletedState);
		Assert.Equal(0f, home.MainRow.localPosition.x);
		// Undo only restores the row. Both areas are still saved.
		Assert.Equal(2, MapPreloadManager.GetPreloadCount());

		string[] before = Maps.Tiles(data);
		Maps.Continue(data, "--drag", "EventTrigger", "-600,0,4", "--run", "0.5", "--call", "DeleteMap.DeleteButton");
		Assert.True(Maps.Until(() => !Maps.Find<SaveLoadMap>().deletingPanel.activeSelf));
		Assert.Equal(new[] { "Park" }, MapPreloadManager.GetPreloadNames());
		string[] after = Maps.Tiles(data);
		// Both blocks hold 510 tiles. For example, with 900 cached tiles, 2×510−900 = 120 are
		// shared.
		int shared = 2 * stand.HomeTiles.Length - before.Length;   // both blocks hold as many tiles
		// Park's block remains, and it is the same size as Home's.
		Assert.Equal(stand.HomeTiles.Length, after.Length);
		// Of Home's tiles, exactly the shared ones survive, because Park still uses them.
		Assert.Equal(shared, stand.HomeTiles.Count(after.Contains));
	}

	[Fact]
	public void DraggingARowUpOrDownScrollsTheListAndLeavesTheRowInPlace()
	{
		string data = stand.SavedAreas();
		Maps.Run(data, Maps.Screen("--run", "0.3"));
		ScrollRect list = Maps.Find<LoadedMapsScroller>().GetComponentInChildren<ScrollRect>();
		// The list's vertical scrolling starts disabled.
		Assert.False(list.vertical);   // off while nothing moves
		// A mostly vertical drag turns on scrolling instead of swiping the row aside.
		Maps.Continue(data, "--drag", "EventTrigger", "0,-150,3");
		Assert.True(list.vertical);
		Assert.Equal(0f, Maps.Find<DeleteMap>().MainRow.localPosition.x);
		Assert.False(Maps.Find<DeleteMap>().InDeletedState);
	}
}

/// <summary>Area H with the drone stand-in on 127.0.0.3: the map on a connected drone, the flight's location, the in-flight map, the geofence.</summary>
[FreshApp]
[Collection("maps")]
public class MapsFlightTests : IClassFixture<MapsDrone>
{
	/// <summary>
	/// Drone type names written to ConnectedDroneType.type.
	/// </summary>
	const string Gps = "StreamingGPS", Pro = "ProSeries";
	/// <summary>
	/// 6,371,000 × π / 180 ≈ 111,195. For example, 111.2 m north adds about 0.001° to latitude.
	/// </summary>
	const double MetresPerDegree = 111195.0;   // of latitude, on the 6371 km sphere
	readonly MapsStand stand;
	readonly Drone drone;
	/// <summary>
	/// Each test starts with a fresh folder. Tests that need the two areas replace it with a copy
	/// from SavedAreas.
	/// </summary>
	string data;

	/// <summary>
	/// xUnit constructs this class for every test, so the folder and the metadata reset are per
	/// test.
	/// </summary>
	public MapsFlightTests(MapsStand stand, MapsDrone fixture)
	{
		this.stand = stand;
		drone = fixture.Drone;
		data = Maps.Fresh(stand);
	}

	static JSONInstance App { get { return JSONInstance.GetInstance(); } }
	static T Find<T>() where T : UnityEngine.Object { return Maps.Find<T>(); }

	/// <summary>The app's scene on this drone type: the type, the telemetry pump, then the rest.</summary>
	void Run(string type, params string[] args) { Maps.Run(data, new[] { "--set", "ConnectedDroneType.type=" + type, "JSONManager" }.Concat(args).ToArray()); }

	/// <summary>Changes the drone's state and runs frames until the app's telemetry shows it.</summary>
	void Then(Action<Drone> change, Func<JSONInstance, bool> shown)
	{
		// Changes are made under the drone's lock, as is every access to it in this class. The
		// wait allows up to 15 s for telemetry.
		lock (drone) change(drone);
		Assert.True(Maps.Until(() => shown(App), 15), "the telemetry did not show the drone's state");
	}

	/// <summary>The drone (this model) linked, landed, with its home at 51.5,-0.12 and itself north of home by that many metres.</summary>
	void Link(string type, double metresNorth)
	{
		// The model follows the type: "gps" for StreamingGPS, "2016" otherwise. The drone starts
		// landed, in mode 5, with 7 satellites and a magnetometer reading of 90.
		lock (drone) { drone.Model = type == Gps ? "gps" : "2016"; drone.TakeoffState = 0; drone.FlightMode = 5; drone.GpsSats = 7; drone.Altitude = 0; drone.Magnetometer = 90; }
		Run(type, "--run", "0.05");
		// Home is sent before the position, and each step waits for the app to show it. The second
		// wait also checks the magnetometer reading, so the heading has arrived.
		Then(d => { d.GpsPacket = "home"; d.HomeLatitude = 51.5; d.HomeLongitude = -0.12; }, a => a.Telemetry_GPS_home_set && Near(a.Telemetry_GPS_home_LAT, 51.5));
		Then(d => { d.GpsPacket = "position"; d.Latitude = 51.5 + metresNorth / MetresPerDegree; d.Longitude = -0.12; },
			a => Near(a.Telemetry_GPS_LAT, 51.5 + metresNorth / MetresPerDegree) && a.Telemetry_MAG_Y == 90);
	}

	/// <summary>
	/// 5e-6° of latitude is about 0.56 m (5e-6 × 111,195).
	/// </summary>
	static bool Near(double a, double b) { return Math.Abs(a - b) < 5e-6; }   // within the float telemetry's half metre

	[Fact]
	public void WithTheDroneConnectedTheMapLoadsTilesOnlyFromTheDiscCache()
	{
		data = stand.SavedAreas();
		Link(Gps, 0);
		Run(Gps, Maps.Screen("--run", "0.1"));
		// While a drone is connected, the preloader stops using the standard loader.
		Assert.True(Maps.Until(() => !Find<MapTilePreloading>().doesUseStandardLoader, 5));
		int asked = stand.Requests("/tiles/");
		Maps.Continue(data, "--call", "SaveLoadMap.HandleMapNameButtonClick=Row(Clone)", "--run", "0.3");
		OnlineMapsTile[] shown;
		// The global tile list is copied under its lock and filtered to this map's tiles.
		lock (OnlineMapsTile.tiles) shown = OnlineMapsTile.tiles.Where(t => t.api == OnlineMaps.instance).ToArray();
		string cache = Path.Combine(data, "OnlineMapsTileCache", "google", "0");
		Assert.Contains(shown, t => t.status == OnlineMapsTileStatus.loaded);
		// Each tile is loaded exactly when its file exists in the cache, and has an error
		// otherwise. Nothing comes from the web.
		Assert.All(shown, t => Assert.Equal(File.Exists(Path.Combine(cache, t.zoom.ToString(), t.x.ToString(), t.y + ".png")) ? OnlineMapsTileStatus.loaded : OnlineMapsTileStatus.error, t.status));

		// The new place has no saved area, so every tile fails, and the tile request count stays
		// unchanged.
		Maps.Continue(data, "--call", "SearchArea.SetLocation=2.3522,48.8566", "--run", "0.3");
		lock (OnlineMapsTile.tiles) shown = OnlineMapsTile.tiles.Where(t => t.api == OnlineMaps.instance).ToArray();
		Assert.NotEmpty(shown);
		Assert.All(shown, t => Assert.Equal(OnlineMapsTileStatus.error, t.status));
		Assert.Equal(asked, stand.Requests("/tiles/"));
	}

	[Fact]
	public void TheFlightLogNamesTheSavedAreaNearestTheDroneOrNA()
	{
		lock (drone) drone.Model = "2017";
		Run("Streaming2017", "--run", "0.05");
		Then(d => { d.GpsPacket = "position"; d.GpsSats = 7; d.Latitude = 51.5012; d.Longitude = -0.1228; }, a => Near(a.Telemetry_GPS_LAT, 51.5012));
		string[] flight = { "FlightTimeUI", "LiveView2017Controller", "--run", "0.05", "--call", "LiveView2017Controller.CreateFlightLog" };
		Run("Streaming2017", flight);
		// The folder is fresh and the metadata is cleared, so no saved area exists to name.
		Assert.Equal("N/A", FlightActivityController.LoadedList()[0].location);

		data = stand.SavedAreas();
		Maps.Run(data, Maps.Screen("--run", "0.05"));   // the saved maps screen loads the list of areas
		Run("Streaming2017", flight);
		// The drone at 51.5012,-0.1228 is about 0.0002° from Park (51.501,-0.123). It is over
		// 0.001° from Home (51.5,-0.12).
		Assert.Equal("Park", FlightActivityController.LoadedList()[0].location);
		Then(d => { d.Latitude = 51.4999; d.Longitude = -0.1201; }, a => Near(a.Telemetry_GPS_LAT, 51.4999));
		Run("Streaming2017", flight);
		// At 51.4999,-0.1201 the drone is about 0.0001° from Home, so Home is now the nearest
		// area.
		Assert.Equal("Home", FlightActivityController.LoadedList()[0].location);
	}

	[Fact]
	public void InFlightMapShowsTheMarkersCentresOnTheFenceAndReturnsToThePilotTowardTheDrone()
	{
		// 111.2 m north puts the drone at about 51.501.
		Link(Gps, 111.2);
		// The phone, that is the pilot, is placed 0.0005° south and 0.001° east of the drone.
		Run(Gps, "--location", "51.5005,-0.121", "--set", "FirmwareUpdate.RxFwDateString=2018-03-12",
			"MavlinkFlightComms", "ReturnToPilotPosition", "InflightMapController", "PositionControlToMap",
			"--inactive", "PositionControlToMap/alternativeControl", "--run", "0.1");
		// These come from the drone's MAVLink stream. Markers are checked only after they arrive.
		Assert.True(Maps.Until(() => Find<MavlinkFlightComms>().ekfStatusIsGood && Find<MavlinkFlightComms>().currentFlightMode == 5, 5));
		Engine.Run(0.1f);
		var map = Find<InflightMapController>();
		Maps.Near(-0.12, map.insetMapApi.position.x);   // the fence centre: the drone's home
		Maps.Near(51.5, map.insetMapApi.position.y);
		// The markers list holds the drone first, then the pilot, then home.
		List<OnlineMapsMarker> markers = map.insetMapApi.markers;   // drone, pilot, home
		Assert.True(markers[0].enabled);
		Maps.Near(51.501, markers[0].position.y);
		Assert.Equal(0.25f, markers[0].rotation);
		Assert.Equal(90f, map.heading.eulerAngles.z, 3);
		Assert.True(markers[1].enabled);
		Maps.Near(-0.121, markers[1].position.x);
		Maps.Near(51.5005, markers[1].position.y);
		Assert.Equal("Home", markers[2].label);
		Assert.False(markers[2].enabled);   // no home until the launch

		// the fence marker sits over the fence centre on the map image: at the centre, then one tile (256 of 1024 px) right
		var marker = Find<PositionControlToMap>();
		// Centring the map on the fence centre at zoom 16 puts the marker at the map image's
		// centre.
		Maps.Continue(data, "--call", "PositionControlToMap.mapApi.SetPositionAndZoom=-0.12,51.5,16", "--run", "0.05");
		Assert.True(marker.displayGameObject.activeSelf);
		Assert.Equal(0f, marker.transform.localPosition.x, 0);
		Assert.Equal(0f, marker.transform.localPosition.y, 0);
		// At zoom 16, one tile spans 360/65536 ≈ 0.00549° of longitude. Moving the centre that far
		// west shows the fence one tile to the right. The "R" invariant format keeps full
		// precision and a dot as the decimal separator.
		Maps.Continue(data, "--call", "PositionControlToMap.mapApi.SetPositionAndZoom=" + (-0.12 - 360.0 / 65536).ToString("R", System.Globalization.CultureInfo.InvariantCulture) + ",51.5,16", "--run", "0.05");
		Assert.Equal(512f, marker.transform.localPosition.x, 0);

		Then(d => d.TakeoffState = 2, a => a.Telemetry_TakeoffState == 2);
		Engine.Run(0.2f);
		// The home marker appears only after takeoff, at the drone's position then.
		Assert.True(markers[2].enabled);
		Maps.Near(51.501, markers[2].position.y);   // home: where it took off

		Maps.Continue(data, "--call", "InflightMapController.CallReturnToPilot");
		// Return to pilot switches the drone to mode 6 and sets a new home.
		Assert.True(Maps.Until(() => { lock (drone) return drone.FlightMode == 6 && drone.HomeSet; }, 5));
		double north, east;
		// Converts the new home's offset from the pilot into metres. East is scaled by cos(51.5°)
		// because longitude degrees shrink with latitude.
		lock (drone) { north = (drone.HomeLatitude - 51.5005) * MetresPerDegree; east = (drone.HomeLongitude + 0.121) * MetresPerDegree * Math.Cos(51.5 * Math.PI / 180); }
		Assert.InRange(Math.Sqrt(north * north + east * east), 1.5, 2.5);   // 2 m from the pilot...
		// The drone lies 0.0005° north and 0.001° east of the pilot. atan2(0.001·cos 51.5°,
		// 0.0005) ≈ 51°, and the new home must lie within 10° of that bearing.
		double droneBearing = Math.Atan2(0.001 * Math.Cos(51.5 * Math.PI / 180), 0.0005) * 180 / Math.PI;
		Assert.InRange(Math.Atan2(east, north) * 180 / Math.PI, droneBearing - 10, droneBearing + 10);   // ...toward the drone
	}

	[Fact]
	public void InFlightButtonsOnTheProSendReturnToHomeAndHeadFreeOverJsonAndSwitchTheFullScreenMap()
	{
		Link(Pro, 50);
		// Both flags are cleared first, so only this run's calls can set them.
		lock (drone) { drone.ReturnToHome = false; drone.HeadfreeMode = false; }
		Run(Pro, "InflightMapController", "--run", "0.1", "--call", "InflightMapController.CallReturnToHome", "--call", "InflightMapController.CallHeadsFree");
		Assert.True(Maps.Until(() => { lock (drone) return drone.ReturnToHome && drone.HeadfreeMode; }, 5));
		// Waits until the app's telemetry shows head-free on, so the second call is expected to
		// turn it off.
		Then(d => { }, a => a.Telemetry_HeadfreeMode);
		Maps.Continue(data, "--call", "InflightMapController.CallHeadsFree");
		Assert.True(Maps.Until(() => { lock (drone) return !drone.HeadfreeMode; }, 5));

		var map = Find<InflightMapController>();
		// Centres the full-screen map on the fence centre, that is home, at zoom 18. The video
		// moves to the inset.
		Maps.Continue(data, "--call", "InflightMapController.ShowFullScreenMapView", "--call", "InflightMapController.CentreOnFence=18");
		Assert.False(map.fullScreenVideo.activeSelf);
		Assert.True(map.insetVideo.activeSelf);
		Maps.Near(-0.12, map.fullScreenMapApi.position.x);
		Maps.Near(51.5, map.fullScreenMapApi.position.y);
		Assert.Equal(18, map.fullScreenMapApi.zoom);
		Maps.Continue(data, "--call", "InflightMapController.HideFullScreenMapView");
		Assert.True(map.fullScreenVideo.activeSelf);

		// The connection check needs the web host to answer first. Pointing it at an unreachable
		// host then drops the flag.
		Assert.True(Maps.Until(() => map.hasWebConnection, 5));   // the web host answers the ping
		Maps.Continue(data, "--set", "InflightMapController.webConnectionCheckHost=0.0.0.0");   // a ping that fails at once
		Assert.True(Maps.Until(() => !map.hasWebConnection, 5));
	}

	/// <summary>
	/// The fence screen shared by the geofence tests. The slider tops out at 50 tens of feet.
	/// </summary>
	static readonly string[] FenceScreen = { "InflightMapController", "NotificationQueue", "GeofenceRadiusSetting", "FenceRadiusController",
		"--set", "GeofenceRadiusSetting.slider.maxValue=50", "--set", "FenceRadiusController.settingGameObject=GeofenceRadiusSetting" };

	[Fact]
	public void GeofenceReadsTheGpsDroneRadiusSendsAChangeAndWarnsNearTheFence()
	{
		Link(Gps, 100);
		// Fence parameters on the drone are in metres.
		lock (drone) { drone.Params["FENCE_RADIUS"] = 76; drone.Params["FENCE_ALT_MAX"] = 30; }
		Run(Gps, new[] { "MavlinkFlightComms" }.Concat(FenceScreen).Concat(new[] { "--run", "0.1" }).ToArray());
		var setting = Find<GeofenceRadiusSetting>();
		var fence = Find<FenceRadiusController>();
		// 76 m is 249.3 ft, which rounds to 25 tens of feet.
		Assert.True(Maps.Until(() => setting.slider.value == 25 && setting.button.interactable, 5));   // 76 m is 25 tens of feet
		Maps.Continue(data, "--set", "GeofenceRadiusSetting.slider.value=30", "--call", "GeofenceRadiusSetting.UpdateValue=30",
			"--call", "FenceRadiusController.HasChangedRadiusSlider");
		Assert.Equal("300ft", setting.text.text);
		// 300 ft is 91.44 m, sent as 91. The altitude limit changes in the same step.
		Assert.True(Maps.Until(() => { lock (drone) return drone.Params["FENCE_RADIUS"] == 91 && drone.Params["FENCE_ALT_MAX"] == 46; }, 5));

		// landed 100 m out, beyond the 91.4 m fence: taking off there is outside
		Then(d => d.TakeoffState = 2, a => a.Telemetry_TakeoffState == 2);
		Engine.Run(0.1f);
		// The radius setting is locked while flying.
		Assert.False(setting.button.interactable);
		Assert.True(fence.outsideFenceNotificationGameObject.activeSelf);
		Then(d => d.Latitude = 51.5 + 85 / MetresPerDegree, a => Near(a.Telemetry_GPS_LAT, 51.5 + 85 / MetresPerDegree));
		Engine.Run(0.1f);
		Assert.True(fence.approachingFenceNotificationGameObject.activeSelf);   // 6.4 m inside
		Then(d => d.Latitude = 51.5 + 88 / MetresPerDegree, a => Near(a.Telemetry_GPS_LAT, 51.5 + 88 / MetresPerDegree));
		Engine.Run(0.1f);
		Assert.True(fence.limitFenceNotificationGameObject.activeSelf);        // 3.4 m inside
		Assert.False(fence.approachingFenceNotificationGameObject.activeSelf);
		// 30 m out is well inside, so every warning clears.
		Then(d => d.Latitude = 51.5 + 30 / MetresPerDegree, a => Near(a.Telemetry_GPS_LAT, 51.5 + 30 / MetresPerDegree));
		Engine.Run(0.1f);
		Assert.False(fence.limitFenceNotificationGameObject.activeSelf || fence.approachingFenceNotificationGameObject.activeSelf || fence.outsideFenceNotificationGameObject.activeSelf);

		// a drone that reports no radius gets the setting's
		lock (drone) drone.Params.Remove("FENCE_RADIUS");
		Run(Gps, new[] { "MavlinkFlightComms" }.Concat(FenceScreen).Concat(new[] { "--set", "GeofenceRadiusSetting.slider.value=20", "--run", "0.1" }).ToArray());
		// With no radius on the drone, the app sends the slider's 20 tens of feet: 200 ft = 60.96
		// m, sent as 61.
		Assert.True(Maps.Until(() => { lock (drone) return drone.Params.ContainsKey("FENCE_RADIUS") && drone.Params["FENCE_RADIUS"] == 61; }, 5));
	}

	[Fact]
	public void GeofenceOnTheProSendsTheRadiusOverJson()
	{
		Link(Pro, 0);
		lock (drone) drone.FenceRadiusTensOfFeet = 0;
		// With no MAVLink link, the radius goes over JSON in tens of feet. The starting value is
		// sent without any explicit call.
		Run(Pro, FenceScreen.Concat(new[] { "--set", "FenceRadiusController.mavlinkFlightComms=none", "--set", "GeofenceRadiusSetting.slider.value=25", "--run", "0.1" }).ToArray());
		Assert.True(Maps.Until(() => { lock (drone) return drone.FenceRadiusTensOfFeet == 25; }, 5));
		Maps.Continue(data, "--set", "GeofenceRadiusSetting.slider.value=30");
		// Moving the slider alone sends the new value.
		Assert.True(Maps.Until(() => { lock (drone) return drone.FenceRadiusTensOfFeet == 30; }, 5));
	}

	[Fact]
	public void GeofenceRadiusShowsInMetresAndIsAtLeastTen()
	{
		try
		{
			// An update of 4 is raised to the minimum of 10 tens of feet.
			Maps.Run(data, "GeofenceRadiusSetting", "--set", "GeofenceRadiusSetting.slider.maxValue=50", "--set", "GeofenceRadiusSetting.IsInFeet=false",
				"--call", "GeofenceRadiusSetting.UpdateValue=4");
			var setting = Find<GeofenceRadiusSetting>();
			Assert.Equal(10f, setting.slider.value);
			// 10 tens of feet is 30.48 m, shown as "30m". Switching back to feet shows "100ft".
			Assert.Equal("30m", setting.text.text);
			Maps.Continue(data, "--set", "GeofenceRadiusSetting.IsInFeet=true", "--run", "0.05");
			Assert.Equal("100ft", setting.text.text);
		}
		finally { GeofenceRadiusSetting.IsInFeet = true; }
	}
}
