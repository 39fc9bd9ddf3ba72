using UnityEngine;
using UnityEngine.UI;

// Shows the stick sensitivity (1-3) set from the pad keys or the transmitter.
public class SensitivityHUD : MonoBehaviour {

	public Text text;

	internal void SetSensitivity(int sensitivity) {
		text.text = sensitivity.ToString();
	}
}
