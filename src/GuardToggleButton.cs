/*
 * One button with two modes set by guardsButton. In guards mode SetGuards stores the choice in
 * DroneSelect.guardsEnabled, swaps the sprite and label, and tells every DroneGuardController in
 * the scene. In colour mode SetGuards ignores its argument and cycles the hover racer colour. The
 * current* fields remember each mode's look so ChangeButtonType can restore it when switching.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GuardToggleButton : MonoBehaviour {

    public Text text;
    public Image myImage;

    public Sprite guardsOn;
    public Sprite guardsOff;
    public Sprite colourRed;
    public Sprite colourGrey;

    Sprite currentGuards;
    Sprite currentColour;

    public bool guardsButton = true;

    string currentGuardText;

    public Color redBar;
    public Color greyBar;
    public Color currentColourBar;

    public Image barColour;

	// Use this for initialization
	void Start () {
        // The starting look is guards on and red; it is not read from DroneSelect.
        currentColour = colourRed;
        currentGuards = guardsOn;
        currentGuardText = "GUARDS ON";
	}
	
    public void SetGuards(bool b)
    {
        if (guardsButton)
        {
            DroneSelect.guardsEnabled = b;

            if (b)
            {
                myImage.sprite = guardsOn;
                currentGuards = guardsOn;
                text.text = "GUARDS ON";
                currentGuardText = "GUARDS ON";
            }
            else
            {
                myImage.sprite = guardsOff;
                currentGuards = guardsOff;
                text.text = "GUARDS OFF";
                currentGuardText = "GUARDS OFF";
            }

            foreach(DroneGuardController d in FindObjectsOfType<DroneGuardController>())
            {
                d.ToggleGuards(DroneSelect.guardsEnabled);
            }
        }
        else
        {
            ColourButton();
        }
    }

    public void ColourButton()
    {
        // The colour index cycles 0, 1, 0: below 1 it steps up and turns grey, otherwise it resets
        // to 0 and red.
        if(DroneSelect.hoverRacerColour < 1)
        {
            DroneSelect.hoverRacerColour++;
            currentColour = colourGrey;
            myImage.sprite = currentColour;
            currentColourBar = greyBar;
            barColour.color = currentColourBar;
        }
        else
        {
            DroneSelect.hoverRacerColour = 0;
            currentColour = colourRed;
            myImage.sprite = currentColour;
            currentColourBar = redBar;
            barColour.color = currentColourBar;
        }

        HoverColourChange hc = FindObjectOfType<HoverColourChange>();
        // Only the first HoverColourChange found receives the new index.
        hc.SetColour(DroneSelect.hoverRacerColour);
    }



    public void ChangeButtonType(bool b)
    {
        guardsButton = b;

        if (!b)
        {
            myImage.sprite = currentColour;
            // Colour mode restores the bar colour too; guards mode leaves the bar unchanged.
            barColour.color = currentColourBar;

            text.text = "COLOR";
        }
        else
        {
            myImage.sprite = currentGuards;
            text.text = currentGuardText;
        }
    }
}
