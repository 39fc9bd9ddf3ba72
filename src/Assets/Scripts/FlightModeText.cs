/*
 * Each frame, shows the flight mode taken from the shared JSONInstance takeoff state. The text
 * goes into either a TextMeshPro or a legacy Text field, chosen by UseTextMeshPro. States 0 and 1
 * blank the text and hide the background, state 2 shows Auto Flight and state 3 shows Manual
 * Flight. Any other value leaves the previous text and background unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlightModeText : MonoBehaviour
{
  public bool UseTextMeshPro;
  public Text text;
  public TMPro.TextMeshProUGUI textPro;
  public Image background;

  void Update()
  {
    // Only the field chosen here is written, so the other field is never read.
    if (UseTextMeshPro == true)
    {
      switch (JSONInstance.GetInstance().Telemetry_TakeoffState)
      {
        case 0:
          textPro.text = string.Empty;
          background.enabled = false;
          break;
        case 1:
          textPro.text = string.Empty;
          background.enabled = false;
          break;
        case 2:
          textPro.text = "Auto Flight";
          background.enabled = true;
          break;
        case 3:
          textPro.text = "Manual Flight";
          background.enabled = true;
          break;
      }
    }
    else
    {
      switch (JSONInstance.GetInstance().Telemetry_TakeoffState)
      {
        case 0:
          text.text = string.Empty;
          background.enabled = false;
          break;
        case 1:
          text.text = string.Empty;
          background.enabled = false;
          break;
        case 2:
          text.text = "Auto Flight";
          background.enabled = true;
          break;
        case 3:
          text.text = "Manual Flight";
          background.enabled = true;
          break;
      }
    }
  }
}
