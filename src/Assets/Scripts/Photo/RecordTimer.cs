using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// One recording: the drone pose for each frame, plus the averaged score.
/// </summary>
public class RecordedPosition
{
    public float score;
    public List<Vector3> positions = new List<Vector3>();
    public List<Quaternion> rotations = new List<Quaternion>();
}

public class RecordTimer : MonoBehaviour
{


    // Time to record
    public float recordTime = 5f;
    // Image used as a timer to record footage
    public Image myImage;
    public Button recordButton;
    // Boolean to know if recording is in proccess
    public bool isRecording;
    //Boolean to check if recording is to be broken
    public bool breakRecording;

    public List<RecordedPosition> recordedPositions = new List<RecordedPosition>();
    // Our current recorded position - used for re-saving VIP nothing to do with recording video
    public RecordedPosition currentRecordedPosition;

    //boolean for if video is a fail
    public bool fail;
    public int videosRecorded;


    void Start()
    {
        //start bool off
        myImage.enabled = false;

    }

    public void StartRecrodTimer()
    {
        breakRecording = false;
        myImage.enabled = true;
        recordButton.interactable = false;
        isRecording = true;
        StartCoroutine(DrainRecord());
    }

    IEnumerator DrainRecord()
    {
        Control drone = FindObjectOfType<Control>();

        // Use the image enabled to show or not the timer
        myImage.fillAmount = 1f;
        float timer = 0f;
        // Each recording adds a new entry. i stays that entry's index for the whole coroutine. One
        // pose is stored before the loop, so positions holds the loop frames plus one.
        recordedPositions.Add(new RecordedPosition());
        int i = recordedPositions.Count - 1;
        recordedPositions[i].positions.Add(drone.transform.position);
        recordedPositions[i].rotations.Add(drone.transform.rotation);

        // Closest target
        PercentOfTarget closestTarget = null;
        float closestDistanceSqr = Mathf.Infinity;
        Vector3 currentPosition = FindObjectOfType<Control>().transform.position;
        PercentOfTarget[] percents = FindObjectsOfType<PercentOfTarget>();

        currentRecordedPosition = recordedPositions[i];

        // The nearest target is picked once, comparing squared distances. That target scores the
        // whole recording.
        foreach (PercentOfTarget potentialTarget in percents)
        {
            Vector3 directionToTarget = potentialTarget.transform.position - currentPosition;
            float dSqrToTarget = directionToTarget.sqrMagnitude;

            if (dSqrToTarget < closestDistanceSqr)
            {
                closestDistanceSqr = dSqrToTarget;
                closestTarget = potentialTarget;
            }
        }

        float score = 0f;

        while (timer < recordTime)
        {
            recordedPositions[i].positions.Add(drone.transform.position);
            recordedPositions[i].rotations.Add(drone.transform.rotation);

            timer += 1f * Time.deltaTime;

            // The fill goes from 1 to 0 as the timer runs. With a 5 s record time, 2.5 s gives
            // 0.5.
            myImage.fillAmount = Mathf.InverseLerp(1, 0, timer / recordTime);

            // need to find the location of the trigger and how close we are to it
            //1 for being on camer a, 0 for not 
            score += closestTarget.GetPercent(false);

            // An early stop still scores the frames recorded so far.
            if (breakRecording == true)
            {
                break;
            }

            yield return null;
        }

        // The divisor includes the pose taken before the loop. For example, 100 frames summing 80
        // give 80/101, about 0.79.
        recordedPositions[i].score = score / recordedPositions[i].positions.Count;
        Debug.Log("VIDEO SCORE: " + recordedPositions[i].score);

        // If fail was set during recording, this entry's score becomes 0. The flag is then
        // cleared.
        MarkAsFail(fail);

        myImage.fillAmount = 0f;
        recordButton.interactable = true;
        myImage.enabled = false;
        breakRecording = false;
        isRecording = false;
        videosRecorded++;

        PhotoController pC = FindObjectOfType<PhotoController>();
        pC.currentPhotoTarget = closestTarget.photoTarget;
        pC.ShowVideoPreview(recordedPositions[i].score);
    }

    /// <summary>
    /// Only the newest entry is affected. fail is always reset, even when b is false.
    /// </summary>
    public void MarkAsFail(bool b)
    {
        if (b)
        {
            int i = recordedPositions.Count - 1;
            recordedPositions[i].score = 0;
        }

        fail = false;
    }

}
