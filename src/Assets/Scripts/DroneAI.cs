/*
 * Replays recorded input on this drone. When it hits anything not tagged Checkpoint, it stops
 * playback, resets the playback index and spawns a copy of itself at its starting pose. It hands
 * that copy to RecordInput, then after one second destroys itself and resumes playback.
 */
using UnityEngine;
using System.Collections;

public class DroneAI : MonoBehaviour {

    private ControlAI control;
    public RecordInput recordInput;
    private AICheckpoint aICheckpoint;

    Vector3 checkPointPosition;
    Quaternion checkPointRotation;

    int currentListIndex = 0;
    int currentListIndexElbowRoom = 0;

    bool crashed = false;
    bool reset = false;

    GameObject recordedGO; 

    void Awake()
    {
        control = FindObjectOfType<ControlAI>();
        aICheckpoint = FindObjectOfType<AICheckpoint>();
        recordedGO = this.gameObject;
    }

    void Start()
    {
        checkPointPosition = this.gameObject.transform.position;
        checkPointRotation = this.gameObject.transform.rotation;
    }

    void OnCollisionEnter(Collision col)
    {
        // The crashed flag stops further collisions from starting more Crash coroutines during the
        // one-second wait.
        if (col.gameObject.tag != "Checkpoint" && !crashed) //other than checkpoints
        {
            crashed = true;

            recordInput.playing = false;

            Debug.Log("CRASHED!");
            StartCoroutine("Crash");

            //index resetten na crash bij playback
            recordInput.index = 0;
        }
    }

    IEnumerator Crash()
    {
        // The copy is made from this same object, and its own Start records the spawn pose as its
        // checkpoint.
        GameObject newDrone = Instantiate(recordedGO, checkPointPosition, checkPointRotation);
        recordInput.SetDrone(newDrone);

        yield return new WaitForSeconds(1);

        crashed = false;

        Destroy(gameObject);

        recordInput.playing = true;
    }
}
