/*
 * Runs a stunt button that shows only for some selected drones and allows stunts only when the
 * craft is high enough. Below a height of 1.83 the button turns red and a press shows a
 * three-second warning instead of setting stuntButtonDown. Both public flags stay set only while
 * the pointer is held.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StuntButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    Control copter;
    private TouchControl touchControl;
    public bool stuntButtonDown;
    private bool canStunt;
    public bool switchMode;
    bool stuntMessage;

    public ControlType type;
    public GameObject stuntWarning;

    private Button button;

    private ColorBlock redColours;
    private ColorBlock normalColours;

    // Use this for initialization
    void Start ()
	{
            copter = FindObjectOfType<Control>();
	        touchControl = FindObjectOfType<TouchControl>();
		
			if (DroneSelect.selection == "Stunt" || DroneSelect.selection == "WifiVideoStreaming" || 
				DroneSelect.selection == "Nano" || DroneSelect.selection == "MiniVideo")
	        {
	            gameObject.SetActive(true);
	        }
	        else
	        {
	            gameObject.SetActive(false);
	        }

	    button = gameObject.GetComponent<Button>();

	    // ColorBlock is a struct, so editing this copy leaves the button unchanged until Update
	    // assigns it.
	    redColours = button.colors;
        redColours.pressedColor = Color.red;
        redColours.highlightedColor = Color.red;

	    normalColours = button.colors;
    }

    void Update()
    {
        if (copter != null)
        {
            // This is checked every frame, so canStunt follows the craft's world height live.
            if (copter.gameObject.transform.position.y < 1.83f)
            {
                button.colors = redColours;
                canStunt = false;
            }
            else
            {
                button.colors = normalColours;
                canStunt = true;
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // This is set on every press, even when a stunt is refused.
        switchMode = true;

        if (canStunt)
        {
            stuntButtonDown = true;
        }
        else if(!stuntMessage)
        {
            // The method is started by name, so renaming StuntWarningMessage breaks this call.
            StartCoroutine("StuntWarningMessage");
            // This flag stops repeat presses from stacking warnings until the coroutine clears it.
            stuntMessage = true;
        }
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        stuntButtonDown = false;
        switchMode = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        
    }

    IEnumerator StuntWarningMessage()
    {
        stuntWarning.SetActive(true);
        yield return new WaitForSeconds(3);
        stuntWarning.SetActive(false);
        stuntMessage = false;


    }

}
