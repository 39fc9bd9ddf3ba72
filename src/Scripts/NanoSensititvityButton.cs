using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Nano HUD button: shows the stick sensitivity (1-3); a click steps to the next one.
public class NanoSensititvityButton : MonoBehaviour, IPointerClickHandler {

	public Text text;

	int sensitivity = 1;

	public void OnPointerClick(PointerEventData eventData) {
		Control.UpdateSensitivity(sensitivity % 3 + 1);
	}

	internal void SetSensitivity(int sensitivity) {
		this.sensitivity = sensitivity;
		text.text = sensitivity.ToString();
	}
}
