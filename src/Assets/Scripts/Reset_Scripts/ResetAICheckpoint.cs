/*
 * Re-enables the assigned next checkpoint whenever a collider tagged AI enters this trigger.
 */
using UnityEngine;

public class ResetAICheckpoint : MonoBehaviour
{
    public AICheckpoint nextCheckpoint;


    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.tag == "AI")
        {
            nextCheckpoint.enabled = true;
        }
    }

}
