// Stand-in for Unity's UI Text and Font: the text and its font settings, with the characters the font has been asked to hold.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public struct CharacterInfo
	{
		public int index;
		public int size;
		public FontStyle style;
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }

		public CharacterInfo[] characterInfo { get; set; }

		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
			List<CharacterInfo> infos = new List<CharacterInfo>(characterInfo ?? new CharacterInfo[0]);
			foreach (char c in characters ?? "")
				if (!infos.Exists(i => i.index == c && i.size == size && i.style == style))
					infos.Add(new CharacterInfo { index = c, size = size, style = style });
			characterInfo = infos.ToArray();
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		// The editor gives a new Text the built-in Arial font.
		static Font s_DefaultFont;
		[SerializeField] protected string m_Text = "";
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle = FontStyle.Normal;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font
		{
			get { return m_Font != null ? m_Font : m_Font = s_DefaultFont ?? (s_DefaultFont = new Font("Arial")); }
			set { m_Font = value; }
		}
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; } }

		public void FontTextureChanged() { SetAllDirty(); }
	}
}
