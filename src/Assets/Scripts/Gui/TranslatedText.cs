using UnityEngine.UI;

//* A Text that shows the translation of the key it is given
public class TranslatedText : Text
{
	public override string text
	{
		get { return base.text; }
		set { base.text = Translator.Translate(value); }
	}
}
