using System;
using System.IO;
using System.Reflection;

/// <summary>Starts the drone stand-in in-process on a loopback address with a fresh temp SD folder. Dispose ends the app's
/// JSON link first (the JSONInstance singleton and the drone type, as a fresh app start has them), then stops the drone.</summary>
public class DroneFixture : IDisposable
{
	public Drone Drone;
	public string Sd;

	public DroneFixture(string address)
	{
		// A unique folder per fixture, so no test sees files another one put on the card.
		Sd = Path.Combine(Path.GetTempPath(), "dronesd-" + Guid.NewGuid().ToString("N"));
		Drone = Drone.Start(address, Sd);
	}

	/// <summary>Writes a file on the SD card (path relative to it) and returns its full path.</summary>
	public string Put(string relative, byte[] bytes)
	{
		string path = Path.Combine(Sd, relative);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, bytes);
		return path;
	}

	public static void EndJsonLink()
	{
		JSONInstance json = JSONInstance.GetInstanceIfExists();
		if (json != null)
		{
			json.StopThread();
			// Closing can throw when the socket is already gone; that is ignored so the singleton
			// is still cleared.
			try { json.CloseJSONSocket(); } catch (Exception) { }
			// With the private static field cleared, GetInstanceIfExists returns null until a new
			// link is made.
			typeof(JSONInstance).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}
		ConnectedDroneType.type = ConnectedDroneType.EType.None;
	}

	public void Dispose()
	{
		EndJsonLink();
		Drone.Stop();
		try { Directory.Delete(Sd, true); } catch { }
	}
}
