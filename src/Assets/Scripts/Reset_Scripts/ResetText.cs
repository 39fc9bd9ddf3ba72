using UnityEngine;

public class ResetText : MonoBehaviour
{

    UnityEngine.UI.Text text;

    void Awake()
    {
        text = this.gameObject.GetComponent<TranslatedText>();
        RestoreText(true);
    }


    // Because the RequestCharactersInTexture funciton doesn't work all by itself we need to wait until the startup is complete to run it
    public void RestoreText(bool deleteFontCharacterInfo = false)
    {
        if (text)
        {
            if (deleteFontCharacterInfo == true)
            {
                text.font.characterInfo = null;
            }
            text.font.RequestCharactersInTexture(text.text, text.fontSize, text.fontStyle);
            text.FontTextureChanged();
        }

    }
}
