// Stand-in for Unity's UnityEngine.Animator, Animation and AnimationClip: parameters and the current state are kept, a state's animation event is sent, nothing moves.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public float speed = 1f;
		internal string currentState = "";
		/// <summary>An animation event of a state's clip, as the clip asset holds it: "STATE,FUNCTION,TIME" (TIME in seconds).</summary>
		public string stateEvent = "";
		int plays;

		T Get<T>(string name) { object v; return parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T); }

		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetTrigger(string name) { parameters[name] = true; }
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			currentState = stateName;
			int play = ++plays;
			string[] e = stateEvent.Split(',');
			if (e.Length == 3 && e[0] == stateName)   // at TIME, unless played again or turned off, the message goes to the object's scripts
				Engine.At(float.Parse(e[2], CultureInfo.InvariantCulture), () => { if (play == plays && isActiveAndEnabled) SendMessage(e[1]); });
		}
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		bool playing;
		float start;

		public bool isPlaying { get { return playing && isActiveAndEnabled && (clip == null || Time.time - start < clip.length); } }

		public bool Play() { playing = clip != null; start = Time.time; return playing; }
		public bool Play(string animation) { playing = true; start = Time.time; return true; }
		public void Stop() { playing = false; }
	}
}
