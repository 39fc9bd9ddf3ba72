/*
 * Once Unity's splash screen ends, fades the black screen Image away. The first click or Submit
 * release fades it back to black and, a second later, loads the Loading scene with SelectViper set
 * as the next level.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Fader : MonoBehaviour, IPointerClickHandler
{
  public Image screen;
  /// <summary>
  /// Set by the first Next call, so any later input is ignored.
  /// </summary>
  bool next;

  void Start()
  {
    StartCoroutine("waitForSplashScreen");
  }
  IEnumerator waitForSplashScreen()
  {
    while (Application.isShowingSplashScreen)
    {
      yield return null;
    }
    screen.CrossFadeAlpha(0, 1, false);
  }
  public void OnPointerClick(PointerEventData eventData)
  {
    Next();
  }
  void Update()
  {
    if (Input.GetButtonUp("Submit"))
    {
      Next();
    }
  }
  void Next()
  {
    if (!next)
    {
      Color fadeIn = Color.black;
      fadeIn.a = 0.0f;
      screen.color = Color.black;
      // Zeroes the renderer alpha so the fade rises from clear to black.
      screen.canvasRenderer.SetColor(fadeIn);
      screen.CrossFadeAlpha(1.0f, 1, false);
      Invoke("LoadSomeLevel", 1f);
      next = true;
    }
  }
  void LoadSomeLevel()
  {
    LoadLevel.next = "SelectViper";
    SceneManager.LoadScene("Loading");
  }
}
