/*
 * On click, moves the Control drone to the checkpoint selected by index. The drone takes that
 * checkpoint's rotation while firstTrigger is true and no rotation otherwise, and Update refreshes
 * the selection each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ResetCheckpoint : MonoBehaviour, IPointerClickHandler
{
    Control drone;
    public Transform currentCheckpoint;
    public bool firstTrigger = true;

    public Transform[] checkpoints;
    public int index;
    public int maxIndex;
    public Quaternion droneRotation;


    void Start()
    {
        drone = FindObjectOfType<Control>();
    }

    void Update()
    {
        // Wraps to 1, not 0, so entry 0 is skipped after the first wrap; index must also stay
        // below checkpoints.Length.
        if (index == maxIndex)
        {
            index = 1;
        }

        currentCheckpoint = checkpoints[index];
        droneRotation = currentCheckpoint.transform.rotation;

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (drone != null)
        {
            if (firstTrigger == true)
            {
                drone.transform.position = currentCheckpoint.transform.position;
                drone.transform.rotation = droneRotation;

            }
            else
            {
                drone.transform.position = currentCheckpoint.transform.position;
                drone.transform.rotation = Quaternion.identity;
            }

        }

    }
}
