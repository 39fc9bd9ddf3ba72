/*
 * Once enabled, counts three seconds of frame time, then hides the first manual mode message and
 * the prompt and lets the warning show again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ManualModePromptReset : MonoBehaviour
{
  private float timer;
  private bool countdown;

  public ManualModeWarning warning;

  private void OnEnable()
  {
    countdown = true;
    timer = 0.0f;
  }

  // Update is called once per frame
  void Update ()
  {
    if (countdown)
      timer += Time.deltaTime;

    if (timer >= 3.0f)
    {
      warning.manualModeMessage[0].SetActive(false);
      warning.manualModePrompt.SetActive(false);
      warning.ResetMessagePrompt();
      // Zeroing and stopping the count makes this run once per enable.
      timer = 0.0f;
      countdown = false;
    }

	}
}
