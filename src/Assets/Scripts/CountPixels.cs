/*
 * In the editor, releasing Space sets a flag that the next OnPostRender consumes. It reads the
 * camera's target texture, counts non-black pixels and shows that count with its fraction of all
 * pixels, then clears the flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CountPixels : MonoBehaviour {
  public Text display;
  public Camera camera;

  private bool grab = false;

  private void Update() {
    if(Application.isEditor && Input.GetKeyUp(KeyCode.Space)) {
      grab = true;
    }
  }

  private void OnPostRender() {
    if(grab) {
      int screenWidth = camera.targetTexture.width;
      int screenHeight = camera.targetTexture.height;
      Texture2D screenShot = new Texture2D(screenWidth, screenHeight);
      screenShot.ReadPixels(new Rect(0, 0, screenWidth, screenHeight), 0, 0);
      screenShot.Apply();

      int total = 0;
      int count = 0;
      Color[] pixels = screenShot.GetPixels();
      foreach(Color pixel in pixels) {
        ++total;
        if(pixel != Color.black) {
          ++count;
        }
      }

      if(total > 0) {
        // Area is the ratio count/total, so 2500 lit pixels out of 10000 display 0.2500.
        display.text = String.Format("Pixels {0} Area {1:N4}m^2", count, (float)count / (float)total);
      }
      screenShot = null;
      grab = false;
    }
  }
}
