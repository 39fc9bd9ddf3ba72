/*
 * Marks a button selected when clicked, unless thirty import buttons in the scene are already
 * selected; clicking only sets the flag, never clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class ImportButton : MonoBehaviour, IPointerClickHandler {

    public bool selected;
    public Color selectedColour;
    public Color defaultColour;
    public string filePath = string.Empty;
    private int maxAmountSelected = 30;
    private int amountSelected;
    public int index;

    public void OnPointerClick(PointerEventData eventData)
    {
        // The count is redone on every click over all ImportButtons, so with 29 selected a click
        // makes 30 and later clicks change nothing.
        if(GetAmountSelected() < maxAmountSelected)
        {
            selected = true;
        }
    }

    private int GetAmountSelected()
    {
        amountSelected = 0;
        ImportButton[] buttons = FindObjectsOfType<ImportButton>();
        foreach (ImportButton button in buttons)
        {
            if (button.selected)
            {
                amountSelected++;
            }
        }
        return amountSelected;
    }
}
