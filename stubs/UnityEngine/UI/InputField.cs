// Stand-in for Unity's UI InputField: keeps its text, reports changes, and ends an edit with onEndEdit.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = "";
		[SerializeField] int m_CharacterLimit;
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit)
					v = v.Substring(0, m_CharacterLimit);
				if (v == m_Text)
					return;
				m_Text = v;
				m_OnValueChanged.Invoke(v);
			}
		}
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public bool isFocused { get; private set; }
		// Unity sets it when an edit ends with Escape; no keyboard edits here.
		public bool wasCanceled { get; private set; }
	}
}
