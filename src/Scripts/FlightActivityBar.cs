/*
 * Lets a flight activity row be swiped left and then deleted or restored. A press records the
 * pointer's x; a drag more than 100 pixels left of it plays a delete or swipe-out animation,
 * chosen by the delete flag. Delete removes the panel, the stored activity and the row.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FlightActivityBar : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public int index;
    public GameObject displayPanel;
    public bool delete;
    bool down = false;
    float xPos;

    public void OnPointerDown(PointerEventData eventData)
    {
        xPos = Input.mousePosition.x;
        down = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        down = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        float x = Input.mousePosition.x;
        if (down && x < xPos - 100)
        {
            if (delete)
            {
                GetComponent<Animator>().Play("SwipeDelete");
            }
            else
            {
                GetComponent<Animator>().Play("SwipeOut");
            }
        }
    }

    public void Delete()
    {
        Debug.Log("Deleted Data");
        Destroy(displayPanel);
        FlightActivityController.RemoveActivity(index);
        // Rows after the removed one move down by one, so each index still matches its activity's
        // position in the shortened list.
        foreach (FlightActivityBar bar in FindObjectsOfType<FlightActivityBar>())
        {
            if (bar.index > index)
            {
                bar.index--;
            }
        }
        FindObjectOfType<FlightActivityController>().ShiftUp();
        Destroy(gameObject);
    }

    public void Undo()
    {
        displayPanel.GetComponent<Animator>().Play("SwipeIn");
    }
}
