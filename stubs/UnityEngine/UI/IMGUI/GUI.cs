// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout): nothing is drawn; what the last OnGUI pass showed is kept (GUI.shown), and the host can press a button by its text or type into the field after a label.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static Color contentColor { get; set; } = Color.white;

		static readonly List<string> clicks = new List<string>();
		static readonly Dictionary<string, string> typed = new Dictionary<string, string>();
		static List<string> drawing = new List<string>();
		static string lastLabel;
		/// <summary>What the last OnGUI pass showed, one entry a control: Label="...", Button="...", TextField="...".</summary>
		public static List<string> shown = new List<string>();

		/// <summary>Input: the button with this text is pressed the next time it is drawn.</summary>
		public static void Click(string text) { clicks.Add(text); }
		/// <summary>Input: the text field drawn after the label with this text takes this text the next time it is drawn.</summary>
		public static void Type(string label, string text) { typed[label] = text; }

		internal static void BeginPass() { drawing = new List<string>(); lastLabel = null; }
		internal static void EndPass() { shown = drawing; }
		internal static void Reset() { clicks.Clear(); typed.Clear(); shown = new List<string>(); drawing = new List<string>(); lastLabel = null; }
		internal static void Draw(string kind, string text) { drawing.Add(kind + "=\"" + text + "\""); if (kind == "Label") lastLabel = text; }
		internal static bool Pressed(string text) { Draw("Button", text); return clicks.Remove(text); }
		internal static string Field(string text)
		{
			string value;
			if (lastLabel != null && typed.TryGetValue(lastLabel, out value)) { typed.Remove(lastLabel); text = value; }
			Draw("TextField", text);
			return text;
		}

		public static bool Button(Rect position, string text) { return Pressed(text); }
	}

	public static class GUILayout
	{
		public static void BeginVertical() { }
		public static void EndVertical() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void Space(float pixels) { }
		public static void Label(string text) { GUI.Draw("Label", text); }
		public static bool Button(string text) { return GUI.Pressed(text); }
		public static string TextField(string text) { return GUI.Field(text); }
	}
}
