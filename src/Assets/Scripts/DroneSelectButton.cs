/*
 * Each click on this drone entry, real or forced, raises onClick with the button itself so a
 * listener can react. SetSelected recolours the label, and SetName shows the name in upper case.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DroneSelectButton : MonoBehaviour, IPointerClickHandler
{
	public RectTransform rectTransform;
    public Text display;
    public Image button;
	public Color selected;
	public Color unselected;
    public new string name;
	public Button drone;

	internal DroneClickedEvent onClick = new DroneClickedEvent();

	private void Start()
	{
		// On start, the DroneSelectButton on the linked drone button is clicked programmatically,
		// raising its onClick just as a user click would.
		if(drone != null)
		{
			drone.GetComponent<DroneSelectButton>().ForceClick();
		}
	}

	public void OnPointerClick(PointerEventData eventData)
    {
        onClick.Invoke(this);
    }

	internal void SetSelected(bool state)
	{
		display.color = (state) ? selected : unselected;
	}

	internal void SetName(string displayName)
	{
		display.text = displayName.ToUpper();
	}

	public void ForceClick()
	{
		onClick.Invoke(this);
	}

	/// <summary>
	/// A concrete subclass lets the generic UnityEvent that takes a button be declared as a field.
	/// </summary>
	public class DroneClickedEvent : UnityEngine.Events.UnityEvent<DroneSelectButton>
    {
    }
}
