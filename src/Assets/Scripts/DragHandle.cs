/*
 * Forwards each pointer drag on this object to the onDrag event, without passing the pointer data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DragHandle : MonoBehaviour, IDragHandler {
    
    public UnityEvent onDrag = new UnityEvent();
    
    public void OnDrag(PointerEventData eventData)
    {
         onDrag.Invoke();
    }
}
