// Stand-in for Unity's UnityEngine.Debug: prints to standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(string level, object message)
		{
			string text = (level.Length > 0 ? level + ": " : "") + (message == null ? "Null" : message.ToString());
			Console.Out.WriteLine(text);
			Application.RaiseLog(text, level);
		}
		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
		public static void LogFormat(Object context, string format, params object[] args) { Write("", string.Format(format, args)); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogWarning(object message, Object context) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogError(object message, Object context) { Write("Error", message); }
		public static void LogErrorFormat(string format, params object[] args) { Write("Error", string.Format(format, args)); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { Write("Error", string.Format(format, args)); }
		public static void LogException(Exception exception) { Write("Exception", exception); }
		public static void LogException(Exception exception, Object context) { Write("Exception", exception); }
		/// <summary>
		/// A failed assertion goes out as Error, so log listeners get LogType.Error, where Unity
		/// reports LogType.Assert.
		/// </summary>
		public static void Assert(bool condition) { if (!condition) Write("Error", "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write("Error", message); }
	}
}
