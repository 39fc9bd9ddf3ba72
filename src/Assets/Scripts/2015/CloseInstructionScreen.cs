/*
 * Hides the assigned instruction screen as soon as a pointer presses on this UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CloseInstructionScreen : MonoBehaviour , IPointerDownHandler {

	public GameObject instructionScreen;

	// Use this for initialization
	void Start () {
	
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        instructionScreen.SetActive(false);
    }
}
