// Stand-in for Unity's UnityEngine.Input: axes, keys and the phone's position are set by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}
	public enum LocationServiceStatus { Stopped = 0, Initializing = 1, Running = 2, Failed = 3 }

	public struct LocationInfo
	{
		public float latitude { get; internal set; }
		public float longitude { get; internal set; }
		public float horizontalAccuracy { get; internal set; }
		public double timestamp { get; internal set; }
	}

	public class LocationService
	{
		internal LocationInfo data;
		internal bool known;
		public LocationServiceStatus status { get; private set; }
		public LocationInfo lastData { get { return data; } }
		public void Start() { Start(10f, 10f); }
		public void Start(float desiredAccuracyInMeters) { Start(desiredAccuracyInMeters, 10f); }
		/// <summary>
		/// Status jumps straight to Running, or to Failed when the host set no position, with no
		/// Initializing step as in Unity, and the accuracy and distance arguments are ignored.
		/// </summary>
		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) { status = known ? LocationServiceStatus.Running : LocationServiceStatus.Failed; }
		public void Stop() { status = LocationServiceStatus.Stopped; }
	}

	public class Compass
	{
		public bool enabled { get; set; }
	}

	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> pressedFrame = new Dictionary<KeyCode, int>();
		public static readonly LocationService location = new LocationService();

		/// <summary>Host: sets an axis or button value (--axis NAME=VALUE).</summary>
		public static void SetAxis(string name, float value)
		{
			float was = GetAxis(name);
			axes[name] = value;
			if (was == 0f && value != 0f) buttonDownFrame[name] = Time.frameCount + 1;
			if (was != 0f && value == 0f) buttonUpFrame[name] = Time.frameCount + 1;
		}
		// A button (an axis) goes down or up in the frame after the host sets it.
		static readonly Dictionary<string, int> buttonDownFrame = new Dictionary<string, int>(), buttonUpFrame = new Dictionary<string, int>();
		/// <summary>Host: holds a key down from the next frame on (--key KEYCODE).</summary>
		public static void PressKey(KeyCode key) { held.Add(key); pressedFrame[key] = Time.frameCount + 1; }
		/// <summary>Host: the pointer (touch or left mouse button) is released; GetMouseButtonUp(0) holds in the next frame.</summary>
		public static void ReleaseMouse() { mouseUpFrame = Time.frameCount + 1; }
		static int mouseUpFrame = -1;
		/// <summary>Host: the phone's position (--location LAT,LON).</summary>
		public static void SetLocation(float latitude, float longitude)
		{
			location.known = true;
			location.data = new LocationInfo { latitude = latitude, longitude = longitude, horizontalAccuracy = 5f, timestamp = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds };
		}
		public static void Reset() { axes.Clear(); buttonDownFrame.Clear(); buttonUpFrame.Clear(); held.Clear(); pressedFrame.Clear(); location.known = false; location.Stop(); mouseUpFrame = -1; }

		/// <summary>
		/// An axis the host never set reads 0 here, where Unity throws for one not set up; with no
		/// smoothing, GetAxis and GetAxisRaw give the same value.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		public static bool GetButtonDown(string buttonName) { int f; return buttonDownFrame.TryGetValue(buttonName, out f) && f == Time.frameCount; }
		public static bool GetButtonUp(string buttonName) { int f; return buttonUpFrame.TryGetValue(buttonName, out f) && f == Time.frameCount; }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		/// <summary>
		/// This and GetKeyDown(string) always give false, while Unity looks the name up as a key.
		/// </summary>
		public static bool GetKey(string name) { return false; }
		public static bool GetKeyDown(KeyCode key) { int f; return pressedFrame.TryGetValue(key, out f) && f == Time.frameCount; }
		public static bool GetKeyDown(string name) { return false; }
		/// <summary>
		/// This is always false, while Unity reports the frame in which a key is released.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUpFrame == Time.frameCount; }
		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }
	}

	public static class SystemInfo
	{
		public static bool supportsAccelerometer { get { return true; } }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; } = true;
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}
}
