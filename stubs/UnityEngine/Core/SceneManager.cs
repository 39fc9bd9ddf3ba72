// Stand-in for Unity's UnityEngine.SceneManagement: the active scene's name; loads go through the player loop.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		public string name { get; internal set; }
		public static bool operator ==(Scene a, Scene b) { return a.name == b.name; }
		public static bool operator !=(Scene a, Scene b) { return a.name != b.name; }
		public override bool Equals(object other) { return other is Scene && (Scene)other == this; }
		public override int GetHashCode() { return (name ?? "").GetHashCode(); }
	}

	public static class SceneManager
	{
		static string active = "";
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>Sets the active scene's name without loading (host option --scene).</summary>
		public static void SetActive(string name) { active = name; Time.levelLoadTime = Time.time; }
		internal static void RaiseLoaded(string name) { if (sceneLoaded != null) sceneLoaded(GetActiveScene(), LoadSceneMode.Single); }
		public static Scene GetActiveScene() { return new Scene { name = active }; }
		public static Scene GetSceneByName(string name) { return name == active ? GetActiveScene() : new Scene(); }
		public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName, null); }
		/// <summary>
		/// The mode is ignored, so an Additive load replaces the scene like Single, while Unity
		/// keeps the loaded scenes.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			var op = new AsyncOperation();
			Engine.RequestScene(sceneName, op);
			return op;
		}
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return LoadSceneAsync(sceneName); }
	}
}
