using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FIRFilter
{
  const int QueueSize = 50;

  [Range(1, QueueSize)]
  public int size = 10;

  [Range(-2, 2)]
  public float power = 1;

  List<float> coefficients;
  Queue<float> samples;

  readonly int queueSize = QueueSize;
  float calculatedPower;
  internal float output;

  internal FIRFilter(float[] filterCoefficients)
  {
    size = filterCoefficients.Length;
    coefficients = new List<float>(filterCoefficients);
    calculatedPower = power;
    samples = new Queue<float>(QueueSize);
  }
  internal void AddSample(float sample)
  {
    // The queue keeps at most 50 samples, whatever size is.
    if (samples.Count == queueSize)
    {
      samples.Dequeue();
    }
    samples.Enqueue(sample);
    Recalculate();
  }
  /// <summary>
  /// Coefficients are rebuilt only when size or power changed, as geometric weights 1, p, p², …
  /// scaled to sum to one. Size 3 and power 0.5 give 1, 0.5, 0.25, total 1.75, so about 0.571,
  /// 0.286, 0.143.
  /// </summary>
  void Recalculate()
  {
    float total = 0.0f;
    int len = coefficients.Count;
    if (len != size || power != calculatedPower)
    {
      calculatedPower = power;
      len = size;
      coefficients = new List<float>(len);

      float coefficient = 1.0f;
      for (int i = 0; i < len; i++)
      {
        coefficients.Add(coefficient);
        total += coefficient;
        coefficient *= power;
      }
      // A zero total, e.g. power -1 with even size, leaves the weights unscaled.
      for (int i = 0; i < len && total != 0; i++)
      {
        coefficients[i] /= total;
      }
    }

    float[] values = samples.ToArray();
    // coefficients[0] weights the newest sample.
    len = Mathf.Min(values.Length, coefficients.Count);
    total = 0;
    for (int i = 0; i < len; i++)
    {
      total += coefficients[i] * values[values.Length - 1 - i];
    }
    output = total;
  }
}
