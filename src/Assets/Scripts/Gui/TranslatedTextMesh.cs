using TMPro;
using UnityEngine;

//* Translates the key put into the TextMesh Pro text beside it
public class TranslatedTextMesh : MonoBehaviour
{
	TMP_Text textMesh;

	void Awake()
	{
		textMesh = GetComponent<TMP_Text>();
	}

	void LateUpdate()
	{
		if (textMesh)
		{
			string translated = Translator.Translate(textMesh.text);
			if (translated != textMesh.text)
			{
				textMesh.text = translated;
			}
		}
	}
}
