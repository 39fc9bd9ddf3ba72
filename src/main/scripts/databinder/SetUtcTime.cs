/*
 * Makes one UTC time-setting attempt when the object starts. It subscribes to comms' attempted
 * event before starting, so an immediate callback is not missed. It then waits frame by frame for
 * that callback, unsubscribes and raises onFinished. The handler takes no result, so any attempt
 * ends the wait.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class SetUtcTime : MonoBehaviour
{
    /// <summary>
    /// Script reference to initiate the process
    /// </summary>
    public UbloxUpdate comms;

    public UnityEvent onFinished;

    private bool hasFinished;

    private void Start()
    {
        StartCoroutine(PerformTimeSetting());
    }

    private IEnumerator PerformTimeSetting()
    {
        comms.onTimeUtcSettingAttempted += HandleTimeUtcSettingAttempted;

        hasFinished = false;
        comms.StartTimeUtcSetting();

        while (hasFinished == false)
        {
            yield return null;
        }

        comms.onTimeUtcSettingAttempted -= HandleTimeUtcSettingAttempted;

        onFinished.Invoke();
    }

    private void HandleTimeUtcSettingAttempted()
    {
        hasFinished = true;
    }
}
