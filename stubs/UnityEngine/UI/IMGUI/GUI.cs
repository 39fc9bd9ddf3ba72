// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout): nothing is drawn and nothing is clicked; state such as the matrix and colours is kept.
namespace UnityEngine
{
	public static class GUI
	{
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static Color contentColor { get; set; } = Color.white;

		public static bool Button(Rect position, string text) { return false; }
	}

	public static class GUILayout
	{
		public static void BeginVertical() { }
		public static void EndVertical() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void Space(float pixels) { }
		public static void Label(string text) { }
		public static bool Button(string text) { return false; }
		public static string TextField(string text) { return text; }
	}
}
