using UnityEngine;
using UnityEngine.EventSystems;  // For OnPointerClick and being able to use the right interface

public class AutoLaunch : MonoBehaviour, IPointerClickHandler  // IPointerClickHandler in order for UI clicks to work 
{
	private Control control;

	void Start()
	{
		control = FindObjectOfType(typeof(Control)) as Control;
	}
	// OnPointerClick handles behavior when player clicks on arrow on the start drone
	public void OnPointerClick( PointerEventData eventData )
	{
		control.AutoLaunch();
	}
}
