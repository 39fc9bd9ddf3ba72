// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvents keeping runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		// Runtime listeners are not serialized: a clone starts without them, as in Unity.
		[NonSerialized] List<Delegate> m_Calls;

		protected void AddCall(Delegate call) { if (m_Calls == null) m_Calls = new List<Delegate>(); m_Calls.Add(call); }
		protected void RemoveCall(Delegate call) { if (m_Calls != null) m_Calls.Remove(call); }
		protected Delegate[] Calls() { return m_Calls == null ? new Delegate[0] : m_Calls.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void Invoke() { foreach (UnityAction c in Calls()) c(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
	}
}
