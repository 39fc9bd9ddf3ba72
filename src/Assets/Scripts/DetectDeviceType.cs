/*
 * Keeps the screen awake and, each frame, copies the settings button's enabled state onto the mebo
 * button while keeping the smarp button disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetectDeviceType : MonoBehaviour
{
    public Button settingsButton;
    public Button meboButton;
    public Button smarpButton;

    private void Awake()
    {
        // don't let device sleep
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void Update()
    {
        if (meboButton && settingsButton)
        {
            meboButton.enabled = settingsButton.enabled;
        }
        // The smarp button is disabled only when a settings button is assigned.
        if (smarpButton && settingsButton)
        {
            smarpButton.enabled = false;
        }
    }
}
