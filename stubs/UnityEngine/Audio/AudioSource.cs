// Stand-in for Unity's UnityEngine.AudioSource, AudioClip and AudioSettings: playback state and timing, no sound is made.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	public static class AudioSettings
	{
		public static int outputSampleRate = 48000;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;

		bool playing, paused, touched;
		float start, pausedAt, oneShotEnd;

		// Position in the clip, in seconds.
		public float time
		{
			get
			{
				if (!playing || clip == null || clip.length <= 0f) return 0f;
				float t = ((paused ? pausedAt : Time.time) - start) * Mathf.Abs(pitch);
				return loop ? t % clip.length : Mathf.Min(t, clip.length);
			}
			set { start = (paused ? pausedAt : Time.time) - value / Mathf.Max(Mathf.Abs(pitch), 1e-6f); }
		}

		// True after Play until Stop or the end of the clip (also while a one-shot sounds). A source set to play on awake counts as started.
		public bool isPlaying
		{
			get
			{
				if (!touched && playOnAwake && clip != null && isActiveAndEnabled) Play();
				if (!isActiveAndEnabled || paused) return false;
				if (Time.time < oneShotEnd) return true;
				if (!playing || clip == null) return false;
				if (!loop && pitch != 0f && (Time.time - start) * Mathf.Abs(pitch) >= clip.length) playing = false;
				return playing;
			}
		}

		public void Play() { touched = true; playing = clip != null; paused = false; start = Time.time; }
		public void Stop() { touched = true; playing = paused = false; oneShotEnd = 0f; }
		public void Pause() { touched = true; if (playing && !paused) { paused = true; pausedAt = Time.time; } }

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			touched = true;
			if (clip != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-6f));
		}
	}
}
