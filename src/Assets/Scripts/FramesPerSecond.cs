/*
 * Shows the frame rate from a RollingAverage of frame times, updating the label every refreshRate
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FramesPerSecond : MonoBehaviour
{
  public Text text;
  public float refreshRate = 0.5f;
  float refresh;
  RollingAverage averageFrameTime = new RollingAverage(60);

  void Update()
  {
    float time = Time.deltaTime;
    averageFrameTime.AddSample(time);

    refresh += time;
    if (refresh > refreshRate)
    {
      float average = averageFrameTime.average;
      if (average > 0)
      {
        // For example, an average of 0.02 s shows 50 FPS. A zero average leaves the old text in
        // place.
        text.text = string.Format("{0:F0} FPS", (1.0f / average));
      }
      // Repeat keeps the overshoot, so the refreshes stay on schedule.
      refresh = Mathf.Repeat(refresh, refreshRate);
    }
  }
}
