/*
 * Tests the simulator's challenge flow end to end by driving the host program with option lines
 * and then reading back component fields, printed dumps and the files the game saves under
 * HostRun.Data. Run starts a fresh run whose option list begins with the Level scene. Then carries
 * on in the scene already loaded and returns what that part printed. Progress, SelectScene,
 * Results and CameraScene build the long option blocks that several tests share. Each test that
 * reads a saved file calls HostRun.NewData before its first run. F and Find reach non-public
 * fields and single named components, so assertions can look at state the options cannot print.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Area K: simulator challenges, missions, results, pilot licence, camera challenges, ghost.</summary>
[FreshApp]
public class ChallengeTests
{
	// Host options: a string is a line of options split at spaces; a string[] goes as it is.
	static string[] Args(object[] parts) { return parts.SelectMany(p => p as string[] ?? (p is string ? ((string)p).Split(' ') : Args((object[])p))).ToArray(); }

	/// <summary>
	/// Args flattens the parts: a string is split at spaces, a string[] is kept whole, and a nested
	/// object[] is flattened in turn. A part naming another --scene (Results, SelectChallenge,
	/// PilotsLicence, CastlePhoto) therefore comes after this default one in the same list.
	/// </summary>
	static string Run(params object[] parts) { return HostRun.Run(Args(new object[] { "--scene Level" }.Concat(parts).ToArray())); }

	// Goes on in the same scene, as the rest of one host command line; returns what it printed.
	static string Then(params object[] parts)
	{
		// Console output is caught by swapping in a StringWriter. The finally restores the old
		// writer even when Host.Run throws, so later runs print to the real console again.
		TextWriter old = System.Console.Out;
		var output = new StringWriter();
		System.Console.SetOut(output);
		try { Host.Run(Args(parts)); }
		finally { System.Console.SetOut(old); }
		return output.ToString();
	}

	// ChallengeLock holding a progress list as a scene does: 3 free flights, then ChallengeN; the first `unlocked` open, rewards given.
	static string[] Progress(int n, int unlocked, params int[] rewards)
	{
		// Builds entries as JSON joined by ';' into one --set value. Entries 0 to 2 are named Free
		// Flight 1 to 3 and later ones ChallengeN, so a name's number equals its index. For
		// example, Progress(5, 4, 0, 3) gives Free Flight 1 to 3, Challenge3 and Challenge4. The
		// first four are unlocked, Free Flight 2 has rewardNumber 3 and every entry past the given
		// rewards gets 0.
		return new[] { "ChallengeLock", "--set", "ChallengeLock.challenges=" + string.Join(";", Enumerable.Range(0, n).Select(i => "{\"name\":\""
			+ (i < 3 ? "Free Flight " + (i + 1) : "Challenge" + i) + "\",\"unlocked\":" + (i < unlocked ? "true" : "false")
			+ ",\"rewardNumber\":" + (i < rewards.Length ? rewards[i] : 0) + "}")) };
	}

	/// <summary>
	/// The common drone: an object named Drone with Control, BoxCollider and Rigidbody, tagged
	/// Drone and without gravity, with WifiVideoStreaming chosen. Tests move it with later --set
	/// Drone.position, velocity or rotation options.
	/// </summary>
	const string Drone = "--set DroneSelect.selection=WifiVideoStreaming Drone=Control+BoxCollider+Rigidbody --set Drone.tag=Drone --set Drone.useGravity=false";

	/// <summary>
	/// Reads a progress file the game wrote with BinaryFormatter, such as NanoChallenges.sim. The
	/// cast throws if the file holds anything other than a List&lt;ChallengeData&gt;.
	/// </summary>
	static List<ChallengeData> Saved(string file)
	{
		using (FileStream f = File.OpenRead(Path.Combine(HostRun.Data, file))) return (List<ChallengeData>)new BinaryFormatter().Deserialize(f);
	}

	/// <summary>
	/// Single throws when there is no component of type T with this GameObject name, or more than
	/// one, so a duplicate name fails the test at once.
	/// </summary>
	static T Find<T>(string name) where T : Component { return Object.FindObjectsOfType<T>().Single(c => c.name == name); }

	// A field the project keeps internal (ObjectiveTrigger.pending, the Animator's state ...).
	static object F(object o, string name) { return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o); }

	// ---- 1. progress ----------------------------------------------------------------------------

	[Fact]
	public void ChallengeLockCreatesTheDroneFileWithoutVideoChallengesAndAnswersProgress()
	{
		HostRun.NewData();
		// 30 entries; the first five are open (three free flights, Challenge3, Challenge4).
		// Rewards are 3, 2 and 1 on entries 3, 4 and 5. GetMedalProgress=Gold is expected to
		// answer 1, the single entry holding 3. CheckReward=4 reads entry 4's 2 and shows the
		// silver sprite. GetCurrentChallenge answers Challenge4, the last open entry.
		string output = Run("--set DroneSelect.selection=Nano", Progress(30, 5, 0, 0, 0, 3, 2, 1), "--run 0.1 --call ChallengeLock.GetMedalProgress=Gold",
			"--call ChallengeLock.CheckPilotWingProcess --call ChallengeLock.GetCurrentChallenge=0 --call ChallengeLock.CheckReward=4");
		List<ChallengeData> saved = Saved("NanoChallenges.sim");
		// The file keeps 24 of the 30 entries. Entry 4 is still the last open one here.
		// Challenge23 being the last entry further down shows that exactly entries 0 to 23 are
		// kept.
		Assert.Equal(24, saved.Count);
		Assert.True(saved[4].unlocked && !saved[5].unlocked);
		Assert.Contains("call: ChallengeLock.GetMedalProgress = 1", output);
		Assert.Contains("call: ChallengeLock.CheckPilotWingProcess = 0", output);
		Assert.Contains("call: ChallengeLock.GetCurrentChallenge = Challenge4", output);
		Assert.Equal("silver", Object.FindObjectOfType<ChallengeLock>().challengeRewardImage.sprite.name);

		// the file wins over the scene's list; OverwriteData puts the scene's list back
		output = Run("--set DroneSelect.selection=Nano", Progress(30, 30), "--run 0.1 --call ChallengeLock.GetCurrentChallenge=0",
			"--call ChallengeLock.OverwriteData --call ChallengeLock.GetCurrentChallenge=0");
		// Challenge4 again, from the file the first run saved, although this run's scene list
		// opens all 30.
		Assert.Contains("call: ChallengeLock.GetCurrentChallenge = Challenge4", output);
		// After OverwriteData the fully open scene list is saved, cut to its first 24 entries, so
		// the last open challenge is Challenge23 (index 23).
		Assert.Contains("call: ChallengeLock.GetCurrentChallenge = Challenge23", output);
		// Every rewardNumber is 0 because this run's Progress passes no rewards.
		Assert.True(Saved("NanoChallenges.sim").All(c => c.unlocked && c.rewardNumber == 0));
	}

	[Fact]
	public void SmallDronesGetChallenges18To22LockedAndTheLockedButtonExplains()
	{
		HostRun.NewData();
		foreach (string drone in new[] { "ProVideoSeries", "Stunt" })
		{
			// Locked is a select button for challenge 18 with a popup. The popup starts hidden,
			// and SpecialConditionsLock.seconds is 0.3.
			Run("--set DroneSelect.selection=" + drone, Progress(30, 30), "Locked=ChallengeSelectButton+PopUpWindow+Image SpecialConditionsLock",
				"--set SpecialConditionsLock.seconds=0.3 --set popUp.activeSelf=false --set ChallengeSelectButton.challengeNumber=18 --run 0.1 --click Locked --run 0.1");
			// Only the Stunt counts as small here. For it, challenge 20 must stay locked although
			// Progress opened all 30, and clicking the locked button must show the popup. For
			// ProVideoSeries neither happens.
			bool small = drone == "Stunt";
			Assert.Equal(small, !Object.FindObjectOfType<ChallengeLock>().challenges[20].unlocked);
			Assert.Equal(small, Object.FindObjectOfType<SpecialConditionsLock>().popUp.activeSelf);
		}
		// Carries on in the Stunt run, the loop's last. 0.4 s is past the 0.3 s set above, and the
		// popup is expected hidden again.
		Then("--run 0.4");
		Assert.False(Object.FindObjectOfType<SpecialConditionsLock>().popUp.activeSelf);
	}

	// ---- 2. choose a challenge -----------------------------------------------------------------

	// Scene SelectChallenge: n button prefabs (3 free flights, then ChallengeN), the first `unlocked` open.
	static List<string> SelectScene(int n, int unlocked, string extra = "")
	{
		var a = new List<string> { "--scene", "SelectChallenge", "--set", "DroneSelect.selection=WifiVideoStreaming" };
		string[] levels = { "PlainLevel", "CreepyCastle_FF", "CabinInTheWoods" }, objects = { "PlainLevel", "CreepyCastle", "CabinInTheWoods" };
		var names = new List<string>();
		for (int i = 0; i < n; i++)
		{
			// The three free-flight buttons get their object name and level name from parallel
			// arrays, which differ only in CreepyCastle against CreepyCastle_FF. Later buttons use
			// ChallengeN for both.
			string g = i < 3 ? objects[i] : "Challenge" + i, level = i < 3 ? levels[i] : "Challenge" + i;
			// Each button gets Icon and Sash image children, a title 'FREE FLIGHT:level' or
			// 'CHALLENGE i:Gate run i', and goldTime 10 + i. For example, i = 3 gives 'CHALLENGE
			// 3:Gate run 3' and 13, which the selector test reads back as GATE RUN 3, CHALLENGE 3
			// and 13sec.
			a.AddRange(new[] { "--prefab", g + "/Icon=Image", "--prefab", g + "/Sash=Image", "--prefab", g + "=ChallengeSelectButton", "--set", g + ".levelName=" + level,
				"--set", g + ".title=" + (i < 3 ? "FREE FLIGHT:" + level : "CHALLENGE " + i + ":Gate run " + i), "--set", g + ".challengeNumber=" + i, "--set", g + ".goldTime=" + (10 + i) });
			names.Add(g);
		}
		a.AddRange(Progress(n, unlocked));
		// extra adds components to the object that holds ChallengeLock and ChallengeSelector.
		// buttons lists the prefab names in creation order, joined by ';'.
		a.AddRange(new[] { "ChallengeLock+ChallengeSelector+AudioSource" + extra, "FadeInOut+Image", "--set", "ChallengeSelector.buttons=" + string.Join(";", names) });
		return a;
	}

	/// <summary>
	/// Both helpers read under the ChallengeLock object, where these tests find the selector's
	/// texts, images and button clones. A missing path makes GameObject.Find return null, and the
	/// call after it throws.
	/// </summary>
	static string Shown(string name) { return GameObject.Find("ChallengeLock/" + name).GetComponent<Text>().text; }
	static string Sprite(string name) { return GameObject.Find("ChallengeLock/" + name).GetComponent<Image>().sprite.name; }

	[Fact]
	public void ChallengeSelectorListsSelectsShowsTimesAndLoadsTheLevel()
	{
		HostRun.NewData();
		// Six buttons, the first four open. After 1.2 s the first button's level is shown
		// upper-cased as the title, and the info panel is still hidden.
		Run(SelectScene(6, 4).ToArray(), "--run 1.2");
		ChallengeSelector selector = Object.FindObjectOfType<ChallengeSelector>();
		Assert.Equal("PLAINLEVEL", Shown("title"));
		Assert.False(selector.challengeInfo.activeSelf);
		Assert.Equal(6, Object.FindObjectsOfType<ChallengeSelectButton>().Length);

		// a locked button flashes its sash and selects nothing
		Then("--click Challenge3(Clone) --click Challenge5(Clone)");
		Image sash = GameObject.Find("ChallengeLock/Challenge5(Clone)/Sash").GetComponent<Image>();
		Assert.Equal(Color.red, sash.color);
		Assert.Equal("lockedSprite", sash.sprite.name);
		// Challenge3's gold limit is 13 s (10 + 3). The 60 s bronze limit is not set by
		// SelectScene.
		Assert.Equal(new[] { "GATE RUN 3", "CHALLENGE 3", "13sec.", "60sec." }, new[] { Shown("title"), Shown("challenge"), Shown("gold"), Shown("bronze") });
		Assert.True(selector.challengeInfo.activeSelf);
		Assert.Equal("selectedImage", Sprite("Challenge3(Clone)/image"));

		// After 0.5 s the sash is no longer red. DoLoadLevel leads through the Loading scene to
		// the selected level, Challenge3.
		string output = Then("--run 0.5 --in Loading LoadLevel --call ChallengeSelector.DoLoadLevel --run 1.5");
		Assert.NotEqual(Color.red, sash.color);
		Assert.Contains("scene: Loading\nscene: Challenge3", output);
		// Back in SelectChallenge, SelectDrone is expected to load the SelectViper scene.
		Assert.Contains("scene: SelectViper", Then("--in SelectChallenge ChallengeSelector --call SceneManager.LoadScene=SelectChallenge --run 0.1 --call ChallengeSelector.SelectDrone --run 0.1"));
	}

	[Fact]
	public void TheNextChallengeIsHighlightedOnScreenAndSelectedOnReturn()
	{
		HostRun.NewData();
		// With all six open and setNextButton on, clicking Challenge3 selects the button after it,
		// Challenge4, not the one clicked.
		Run(SelectScene(6, 6).ToArray(), "--set ChallengeSelector.setNextButton=true --run 1.2 --click Challenge3(Clone)");
		Assert.Equal("selectedImage", Sprite("Challenge4(Clone)/image"));
		Assert.Equal("unselectedImage", Sprite("Challenge5(Clone)/image"));

		Run(SelectScene(6, 6).ToArray(), "--run 0.1");
		// NextLevelName is static, so it outlives a run. The title GATE RUN 4 asserted next comes
		// from the earlier run's click, which moved on to Challenge4. Clearing the field by
		// reflection keeps it from reaching later tests.
		typeof(ChallengeSelector).GetField("NextLevelName", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		Assert.Equal("GATE RUN 4", Shown("title"));
		Then("--set ChallengeSelector.setNextButton=true --click Challenge5(Clone)");   // the last one has no next
		// Challenge5 has no button after it, so the clicked one itself gets the selected image.
		Assert.Equal("selectedImage", Sprite("Challenge5(Clone)/image"));
	}

	[Fact]
	public void TheChallengeListSnapsBackIntoRangeOnRelease()
	{
		HostRun.NewData();
		// The list's y is pushed out of range, then dragged and released. −50 snaps up to 0, 400
		// snaps down to 350, and 200, inside 0..350, stays where it is after a shorter 0.2 s run.
		Run(SelectScene(6, 6, "+ChallengeScrollSnap+GridLayoutGroup+ScrollRect").ToArray(), "--run 0.1 --set scrollRectTransform.position=0,-50,0",
			"--drag ChallengeScrollSnap 0,-50 --run 0.6");
		Transform list = Object.FindObjectOfType<ChallengeScrollSnap>().scrollRectTransform;
		Assert.Equal(0f, list.position.y);
		Then("--set scrollRectTransform.position=0,400,0 --drag ChallengeScrollSnap 0,50 --run 0.6");
		Assert.Equal(350f, list.position.y);
		Then("--set scrollRectTransform.position=0,200,0 --drag ChallengeScrollSnap 0,50 --run 0.2");
		Assert.Equal(200f, list.position.y);
	}

	// ---- 3. missions ---------------------------------------------------------------------------

	[Fact]
	public void MissionTextClickStartsTheFlightArmsTheFirstGateAndHighlightsTheButton()
	{
		// Control starts disabled. txSoundClips=26 gives the audio controller clips named
		// txSoundClips0 and on, and clip 19 is expected at the start and clip 17 once the mission
		// begins.
		Run(Drone, "--set DroneSelect.selection=MiniVideo --set Control.enabled=false DroneLED TXAudioController --set TXAudioController.txSoundClips=26",
			"Canvas/UpIcon=Image Challenge --set Challenge.highlightButton=ThrottleUp Challenge_01 FreeFlight StackJumper --run 0.1");
		Assert.Equal("txSoundClips19", Object.FindObjectOfType<TXAudioController>().audio.clip.name);
		// The three mission kinds each set their own text; this command line passes none.
		Assert.Equal("AUTO LAUNCH\nAUTO LAND", Object.FindObjectOfType<Challenge_01>().mission.missionText.text);
		Assert.Equal("Fly to each stack in turn\nand then return to the starting point.", Object.FindObjectOfType<StackJumper>().mission.missionText.text);
		Assert.Equal("Have fun flying your Viper\naround the camp fire.", Object.FindObjectOfType<FreeFlight>().mission.missionText.text);
		Control drone = Object.FindObjectOfType<Control>();
		Assert.False(drone.enabled);

		// Clicking the mission panel hides it, enables the drone in manual mode and arms the first
		// trigger (its non-public pending flag). It also turns the ThrottleUp icon green and adds
		// a DissmissHighlight to it.
		Then("--click Challenge/mission --run 0.1");
		Challenge challenge = Object.FindObjectOfType<Challenge>();
		Assert.False(challenge.mission.gameObject.activeSelf);
		Assert.True(drone.enabled && drone.manualMode);
		Assert.True((bool)F(challenge.firstTrigger, "pending"));
		Image up = GameObject.Find("Canvas/UpIcon").GetComponent<Image>();
		Assert.Equal(new Color(0.478f, 0.756f, 0.262f, 1), up.color);
		Assert.NotNull(up.GetComponent<DissmissHighlight>());
		Assert.Equal("txSoundClips17", Object.FindObjectOfType<TXAudioController>().audio.clip.name);

		// Challenge_01 and StackJumper arm their first trigger on the click too. For FreeFlight
		// only the hidden panel is checked.
		Then("--click Challenge_01/mission --click StackJumper/mission --click FreeFlight/mission");
		Assert.True((bool)F(Object.FindObjectOfType<Challenge_01>().firstTrigger, "pending") && (bool)F(Object.FindObjectOfType<StackJumper>().firstTrigger, "pending"));
		Assert.False(Object.FindObjectOfType<FreeFlight>().mission.gameObject.activeSelf);
	}

	// ---- 4. gates, laps, objectives ------------------------------------------------------------

	[Fact]
	public void GatesCountInOrderAddSectionTimesAndTheLastLandsAndLoadsResults()
	{
		// Gate1 at z 10 is armed first and leads to Gate2 at z 5. Start, at z 2, is a FirstTrigger
		// with a 0.2 s delay. At 10 m/s the drone passes z 2, 5 and 10 at about 0.2, 0.5 and 1.0
		// s. Gate2 is therefore crossed before it is armed and does not count, while Gate1
		// completes the first section and arms Gate2.
		string output = Run(Drone, "--set Control.enabled=false --prefab TriggerAnimator=Animator ResultMessenger FadeInOut+Image Timer=Timer+LapTimer",
			"--set Timer.timerActive=true Clock=HUDTimer LapCounter=LapCounter --set LapCounter.maxLaps=2 Start=FirstTrigger+BoxCollider --set Start.isTrigger=true",
			"--set Start.position=0,0,2 --set Start.delay=0.2 Gate2=ObjectiveTrigger+BoxCollider --set Gate2.isTrigger=true --set Gate2.position=0,0,5",
			"--set Gate2.nextObjective=none Gate1=ObjectiveTrigger+BoxCollider --set Gate1.isTrigger=true --set Gate1.position=0,0,10 --set Gate1.nextObjective=Gate2",
			"--set Gate1.levelType=LapCounterOn --set Gate1.destroyIndicator=true --set Gate1.pending=true --run 0.1 --set Drone.velocity=0,0,10 --run 1.1 --dump");
		ResultMessenger result = Object.FindObjectOfType<ResultMessenger>();
		Assert.DoesNotContain("scene:", output);
		// Lap 1 of 2. The timer and the HUD clock both read one second after the 1.1 s of flight.
		Assert.Contains("/LapCounter/text active Text=\"1 / 2\"", output);
		Assert.Contains("/Timer/timeText active Text=\"00:01\"", output);
		Assert.Contains("/Clock/text active Text=\"00:01\"", output);
		// GameObject.Find also gives null for an inactive object, so this checks only that Start
		// is gone or hidden.
		Assert.Null(GameObject.Find("Start"));
		Assert.Single(result.sections);
		Assert.True((bool)F(Find<ObjectiveTrigger>("Gate2"), "pending"));

		// Reversed at 10 m/s from about z 11, the drone reaches the armed Gate2 at z 5 in about
		// 0.6 s. Gate2 has no next objective, so a second section is added and the level leads
		// through Loading to Results.
		output = Then("--in Loading LoadLevel --set Drone.velocity=0,0,-10 --run 2.5");
		Assert.Contains("scene: Loading\nscene: Results", output);
		Assert.Equal(2, result.sections.Count);
		Assert.True(result.totalTime > 1f && result.totalTime < 3f);
	}

	[Fact]
	public void AFullTurnAndHoldingInTheZoneCompleteTheirObjectives()
	{
		// A full clockwise turn in the Yaw zone. At 4 rad/s about y, 2π takes about 1.57 s, inside
		// the 2.2 s run. YawGate then completes, After gets armed and the ObjectiveYaw is removed.
		string output = Run(Drone, "--prefab TriggerAnimator=Animator ResultMessenger FadeInOut+Image After=ObjectiveTrigger YawGate=ObjectiveTrigger",
			"--set YawGate.nextObjective=After Yaw=ObjectiveYaw+BoxCollider --set Yaw.myTrigger=YawGate --set Yaw.isTrigger=true --set Yaw.size=4,4,4",
			"--set Yaw.clockwise=true --set Yaw.photo=none --run 0.2 --set Drone.angularVelocity=0,4,0 --run 2.2");
		Assert.Contains("Done", output);
		Assert.True((bool)F(Find<ObjectiveTrigger>("After"), "pending"));
		Assert.Null(Object.FindObjectOfType<ObjectiveYaw>());
		output = Run(Drone, "Yaw=ObjectiveYaw --set Yaw.photo=none --set Yaw.warning=none --run 0.1 --set Drone.position=0,0,30 --run 0.1");
		Assert.DoesNotContain("at ObjectiveYaw", output);   // no warning object: leaving the area warns nothing

		// Hold needs maxTime 1 s inside the zone at z 20. rend=1 and material=2 give one renderer
		// and two materials, material0 outside the zone and material1 inside.
		Run(Drone, "ResultMessenger FadeInOut+Image Sound=ObjectiveHoldSFX HoldGate=ObjectiveTrigger --set HoldGate.nextObjective=none --set HoldGate.pending=true",
			"Hold=ObjectiveHoldTrigger+BoxCollider --set Hold.myTrigger=HoldGate --set Hold.isTrigger=true --set Hold.position=0,0,20 --set Hold.maxTime=1",
			"--set Hold.rend=1 --set Hold.material=2 --run 0.1 --set Drone.position=0,0,20 --run 0.5");
		ObjectiveHoldTrigger hold = Object.FindObjectOfType<ObjectiveHoldTrigger>();
		// After 0.5 s inside, the counter still shows 0 of the 1 s.
		Assert.Equal("0 / 1", hold.text.text);
		Assert.Equal("material1", hold.rend[0].material.name);
		// Leaving the zone hides the hold timer and puts material0 back.
		Then("--set Drone.position=0,0,0 --run 0.1");
		Assert.False(hold.holdTimer.activeSelf);
		Assert.Equal("material0", hold.rend[0].material.name);
		// 1.3 s inside exceeds maxTime 1, so the hold completes, marks HoldGate done and stops the
		// hold sound.
		Then("--set Drone.position=0,0,20 --run 1.3");
		Assert.Equal("1 / 1", hold.text.text);
		Assert.True((bool)F(hold.myTrigger, "done"));
		Assert.False(Object.FindObjectOfType<ObjectiveHoldSFX>().keepPlaying);
	}

	[Fact]
	public void CheckpointsAndTriggerPadsReactToTheDrone()
	{
		// Every trigger sits at z 5 except CP2 at z 10. One move of the drone to z 5 therefore
		// enters CP1, the pad, the SFX trigger, the pop animation and Step0 together. Step1 has no
		// collider and is never entered itself.
		Run(Drone, "--set Control.enabled=false --prefab TriggerAnimator=Animator Resets=ResetCheckpoint --set Resets.checkpoints=3 --set Resets.maxIndex=3",
			"CP2=Checkpoint+BoxCollider+MeshRenderer+AudioSource --set CP2.isTrigger=true --set CP2.position=0,0,10 --set CP2.triggerZone=CP1;CP2 --set CP2.index=1",
			"--set CP2.material=2 --set CP2.resetCheckpoint=Resets --call Checkpoint.Reset CP1=Checkpoint+BoxCollider+MeshRenderer+AudioSource",
			"--set CP1.isTrigger=true --set CP1.position=0,0,5 --set CP1.triggerZone=CP1;CP2 --set CP1.material=2 --set CP1.resetCheckpoint=Resets",
			"Pad/triggerChange=MeshRenderer Pad=TriggerZone+BoxCollider --set Pad.isTrigger=true --set Pad.position=0,0,5 --set triggerAudio.activeSelf=false",
			"Beep=CheckpointSFX+BoxCollider --set Beep.isTrigger=true --set Beep.position=0,0,5 --set Beep.destroyTrigger=true --set nextTrigger.activeSelf=false",
			"Pop=RaceTriggerAnimation+BoxCollider --set Pop.isTrigger=true --set Pop.position=0,0,5 Stairs/S0=MeshRenderer Stairs/S1=MeshRenderer",
			"Step0=CCStairTriggers+BoxCollider --set Step0.isTrigger=true --set Step0.position=0,0,5 --set Step0.triggers=Stairs/S0;Stairs/S1 --set Step0.material=2",
			"Step1=CCStairTriggers --set Step1.triggers=Stairs/S0;Stairs/S1 --set Step1.material=2 --set Step1.index=1 --run 0.1 --set Drone.position=0,0,5 --run 0.2");
		// CP2, farther on, stays active. CP1, the one entered, is gone, and ResetCheckpoint
		// reports index 1 with its first trigger used.
		Assert.True(GameObject.Find("CP2").activeSelf);
		Assert.Null(GameObject.Find("CP1"));
		ResetCheckpoint resets = Object.FindObjectOfType<ResetCheckpoint>();
		Assert.True(resets.index == 1 && !resets.firstTrigger);
		TriggerZone pad = Object.FindObjectOfType<TriggerZone>();
		Assert.True(pad.triggerAudio.activeSelf);
		// The pad puts its own material on the renderer of its triggerChange child.
		Assert.Same(pad.material, pad.triggerChange.GetComponent<Renderer>().material);
		Assert.True(Object.FindObjectOfType<CheckpointSFX>().nextTrigger.activeSelf);
		Assert.Equal("TriggerPopOutNew", F(Object.FindObjectOfType<RaceTriggerAnimation>().go.GetComponent<Animator>(), "currentState"));
		CCStairTriggers[] steps = Object.FindObjectsOfType<CCStairTriggers>();
		// Entering Step0 moves both steps to trigger index 1. Step1, whose index is 1, switches
		// its renderer to material1.
		Assert.All(steps, st => Assert.Equal(1, st.triggerIndex));
		Assert.Equal("material1", steps.Single(st => st.index == 1).rend.material.name);
		// Half a second later no TriggerZone is left.
		Then("--run 0.5");
		Assert.Null(Object.FindObjectOfType<TriggerZone>());
	}

	// ---- 5. resets -----------------------------------------------------------------------------

	[Fact]
	public void ResetsPutTheDroneBackAfterFailsafeAtTheStartOrTheCheckpoint()
	{
		// The drone comes from a prefab that DroneSelect lists, so it is addressed as
		// WifiVideoStreaming(Clone). At z 50 the static overlay fades in without failsafe. At z 70
		// failsafe is on, RESET is shown and clip 1 plays, so the limit lies between 50 and 70 m.
		string output = Run("--set DroneSelect.selection=WifiVideoStreaming --prefab WifiVideoStreaming=Control+BoxCollider+Rigidbody --set WifiVideoStreaming.useGravity=false",
			"DroneLED TXAudioController --set TXAudioController.txSoundClips=26 RadioController Reset --prefab Select=DroneSelect --set Select.drones=WifiVideoStreaming",
			"--add Select Static=OutOfAreaFX+RawImage+CanvasGroup --set OutOfAreaFX.resetString=RESET --run 0.1 --set WifiVideoStreaming(Clone).position=0,0,50 --run 0.3");
		OutOfAreaFX fx = Object.FindObjectOfType<OutOfAreaFX>();
		Assert.True(fx.GetComponent<CanvasGroup>().alpha > 0.1f);
		Assert.False(Object.FindObjectOfType<Reset>().failSafe);
		Then("--set WifiVideoStreaming(Clone).position=0,0,70 --run 0.1");
		Assert.Equal("RESET", fx.text.text);
		Assert.True(Object.FindObjectOfType<Reset>().failSafe);
		Assert.Equal("txSoundClips1", Object.FindObjectOfType<TXAudioController>().audio.clip.name);
		// The Reset button puts the drone back at the origin, clears failsafe and plays clip 17.
		Then("--click Reset --run 0.1");
		Assert.Equal(Vector3.zero, Object.FindObjectOfType<Control>().transform.position);
		Assert.False(Object.FindObjectOfType<Reset>().failSafe);
		Assert.Equal("txSoundClips17", Object.FindObjectOfType<TXAudioController>().audio.clip.name);
		Then("--set WifiVideoStreaming(Clone).position=0,0,70 --run 0.1");   // a second trip out of range: failsafe again
		Assert.True(Object.FindObjectOfType<Reset>().failSafe);
		Assert.Equal("txSoundClips1", Object.FindObjectOfType<TXAudioController>().audio.clip.name);

		// 0.258819 and 0.9659258 are sin 15° and cos 15°, so the drone starts yawed 30°.
		// checkpoints0 is at (5, 1, 20) yawed 90° (0.7071068 is sin 45°). The first reset copies
		// that pose, which is why y reads 90.
		Run(Drone, "--set Drone.rotation=0,0.258819,0,0.9659258 ResetCheckpoint --set ResetCheckpoint.checkpoints=2 --set ResetCheckpoint.maxIndex=2",
			"--set checkpoints0.position=5,1,20 --set checkpoints0.rotation=0,0.7071068,0,0.7071068 --run 0.1 --click ResetCheckpoint");
		Transform drone = Object.FindObjectOfType<Control>().transform;
		Assert.Equal(new Vector3(5, 1, 20), drone.position);
		Assert.Equal(90f, drone.eulerAngles.y, 1);
		// With index 2, the reset uses checkpoints[1], one below the index, and a level rotation.
		Then("--set ResetCheckpoint.firstTrigger=false --set ResetCheckpoint.index=2 --run 0.1 --click ResetCheckpoint");
		Assert.Equal(Quaternion.identity, drone.rotation);
		Assert.Equal(Object.FindObjectOfType<ResetCheckpoint>().checkpoints[1].position, drone.position);

		// An AI-tagged body entering the relay at z 5 enables the relay's next checkpoint.
		Run("Ghost=BoxCollider+Rigidbody --set Ghost.tag=AI --set Ghost.useGravity=false Relay=ResetAICheckpoint+BoxCollider --set Relay.isTrigger=true",
			"--set Relay.position=0,0,5 --set nextCheckpoint.enabled=false --run 0.1 --set Ghost.position=0,0,5 --run 0.1");
		Assert.True(Object.FindObjectOfType<ResetAICheckpoint>().nextCheckpoint.enabled);
		// RestartChallenge reloads the running scene, Level, and no ResultMessenger is left after
		// it.
		Assert.Contains("scene: Level", Run("Results=ResultMessenger RestartChallenge --click RestartChallenge --run 0.1"));
		Assert.Null(Object.FindObjectOfType<ResultMessenger>());
	}

	// ---- 6. results ----------------------------------------------------------------------------

	// Scene Results with what the messenger carries from challenge 3: TYPE, the total and the gold, silver, bronze limits.
	static object[] Results(string type, float total, string limits = "20 40 60")
	{
		// limits holds the gold, silver and bronze limits split at spaces. Races use times where
		// lower is better ("20 40 60"). The camera tests pass percentages where higher is better
		// ("85 70 50").
		string[] l = limits.Split(' ');
		// Progress(30, 4) opens up to Challenge3, the challenge these results are for, and leaves
		// Challenge4 locked for levelsToUnlock 4 to open. nextChallengeName gives index 4 the name
		// Challenge4, and the four finalResult objects start hidden.
		return new object[] { "--scene Results --set DroneSelect.selection=WifiVideoStreaming", Progress(30, 4), "Timer=Timer ResultMessenger",
			"--set ResultMessenger.type=" + type + " --set ResultMessenger.gold=" + l[0] + " --set ResultMessenger.silver=" + l[1] + " --set ResultMessenger.bronze=" + l[2],
			"--set ResultMessenger.challengeNumber=3 --set ResultMessenger.levelsToUnlock=4 Label=Text Label/totalTimeText=Text Results=ResultsController TryButton=Image",
			"--set ResultsController.totalTimeText=Label/totalTimeText --set ResultsController.finalResult=4 --set ResultsController.nextChallengeName=a;b;c;d;Challenge4",
			"--set ResultsController.nextChallengeImage=5 --set finalResult0.activeSelf=false --set finalResult1.activeSelf=false --set finalResult2.activeSelf=false",
			"--set finalResult3.activeSelf=false --call ResultMessenger.SetFullTime --set ResultMessenger.totalTime=" + total };
	}

	/// <summary>
	/// One digit for each finalResult object, 1 if active. The tests expect 1110 for gold, 1100 for
	/// silver and 0001 for a failed run.
	/// </summary>
	static string Medals() { return string.Concat(Object.FindObjectOfType<ResultsController>().finalResult.Select(g => g.activeSelf ? "1" : "0")); }

	[Fact]
	public void ResultsAwardTheMedalUnlockAndSaveTheNextAndGoOnOrRetry()
	{
		HostRun.NewData();
		// 15 s is under the 20 s gold limit, so gold (rewardNumber 3) is saved for Challenge3 and
		// Challenge4 is opened. NextChallenge loads Challenge4, and the pilot-wings pref is
		// written as 0.
		Run(Results("Race", 15), "--run 2");
		Assert.Equal("1110", Medals());
		string output = Then("--in Loading LoadLevel --call ResultsController.NextChallenge --run 0.3");
		Assert.Equal(3, Saved("WifiStreamingChallenges.sim")[3].rewardNumber);
		Assert.True(Saved("WifiStreamingChallenges.sim")[4].unlocked);
		Assert.Equal(0, PlayerPrefs.GetInt("WifiVideoStreamingPilotWings", -1));
		Assert.Contains("scene: Loading\nscene: Challenge4", output);

		HostRun.NewData();
		// 60 s equals the bronze limit and still earns bronze (1) with an empty message. 61 s, one
		// past it, fails, and the next button is not interactable.
		Run(Results("Race", 60), "--run 0.3");
		Assert.Equal("", Object.FindObjectOfType<ResultsController>().resultsMessage.text);
		Assert.Equal(1, Saved("WifiStreamingChallenges.sim")[3].rewardNumber);

		HostRun.NewData();
		Run(Results("Race", 61), "--run 0.3");
		Assert.Equal("CHALLENGE FAILED!", Object.FindObjectOfType<ResultsController>().resultsMessage.text);
		Assert.False(Object.FindObjectOfType<ResultsController>().nextChallengeButton.interactable);
		// Retrying a failed challenge reloads Challenge3 and leaves Challenge4 locked.
		output = Then("ResultsRetry+AudioSource --in Loading LoadLevel --click ResultsRetry --run 0.8");
		Assert.False(Saved("WifiStreamingChallenges.sim")[4].unlocked);
		Assert.Contains("scene: Loading\nscene: Challenge3", output);
	}

	[Fact]
	public void CameraResultsCountToThePercentageGreyTheLimitsNotReachedAndShowTheMedalSaved()
	{
		HostRun.NewData();
		// 70 meets the 70 silver limit, giving medals 1100 and rewardNumber 2. The reached silver
		// and bronze limits stay white (011), while gold, not reached, is greyed with
		// unhighlightColour.
		Run(Results("Camera", 70, "85 70 50"), "--set ResultsController.unhighlightColour=0.5,0.5,0.5,1 --run 2.5");
		Assert.Equal("1100", Medals());
		Assert.Equal("YOUR AVERAGE WAS", GameObject.Find("Label").GetComponent<Text>().text);
		Assert.Equal("70", GameObject.Find("Label/totalTimeText").GetComponent<Text>().text);
		Assert.Equal("85%", Object.FindObjectOfType<ResultsController>().goldTime.text);
		Assert.Equal("011", Lit());
		Assert.Equal(2, Saved("WifiStreamingChallenges.sim")[3].rewardNumber);

		HostRun.NewData();
		// 49 is under the 50 bronze limit: the run fails and every limit is greyed.
		Run(Results("Camera", 49, "85 70 50"), "--set ResultsController.unhighlightColour=0.5,0.5,0.5,1 --run 2");
		Assert.Equal("0001", Medals());
		Assert.Equal("49", GameObject.Find("Label/totalTimeText").GetComponent<Text>().text);
		Assert.Equal("000", Lit());
	}

	// Gold, silver, bronze limits: 1 lit, 0 greyed.
	static string Lit()
	{
		ResultsController r = Object.FindObjectOfType<ResultsController>();
		// A limit counts as lit only if its colour equals white exactly.
		return string.Concat(new[] { r.goldTime, r.silverTime, r.bronzeTime }.Select(t => t.color == Color.white ? "1" : "0"));
	}

	// ---- 7. pilot licence ----------------------------------------------------------------------

	[Fact]
	public void PilotLicenceShowsEachDronesWingsAndTheMedalCounts()
	{
		HostRun.NewData();
		// Rewards on entries 3 to 10 are 3, 3, 2, 2, 2, 1, 1, 3. That makes three golds, three
		// silvers and two bronzes, shown out of 27, the 30 entries less the three free flights.
		// The Nano is NOVICE and the Stunt, with StuntPilotWings 3, CERTIFIED. The
		// FirmwareDownload pref set on the command line must still be there after the run.
		string output = Run("--scene PilotsLicence --pref FirmwareDownload.subscription=1 --pref StuntPilotWings=3 --set DroneSelect.selection=Nano",
			Progress(30, 30, 0, 0, 0, 3, 3, 2, 2, 2, 1, 1, 3), "Licence/a1=Animation+Image Licence/a2=Animation+Text Licence/a3=Animation+Text",
			"Licence/a4=Animation+Text Licence=PilotsLicenceController PilotWings --run 1 --dump");
		Assert.Contains("/Licence/NanoStatus active Text=\"NOVICE PILOT\"", output);
		Assert.Contains("/Licence/StuntStatus active Text=\"CERTIFIED PILOT\"", output);
		Assert.Contains("/Licence/GoldStatus active Text=\"3/27\"", output);
		Assert.Contains("/Licence/SilverStatus active Text=\"3/27\"", output);
		Assert.Contains("/Licence/BronzeStatus active Text=\"2/27\"", output);
		Assert.Contains("/PilotWings/currentImage active Image=blankImage", output);
		Assert.Equal("1", PlayerPrefs.GetString("FirmwareDownload.subscription"));
	}

	// ---- 8. photo and video challenges ---------------------------------------------------------

	// The drone (its first-person camera), a photo target 10 m ahead, the shot controls, the results canvas (hidden), a landing pad behind.
	static object[] CameraScene(string kind)
	{
		// The target sits 10 m ahead at 1/100 scale. Its PhotoBit child, sized 100 × 100 × 1, is
		// therefore 1 m square in the world. There are six display cameras, render textures and
		// score texts, three media displays, and a landing pad 5 m behind the start.
		return new object[] { "--scene CastlePhoto --set DroneSelect.selection=WifiVideoStreaming", Progress(30, 4), Drone, "Drone/FirstPersonCamera=Camera",
			"--set Control.firstPersonCamera=Drone/FirstPersonCamera --set Control.enabled=false Timer=Timer ResultMessenger --set ResultMessenger.type=Camera",
			"--set ResultMessenger.levelsToUnlock=4 --prefab RenderBox=MeshRenderer Target/photoCanvas/PhotoBit=BoxCollider --set PhotoBit.size=100,100,1",
			"Target=PhotoTarget+PercentOfTarget --set PercentOfTarget.renderBox=RenderBox --set Target.localScale=0.01,0.01,0.01 --set Target.position=0,0,10",
			"--set PhotoTarget.nextPhotoTarget=none --set nextPhotoTarget.activeSelf=false --set PhotoTarget.defaultString=FRAME Flash=CameraFlashEffect+Image",
			"RecordTimer --set RecordTimer.recordTime=0.3 Photo/resultsCanvas/Results=CameraChallengeResults Photo=PhotoController --set PhotoController.target=none",
			"--set resultsCanvas.activeSelf=false --set CameraChallengeResults.challengeType=" + kind + " --set CameraChallengeResults.displayCameras=6",
			"--set CameraChallengeResults.renderTextures=6 --set CameraChallengeResults.mediaDisplays=3 --set CameraChallengeResults.scoreText=6",
			"--set CameraChallengeResults.secondAndThirdBestImage=2 --set CameraChallengeResults.particle=2 Landing=EndPhotoVideo+BoxCollider",
			"--set Landing.isTrigger=true --set Landing.position=0,0,-5" };
	}

	[Fact]
	public void PhotoChallengeScoresSixShotsShowsTheBestThreeAndUnlocksTheNext()
	{
		HostRun.NewData();
		// Shots from z 0, −7, −16, −30 and 2 are 10, 17, 26, 40 and 8 m from the target. A sixth
		// is taken turned round (0,1,0,0 is 180° about y), and each pose is followed by a
		// RemoveImage call. The turned shot is the one expected to read FAIL.
		string shots = "--run 0.2";
		foreach (string at in new[] { "0,0,0", "0,0,-7", "0,0,-16", "0,0,-30", "0,0,2" })
			shots += " --set Drone.position=" + at + " --run 0.1 --call PhotoController.RemoveImage";
		string output = Run(CameraScene("Photo"), shots, "--set Drone.rotation=0,1,0,0 --run 0.1 --call PhotoController.RemoveImage");
		PhotoTarget target = Object.FindObjectOfType<PhotoTarget>();
		Assert.Same(target, Object.FindObjectOfType<PhotoController>().target);
		Assert.Equal("FRAME", target.indicator == null ? "FRAME" : target.indicator.text.text);
		Assert.Equal(0, Object.FindObjectOfType<PhotoController>().photoCount);
		Assert.Contains("Distance Penalty: 60", output);
		Assert.False(GameObject.Find("Photo").transform.Find("resultsCanvas").gameObject.activeSelf);

		// Entering the landing pad at z −5 ends the flight. LoadResults then shows the six scores
		// and leads to the Results scene, where Challenge4 gets unlocked in the saved file.
		output = Then("--in Loading LoadLevel --in Results ChallengeLock --set Drone.position=0,0,-5 --run 0.2 --dump --call CameraChallengeResults.LoadResults --run 0.5");
		string results = "/Photo/resultsCanvas/Results/";
		Assert.Contains(results + "finalScore active Text=\"BEST PHOTO SCORE\"", output);
		Assert.Contains(results + "scoreText0 active Text=\"99%\"", output);
		Assert.Contains(results + "scoreText2 active Text=\"89%\"", output);
		Assert.Contains(results + "scoreText5 active Text=\"FAIL\"", output);
		// totalTime is the mean of the best three scores: (99 + 99 + 89) / 3 ≈ 95.67.
		Assert.Equal((99f + 99f + 89f) / 3, Object.FindObjectOfType<ResultMessenger>().totalTime, 2);
		Assert.Contains("scene: Results", output);
		Assert.True(Saved("WifiStreamingChallenges.sim")[4].unlocked);
	}

	[Fact]
	public void VideoChallengeRecordsScoresAndReplaysTheVideoShownInTheSlotEvenASingleOne()
	{
		HostRun.NewData();
		// Two clips. The first, recorded facing away, scores 0; the second, flying toward the
		// target, scores above 50. The second-and-third slot 1 stays off, and display 0 shows
		// renderTextures[1], the texture of the better clip.
		Run(CameraScene("Video"), "--run 0.2 --set Drone.rotation=0,1,0,0 --call PhotoController.RemoveVideo --run 0.6 --set Drone.rotation=0,0,0,1",
			"--set Drone.velocity=0,0,2 --run 0.1 --call PhotoController.RemoveVideo --run 0.6 --set Drone.velocity=0,0,0 --call PhotoController.GoToResults --run 0.1");
		RecordTimer timer = Object.FindObjectOfType<RecordTimer>();
		Assert.Equal(2, timer.videosRecorded);
		Assert.Equal(0f, timer.recordedPositions[0].score);
		Assert.True(timer.recordedPositions[1].score > 50f);
		CameraChallengeResults results = Object.FindObjectOfType<CameraChallengeResults>();
		Assert.Equal("BEST VIDEO SCORE", results.finalScore.text);
		Assert.False(results.secondAndThirdBestImage[1].activeSelf);
		Assert.Same(results.renderTextures[1], results.mediaDisplays[0].texture);

		Then("--call CameraChallengeResults.PlayVideo=0 --run 0.1");
		// After 0.1 s of replay, display camera 1 is no longer at the clip's first point.
		Assert.NotEqual(timer.recordedPositions[1].positions[0], results.displayCameras[1].transform.position);

		HostRun.NewData();   // one clip: slot 0 replays it
		Run(CameraScene("Video"), "--run 0.2 --set Drone.velocity=0,0,2 --call PhotoController.RemoveVideo --run 0.6 --set Drone.velocity=0,0,0",
			"--call PhotoController.GoToResults --run 0.1 --call CameraChallengeResults.PlayVideo=0 --run 0.1");
		results = Object.FindObjectOfType<CameraChallengeResults>();
		Assert.NotEqual(results.videos[0].positions[0], results.displayCameras[0].transform.position);

		// A VideoFocus target with recTime moved to 4.9 s between the two RemoveVideo calls.
		Run(CameraScene("Video"), "--set PhotoTarget.photoType=VideoFocus --run 0.2 --call PhotoController.RemoveVideo --set PhotoTarget.recTime=4.9 --run 0.6",
			"--call PhotoController.RemoveVideo --run 0.1");
		Assert.True(Object.FindObjectOfType<PhotoTarget>().isRecording);   // a second focus video records afresh
	}

	[Fact]
	public void ShotsScoreBestInTheSweetSpotAroundTheFullScreenDistance()
	{
		// GetPercent is called with the target at 13 m and at 7 m with elbowRoom 2, and both are
		// expected to give 100.
		string output = Run(Drone, "Drone/FirstPersonCamera=Camera --prefab RenderBox=MeshRenderer Target=PercentOfTarget --set PercentOfTarget.renderBox=RenderBox",
			"--set PercentOfTarget.photoTarget=none --set Target.localScale=0.01,0.01,0.01 --set PercentOfTarget.elbowRoom=2 --run 0.1 --set Target.position=0,0,13",
			"--call PercentOfTarget.GetPercent=false --set Target.position=0,0,7 --call PercentOfTarget.GetPercent=false");
		// Takes the text after '=' on each printed "call:" line; for example, "call:
		// PercentOfTarget.GetPercent = 100" gives "100".
		Assert.Equal(new[] { "100", "100" }, output.Split('\n').Where(l => l.StartsWith("call:")).Select(l => l.Split('=')[1].Trim()).ToArray());
		Assert.True(Object.FindObjectOfType<PercentOfTarget>().goodView);
	}

	[Fact]
	public void CastleAndStairGatesCompleteWhileRecordingAndLandingPadsEndTheLevel()
	{
		// Entering Gate at z 2 while recording leaves Last (z 4) undone and does not break the
		// recording. The raycast target at z 3, straight ahead, counts as seen, and Last's
		// PhotoBit collider ends up disabled.
		Run(Drone, "RecordTimer --set RecordTimer.isRecording=true Gate=CastleGateTriggers+BoxCollider --set Gate.isTrigger=true --set Gate.position=0,0,2",
			"Last/PhotoBit=BoxCollider Last=CastleGateTriggers+BoxCollider+PhotoTarget --set Last.isTrigger=true --set Last.position=0,0,4 --set Last.photoCanvas=none",
			"Seen=CastleRayCastTarget+BoxCollider --set Seen.position=0,0,3 --set Seen.size=0.2,0.2,0.2 --set CastleRayCastTarget.photo=Last --set PhotoTarget.isRecording=true",
			"Drone/FirstPersonCamera=Camera --run 0.1 --set Drone.position=0,0,2 --run 0.1");
		CastleGateTriggers last = Find<CastleGateTriggers>("Last");
		Assert.False(last.done || Object.FindObjectOfType<RecordTimer>().breakRecording);
		Assert.True(Object.FindObjectOfType<CastleRayCastTarget>().beenSeen);
		Assert.False(GameObject.Find("Last/PhotoBit").GetComponent<Collider>().enabled);
		// Six more gates, already marked done, are added. Entering Last then breaks the recording
		// and sets recordTime to 30.
		for (int i = 0; i < 6; i++) Then("Gate" + i + "=CastleGateTriggers --set Gate" + i + ".done=true");
		Then("--set Drone.position=0,0,4 --run 0.1");
		Assert.True(Object.FindObjectOfType<RecordTimer>().breakRecording && Object.FindObjectOfType<RecordTimer>().recordTime == 30);

		string stairs = "";
		// Nine stair gates, S0 to S8, all at z 5, so one move enters every one. S8 is the end
		// gate, with one up and one down trigger.
		for (int i = 0; i < 9; i++) stairs += " S" + i + "=StairGateTrigger+BoxCollider --set S" + i + ".isTrigger=true --set S" + i + ".position=0,0,5";
		Run(Drone, "RecordTimer --set RecordTimer.isRecording=true" + stairs, "--set S8.end=true --set S8.upTriggers=1 --set S8.downTriggers=1",
			"--set downTriggers0.activeSelf=false --run 0.1 --set Drone.position=0,0,5 --run 0.1");
		StairGateTrigger end = Find<StairGateTrigger>("S8");
		Assert.True(end.downTriggers[0].activeSelf && !end.upTriggers[0].activeSelf);
		Assert.Equal(60f, Object.FindObjectOfType<RecordTimer>().recordTime);
		// As above, but S7 is moved to z 50 and never entered. The drone then leaves and comes
		// back into the end gate.
		Run(Drone, "RecordTimer --set RecordTimer.isRecording=true" + stairs, "--set S7.position=0,0,50 --set S8.end=true --set S8.upTriggers=1 --set S8.downTriggers=1",
			"--set downTriggers0.activeSelf=false --run 0.1 --set Drone.position=0,0,5 --run 0.1 --set Drone.position=0,0,0 --run 0.1 --set Drone.position=0,0,5 --run 0.1");
		Assert.False(Find<StairGateTrigger>("S8").downTriggers[0].activeSelf);   // S7 missed: the end gate entered again completes nothing

		// A GhostFollow with no points and canLand false: entering the pad at z 5 does not show
		// results. After canLand is set and the drone enters again, it does. The exit at z 9 loads
		// the level named in EndFreeFlight.
		string output = Run(Drone, "Photo=PhotoController --set PhotoController.target=none --set resultsCanvas.activeSelf=false GhostFollow --set GhostFollow.points=0",
			"Pad=EndCCGhost+BoxCollider --set Pad.isTrigger=true --set Pad.position=0,0,5 Exit=EndFreeFlight+BoxCollider --set Exit.isTrigger=true",
			"--set Exit.position=0,0,9 --set EndFreeFlight.level=SelectChallenge --run 0.1 --set Drone.position=0,0,5 --run 0.1");
		Assert.False(GameObject.Find("Photo").transform.Find("resultsCanvas").gameObject.activeSelf);
		output += Then("--set GhostFollow.canLand=true --set Drone.position=0,0,0 --run 0.1 --set Drone.position=0,0,5 --run 0.1");
		Assert.True(GameObject.Find("Photo").transform.Find("resultsCanvas").gameObject.activeSelf);
		Assert.Contains("scene: SelectChallenge", Then("--set Drone.position=0,0,9 --run 0.1"));
	}

	// ---- 9. ghost ------------------------------------------------------------------------------

	[Fact]
	public void GhostReplaysItsPathAndAFollowedRecordingLetsTheDroneLand()
	{
		// 500 points from z 8.00 to 12.99 in 0.01 steps (8 + 499 × 0.01), written with the
		// invariant culture so the decimal mark is '.'.
		string path = string.Join(";", Enumerable.Range(0, 500).Select(i => "{\"x\":0,\"y\":0,\"z\":" + (8 + i * 0.01f).ToString(System.Globalization.CultureInfo.InvariantCulture) + "}"));
		Run(Drone, "Drone/FirstPersonCamera=Camera --set Control.enabled=false RecordTimer --prefab RenderBox=MeshRenderer Ghost=GhostFollow+PercentOfTarget",
			new[] { "--set", "GhostFollow.points=" + path }, "--set PercentOfTarget.renderBox=RenderBox --set PercentOfTarget.photoTarget=none",
			"--set Ghost.localScale=0.01,0.01,0.01 Photo=PhotoController --set PhotoController.target=none --run 0.3");
		GhostFollow ghost = Object.FindObjectOfType<GhostFollow>();
		// After 0.3 s the ghost has moved past z 8.05, and its y is 0.5 although every point has y
		// 0.
		Assert.True(ghost.transform.position.z > 8.05f && ghost.transform.position.y == 0.5f);
		Assert.Equal(100f, Object.FindObjectOfType<RecordTimer>().recordTime);
		Assert.True(ghost.isFollowing);
		Assert.Equal("START RECORDING", ghost.previousObjective.text.text);
		// With elapsedTime jumped to 94.8 of the 100 s recordTime, the ghost may land 0.4 s later,
		// and its previous-objective text is gone.
		Then("--call PhotoController.RemoveVideo --set GhostFollow.elapsedTime=94.8 --run 0.4");
		Assert.True(ghost.canLand);
		Assert.True(ghost.previousObjective == null);
		// i = 499 is the last point's index.
		Then("--set GhostFollow.i=499 --run 1.8");
		Assert.True(ghost.transform.position.z < 9f);   // the path's end reached: the next lap starts at its first point

		// Six recorded inputs with control types 1, 2, 3, 4, 1, 2; type 1 carries 2000 and the
		// others 500. After 0.1 s the replay is expected at index 4 with a thrust input of 1.
		string input = string.Join(";", new[] { 1, 2, 3, 4, 1, 2 }.Select(t => "{\"controlType\":" + t + ",\"inputValue\":" + (t == 1 ? 2000 : 500) + "}"));
		string output = Run("Ghost=ControlAI+DroneAI+Rigidbody+BoxCollider --set Ghost.useGravity=false Replay=RecordInput", new[] { "--set", "Replay.input1=" + input },
			"--set DroneAI.recordInput=Replay Wall=BoxCollider --set Wall.position=0,0,3 --run 0.1");
		Assert.DoesNotContain("Exception", output);
		RecordInput replay = Find<RecordInput>("Replay");
		Assert.Equal(4, replay.index);
		Assert.Equal(1f, (float)F(Find<ControlAI>("Ghost"), "thrustInput"));

		// At 10 m/s into the wall at z 3 the ghost prints CRASHED! and the replay stops. A second
		// later it plays again with the ghost back at the origin, and there is still only one
		// DroneAI.
		output = Then("--set Ghost.velocity=0,0,10 --run 0.4");
		Assert.Contains("CRASHED!", output);
		Assert.False(replay.playing);
		Then("--run 1");
		Assert.True(replay.playing);
		Assert.Equal(Vector3.zero, Object.FindObjectOfType<DroneAI>().transform.position);
		Assert.Single(Object.FindObjectsOfType<DroneAI>());
	}

	[Fact]
	public void APathFlownBetweenLAndKIsSavedToPathAi()
	{
		HostRun.NewData();
		// L starts and K stops recording. At 5 m/s for 0.3 s the drone moves forward, so the saved
		// path.ai points rise in z. Choosing MiniVideo is expected to activate entry 3 of both AI
		// drone lists.
		Run(Drone, "RecordPositionsForFollow AIDroneSelect --set AIDroneSelect.AIDrones=6 --set AIDroneSelect.AIDroneRecording=6",
			"--set AIDrones3.activeSelf=false --set AIDroneRecording3.activeSelf=false --set DroneSelect.selection=MiniVideo --run 0.1 --key L",
			"--set Drone.velocity=0,0,5 --run 0.3 --key K --run 0.1");
		Assert.True(Object.FindObjectOfType<AIDroneSelect>().AIDrones[3].activeSelf && Object.FindObjectOfType<AIDroneSelect>().AIDroneRecording[3].activeSelf);
		List<GhostPoint> points;
		using (FileStream f = File.OpenRead(Path.Combine(HostRun.Data, "path.ai"))) points = (List<GhostPoint>)new BinaryFormatter().Deserialize(f);
		Assert.True(points.Count > 5 && points.Last().z > points.First().z);
	}
}
