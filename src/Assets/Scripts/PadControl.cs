/*
 * Reads the gamepad axes each frame and forwards thrust, yaw, pitch and roll values to the scene's
 * Control. Keys toggle recording, switch or run auto land/launch, dismiss mission text and set
 * sensitivity 1–3. While recording, each sent value, or a None entry for an idle axis, is appended
 * to RecordInput.input1.
 */
using UnityEngine;

public class PadControl : MonoBehaviour
{
	private Control controlSystem;
	private float thrustInput;
	private float pitchInput;
	private float rollInput;
	private float yawInput;
	public float minimumThrustInput = 1000;
	public float maximumThrustInput = 2000;
	public float yawInputScale = 500;
	public float pitchInputScale = 500;
	public float rollInputScale = 500;
	private int frameCounter;
	private bool recording;
	private Timer timer;
	private int sensitivity = 1;

	void Start ()
	{
		controlSystem = FindObjectOfType<Control> ();
		timer = FindObjectOfType<Timer> ();
	}

	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.R)) 
		{
			// This does the same as Record(), so the key and a UI call share one toggle.
			recording = !recording;
		}

		if (Input.GetKeyDown (KeyCode.O)) 
		{
			FindObjectOfType<AutoLandLaunchToggle> ().SwitchMode ();
		}

		if (Input.GetKeyDown (KeyCode.A)) 
		{
			MissionText missionText = FindObjectOfType<MissionText> ();

			if (missionText != null && missionText.gameObject.activeSelf) 
			{
				missionText.DoClick ();
				// The mission text is dismissed first, and auto land/launch runs 0.1 s later.
				FindObjectOfType<AutoLandLaunchToggle> ().Invoke("AutoLandLaunch", 0.1f);
			} 

			else 
			{
				FindObjectOfType<AutoLandLaunchToggle> ().AutoLandLaunch ();	
			}
		}

		bool changedSensitivity = false;

		if (Input.GetKeyDown (KeyCode.Alpha1)) 
		{
			sensitivity = 1;
			changedSensitivity = true;
		}

		if (Input.GetKeyDown (KeyCode.Alpha2)) 
		{
			sensitivity = 2;
			changedSensitivity = true;
		}

		if (Input.GetKeyDown (KeyCode.Alpha3))
		{
			sensitivity = 3;
			changedSensitivity = true;
		}	

		if (changedSensitivity) 
		{
			// Control is told only on the frame a number key is pressed, not every frame.
			Control.UpdateSensitivity (sensitivity);
		}

		// thrust
		bool previouslyNonZero = (thrustInput != 0);
		thrustInput = Input.GetAxis ("Thrust");
		// An axis is sent while nonzero and once more on the frame it returns to zero, so Control
		// receives the release.
		if (previouslyNonZero || thrustInput != 0) 
		{
			if (timer != null) 
			{
				timer.timerActive = true;
			}

			if (DroneSelect.selection == "ProVideoSeries")
			{				
					// This series maps the full stick range -1..1 onto min..max, so a centred
					// stick gives 1500 with the defaults.
					controlSystem.SetInput (ControlType.Thrust, Mathf.Lerp (minimumThrustInput, maximumThrustInput, Mathf.InverseLerp (-1, 1, thrustInput)));
					Debug.Log ("Controller: " + thrustInput + " Lerp: " + Mathf.InverseLerp (-1, 1, thrustInput));
				
				if (recording) 
				{	
					RecordInput (ControlType.Thrust, Mathf.Lerp(minimumThrustInput, maximumThrustInput, Mathf.InverseLerp(-1, 1, thrustInput)));
				}
			}
			else 
			{
				// Other drones use only the upper half, so 0.5 gives 1500 and negative stick
				// values send nothing.
				if (thrustInput >= 0) 
				{
					controlSystem.SetInput (ControlType.Thrust, Mathf.Lerp (minimumThrustInput, maximumThrustInput, thrustInput));
					
					if (recording) 
					{
						RecordInput (ControlType.Thrust, Mathf.Lerp(minimumThrustInput, maximumThrustInput, thrustInput));
					}
				}
			}
		}
		else 
		{
			if (recording) 
			{
				RecordInput (ControlType.None, 0);
			}
		}

		// yaw
		UpdateInput (ref yawInput, "Yaw", ControlType.Yaw, yawInputScale);

		// pitch
		UpdateInput (ref pitchInput, "Pitch", ControlType.Pitch, pitchInputScale);

		// roll
		UpdateInput (ref rollInput, "Roll", ControlType.Roll, rollInputScale);

		// stunt
		if (Input.GetButtonDown ("Stunt")) 
		{
			controlSystem.DoStunt ();
		}

		if (recording) 
		{
			Debug.Log ("INPUTS PER FRAME: " + frameCounter);
		}

		// frameCounter counts RecordInput calls in one Update; it is logged while recording, then
		// cleared.
		frameCounter = 0;
	}

	void UpdateInput (ref float input, string name, ControlType type, float scale)
	{
		bool previouslyNonZero = (input != 0);
		input = Input.GetAxis (name);

		if (previouslyNonZero || input != 0) 
		{
			// For example, a yaw axis of 0.4 with scale 500 sends 200.
			controlSystem.SetInput (type, input * scale);
			
			if (recording) 
			{
				RecordInput (type, input * scale);
			}
		}
		else 
		{
			if (recording) 
			{
				RecordInput (ControlType.None, 0);
			}
		}
	}

	void RecordInput (ControlType type, float value)
	{	
		frameCounter += 1;
		PlayerInput pi = new PlayerInput ();
		pi.controlType = type;
		pi.inputValue = value;
		// A new PlayerInput is appended for every call, so one frame can add up to four entries.
		FindObjectOfType<RecordInput> ().input1.Add (pi);
	}

	public void Record ()
	{
		recording = !recording;
	}
}
