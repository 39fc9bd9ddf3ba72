/*
 * Runs a follow-the-target challenge. A ghost object replays a recorded path in a loop, and the
 * player must keep it in view while recording. Move is a coroutine that steps through the points,
 * eases back toward point 490, and restarts from the first point. Each frame, Update checks
 * distance to the Control drone and the RecordTimer and PercentOfTarget state, and shows an
 * instruction. After 95 seconds of good view it hands over to the next objective and allows
 * landing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class GhostFollow : MonoBehaviour
{
    public List<GhostPoint> points = new List<GhostPoint>();
    private int i = 0;
    public bool isFollowing = false;
    public float challengeTime;
    public float elapsedTime = 0;
    Vector3 vel = Vector3.zero;
    private float timeOut = 0;
    private float timeOutTimeOut = 0;
    public MissionObjective previousObjective;
    public MissionObjective objective;
    public bool canLand = false;

    void Start()
    {
        // Raise path so it sits on the floor
        foreach (GhostPoint p in points)
            p.y = p.y + 0.5f;

        // Set record timer duration
        RecordTimer ghostTimer = FindObjectOfType<RecordTimer>();
        // The 100-second recording window leaves a margin over the 95 seconds of good view needed
        // below.
        ghostTimer.recordTime = 100;

        // Start movement
        StartCoroutine(Move());
    }

    // Move illustraitve asset along path
    IEnumerator Move()
    {
        Debug.Log("Starting Move");

        transform.position = new Vector3(points[i].x, points[i].y, points[i].z);

        while (i < points.Count)
        {

            transform.position = new Vector3(points[i].x, points[i].y, points[i].z);

            // One point per wait, so playback advances at most one point per frame.
            i++;

            yield return new WaitForSeconds(.01f);

        }

        float timer = 0;
        // Eases back toward point 490, so the path must hold more than 490 points.
        i = 490;

        while (timer < 1.5f)
        {
            // Sums frame time across waits, so the ease lasts about 1.5 seconds. SmoothDamp with a
            // 1-second smooth time may not reach the point before the loop restarts.
            timer += 1 * Time.deltaTime;
            transform.position = Vector3.SmoothDamp(transform.position, new Vector3(points[i].x, points[i].y, points[i].z), ref vel, 1f);
            yield return new WaitForSeconds(.01f);
        }

        ResetMovement();

        challengeTime = 0;
    }

    void Update()
    {
        Control deviceDrone = FindObjectOfType<Control>();
        float distanceToTarget = Vector3.Distance(transform.position, deviceDrone.transform.position);

        // The ghost counts as followed within 10 units of the drone.
        if (distanceToTarget < 10)
        {
            isFollowing = true;
        }

        else
        {
            isFollowing = false;
        }

        challengeTime += 1 * Time.deltaTime;

        RecordTimer recordTimer = FindObjectOfType<RecordTimer>();
        PercentOfTarget percentOfTarget = FindObjectOfType<PercentOfTarget>();


        //display useful information on text panel
        if (recordTimer.isRecording)
        {
            if (percentOfTarget.goodView)
            {
                previousObjective.text.color = Color.white;
                previousObjective.text.text = "KEEP TARGET IN FRAME";
                elapsedTime += 1 * Time.deltaTime;
                timeOut = 0;
            }
            else {
                // This counter is reset whenever the view is good. More than 5 seconds of
                // continuous loss during recording fails the challenge and stops the recording.
                timeOut += 1 * Time.deltaTime;
                previousObjective.text.color = Color.red;
                previousObjective.text.text = "TARGET LOST!";
                if (timeOut > 5)
                {
                    timeOutTimeOut += 1 * Time.deltaTime;

                    recordTimer.fail = true;
                    recordTimer.breakRecording = true;
                    elapsedTime = 0;
                    previousObjective.text.color = Color.red;
                    previousObjective.text.text = "CHALLENGE FAILED! TRY AGAIN";
                }
            }
        }
        else
        {
            if (isFollowing == false)
            {
                // After a failure, timeOut is above 5 and keeps climbing, so the failure message
                // stays up. For example, at 5.2 it is kept until it passes 10, then cleared to 0
                // and replaced with the locate prompt.
                if (timeOut > 5)
                {
                    timeOut += 1 * Time.deltaTime;
                }

                if (timeOut < 5 || timeOut > 10)
                {
                    timeOut = 0;
                    previousObjective.text.color = Color.white;
                    previousObjective.text.text = "LOCATE & FOLLOW TARGET";

                }
            }
            else
            {
                previousObjective.text.color = Color.white;
                previousObjective.text.text = "START RECORDING";
            }
        }

        // Failure resets elapsedTime to 0, so 95 seconds of good view must be gathered again from
        // scratch.
        if (elapsedTime >= 95)
        {
            Debug.Log("DONE THE FOLLOW CHALLENGE");
            Destroy(previousObjective.gameObject);
            objective.EnableImage();
            elapsedTime = 0;

            if (objective)
            {
                canLand = true;
            }
        }
    }

    void ResetMovement()
    {
        i = 0;
        StartCoroutine(Move());
    }

}
