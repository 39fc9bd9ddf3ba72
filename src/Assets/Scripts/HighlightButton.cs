using System.Collections.Generic;
using UnityEngine;
using SRF;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/* This script is attached to each button in the options list
 * This is used to highlight and select each media button
 */
public class HighlightButton : MonoBehaviour, IPointerClickHandler
{
    public bool is2017;                                             //locate the gameobject is the canvas (toggle on the same script of prefab) is true for legacy scripts. //Highlight script
    public PlayBackMode mediaType;                                  //Determines the media for each button (legacy 2017)

    public Color defaultColour;                                     //Colour of button when not selected
    public Color highlightedColor;                                  //Colour of button when selected

    public int myIndex;
    public bool toggle;                                             //Used to turn the highlight off and on to change color of button
    private GetSDLibrary sdLibrary;                                 //Program to find files //Highlight script

    public bool canClick = true;                                    //Disable single click so can be scrolled through smoothly

    Transform selectionPane;


    //Start is called before the first frame update
    private void Start()
    {
        defaultColour = transform.Find("selection_display").GetComponent<RawImage>().color;
        sdLibrary = FindObjectOfType<GetSDLibrary>();

    }//End of Start

    //Triggered when the button is clicked
    public void OnPointerClick(PointerEventData data)
    {
        if (canClick)
        {
            toggle = !toggle;
            if (is2017)
            {
                SelectionPane(toggle);
            }
            else
            {
                Highlight(toggle);
            }
        }

    }//End of OnPointerClick

    //Turn the highlight on and off
    public void Highlight(bool b)
    {
        if (b)
        {
            //Change colour
            transform.Find("selection_display").GetComponent<RawImage>().color = highlightedColor;

            //add or remove the item from the library of selections stored
            sdLibrary.selected.Add(this);
        }
        else
        {
            //Change colour
            transform.Find("selection_display").GetComponent<RawImage>().color = defaultColour;

            //add or remove the item from the library of selections stored
            sdLibrary.selected.Remove(this);
        }

    }//End of Highlight()

    //Handles selection pane for 2017 Creator Studio scene
    public void SelectionPane(bool b)
    {
        if (selectionPane == null)
        {
            selectionPane = transform.DeepFind("Selection"); //Selection pane script on panel of same name
        }
        if (b)
        {
            selectionPane.gameObject.SetActive(true);
            sdLibrary.selected.Add(this);
        }
        else
        {
            selectionPane.gameObject.SetActive(false);
            sdLibrary.selected.Remove(this);
        }
    }

    public void Highlight()
    {
        GetComponent<Image>().color = highlightedColor;
    }
}
