/*
 * Shows a media object full screen by moving it to targetPosition and growing its scale over two
 * seconds, and returns it by moving it to originPosition and shrinking it. HideOtherMedia and
 * ShowOtherMedia switch the othermedia and rating objects off or on together.
 */
using System.Collections;
using UnityEngine;

public class FullscreenPreview : MonoBehaviour
{
  public GameObject media;
  public GameObject[] rating;
  public GameObject[] othermedia;
  public GameObject exitFullscreen;
  public Transform targetPosition;
  public Transform originPosition;

  public void ImageFullScreen()
  {
    StartCoroutine(FullScreen(media));
  }
  public void ExitImageFullScreen()
  {
    StartCoroutine(ExitFullScreen(media));
  }
  /// <summary>
  /// Scale starts at 1×1 and grows by 6 per second in x and 5 per second in y. Each axis stops once
  /// it reaches its limit, 3.5 or 2.8, which can overshoot by one frame's step. At 60 fps, x grows
  /// by 0.1 a frame and reaches 3.5 after about 25 frames, well within the two-second loop.
  /// </summary>
  IEnumerator FullScreen(GameObject current)
  {
    media.transform.position = new Vector3(targetPosition.transform.position.x, targetPosition.transform.position.y, targetPosition.transform.position.z);

    float sizeX = 1f;
    float sizeY = 1f;

    float timer = 0;
    while (timer < 2f)
    {
      timer += 1f * Time.deltaTime;

      if (sizeX < 3.5f)
      {
        sizeX += 6f * Time.deltaTime;
      }
      if (sizeY < 2.8f)
      {
        sizeY += 5f * Time.deltaTime;
      }
      current.transform.localScale = new Vector3(sizeX, sizeY, 1);

      yield return null;
    }
  }
  /// <summary>
  /// Scale starts at 3.5×2.8 and shrinks at the same rates until each axis is at or below 1, which
  /// can undershoot by one frame's step. ShowOtherMedia runs after every yield, so the other
  /// objects are switched on again every frame from the second frame onward.
  /// </summary>
  IEnumerator ExitFullScreen(GameObject current)
  {
    media.transform.position = new Vector3(originPosition.transform.position.x, originPosition.transform.position.y, originPosition.transform.position.z);

    float sizeX = 3.5f;
    float sizeY = 2.8f;

    float timer = 0;
    while (timer < 2f)
    {
      timer += 1f * Time.deltaTime;

      if (sizeX > 1f)
      {
        sizeX -= 6f * Time.deltaTime;
      }
      if (sizeY > 1f)
      {
        sizeY -= 5f * Time.deltaTime;
      }

      current.transform.localScale = new Vector3(sizeX, sizeY, 1);

      yield return null;

      ShowOtherMedia();
    }
  }
  public void HideOtherMedia()
  {
    foreach (GameObject g in othermedia)
    {
      g.SetActive(false);
    }
    foreach (GameObject g in rating)
    {
      g.SetActive(false);
    }
  }
  public void ShowOtherMedia()
  {
    foreach (GameObject g in othermedia)
    {
      g.SetActive(true);
    }
    foreach (GameObject g in rating)
    {
      g.SetActive(true);
    }
  }
}
