/*
 * Marks a gate as passed when something enters it, and resets the record timer to 60 each time.
 * The end gate checks all gates: if enough were passed while recording, an upward end switches to
 * the down triggers, and a downward end stops recording and completes the photo target.
 */
using UnityEngine;

public class StairGateTrigger : MonoBehaviour
{
    public bool triggered;
    public bool end;
    public bool down;
    int i = 0;
    public GameObject[] upTriggers;
    public GameObject[] downTriggers;


    void OnTriggerEnter()
    {
        RecordTimer theTimeKeeper = FindObjectOfType<RecordTimer>();
        theTimeKeeper.recordTime = 60f;

        if (end == false)
        {
            triggered = true;

        }
        else
        {
            triggered = true;
            // The counter is a field, so it must be reset or earlier counts would carry over.
            i = 0;
            StairGateTrigger[] T_Array = FindObjectsOfType<StairGateTrigger>();

            // The count stops at the first gate not yet triggered and only grows while recording
            // is on.
            foreach (StairGateTrigger t in T_Array)
            {
                if (t.triggered == false)
                {
                    Debug.Log("Failed");
                    break;
                }

                if (theTimeKeeper.isRecording)
                {
                    i++;
                }
            }

            // For example, ten gates all passed while recording gives 10 and succeeds, while a gap
            // at the fourth gate gives 3.
            if (i > 8)
            {
                if (down)
                {
                    theTimeKeeper.breakRecording = true;
                    PhotoTarget pt = GetComponent<PhotoTarget>();
                    pt.ActionCompleted();
                }
                else
                {

                    foreach (GameObject g in downTriggers)
                    {
                        g.SetActive(true);
                    }

                    foreach (GameObject g in upTriggers)
                    {
                        g.SetActive(false);
                    }
                }
            }
        }
    }
}
