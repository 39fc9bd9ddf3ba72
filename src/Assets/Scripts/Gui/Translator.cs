using System.Collections.Generic;
using UnityEngine;

//* Looks up the text of a TXT_ key in Resources/Translations ("KEY=text" lines); unknown keys come back unchanged
public static class Translator
{
	static Dictionary<string, string> texts;

	public static string Translate(string key)
	{
		if (texts == null)
		{
			texts = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>("Translations");
			if (asset != null)
			{
				foreach (string line in asset.text.Split('\n'))
				{
					int separator = line.IndexOf('=');
					if (separator > 0)
					{
						texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
					}
				}
			}
		}

		string text;
		return key != null && texts.TryGetValue(key, out text) ? text : key;
	}
}
