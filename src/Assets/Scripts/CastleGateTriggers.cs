/*
 * Counts gate triggers passed during a recording. Each entry sets the timer's recordTime to 30 and
 * marks this trigger done. Once eight or more are done while recording, it stops the recording and
 * completes the PhotoTarget on this object. Reset clears every trigger in the scene.
 */
using UnityEngine;

public class CastleGateTriggers : MonoBehaviour
{
    public bool done;

    private void OnTriggerEnter()
    {
        RecordTimer recordTimer = FindObjectOfType<RecordTimer>();
        recordTimer.recordTime = 30;
        done = true;

        int count = 0;

        CastleGateTriggers[] triggers = FindObjectsOfType<CastleGateTriggers>();

        foreach (CastleGateTriggers trigger in triggers)
        {
            if (trigger.done && recordTimer.isRecording)
                count++;
        }

        if (count > 7)
        {
            recordTimer.breakRecording = true;
            Debug.Log("Done");
            PhotoTarget photoTarget = GetComponent<PhotoTarget>();
            photoTarget.ActionCompleted();
        }

    }

    public void Reset()
    {
        CastleGateTriggers[] triggers = FindObjectsOfType<CastleGateTriggers>();
        foreach (CastleGateTriggers trigger in triggers)
        {
            trigger.done = false;
        }
    }
}
