/*
 * Pulses a Graphic's alpha along a sine wave, one full cycle every 2/speed seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class Flasher : MonoBehaviour
{
  public Graphic graphic;
  public float speed = 1;
  float time;

  void Update()
  {
    const float period = 2.0f;
    time = Mathf.Repeat(time + Time.deltaTime * speed, period);

    Color colour = graphic.color;
    // time 0.5 gives alpha 1, and time 1.5 gives alpha 0.
    colour.a = (Mathf.Sin(time * Mathf.PI) + 1.0f) * 0.5f;
    graphic.color = colour;
  }
}
