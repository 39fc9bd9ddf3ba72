using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Nano HUD button: shows the stick sensitivity (1-3) and scales the drone's response to it (3 = its full tilt and turn rate);
// a click steps to the next one.
public class NanoSensititvityButton : MonoBehaviour, IPointerClickHandler {

	public Text text;

	int sensitivity = 1;

	Control control;
	int maxTilt;
	float maxTurnDegrees;

	void Start() {
		control = FindObjectOfType<Control>();
		if (control != null) {
			maxTilt = control.maxTilt;
			maxTurnDegrees = control.maxTurnDegrees;
		}
		SetSensitivity(sensitivity);
	}

	public void OnPointerClick(PointerEventData eventData) {
		Control.UpdateSensitivity(sensitivity % 3 + 1);
	}

	internal void SetSensitivity(int sensitivity) {
		this.sensitivity = sensitivity;
		text.text = sensitivity.ToString();
		if (control != null) {
			control.maxTilt = maxTilt * sensitivity / 3;
			control.maxTurnDegrees = maxTurnDegrees * sensitivity / 3;
		}
	}
}
