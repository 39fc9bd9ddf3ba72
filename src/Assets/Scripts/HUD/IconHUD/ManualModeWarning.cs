/*
 * Watches the telemetry takeoff state and, when it turns to landing, queues the manual mode prompt
 * with one of two messages. Landing from the ground shows the second message, and landing after
 * takeoff shows the first. Only one prompt is queued until ResetMessagePrompt is called.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ManualModeWarning : MonoBehaviour
{
  private JSONInstance manager;
  public GameObject manualModePrompt;
  public GameObject[] manualModeMessage;
  public NotificationQueue notificationQueue;

  private int takeOffState; //0 = on ground; 2 = airborne; 3 = landing

  public bool displayMessage = true;

  private void Start()
  {
    manager = JSONInstance.GetInstance();
    takeOffState = manager.Telemetry_TakeoffState;
  }

  void Update ()
  {
    // Values of 3 or more are not copied, so the stored state keeps the last pre-landing value
    // while landing is reported.
    if (manager.Telemetry_TakeoffState < 3)
    {
      takeOffState = manager.Telemetry_TakeoffState;
    }

    //From on ground to landing
    if (takeOffState == 0  && manager.Telemetry_TakeoffState == 3)  
    {
      // Cleared here and set again only by ResetMessagePrompt, so later frames queue nothing.
      if (displayMessage == true)
      {
        displayMessage = false;

        notificationQueue.Add(manualModePrompt, 20);

        manualModeMessage[1].SetActive(true);
        manualModeMessage[0].SetActive(false);

        takeOffState = 3;
      }
    }

    //From taking off to landing
    if (takeOffState == 1 || takeOffState == 2)
    {
      if (manager.Telemetry_TakeoffState == 3)
      {
        if (displayMessage == true)
        {
          displayMessage = false;

          notificationQueue.Add(manualModePrompt, 20);

          manualModeMessage[0].SetActive(true);
          manualModeMessage[1].SetActive(false);

          takeOffState = 3;
        }
      }
    }
  }

  public void ResetMessagePrompt()
  {
    displayMessage = true;
  }
}
