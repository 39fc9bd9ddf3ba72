using UnityEngine;

public class AutoLandLaunchToggle : MonoBehaviour 
{
	public Checkpoint[] checkpoint;
	private Timer timer;
	private Control control;
	private bool launched;
	public ToggleMode currentMode;

	// Use this for initialization
	void Start () 
	{
		// Needs a "Mission" object in the scene, otherwise this throws.
		checkpoint = GameObject.Find ("Mission").GetComponentsInChildren<Checkpoint>();
		if (GameObject.Find ("Timer") != null)
		{
			timer = GameObject.Find ("Timer").GetComponent<Timer>();
		}
		
		control = FindObjectOfType(typeof(Control)) as Control; 
	}
	
	//activates an auto launch or land dependng on the state of the drone
	public void AutoLandLaunch()
	{
		DroneSelect ds = FindObjectOfType (typeof(DroneSelect)) as DroneSelect;
		StuntButton sb = FindObjectOfType (typeof(StuntButton)) as StuntButton; // finds if the drone is a stunt
		
		// ProVideoSeries is always forced into AutoLaunchLand, so each press either launches or
		// lands.
		if (ds.name == "ProVideoSeries")  //activates the generic auto land for the stadium cup
		{
			currentMode = ToggleMode.AutoLaunchLand;
			LaunchLand();
		}
		
		else if (sb == null){LaunchLand();}  //NULL safeguard for geenric drones that do not have a SB component
		else if (sb.switchMode) 
		{
			control.manualMode = true;
			SwitchMode();
		}
		
		else 
		{
			control.manualMode = true;
			LaunchLand();
		}
	}
	
	/// <summary>
	/// Does nothing unless in AutoLaunchLand mode. Calls alternate between launch and land, and the
	/// first call launches.
	/// </summary>
	private void LaunchLand()
	{
		if (currentMode == ToggleMode.AutoLaunchLand)
		{
			Debug.Log ("Doing Launch Land");
			control.canCross = false; //disables Xing during an auto mode
			if (!launched)
			{
		
				control.AutoLaunch ();
				if (timer != null)
				{
					timer.timerActive = true;
				}
				if (FindObjectOfType (typeof(TXAudioController)) != null) 
				{
					FindObjectOfType<TXAudioController> ().gSfxTakeOff ();
				}
			}
			else 
			{
				control.AutoLand ();
				if (FindObjectOfType (typeof(TXAudioController)) != null) 
				{
					FindObjectOfType<TXAudioController> ().gSfxLand ();
				}
			}
			// Flipped after the call, so the next call does the opposite action.
			launched = !launched;
			
			//disable left stick during AutoLandLaunch for non ProVideoSrs since it doesn't auto return
			if (GameObject.Find ("LeftStick") != null) 
			{
				DroneSelect ds = FindObjectOfType (typeof(DroneSelect)) as DroneSelect; // grabs the drone select for if its ProVideoSrs
				if(ds.name != "ProVideoSeries")
				{
					TrackControl tc = GameObject.Find ("LeftStick").transform.Find("StickPosition").GetComponent<TrackControl> (); //finds the left stick tc
					tc.vertical = ControlType.None;  //disables left stick throttle
				}
			}
		}
	}
	
	//switches between toggle modes
	public void SwitchMode()
	{
		// Assumes a LeftStick with a StickPosition child exists; unlike LaunchLand, nothing checks
		// for null here.
		TrackControl tc = GameObject.Find ("LeftStick").transform.Find("StickPosition").GetComponent<TrackControl> (); //finds the left stick tc
		Debug.Log (tc + "is a child object of " + tc.transform.parent);
		
		if (FindObjectOfType (typeof(TXAudioController)) != null) 
		{
			FindObjectOfType<TXAudioController> ().gSfxManual ();
		}
		
		if (currentMode == ToggleMode.AutoLaunchLand)
		{
			currentMode = ToggleMode.FreeFlight;
			tc.vertical = ControlType.Thrust;   // enables left stick throttle during manual mode
			control.canCross = true; // enables Xing during a manual mode
		}
		else 
		{
			currentMode = ToggleMode.AutoLaunchLand;
			tc.vertical = ControlType.None;  //disables left stick throttle during AutoLandLaunch
			control.canCross = false; //disables Xing during an auto mode
		}
	}
}
