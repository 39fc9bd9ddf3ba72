// Stand-in for Unity's UnityEngine.VR and UnityEngine.Video namespaces: VR settings and a video player keep their state only.
namespace UnityEngine.VR
{
	public static class VRSettings
	{
		public static bool enabled;
		public static string loadedDeviceName = "";
		public static void LoadDeviceByName(string deviceName) { loadedDeviceName = deviceName; }
	}
}

namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public string url = "";
		public bool isLooping;
		public double time;
		public bool isPlaying { get; private set; }
		public bool isPrepared { get; private set; }

		public void Prepare() { isPrepared = true; }
		public void Play() { isPrepared = true; isPlaying = true; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; time = 0; }
	}
}
