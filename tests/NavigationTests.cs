using Xunit;

public class NavigationTests
{
	[Fact]
	public void SplashClickLoadsDroneSelectThroughLoading()
	{
		string output = HostRun.Run("Fader", "--in", "Loading", "LoadLevel,Loading", "--click", "Fader", "--run", "2");
		int loading = output.IndexOf("scene: Loading");
		Assert.True(loading >= 0, output);
		Assert.True(output.IndexOf("scene: SelectViper") > loading, output);
	}
}
