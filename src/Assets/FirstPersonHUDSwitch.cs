/*
 * Each frame, the canvas group is shown only while one of three named drone selections is active
 * and the drone's first-person camera is enabled; otherwise it is hidden. Start also puts
 * collision audio at full volume.
 */
using UnityEngine;

public class FirstPersonHUDSwitch : MonoBehaviour
{
  public CanvasGroup canvas;
  Control copter;
  public CollisionSFXController colSFX;

  void Start()
  {
    copter = FindObjectOfType<Control>();
    if (colSFX != null)
    {
      colSFX.audio.volume = 1.0f;
    }
  }
  void Update()
  {
    // The selection is read from shared static state set by the drone menu.
    if (DroneSelect.selection == "ProVideoSeries" || DroneSelect.selection == "MiniVideo" || DroneSelect.selection == "WifiVideoStreaming")
    {
      if (copter.firstPersonCamera.isActiveAndEnabled)
      {
        canvas.alpha = 1.0f;
      }
      else
        canvas.alpha = 0.0f;
    }
    else
    {
      canvas.alpha = 0.0f;
    }
  }
}
