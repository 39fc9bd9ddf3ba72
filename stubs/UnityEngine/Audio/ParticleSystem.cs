// Stand-in for Unity's UnityEngine.ParticleSystem: play state and module values are kept, no particles are simulated.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool playing, paused;
		float shapeRadius = 1f;

		public struct ShapeModule
		{
			internal ParticleSystem owner;
			public float radius { get { return owner.shapeRadius; } set { owner.shapeRadius = value; } }
		}

		public ShapeModule shape { get { return new ShapeModule { owner = this }; } }

		public bool isPlaying { get { return playing && !paused; } }
		/// <summary>
		/// Stays 0 because nothing is emitted, unlike Unity, where it counts the live particles of
		/// a playing system.
		/// </summary>
		public int particleCount { get; private set; }

		public void Play(bool withChildren = true) { Each(withChildren, p => { p.playing = true; p.paused = false; }); }
		public void Pause(bool withChildren = true) { Each(withChildren, p => { if (p.playing) p.paused = true; }); }
		public void Stop(bool withChildren = true) { Each(withChildren, p => { p.playing = p.paused = false; }); }
		public void Clear(bool withChildren = true) { Each(withChildren, p => p.particleCount = 0); }

		void Each(bool withChildren, System.Action<ParticleSystem> act)
		{
			if (!withChildren || gameObject == null) { act(this); return; }
			foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
		}
	}
}
