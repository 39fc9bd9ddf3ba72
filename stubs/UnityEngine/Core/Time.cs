// Stand-in for Unity's UnityEngine.Time: real time, advanced by the player loop.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static Stopwatch clock = Stopwatch.StartNew();
		static float frameDeltaTime;
		// Inside FixedUpdate the step is the fixed one, as in Unity.
		public static float deltaTime { get { return inFixedTimeStep ? fixedDeltaTime : frameDeltaTime; } private set { frameDeltaTime = value; } }
		public static bool inFixedTimeStep { get; internal set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// This stays the frame time inside FixedUpdate too, while Unity gives the fixed time
		/// there.
		/// </summary>
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		internal static float levelLoadTime;

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = Mathf.Min(dt, maximumDeltaTime) * timeScale;
			unscaledTime += dt;
			time += deltaTime;
		}
		internal static void ResetClock()
		{
			time = unscaledTime = deltaTime = unscaledDeltaTime = levelLoadTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			inFixedTimeStep = false;
			fixedDeltaTime = 0.02f;
			clock = Stopwatch.StartNew();
		}
	}
}
