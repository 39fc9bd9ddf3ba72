/*
 * Starts an Image as black, fades it clear on the first frame, and while fadeOut is set, fades it
 * back to black after fadeTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeInOut : MonoBehaviour
{
  private Image image;
  public bool fadeOut = false;
  public bool fadeIn = true;

  public float fadeTime = 0.2f;

  void Start()
  {
    image = gameObject.GetComponent<Image>();
    Color colour = Color.black;
    colour.a = 1f;
    image.color = Color.black;
  }

  void Update()
  {
    if (fadeIn == true)
    {
      FadeIn();
    }

    if (fadeOut == true)
    {
      Invoke("FadeOut", fadeTime);
    }
  }
  void FadeIn()
  {
    image.CrossFadeAlpha(0f, 1f, false);
    // Clearing the flag makes the one-second fade start only once.
    fadeIn = false;
  }
  void FadeOut()
  {
    image.CrossFadeAlpha(1f, 0.5f, false);
  }
}
