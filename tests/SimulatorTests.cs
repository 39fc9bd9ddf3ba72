/*
 * Flies simulated drones: each test builds a scene through HostRun.Run from an argument list and
 * then steps the engine itself. Drone assembles the quadcopter prefab, Scene adds the ground and
 * DroneSelect prefab, Spawn makes DroneSelect spawn the drone, and Flight joins these before a
 * test's extras. After the run, Fly steps fixed 1/60 s frames and captures console output, while
 * Input.SetAxis, Input.PressKey and Host.Run change the controls between steps. The helpers
 * Copter, Roll, Pitch, Find and TextOf look objects up again on every call, so they always read
 * the latest run's scene; later sections build the SelectViper selection scene and check cameras,
 * gauges, effects and the PID tools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The flight simulator: the drone the host assembles as its prefab does, flown by the project's controls.
[FreshApp]
public class SimulatorTests
{
	// A quadcopter prefab NAME (rotors RR FR RL FL with their thrust/roll/pitch/yaw weights, aligned by AlignRotor, tuned PIDs)
	// and a DroneSelect prefab that spawns the selected drone at its start; scene: ground, the DroneSelect, the drone enabled.
	static List<string> Drone(string name)
	{
		// The drone root carries the flight components; AutoLand and Stunt start disabled so only
		// the tests that call for them run them.
		var a = new List<string> { "--prefab", "SpinBlade=SpinBlur",
			"--prefab", name + "=Control+Rigidbody+BoxCollider+Barometer+InertialMeasurementUnit+Gyroscope+AutoLand+ReturnToHome+Stunt+AudioSource",
			"--set", "AutoLand.enabled=false", "--set", "Stunt.enabled=false", "--set", "Stunt.flipStrength=160",
			"--set", "BoxCollider.size=0.12,0.04,0.12", "--set", "Control.mass=0.07", "--set", "Control.maximumKilogramForce=0.15",
			"--set", "Control.rotors=4", "--set", "Control.weights=1,-1,1,-1;1,-1,-1,1;1,1,1,1;1,1,-1,-1" };
		// One corner of a square per rotor at rotor height 0, 0.05 from the centre along x and z;
		// rotors0 sits at (0.05, 0, -0.05).
		string[] at = { "0.05,0,-0.05", "0.05,0,0.05", "-0.05,0,-0.05", "-0.05,0,0.05" };
		// Each rotor child gets its position, an AlignRotor pointing back at the drone root, the
		// SpinBlade template and a rotorModel child with a MeshRenderer.
		for (int i = 0; i < 4; i++)
			a.AddRange(new[] { "--set", name + "/rotors" + i + ".localPosition=" + at[i], "--add", name + "/rotors" + i + "=AlignRotor",
				"--set", name + "/rotors" + i + ".centre=" + name, "--set", name + "/rotors" + i + ".spinBladeTemplate=SpinBlade",
				"--add", name + "/rotors" + i + "/rotorModel=MeshRenderer" });
		// Each entry becomes "--set NAME/controller.field=value" on the drone root; roll, pitch
		// and yaw get no integral term.
		foreach (string pid in new[] { "altitudeController.proportion=2", "altitudeController.derivative=1", "altitudeController.integral=0.5",
			"rollController.proportion=5", "rollController.derivative=0.5", "pitchController.proportion=5", "pitchController.derivative=0.5",
			"yawController.proportion=3", "yawController.derivative=0.1" })
			a.AddRange(new[] { "--set", name + "/" + pid });
		return a;
	}

	/// <summary>
	/// The ground box is 1 high and centred at y -0.5, so its top face is at y 0, where the drones
	/// start.
	/// </summary>
	static readonly string[] Scene = { "--prefab", "DroneSelect", "Ground=BoxCollider", "--set", "Ground.size=100,1,100", "--set", "Ground.localPosition=0,-0.5,0" };

	static string[] Flight(string name, params string[] more)
	{
		// The extras come after Spawn, so their --call and --set steps find the spawned drone's
		// components.
		return Drone(name).Concat(Scene).Concat(Spawn(name)).Concat(more).ToArray();
	}
	static string[] Spawn(string name)
	{
		// The selection has to name a prefab in the drones list, and Control is enabled only after
		// DroneSelect is added.
		return new[] { "--set", "DroneSelect.drones=" + name, "--set", "DroneSelect.selection=" + name, "--add", "DroneSelect", "--set", "Control.enabled=true" };
	}

	// Frames of 1/60 s for that long (the drone's time); what they printed.
	static string Fly(float seconds)
	{
		// Console.Out is swapped for a StringWriter and restored in finally, so a throwing step
		// does not leave the console captured.
		TextWriter old = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		// Float sums decide the count: Fly(0.02f) steps at t 0 and about 0.0167, then stops at
		// about 0.033, giving two frames.
		try { for (float t = 0; t < seconds; t += 1 / 60f) Engine.Step(1 / 60f); }
		finally { Console.SetOut(old); }
		return output.ToString();
	}

	/// <summary>
	/// Looked up on each access, so after a new HostRun.Run it reads the new scene's drone.
	/// </summary>
	static Control Copter { get { return UnityEngine.Object.FindObjectOfType<Control>(); } }
	/// <summary>
	/// Level gives 0; when the right side dips so the right vector is 115° from world up, Roll is
	/// 25. Pitch does the same with the forward vector, positive when the nose dips.
	/// </summary>
	static float Roll { get { return Vector3.Angle(Vector3.up, Copter.transform.right) - 90; } }
	static float Pitch { get { return Vector3.Angle(Vector3.up, Copter.transform.forward) - 90; } }
	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }
	/// <summary>
	/// GameObject.Find finds only active objects, so a hidden text throws here.
	/// </summary>
	static string TextOf(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

	// 1. Fly
	[Fact]
	public void ThrustClimbsNoneDescendsRollTiltsAndYawTurns()
	{
		// Thrust 0.6 must lift the drone above 1 within 1.5 s; with thrust 0 it must fall at over
		// 1 per second.
		HostRun.Run(Flight("HoverRacer", "PadControl", "--axis", "Thrust=0.6"));
		Fly(1.5f);
		float high = Copter.transform.position.y;
		Assert.True(high > 1f, "climbed to " + high);
		Input.SetAxis("Thrust", 0);
		Fly(1.2f);
		Assert.True(Copter.physics.velocity.y < -1f && Copter.transform.position.y < high);

		// Roll 0.5 at hover thrust tilts about 25° and drifts in +x; releasing it and holding yaw
		// 0.5 for a second must level it and turn it to about 90°.
		HostRun.Run(Flight("HoverRacer", "PadControl", "--axis", "Thrust=0.5", "--axis", "Roll=0.5"));
		Fly(1f);
		Assert.InRange(Roll, 23f, 27f);
		Assert.True(Copter.physics.velocity.x > 2f);
		Input.SetAxis("Roll", 0);
		Input.SetAxis("Yaw", 0.5f);
		Fly(1f);
		Assert.InRange(Roll, -2f, 2f);
		Assert.InRange(Copter.transform.eulerAngles.y, 80f, 100f);
	}

	[Fact]
	public void TrimShiftsTheHover()
	{
		// The two trims alone must tilt it about 5° right and 3° nose up and drift it along +x and
		// -z.
		HostRun.Run(Flight("HoverRacer", "PadControl", "--axis", "Thrust=0.5", "--call", "Control.Trim=Roll,50", "--call", "Control.Trim=Pitch,-30"));
		Fly(1f);
		Assert.InRange(Roll, 4f, 6f);
		Assert.InRange(Pitch, -4f, -2f);
		Assert.True(Copter.physics.velocity.x > 0.3f && Copter.physics.velocity.z < -0.2f);
	}

	[Fact]
	public void SensitivityKeysSetTheHudAndTheResponse()
	{
		// The same scene runs twice; in the second, key Alpha3 sets sensitivity 3 on both labels,
		// and the same half roll tilts about 25° instead of about 8°.
		string[] scene = { "--set", "Control.manualMode=true", "NanoSensititvityButton", "SensitivityHUD", "PadControl", "--axis", "Thrust=0.5", "--axis", "Roll=0.5" };
		string output = HostRun.Run(Flight("Nano", scene.Concat(new[] { "--run", "0.05", "--dump" }).ToArray()));
		Assert.Contains("/NanoSensititvityButton/text active Text=\"1\"", output);
		Fly(1f);
		Assert.InRange(Roll, 7f, 9.5f);

		output = HostRun.Run(Flight("Nano", scene.Concat(new[] { "--key", "Alpha3", "--run", "0.05", "--dump" }).ToArray()));
		Assert.Contains("/SensitivityHUD/text active Text=\"3\"", output);
		Assert.Contains("/NanoSensititvityButton/text active Text=\"3\"", output);
		Fly(1f);
		Assert.InRange(Roll, 23f, 27f);
	}

	// 2. Auto launch and land
	[Fact]
	public void LaunchHoldsTheHeightLandLandsAndSwitchModeGoesManual()
	{
		// Key A requests a launch; after 4 s it must hold about 1 high, with clip 9 (gSfxTakeOff's
		// clip in the table below) playing, the timer running and the left stick's vertical axis
		// unassigned.
		HostRun.Run(Flight("WifiVideoStreaming", "DroneLED", "TXAudioController", "--set", "TXAudioController.txSoundClips=26", "Mission=Transform", "Timer",
			"AutoLandLaunchToggle", "LeftStick/StickPosition=TrackControl", "PadControl", "--key", "A"));
		string output = Fly(4f);
		Assert.Contains("Doing Launch Land", output);
		Assert.InRange(Copter.transform.position.y, 0.92f, 1.12f);
		Assert.Equal("txSoundClips9", Find<TXAudioController>().audio.clip.name);
		Assert.True(Find<Timer>().timerActive);
		Assert.Equal(ControlType.None, Find<TrackControl>().vertical);

		// A second A press lands: clip 3 (gSfxLand) and near the ground, then "end landing", clip
		// 8 (gSfxLanded) and AutoLand disabled.
		Input.PressKey(KeyCode.A);
		output = Fly(2f);
		Assert.Contains("Doing Auto Land", output);
		Assert.Equal("txSoundClips3", Find<TXAudioController>().audio.clip.name);
		Assert.True(Copter.transform.position.y < 0.1f);
		output = Fly(9f);
		Assert.Contains("end landing", output);
		Assert.Equal("txSoundClips8", Find<TXAudioController>().audio.clip.name);
		Assert.False(Find<AutoLand>().enabled);

		// Key O switches to FreeFlight, gives the stick back its thrust axis and plays clip 24
		// (gSfxManual).
		Input.PressKey(KeyCode.O);
		Fly(0.1f);
		Assert.Equal(ToggleMode.FreeFlight, Find<AutoLandLaunchToggle>().currentMode);
		Assert.Equal(ControlType.Thrust, Find<TrackControl>().vertical);
		Assert.Equal("txSoundClips24", Find<TXAudioController>().audio.clip.name);

		// The ProVideoSeries selection launches to the same height but keeps thrust on the stick.
		HostRun.Run(Flight("ProVideoSeries", "--set", "DroneSelect.name=ProVideoSeries", "Mission=Transform", "AutoLandLaunchToggle", "LeftStick/StickPosition=TrackControl", "PadControl", "--key", "A"));
		Fly(4f);
		Assert.InRange(Copter.transform.position.y, 0.92f, 1.12f);
		Assert.Equal(ControlType.Thrust, Find<TrackControl>().vertical);
	}

	// Rotation of the drone about its own right (flip) or forward (barrel roll) axis while it flies that long.
	static float Turned(float seconds, bool flip)
	{
		// DeltaAngle takes the short way round each step, so going from 170° to -170° adds 20 and
		// not -340, and several laps add up; last starts at 0, so the drone should start level.
		float turned = 0, last = 0;
		for (float t = 0; t < seconds; t += 1 / 60f)
		{
			Engine.Step(1 / 60f);
			Transform c = Copter.transform;
			// For a flip the forward vector is tracked in the y-z plane; for a barrel roll the
			// right vector in the x-y plane.
			float a = flip ? Mathf.Atan2(-c.forward.y, c.forward.z) : Mathf.Atan2(-c.right.y, c.right.x);
			turned += Mathf.DeltaAngle(last, a * Mathf.Rad2Deg);
			last = a * Mathf.Rad2Deg;
		}
		return turned;
	}

	// 3. Stunts
	[Fact]
	public void TheStuntButtonShowsForStuntDronesAndFlipsThemOver()
	{
		HostRun.Run(Flight("HoverRacer", "StuntButton+Button", "--run", "0.05"));
		// A HoverRacer hides the stunt button; GameObject.Find returns null for it, which converts
		// to false.
		Assert.False(GameObject.Find("StuntButton"));

		HostRun.Run(Flight("Stunt", "--set", "Control.manualMode=true", "StuntButton+Button", "PadControl", "--axis", "Thrust=0.56"));
		Fly(2f);
		Assert.True(GameObject.Find("StuntButton"));
		Input.SetAxis("Thrust", 0.47f);
		// A press plus a tiny roll input starts the stunt, which must turn the drone about 360°
		// around its right axis in a second and then switch itself off.
		Host.Run("--press", "StuntButton", "--axis", "Roll=0.01");
		Fly(0.02f);
		Host.Run("--release", "StuntButton");
		Assert.True(Find<Stunt>().enabled);
		Assert.InRange(Turned(1f, true), 330f, 390f);
		Assert.False(Find<Stunt>().enabled);
	}

	[Fact]
	public void TheStuntKeyWhilePitchedDoesABarrelRoll()
	{
		HostRun.Run(Flight("HoverRacer", "PadControl", "--axis", "Thrust=0.56"));
		Fly(2f);
		Input.SetAxis("Pitch", 0.5f);
		Fly(0.5f);
		Input.SetAxis("Stunt", 1);
		// Pitched forward, the Stunt axis must turn it more than 300° around its forward axis in
		// 0.6 s, in either direction.
		Assert.True(Math.Abs(Turned(0.6f, false)) > 300f);
	}

	// 4. Safety
	[Fact]
	public void OutOfRadioRangeTheFailsafeLandsTheDroneAndResetsIt()
	{
		// With a radio range of 2 the roll drift crosses the edge within 1.5 s, starting the
		// failsafe and setting the OutOfAreaFX text to its reset string.
		HostRun.Run(Flight("HoverRacer", "RadioController", "--set", "RadioController.maximumRange=2", "OutOfAreaFX+RawImage+CanvasGroup",
			"--set", "OutOfAreaFX.resetString=RESET", "PadControl", "--axis", "Thrust=0.5", "--axis", "Roll=0.5"));
		string output = Fly(1.5f);
		Assert.Contains("Connection lost!", output);
		Assert.Contains("Entering failsafe forced landing!", output);
		Assert.Equal("RESET", TextOf("OutOfAreaFX/text"));
		Input.SetAxis("Roll", 0);
		Input.SetAxis("Thrust", 0);
		output = Fly(10f);
		Assert.Contains("end landing", output);
		Assert.True(Copter.transform.position.x > 2f && Copter.transform.position.y < 0.1f);
		// About 2.2 s after landing outside the range, the drone must be back within 0.1 of the
		// origin.
		Fly(2.2f);
		Assert.True(Copter.transform.position.magnitude < 0.1f, "reset to " + Copter.transform.position);
	}

	[Fact]
	public void TheGeofencePushesTheDroneBack()
	{
		// The start point (3,0,1) is about 3.16 from the origin, outside the fence radius of 2, so
		// within 0.6 s the drone must be moving back along (-3,0,-1).
		HostRun.Run(Flight("HoverRacer", "--set", "Control.hasGPS=true", "--set", "DroneSelect/start.localPosition=3,0,1", "GeoFence",
			"--set", "GeoFence.radius=2", "--call", "DroneSelect.Reset", "PadControl", "--axis", "Thrust=0.5"));
		Fly(0.6f);
		Vector3 p = Copter.transform.position;
		Assert.True(p.x < 2.5f && Vector3.Dot(Copter.physics.velocity, new Vector3(-3, 0, -1)) > 3f, p + " " + Copter.physics.velocity);
	}

	[Fact]
	public void ReturnToHomeFliesHomeAndLands()
	{
		HostRun.Run(Flight("HoverRacer", "PadControl", "--axis", "Thrust=0.6"));
		Fly(1f);
		Input.SetAxis("Thrust", 0.5f);
		Input.SetAxis("Roll", 0.5f);
		Fly(1f);
		Input.SetAxis("Thrust", 0);
		Input.SetAxis("Roll", 0);
		Vector3 away = Copter.transform.position;
		// ReturnToHome is called by reflection on Control, as it is not public.
		Copter.GetType().GetMethod("ReturnToHome", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(Copter, null);
		string output = Fly(20f);
		Assert.Contains("Doing Auto Land", output);
		Vector3 p = Copter.transform.position;
		Assert.True(away.x > 2f && new Vector2(p.x, p.z).magnitude < 1f && p.y < 0.1f, away + " " + p);
	}

	[Fact]
	public void ReturnToHomeRightOverHomeLandsAtOnce()
	{
		// Called over the start point, it must land and switch ReturnToHome off within two frames.
		HostRun.Run(Flight("HoverRacer", "--call", "Control.ReturnToHome"));
		Assert.Contains("Doing Auto Land", Fly(0.02f));
		Assert.False(Find<ReturnToHome>().enabled);
	}

	// 5. Inputs
	[Fact]
	public void PadKeysRecordTheInputAndSwitchMode()
	{
		// Key R starts recording with playing off, and O switches to FreeFlight so thrust 0.6
		// lifts the drone.
		HostRun.Run(Flight("HoverRacer", "RecordInput", "--set", "RecordInput.playing=false", "DroneLED", "TXAudioController", "--set", "TXAudioController.txSoundClips=26",
			"Mission=Transform", "AutoLandLaunchToggle", "LeftStick/StickPosition=TrackControl", "PadControl", "--key", "R", "--key", "O", "--axis", "Thrust=0.6"));
		string output = Fly(1f);
		Assert.Contains("INPUTS PER FRAME: 4", output);
		// At least one recorded thrust entry must hold 1600 for the 0.6 thrust axis.
		Assert.Contains(Find<RecordInput>().input1, i => i.controlType == ControlType.Thrust && i.inputValue == 1600f);
		Assert.Equal(ToggleMode.FreeFlight, Find<AutoLandLaunchToggle>().currentMode);
		Assert.True(Copter.transform.position.y > 0.3f);
	}

	[Fact]
	public void AHeldTrimButtonTrimsWithABeep()
	{
		// Holding the button plays clip 25 (gSfxBeepTrim) and keeps tilting; after release the
		// roll settles at about 7°.
		HostRun.Run(Flight("HoverRacer", "DroneLED", "TXAudioController", "--set", "TXAudioController.txSoundClips=26", "TrimButton",
			"--set", "TrimButton.type=Roll", "--set", "TrimButton.adjustment=10", "PadControl", "--axis", "Thrust=0.5", "--press", "TrimButton"));
		Fly(1f);
		Assert.Equal("txSoundClips25", Find<TXAudioController>().audio.clip.name);
		Assert.InRange(Roll, 5.5f, 8f);
		Host.Run("--release", "TrimButton");
		Fly(1f);
		Assert.InRange(Roll, 6.5f, 7.5f);
	}

	[Fact]
	public void TheTouchSticksFlyTheDrone()
	{
		// The left stick pressed 36 up gives thrust and the right stick 30 right gives roll,
		// because their axes are set to Roll and Pitch.
		HostRun.Run(Flight("HoverRacer", "LeftStick/StickPosition=TrackControl", "RightStick/StickPosition=TrackControl",
			"--set", "RightStick/StickPosition.horizontal=Roll", "--set", "RightStick/StickPosition.vertical=Pitch", "--run", "0.02",
			"--press", "LeftStick/StickPosition", "0,36", "--press", "RightStick/StickPosition", "30,0"));
		RectTransform left = (RectTransform)GameObject.Find("LeftStick/StickPosition").transform, right = (RectTransform)GameObject.Find("RightStick/StickPosition").transform;
		Assert.Equal(new Vector2(0, 36), left.anchoredPosition);
		Fly(1f);
		Assert.InRange(Roll, 23f, 27f);
		Assert.True(Copter.physics.velocity.y > 0.5f && Copter.physics.velocity.x > 1f);
		// Releasing a stick puts its knob back at (0,0), and without the left stick the drone
		// falls.
		Host.Run("--release", "RightStick/StickPosition");
		Assert.Equal(Vector2.zero, right.anchoredPosition);
		Fly(0.5f);
		Assert.InRange(Roll, -2f, 2f);
		Host.Run("--release", "LeftStick/StickPosition");
		Fly(1.2f);
		Assert.True(Copter.physics.velocity.y < -1f);
	}

	// The transmitter (BLE stand-in's bytes: 2 buttons, 3 sensitivity, 4 roll, 5 pitch, 6 throttle, 7 yaw) paired by two presses of the connect button.
	static readonly string[] Paired = { "--call", "BluetoothLE.initialise=false", "--prefab", "BLEController=ConnectedBLEController", "--set", "BLEController/drone.activeSelf=false",
		"--set", "BluetoothLE.transmitter=0;0;0;1;128;128;20;128", "DroneLED", "ConnectController+TXAudioController", "--set", "TXAudioController.txSoundClips=26",
		"--call", "ConnectController.ButtonPress", "--call", "ConnectController.ButtonPress" };
	/// <summary>
	/// Writes only the button byte and the throttle byte; the (byte) casts keep the low eight bits,
	/// so a value above 255 wraps.
	/// </summary>
	static void Transmit(int button, int throttle) { com.pellato.ble.BluetoothLE.transmitter = new byte[] { 0, 0, (byte)button, 1, 128, 128, (byte)throttle, 128 }; }

	[Fact]
	public void TheConnectButtonSearchesPairsShowsTheSticksAndCancels()
	{
		// The two presses start a search; it is still searching at 2.5 s, paired by about 10.5 s,
		// and the values text then begins with the throttle and roll bytes.
		HostRun.Run(Paired);
		Fly(2.5f);
		Assert.Equal(PairingState.Searching, Find<ConnectController>().pairState);
		Assert.Equal("SEARCHING. . .", TextOf("ConnectController/buttonText"));
		Fly(8f);
		Assert.Equal(PairingState.Paired, Find<ConnectController>().pairState);
		Assert.Equal("CONTROLLER CONNECTED", TextOf("ConnectController/buttonText"));
		Assert.Equal("txSoundClips17", Find<TXAudioController>().audio.clip.name);
		Transmit(0, 200);
		Fly(0.1f);
		Assert.StartsWith("Thrust: 200\nRoll: 128", TextOf("ConnectController/values"));

		// A third press cancels: "CANCELLING." shows within 0.5 s, and after another 1.7 s the
		// button is back to "CONNECT CONTROLLER" with no pairing.
		Find<ConnectController>().ButtonPress();
		Fly(0.5f);
		Assert.Equal("CANCELLING.    ", TextOf("ConnectController/buttonText"));
		Fly(1.7f);
		Assert.Equal("CONNECT CONTROLLER", TextOf("ConnectController/buttonText"));
		Assert.Equal(PairingState.None, Find<ConnectController>().pairState);
	}

	[Fact]
	public void TheTransmitterFliesTheDroneAndALostLinkOpensTheReconnectionPanel()
	{
		// Spawn is left out here, so the drone appears only when DroneSelect is created after
		// pairing, and Control is enabled by hand.
		HostRun.Run(Drone("WifiVideoStreaming").Concat(Scene).Concat(Paired).Concat(new[] { "Mission=Transform",
			"LeftStick/StickPosition=TrackControl", "--set", "DroneSelect.drones=WifiVideoStreaming", "--set", "DroneSelect.selection=WifiVideoStreaming" }).ToArray());
		Fly(10.5f);
		Assert.Equal("CONTROLLER CONNECTED", TextOf("ConnectController/buttonText"));
		Host.Create("DroneSelect");
		Host.Create("AutoLandLaunchToggle");
		Host.Create("ReconnectionPanel+CanvasGroup");
		Copter.enabled = true;
		// Button value 1 for a tenth of a second then 0 launches to about 1 high; button 3 then
		// switches to FreeFlight.
		Transmit(1, 20);
		Fly(0.1f);
		Transmit(0, 20);
		Fly(4f);
		Assert.InRange(Copter.transform.position.y, 0.9f, 1.15f);
		Transmit(3, 20);
		Fly(0.5f);
		Transmit(0, 20);
		Fly(0.1f);
		Assert.Equal(ToggleMode.FreeFlight, Find<AutoLandLaunchToggle>().currentMode);

		// Dropping the link must raise the reconnection panel to full alpha and remove the
		// connected controller; pairing again must hide the panel and leave exactly one.
		com.pellato.ble.BluetoothLE.initialise(false);
		Fly(0.1f);
		Assert.Equal(1f, Find<CanvasGroup>().alpha);
		Assert.Null(Find<ConnectedBLEController>());
		com.pellato.ble.BluetoothLE.initialise(true);
		Find<ConnectController>().ButtonPress();
		Fly(2.5f);
		Find<ConnectController>().ButtonPress();
		Find<ConnectController>().ButtonPress();
		Fly(10.5f);
		Assert.Equal(0f, Find<CanvasGroup>().alpha);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<ConnectedBLEController>());
	}

	// 6. Drag and wind
	[Fact]
	public void DragSlowsTheDroneWindBlowsItAndTheAnemometerShowsIt()
	{
		// The drag component goes on the drone root, its area given per axis.
		string[] drag = { "--add", "HoverRacer=ParasiticDrag", "--set", "/HoverRacer.area=0.004,0.0144,0.004" };
		// Wind of 10 along x after a launch must push the drone over 1 along +x within 3 s, with
		// the anemometer showing "10.0".
		HostRun.Run(Drone("HoverRacer").Concat(drag).Concat(new[] { "Wind", "--set", "Wind.wind=10,0,0" }).Concat(Scene).Concat(Spawn("HoverRacer"))
			.Concat(new[] { "Anemometer", "--call", "Control.AutoLaunch", "--run", "0.05", "--dump" }).ToArray());
		Fly(3f);
		Assert.True(Copter.physics.velocity.x > 0.8f && Copter.transform.position.x > 1f, Copter.transform.position.ToString());
		Assert.Equal("10.0", TextOf("Anemometer/speed"));

		// Without wind the anemometer reads "0.0" with its arrow hidden, and after the roll input
		// is released drag must slow the x speed by at least 0.5 over 2 s without dropping below
		// 0.2.
		string output = HostRun.Run(Drone("HoverRacer").Concat(drag).Concat(Scene).Concat(Spawn("HoverRacer"))
			.Concat(new[] { "Anemometer", "PadControl", "--axis", "Thrust=0.5", "--axis", "Roll=0.5", "--run", "0.05", "--dump" }).ToArray());
		Assert.Contains("/Anemometer/speed active Text=\"0.0\"", output);
		Assert.Contains("/Anemometer/arrow inactive", output);
		Fly(1f);
		Input.SetAxis("Roll", 0);
		Fly(0.5f);
		float before = Copter.physics.velocity.x;
		Fly(2f);
		Assert.InRange(Copter.physics.velocity.x, 0.2f, before - 0.5f);
	}

	// 7. Drone selection
	static readonly string[] Drones = { "Nano", "MiniVideo", "Stunt", "WifiVideoStreaming", "ProVideoSeries", "HoverRacer" };

	// Scene SelectViper: six drone models (prefabs), their buttons in the DroneSelector grid, the carousel and its dolly, the stats panel, the swipe area, the preview.
	static string[] SelectViper(params string[] more)
	{
		var a = new List<string> { "--scene", "SelectViper" };
		var stats = new List<string>();
		foreach (string n in Drones)
		{
			// The drone's index is the number of entries added so far.
			int i = stats.Count;
			a.AddRange(new[] { "--prefab", n + "=DroneDisplayName+Rigidbody+MeshRenderer", "--set", "/" + n + ".displayName=" + n + " drone", "--set", "/" + n + ".useGravity=false" });
			// Stats grow with the index: Nano (0) has speed 10 mph, speedGuards 12 mph, weight 20
			// g and weightGuards 15 g, Stunt (2) speed 12 mph and HoverRacer (5) speed 15 mph;
			// only HoverRacer has permGuardsOff true.
			stats.Add("{\"name\":\"" + n + "\",\"selectionName\":\"" + n + "\",\"speed\":\"" + (10 + i) + " mph\",\"speedGuards\":\"" + (12 + i) + " mph\",\"weight\":\"" + (20 + i)
				+ " g\",\"weightGuards\":\"" + (15 + i) + " g\",\"range\":\"" + (30 + i) + " m\",\"permGuardsOff\":" + (n == "HoverRacer" ? "true" : "false") + "}");
		}
		a.AddRange(new[] { "--prefab", "HoverRacer/body=MeshRenderer", "--add", "HoverRacer=HoverColourChange+PreviewColourAndGuards", "--set", "HoverColourChange.materials=2",
			"--set", "HoverColourChange.renderer=HoverRacer/body", "DroneSelector+AudioSource+LastSelectedDrone", "--set", "DroneSelector.clips=2" });
		// Each button is a child of DroneSelector named after its drone, with six images and its
		// index.
		for (int i = 0; i < 6; i++)
			a.AddRange(new[] { "--add", "DroneSelector/" + Drones[i] + "=DroneSelectButton+ConnectToButtons", "--set", "DroneSelector/" + Drones[i] + ".drone=",
				"--set", "DroneSelector/" + Drones[i] + ".images=6", "--set", "DroneSelector/" + Drones[i] + ".myIndex=" + i });
		// The carousel, swipe area and preview take their lists as semicolon-joined paths, such as
		// "DroneSelector/Nano;DroneSelector/MiniVideo…".
		a.AddRange(new[] { "Dolly=Dolly+Rigidbody", "--set", "/Dolly.useGravity=false", "--set", "Dolly/controller.proportion=100", "--set", "Dolly/controller.derivative=20",
			"DroneCarousel", "--set", "DroneCarousel.drones=" + string.Join(";", Drones), "--set", "DroneCarousel.button=DroneSelector/" + string.Join(";DroneSelector/", Drones),
			"DroneSelectionCanvas+CanvasGroup", "--set", "DroneSelectionCanvas.drones=" + string.Join(";", stats), "SetScale", "MenuSpin", "SpinProps", "GuardToggleButton",
			"SwipeSelect", "--set", "SwipeSelect.buttons=DroneSelector/" + string.Join(";DroneSelector/", Drones),
			"DronePreview+Camera", "--set", "DronePreview.drones=/" + string.Join(";/", Drones), "FadeInOut+Image" });
		a.AddRange(more);
		return a.ToArray();
	}

	/// <summary>
	/// Calls the click handler directly with null event data.
	/// </summary>
	static void Click(string path) { GameObject.Find(path).GetComponent<DroneSelectButton>().OnPointerClick(null); }

	[Fact]
	public void TheCarouselSwipeAndButtonsSelectADroneAndShowItsStats()
	{
		// The statics are set before the run: the saved last drone is Stunt while the selection is
		// HoverRacer, and the screen must open on Stunt with its 12 mph.
		LastSelectedDrone.SetCurrentDrone = "Stunt";
		DroneSelect.selection = "HoverRacer";
		HostRun.Run(new[] { "--add", "buttonTemplate=DroneSelectButton" }.Concat(SelectViper()).ToArray());
		Assert.Contains("SETTING LAST SELECTED: Stunt", Fly(0.5f));
		Assert.Equal("STUNT DRONE", TextOf("DroneSelector/droneName"));
		Assert.Equal("12 mph", TextOf("DroneSelectionCanvas/speed"));
		Assert.True(GameObject.Find("DronePreview/HoverRacer(Clone)"));
		Fly(2f);
		Assert.InRange(GameObject.Find("Dolly").transform.position.x, 1.8f, 2.2f);

		Click("DroneSelector/HoverRacer");
		Fly(0.5f);
		Assert.Equal("HoverRacer", DroneSelect.selection);
		Assert.Equal("15 mph", TextOf("DroneSelectionCanvas/speed"));
		Assert.False(GameObject.Find("DroneSelectionCanvas/guardsButton"));
		Assert.Equal("COLOR", TextOf("GuardToggleButton/text"));

		// Drag and end drag with a 100-pixel move right must change the selection to
		// WifiVideoStreaming, index 3 with 13 mph.
		var swipe = new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(100, 0) };
		Find<SwipeSelect>().OnDrag(swipe);
		Find<SwipeSelect>().OnEndDrag(swipe);
		Fly(0.5f);
		Assert.Equal("WifiVideoStreaming", DroneSelect.selection);
		Assert.Equal("STREAMING VIDEO", TextOf("SwipeSelect/droneName"));
		Assert.Equal("13 mph", TextOf("DroneSelectionCanvas/speed"));
		Assert.Equal("GUARDS ON", TextOf("GuardToggleButton/text"));

		// One frame of Horizontal 1 steps the selection to ProVideoSeries, and image 4, its index,
		// must be the one lit.
		Input.SetAxis("Horizontal", 1);
		Fly(0.05f);
		Input.SetAxis("Horizontal", 0);
		Fly(0.05f);
		Assert.Equal("ProVideoSeries", DroneSelect.selection);
		Image[] lit = GameObject.Find("DroneSelector/ProVideoSeries").GetComponent<ConnectToButtons>().images;
		Assert.True(lit[4].enabled && !lit[3].enabled);
	}

	[Fact]
	public void GuardsAndColourButtonsChangeTheStatsAndThePreview()
	{
		LastSelectedDrone.SetCurrentDrone = "Nano";
		DroneSelect.selection = "HoverRacer";
		HostRun.Run(SelectViper());
		Fly(0.3f);
		// Turning guards off and swapping the stats must show Nano's 12 mph and 15 g, its
		// speedGuards and weightGuards values.
		Find<GuardToggleButton>().SetGuards(false);
		Find<DroneSelectionCanvas>().SwapStatsFromGuards();
		Fly(0.5f);
		Assert.False(DroneSelect.guardsEnabled);
		Assert.Equal("GUARDS OFF", TextOf("GuardToggleButton/text"));
		Assert.Equal("12 mph", TextOf("DroneSelectionCanvas/speed"));
		Assert.Equal("15 g", TextOf("DroneSelectionCanvas/weight"));

		Click("DroneSelector/HoverRacer");
		// For HoverRacer the guards button sets colour 1, the grey sprite and the second preview
		// material.
		Find<GuardToggleButton>().SetGuards(true);
		Assert.Equal(1, DroneSelect.hoverRacerColour);
		Assert.Equal("colourGrey", GameObject.Find("GuardToggleButton/myImage").GetComponent<Image>().sprite.name);
		HoverColourChange preview = Find<HoverColourChange>();
		Assert.Same(preview.materials[1], preview.renderer.material);
		// The statics are put back so later tests start with guards on and colour 0.
		DroneSelect.guardsEnabled = true;
		DroneSelect.hoverRacerColour = 0;
	}

	[Fact]
	public void LoadSceneGoesToSelectChallengeThroughLoadingWithTheLastChoice()
	{
		// LoadScene must store the clicked drone as last selected and pass through Loading to
		// SelectChallenge.
		HostRun.Run(SelectViper("--in", "Loading", "LoadLevel"));
		Fly(0.3f);
		Click("DroneSelector/ProVideoSeries");
		Find<DroneSelector>().LoadScene();
		string output = Fly(1.5f);
		Assert.Equal("ProVideoSeries", LastSelectedDrone.SetCurrentDrone);
		Assert.Contains("scene: Loading", output);
		Assert.Contains("scene: SelectChallenge", output);
	}

	[Fact]
	public void DroneSelectSpawnsTheDroneAtTheStartWithItsGuardsAndColour()
	{
		// The statics are set before the run and restored right after it, before the asserts, so a
		// failed assert does not leave them changed.
		DroneSelect.guardsEnabled = false;
		DroneSelect.hoverRacerColour = 1;
		HostRun.Run(Drone("HoverRacer").Concat(new[] { "--add", "HoverRacer=DroneGuardController+HoverColourChange", "--set", "HoverColourChange.materials=2",
			"--prefab", "DroneSelect", "--set", "DroneSelect/start.localPosition=4,0,2" }).Concat(Spawn("HoverRacer")).Concat(new[] { "--run", "0.05" }).ToArray());
		DroneSelect.guardsEnabled = true;
		DroneSelect.hoverRacerColour = 0;
		// The drone must spawn within 0.05 of the start (4,0,2), guards hidden, mass 0.07 from
		// Control.mass and the second material on its prop.
		Assert.Equal(new Vector3(4, 0, 2), Find<DroneSelect>().transform.Find("start").position);
		Assert.True(Vector3.Distance(Copter.transform.position, new Vector3(4, 0, 2)) < 0.05f);
		Assert.False(Copter.GetComponent<DroneGuardController>().guards.activeSelf);
		Assert.Equal(0.07f, Copter.physics.mass, 3);
		HoverColourChange colour = Copter.GetComponent<HoverColourChange>();
		Assert.Same(colour.materials[1], colour.prop1.material);
	}

	// 8. Cameras
	[Fact]
	public void TheFollowCameraStaysBehindTheDroneAtTheDistanceForItsSize()
	{
		// With size Normal the follow distance is 1; after turning with yaw for 2 s the camera
		// must sit about 1 behind the drone horizontally and look at it.
		HostRun.Run(Flight("HoverRacer", "--set", "Control.size=Normal", "FollowCam+Camera", "PadControl", "--axis", "Thrust=0.55", "--axis", "Yaw=0.3"));
		Fly(2f);
		Transform cam = Find<FollowCam>().transform, drone = Copter.transform;
		Vector3 back = cam.position - drone.position;
		Assert.InRange(new Vector2(back.x, back.z).magnitude, 0.95f, 1.05f);
		Assert.True(Vector3.Angle(new Vector3(back.x, 0, back.z), -new Vector3(drone.forward.x, 0, drone.forward.z)) < 10f, back + " " + drone.forward);
		Assert.True(Vector3.Angle(cam.forward, -back) < 5f);
		Assert.Equal(1f, Find<FollowCam>().distance);
	}

	[Fact]
	public void TheFixedCameraTurnsToTheDroneAndZoomsWithItsDistance()
	{
		// Only the profile for the drone's size is expected to stay: the Mini profile is gone, and
		// the Nano one allows a distance of 30.
		HostRun.Run(Flight("HoverRacer", "--set", "Control.size=Nano", "FixedPointCamera", "--set", "/FixedPointCamera.localPosition=0,1,-10",
			"--add", "FixedPointCamera/Mini=FixedCameraSettings", "--add", "FixedPointCamera/Nano=FixedCameraSettings", "--add", "FixedPointCamera/Normal=FixedCameraSettings",
			"--set", "FixedPointCamera/Nano.maximumDistance=30", "PadControl", "--axis", "Thrust=0.55", "--run", "0.02"));
		Assert.False(GameObject.Find("FixedPointCamera/Mini"));
		FixedCameraSettings profile = GameObject.Find("FixedPointCamera/Nano").GetComponent<FixedCameraSettings>();
		// The field of view curve is set to a straight line from (0,0) to (1,1).
		profile.fieldOfView = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
		Fly(2f);
		Camera view = Find<FixedPointCamera>().view;
		Transform cam = Find<FixedPointCamera>().transform;
		Assert.True(Vector3.Angle(cam.forward, Copter.transform.position - cam.position) < 5f);
		float near = view.fieldOfView;
		Input.SetAxis("Roll", 0.5f);
		Input.SetAxis("Pitch", 0.5f);
		Fly(2f);
		Assert.True(view.fieldOfView > near + 2f, near + " " + view.fieldOfView);
		float distance = Vector3.Distance(cam.position, Copter.transform.position);
		// After flying away, the field of view must match the distance mapped from 1–30 onto
		// 22–45, to whole degrees: at distance 15.5 that is 33.5.
		Assert.Equal(Mathf.Lerp(22, 45, Mathf.InverseLerp(1, 30, distance)), view.fieldOfView, 0);
	}

	[Fact]
	public void CycleCameraSwitchesToTheFirstPersonCameraAndFPCamCollidesOnlyInTheCastle()
	{
		// Two clicks must leave three cameras with the drone's first person camera last and
		// active, and the Chase and Tripod cameras not found.
		HostRun.Run(Flight("HoverRacer", "Chase=Camera", "Tripod=Camera", "CycleCamera", "--set", "CycleCamera.cameras=Chase;Tripod", "--run", "0.02",
			"--click", "CycleCamera", "--click", "CycleCamera"));
		Assert.Equal(3, Find<CycleCamera>().cameras.Count);
		Assert.Same(Copter.firstPersonCamera, Find<CycleCamera>().cameras[2]);
		Assert.True(Copter.firstPersonCamera.gameObject.activeSelf);
		Assert.False(GameObject.Find("Chase") || GameObject.Find("Tripod"));

		// FPCam must keep its collider on in the castle scene and switch it off in the Stadium.
		HostRun.Run("--scene", "CreepyCastle_C_03", "FPCam+BoxCollider", "--run", "0.02");
		Assert.True(Find<BoxCollider>().enabled);
		HostRun.Run("--scene", "Stadium", "FPCam+BoxCollider", "--run", "0.02");
		Assert.False(Find<BoxCollider>().enabled);
	}

	// 9. Gauges and effects
	[Fact]
	public void TheGaugesShowHeightSpeedPitchAndHeading()
	{
		HostRun.Run(Flight("HoverRacer", "Altimeter", "Speedometer", "PitchLadder+Slider", "--add", "PitchLadder/Rung10=PitchAngleDisplay+CanvasGroup",
			"--set", "PitchLadder/Rung10.number=10", "--set", "PitchLadder.pitchLadderParts=PitchLadder/Rung10", "--set", "Slider.minValue=-90", "--set", "Slider.maxValue=90", "Direction", "FramesPerSecond",
			"PadControl", "--axis", "Thrust=0.56", "--axis", "Pitch=-0.2"));
		Fly(2f);
		// The feet and inches labels are read with their ' and " marks trimmed, so 3' and 4" give
		// 40 inches, compared with the height in metres times 39.37.
		int inches = int.Parse(TextOf("Altimeter/feetText").TrimEnd('\'')) * 12 + int.Parse(TextOf("Altimeter/inchesText").TrimEnd('"'));
		Assert.InRange(inches, Copter.transform.position.y * 39.37f - 4, Copter.transform.position.y * 39.37f + 1);
		Vector3 v = Copter.physics.velocity;
		// Horizontal speed times 3.6 gives km/h and times 0.621371 miles per hour, shown to one
		// decimal.
		Assert.Equal((new Vector2(v.x, v.z).magnitude * 3.6f * 0.621371f).ToString("N1"), TextOf("Speedometer/text"));
		// Pitch -0.2 must hold the ladder slider near -10, with the 10 rung fully shown.
		Assert.InRange(GameObject.Find("PitchLadder").GetComponent<Slider>().value, -11f, -9f);
		Assert.InRange(GameObject.Find("PitchLadder/Rung10").GetComponent<CanvasGroup>().alpha, 0.95f, 1f);
		// Fly steps 1/60 s frames, so the counter reads 60.
		Assert.Equal("60 FPS", TextOf("FramesPerSecond/text"));
	}

	[Fact]
	public void TheAngleDisplaysShowTheDialAngleAndTheRange()
	{
		string output = HostRun.Run("DisplayAngle", "--set", "DisplayAngle/angle.localEulerAngles=0,0,30", "DisplayRange", "--set", "DisplayRange/minAngle.localEulerAngles=0,0,-20",
			"--set", "DisplayRange/maxAngle.localEulerAngles=0,0,45", "--run", "0.05", "--dump");
		// A dial at 30° reads "330"; a range from -20° to 45° reads 45 - (-20) = 65.
		Assert.Contains("/DisplayAngle/text active Text=\"330\"", output);
		Assert.Contains("/DisplayRange/text active Text=\"65\"", output);
	}

	[Fact]
	public void AHardRollInputPlaysATiltSound()
	{
		HostRun.Run(Drone("HoverRacer").Concat(new[] { "--add", "HoverRacer=DroneAudioController", "--set", "HoverRacer.tiltClips=2" }).Concat(Scene).Concat(Spawn("HoverRacer"))
			.Concat(new[] { "PadControl", "--axis", "Thrust=0.5", "--axis", "Roll=0.5" }).ToArray());
		Fly(0.5f);
		Assert.Equal(0f, Find<DroneAudioController>().recordedRoll);
		// recordedRoll stays 0 at half roll and becomes 1 at full roll.
		Input.SetAxis("Roll", 1);
		Fly(0.1f);
		Assert.Equal(1f, Find<DroneAudioController>().recordedRoll);
	}

	[Fact]
	public void EachTransmitterSoundPlaysItsClipAndTheLedsFlash()
	{
		HostRun.Run("DroneLED", "Green=Image", "--set", "Green.tag=GreenLED", "Red=Image", "--set", "Red.tag=RedLED", "TXAudioController", "--set", "TXAudioController.txSoundClips=26", "--run", "0.02");
		var tx = Find<TXAudioController>();
		GameObject green = GameObject.Find("Green"), red = GameObject.Find("Red");
		// Each key is the suffix of a gSfx method and each value its clip index; HuntUp and HuntDn
		// share clip 18.
		var clips = new Dictionary<string, int> { { "BeepTrim", 25 }, { "BootUp", 19 }, { "TakeOff", 9 }, { "Land", 3 }, { "Landed", 8 }, { "Manual", 24 }, { "TimeOut", 22 },
			{ "Confirm", 13 }, { "VideoOn", 10 }, { "Calibrate", 15 }, { "TrimReset", 11 }, { "SearchUnpaired", 4 }, { "SearchDisconnected", 0 }, { "Paired", 17 },
			{ "Disconnected", 23 }, { "ErrUnpaired", 5 }, { "ErrDisconnected", 21 }, { "ErrBadAngle", 16 }, { "ErrFailSafe", 1 }, { "ErrTimeout", 7 },
			{ "BeepAltUp", 14 }, { "BeepAltDn", 20 }, { "HuntUp", 18 }, { "HuntDn", 18 }, { "HuntOK", 12 }, { "BatteryLow", 6 } };
		// Each method is found and invoked by reflection, and the clip it leaves in the
		// AudioSource is checked.
		foreach (var c in clips)
		{
			typeof(TXAudioController).GetMethod("gSfx" + c.Key).Invoke(tx, null);
			Assert.Equal("txSoundClips" + c.Value, tx.audio.clip.name);
		}
		// After Landed then Land, 0.25 s in green is off and red on, and by 0.75 s green is on
		// again.
		tx.gSfxLanded();
		tx.gSfxLand();
		Fly(0.25f);
		Assert.False(green.activeSelf);
		Assert.True(red.activeSelf);
		Fly(0.5f);
		Assert.True(green.activeSelf);
		// The failsafe error turns both LEDs off within 0.05 s, and Landed turns both on at once.
		tx.gSfxErrFailSafe();
		Fly(0.05f);
		Assert.False(green.activeSelf || red.activeSelf);
		tx.gSfxLanded();
		Assert.True(green.activeSelf && red.activeSelf);
	}

	[Fact]
	public void HittingConcreteSoundsAndRaisesItsDustAndTheGroundDustFollowsTheSurface()
	{
		// A concrete wall at x 2.5 that the drone rolls into, and grass ground under a hover at
		// thrust 0.52, low enough for ground dust.
		HostRun.Run(Flight("HoverRacer", "Wall=BoxCollider+CollisionSFXController", "--set", "Wall.size=1,4,10", "--set", "Wall.localPosition=2.5,0,0",
			"--set", "Wall.collisionType=Concrete", "--set", "CollisionSFXController.brickLibrary=2",
			"--add", "Ground=CollisionSFXController", "--set", "Ground.collisionType=Grass", "--set", "/Ground.grassLibrary=2",
			"GroundDustFX", "--add", "GroundDustFX/grass/puff=ParticleSystem", "PadControl", "--axis", "Thrust=0.52"));
		Fly(0.5f);
		var dust = Find<GroundDustFX>();
		// Near grass the dust uses the grass particles and plays them with the sub-particle.
		Assert.Same(dust.grass, dust.particle);
		Assert.True(dust.grass.isPlaying && dust.subParticle.isPlaying);
		Input.SetAxis("Roll", 0.5f);
		string output = Fly(2f);
		Assert.DoesNotContain("Exception", output);
		Assert.True(GameObject.Find("RockCollisionFX(Clone)"));
		// Climbing higher must stop the grass dust.
		Input.SetAxis("Thrust", 0.6f);
		Fly(1f);
		Assert.False(dust.grass.isPlaying);
	}

	[Fact]
	public void RotorsBlurAndSpinAndTrailsShowAtSpeed()
	{
		HostRun.Run(Flight("HoverRacer", "AirTrails+TrailNoBillboard", "Spinner=SpinnerHor", "--set", "SpinnerHor.speedHor=90", "Props=SpinProps", "--set", "SpinProps.speed=180",
			"PadControl", "--axis", "Thrust=0.56"));
		Fly(1f);
		// 90°/s for one second turns the spinner to about 90°, and 180°/s turns the props to about
		// 180°.
		Assert.InRange(GameObject.Find("Spinner").transform.eulerAngles.y, 85f, 95f);
		Assert.InRange(GameObject.Find("Props").transform.eulerAngles.z, 175f, 185f);
		ElectronicSpeedController rotor = Copter.rotors[0];
		SpinBlur blur = rotor.rotorModel.GetComponentInChildren<SpinBlur>();
		Assert.True(blur.quad.enabled);
		Assert.False(rotor.rotorModel.GetComponent<Renderer>().enabled);
		// At speed the rotor mesh is hidden behind the blur quad, whose _Blur is spinRate / 360 ×
		// 0.05 clamped to 0–1; a spin rate of 3600 gives 0.5.
		Assert.Equal(Mathf.Clamp01(rotor.spinRate / 360f * 0.05f), blur.quad.material.GetFloat("_Blur"), 3);
		Material trail = Find<AirTrails>().GetComponent<TrailNoBillboard>().material;
		// The trail is invisible at hover and reaches alpha 0.3 after 2.5 s of full pitch.
		Assert.Equal(0f, trail.GetColor("_TintColor").a);
		Input.SetAxis("Pitch", 1);
		Fly(2.5f);
		Assert.Equal(0.3f, trail.GetColor("_TintColor").a, 2);

		// With rotors0's spin blade template left empty, the drone must still fly without
		// exceptions.
		string output = HostRun.Run(Flight("HoverRacer", "--set", "HoverRacer(Clone)/rotors0.spinBladeTemplate=", "PadControl", "--axis", "Thrust=0.56", "--run", "0.5"));
		Assert.DoesNotContain("Exception", output);
		Assert.True(Copter.transform.position.y > 0.1f);
	}

	[Fact]
	public void AJointSpinningBackSlowsWhenItsTorqueIsBelowFriction()
	{
		// With power 0 the joint drifts back, so the angle change over 0.1 s is negative.
		HostRun.Run("Joint=LimitedSwivelJoint+SimpleMotor", "--set", "SimpleMotor.maximumTorque=0.02", "--call", "SimpleMotor.SetPower=0");
		Fly(0.2f);
		SimpleMotor motor = Find<SimpleMotor>();
		float angle = motor.GetAngle();
		Fly(0.1f);
		float before = motor.GetAngle() - angle;
		motor.SetPower(0.45f);
		Fly(1f);
		angle = motor.GetAngle();
		Fly(0.1f);
		// At power 0.45 the backward turn per 0.1 s must lie between the earlier drift and 0,
		// which means slower or stopped.
		Assert.True(before < 0);
		Assert.InRange(motor.GetAngle() - angle, before, 0f);
	}

	[Fact]
	public void TheEnvironmentSetsItsBakedLightmaps()
	{
		// Each lightmap slot must get the texture with its index, so slot 1 gets lightmapTextures1
		// and bakedNormal1.
		HostRun.Run("EnvironmentController", "--set", "EnvironmentController.lightmapTextures=2", "--set", "EnvironmentController.bakedNormal=2", "--run", "0.05");
		Assert.Equal("lightmapTextures1", LightmapSettings.lightmaps[1].lightmapColor.name);
		Assert.Equal("bakedNormal1", LightmapSettings.lightmaps[1].lightmapDir.name);
	}

	// 10. PID tuning tools
	[Fact]
	public void ConfigurePIDPlotsTheTargetAndTheRollResponse()
	{
		// Range 2 by 120 and offset 0,256 set how targets are plotted.
		HostRun.Run(Flight("HoverRacer", "ConfigurePID", "--set", "ConfigurePID.range=2,120", "--set", "ConfigurePID.offset=0,256", "--run", "0.02"));
		// The target steps from 0 to 20 at 0.5 s and then holds.
		Find<ConfigurePID>().targetOverTime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 0), new Keyframe(0.51f, 20), new Keyframe(2, 20));
		Fly(0.2f);
		var graph = (Texture2D)Find<ConfigurePID>().image.texture;
		Color[] pixels = graph.GetPixels();
		Assert.Contains(Color.red, pixels);
		Assert.Contains(Color.green, pixels);
		// With integer math 20 × 512 / 120 is 85, so the pixel checked is (400, 341).
		Assert.Equal(Color.red, graph.GetPixel(400, 256 + 20 * 512 / 120));
		Assert.True(Copter.physics.isKinematic);
	}

	[Fact]
	public void TestDronePIDDrivesTheRollAndGraphsIt()
	{
		// The rig sits 5 above the ground, builds the drone from its prefab and graphs two inputs
		// in red and green.
		HostRun.Run(Drone("HoverRacer").Concat(new[] { "--prefab", "Rig=TestDronePID", "--set", "TestDronePID.prefab=HoverRacer", "--set", "Rig/prefab.activeSelf=false", "--set", "TestDronePID.pidSelect=Roll",
			"--set", "Rig.localPosition=0,5,0", "--set", "GraphInput.inputs={\"name\":\"Target roll\",\"colour\":{\"r\":1,\"a\":1}};{\"name\":\"Roll\",\"colour\":{\"g\":1,\"a\":1}}",
			"--add", "Rig", "--run", "0.02" }).ToArray());
		// A constant roll target of 250 over two seconds must put the drone in manual mode and
		// hold about 25° of roll.
		Find<TestDronePID>().rollCurve.keys = new[] { new Keyframe(0, 250), new Keyframe(2, 250) };
		Fly(1f);
		Assert.True(Copter.manualMode);
		Assert.InRange(Roll, 23f, 27f);
		// The key labels drop spaces, so "Target roll" becomes "Targetroll"; the keyTemplate text
		// is left out.
		Assert.Equal(new[] { "Targetroll", "Roll" }, Find<GraphKey>().GetComponentsInChildren<Text>().Select(t => t.name).Where(n => n != "keyTemplate").ToArray());
		Texture2D graph = (Texture2D)Find<GraphInput>().image.texture;
		Assert.Contains(new Color(1, 0, 0, 1), graph.GetPixels());
	}
}
