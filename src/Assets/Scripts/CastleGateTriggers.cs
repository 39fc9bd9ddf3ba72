using UnityEngine;

public class CastleGateTriggers : MonoBehaviour
{
    public bool done;

    private void OnTriggerEnter()
    {
        RecordTimer control = FindObjectOfType<RecordTimer>();
        control.recordTime = 30;
        done = true;

        int count = 0;

        CastleGateTriggers[] triggers = FindObjectsOfType<CastleGateTriggers>();

        foreach (CastleGateTriggers i in triggers)
        {
            if (i.done && control.isRecording)
                count++;
        }

        if (count > 7)
        {
            control.breakRecording = true;
            Debug.Log("Done");
            PhotoTarget photoTarget = GetComponent<PhotoTarget>();
            photoTarget.ActionCompleted();
        }

    }

    public void Reset()
    {
        CastleGateTriggers[] triggers = FindObjectsOfType<CastleGateTriggers>();
        foreach (CastleGateTriggers i in triggers)
        {
            i.done = false;
        }
    }
}
