/*
 * Debug screen that writes GPS, magnetometer, RF and version telemetry from JSONInstance into a
 * text block each frame. It turns a button image green when Telemetry_Buttons equals that button's
 * value. Images stay green until ResetColours turns them all white and clears the unblock flag.
 * Unblock sends a temporary-unblock call and marks its own button green.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestAppController : MonoBehaviour {

	public Text debug;
	public Image autoLaunch;
	public Image panic;
	public Image photo;
	public Image video;
	public Image tR;
	public Image tL;
	public Image tF;
	public Image tB;
	public bool unblockPressed = false;
	public Image Button;

	public void Unblock()
	{
		JSONInstance.GetInstance().Call_unblockTemporarily();
		unblockPressed = true;
		Button.color = Color.green;
	}

	void Update() 
	{
		UpdateDebugInfo();
	}

	void UpdateDebugInfo()
	{
		debug.text = "Debug -\n"
			+ "GPS Strength: " + JSONInstance.GetInstance().Telemetry_GPS_Strength + "\n"
			+ "Number of Satellites: " + JSONInstance.GetInstance().Telemetry_GPS_NumSats + "\n"
			+ "Longitude: " + JSONInstance.GetInstance().Telemetry_GPS_LON + "\n"
			+ "Latitude: " + JSONInstance.GetInstance().Telemetry_GPS_LAT + "\n"
			+ "Magnetometer: " + JSONInstance.GetInstance().Telemetry_MAG_Y + "\n"
			+ "RF Signal: " + JSONInstance.GetInstance().Telemetry_RF_Strength + "\n"
			+ "Drone SVN version number: " + JSONInstance.GetInstance().Telemetry_DroneSvnVersion + "\n"
			+ "TX SVN version number: " + JSONInstance.GetInstance().Telemetry_TXSvnVersion + "\n"
			+ "Unblock button pressed: " + unblockPressed
			;

		// Only exact single values match. If two buttons are reported together, such as 1 and 2 as
		// 3, no case matches and nothing lights up.
		switch (JSONInstance.GetInstance().Telemetry_Buttons)
		{
		case 1:
			photo.color = Color.green;
			break;
		case 2:
			video.color = Color.green;
			break;
		case 4:
			autoLaunch.color = Color.green;
			break;
		case 8:
			panic.color = Color.green;
			break;
		case 16:
			tB.color = Color.green;
			break;
		case 32:
			tF.color = Color.green;
			break;
		case 64:
			tL.color = Color.green;
			break;
		case 128:
			tR.color = Color.green;
			break;
		}
	}

	public void ResetColours()
	{
		photo.color = Color.white;
		video.color = Color.white;
		autoLaunch.color = Color.white;
		panic.color = Color.white;
		tF.color = Color.white;
		tB.color = Color.white;
		tL.color = Color.white;
		tR.color = Color.white;
		Button.color = Color.white;

		unblockPressed = false;
	}

	/// <summary>
	/// Unblocks when the socket status text contains "Connected"; otherwise it resets every colour
	/// and the flag.
	/// </summary>
	void UpdateUnblockCheck ()
	{
		if (JSONInstance.GetInstance().SocketStatusMessage.Contains ("Connected")) {
			Unblock ();
		} else {
			ResetColours ();
		}
	}
}
