// Stand-in for Unity's UnityEngine.Resources, TextAsset and ScriptableObject: assets read from the Resources folder beside the program.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { data = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.ApplySerializedDefaults(o);
			return o;
		}
	}

	public static class Resources
	{
		/// <summary>The folder Resources.Load reads (src/Resources, copied beside the program).</summary>
		public static string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
		/// <summary>Prefabs by name that the host assembles (the project's prefabs are scene data not shipped); Load returns them.</summary>
		public static readonly System.Collections.Generic.Dictionary<string, GameObject> prefabs = new System.Collections.Generic.Dictionary<string, GameObject>();

		static string FindFile(string path)
		{
			string dir = Path.GetDirectoryName(Path.Combine(root, path));
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(path);
			return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
		}
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab) && (type == typeof(GameObject) || type == typeof(Object))) return prefab;
			string file = FindFile(path);
			string name = Path.GetFileName(path);
			// A GameObject load, or an untyped load with no file, returns a new empty GameObject
			// here, while Unity returns null when nothing is at the path.
			if (type == typeof(GameObject) || (file == null && type == typeof(Object)))
				return new GameObject(name, true);
			if (file == null) return null;
			byte[] bytes = File.ReadAllBytes(file);
			string ext = Path.GetExtension(file).ToLowerInvariant();
			Object result;
			if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
			{
				var so = ScriptableObject.CreateInstance(type);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
				result = so;
			}
			else if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg") && type != typeof(TextAsset))
			{
				var tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				tex.name = name;
				result = type == typeof(Sprite) ? (Object)Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
			}
			else result = new TextAsset(bytes);
			result.name = name;
			return type.IsInstanceOfType(result) ? result : null;
		}
		/// <summary>
		/// This completes at once without freeing anything.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
		/// <summary>
		/// This does nothing here, while Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}
}
