// Stand-in for Unity's UnityEngine.Application: an Android phone; the data folder is the host's.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		static string dataFolder = Path.GetFullPath("data");
		/// <summary>The host's data folder (option --data).</summary>
		public static void SetPersistentDataPath(string path) { dataFolder = Path.GetFullPath(path); PlayerPrefs.Reload(); }
		public static string persistentDataPath { get { Directory.CreateDirectory(dataFolder); return dataFolder; } }
		public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'); } }
		/// <summary>
		/// Settable and Android by default, where Unity's platform is read-only and reports the
		/// running platform.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isShowingSplashScreen { get { return false; } }
		public static bool isFocused { get { return true; } }
		public static bool runInBackground { get; set; }
		public static string version { get; set; } = "1.0.0";
		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
		/// <summary>
		/// Prints the URL instead of opening it as Unity does.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("open: " + url); }

		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string text, string level)
		{
			if (logMessageReceived == null) return;
			LogType t = level == "Error" ? LogType.Error : level == "Warning" ? LogType.Warning : level == "Exception" ? LogType.Exception : LogType.Log;
			logMessageReceived(text, "", t);
		}
	}
}
