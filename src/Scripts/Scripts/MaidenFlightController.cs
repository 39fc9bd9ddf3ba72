/*
 * Enables the firmware update check component when the user accepts the terms.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaidenFlightController : MonoBehaviour {

    public Scrollbar scrollBar;

    public Button acceptButton;

    public int currentAppFrimwareVersion = 0;

    public FirmwareUpdateCheck firmwareUpdateCheck;

	/// <summary>
	/// Needs firmwareUpdateCheck assigned first, or this call throws.
	/// </summary>
	public void AcceptTerms () {
        firmwareUpdateCheck.enabled = true;
    }
}
