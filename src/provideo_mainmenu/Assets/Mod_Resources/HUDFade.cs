/*
 * Sets the attached CanvasGroup to 60% opacity on start and records in isDown whether a pointer is
 * pressed on this UI element.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasGroup))]

public class HUDFade : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
     CanvasGroup canvas;
     public bool isDown;

     bool allClear = true; 

    void Start () 
    {
        canvas = GetComponent<CanvasGroup>();
        canvas.alpha = 0.6f;
    }
 
    public void OnPointerDown(PointerEventData eventData) 
    { 
        isDown = true;
    }

    public void OnPointerUp(PointerEventData eventData) 
    { 
        isDown = false;
    }

 
    void Update() { }
}
