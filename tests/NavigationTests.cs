/*
 * Checks scene navigation by searching the text HostRun.Run returns for "scene: " lines and
 * reading the objects left afterwards. Before asserts that one line comes after another. The
 * static GoToLevel.hasChangedScene is reset by hand between runs, since the static outlives each
 * run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[FreshApp]
public class NavigationTests
{
	/// <summary>
	/// Searches for then only from the index of first, so it passes only when then starts after
	/// first; the whole output is the failure message.
	/// </summary>
	static void Before(string output, string first, string then)
	{
		int a = output.IndexOf(first);
		Assert.True(a >= 0 && output.IndexOf(then, a) > a, output);
	}

	[Fact]
	public void SplashClickLoadsDroneSelectThroughLoading()
	{
		// Two clicks on the fader must print the Loading scene exactly once, so a second click
		// does not start another load.
		string output = HostRun.Run("Fader", "--in", "Loading", "LoadLevel,Loading", "--click", "Fader", "--click", "Fader", "--run", "2");
		Before(output, "scene: Loading", "scene: SelectViper");
		Assert.Single(output.Split('\n'), l => l.Trim() == "scene: Loading");
	}

	[Fact]
	public void GoToLevelLoadsItsLevelAndLoadingShowsTheTextOnlyForTheMainMenu()
	{
		string output = HostRun.Run("GoToLevel", "--set", "GoToLevel.level=provideo_mainmenu", "--in", "Loading", "LoadLevel,Loading",
			"--click", "GoToLevel", "--run", "0.5");
		Before(output, "scene: Loading", "scene: provideo_mainmenu");

		// Reset between runs and again at the end, so the next run and later tests start with the
		// flag false.
		GoToLevel.hasChangedScene = false;
		// Loading for a level other than the main menu must leave its text empty; for
		// provideo_mainmenu it shows "Loading...".
		output = HostRun.Run("GoToLevel", "--set", "GoToLevel.level=SelectViper", "--in", "Loading", "Loading", "--click", "GoToLevel", "--run", "0.3", "--dump");
		Assert.Contains("/Loading/text active Text=\"\"", output);

		output = HostRun.Run("GoToLevel", "--set", "GoToLevel.level=provideo_mainmenu", "--in", "Loading", "Loading", "--click", "GoToLevel", "--run", "0.3", "--dump");
		Assert.Contains("/Loading/text active Text=\"Loading...\"", output);
		GoToLevel.hasChangedScene = false;
	}

	[Fact]
	public void GoBackAndGoToChallengeLoadTheirScenes()
	{
		Assert.Contains("scene: SelectChallenge", HostRun.Run("GoBack", "--click", "GoBack", "--run", "0.1"));

		ChallengeSelector.levelName = "Castle";
		// Without a Loading object and LoadLevel the challenge button loads nothing within 0.2 s;
		// with them it goes through Loading to the level named in ChallengeSelector.levelName.
		string output = HostRun.Run("GoToChallenge+AudioSource", "--click", "GoToChallenge", "--run", "0.2");
		Assert.DoesNotContain("scene:", output);
		output = HostRun.Run("GoToChallenge+AudioSource", "--in", "Loading", "LoadLevel", "--click", "GoToChallenge", "--run", "1");
		Before(output, "scene: Loading", "scene: Castle");
	}

	[Fact]
	public void FadeInOutFadesInAtStartAndOutWhenAsked()
	{
		HostRun.Run("FadeInOut+Image", "--run", "2");
		Image image = Object.FindObjectOfType<Image>();
		// Compared to two decimal places: after 2 s the image has faded in to an alpha of 0.
		Assert.Equal(0f, image.canvasRenderer.GetAlpha(), 2);

		HostRun.Run("FadeInOut+Image", "--run", "2", "--set", "FadeInOut.fadeOut=true", "--run", "2");
		Assert.True(Object.FindObjectOfType<Image>().canvasRenderer.GetAlpha() > 0.95f);
	}

	[Fact]
	public void DontDestroyAndFPSCanvasOutliveASceneLoad()
	{
		// Loading the scene "Other" keeps DontDestroy and FPSCanvas but not the Fader.
		string output = HostRun.Run("DontDestroy", "FPSCanvas", "Fader", "--run", "0.1", "--call", "SceneManager.LoadScene=Other", "--run", "0.1", "--dump");
		Assert.Contains("/DontDestroy active", output);
		Assert.Contains("/FPSCanvas active", output);
		Assert.DoesNotContain("/Fader ", output);
	}
}
