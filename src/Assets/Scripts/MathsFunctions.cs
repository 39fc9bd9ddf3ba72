using UnityEngine;

public static class MathsFunctions
{
  // Weight kept by the current value each step so that, stepping every dt seconds,
  // a value covers the given fraction of the way to its target in timeToFraction seconds.
  public static float CalculateComplementaryFilter(float fraction, float timeToFraction, float dt)
  {
    // For example, fraction 0.5, timeToFraction 1s and dt 0.25s give 0.5^0.25, about 0.84.
    return Mathf.Pow(1.0f - fraction, dt / timeToFraction);
  }
  public static float ApplyComplementaryFilter(float current, float target, float factor)
  {
    return current * factor + target * (1.0f - factor);
  }
}
