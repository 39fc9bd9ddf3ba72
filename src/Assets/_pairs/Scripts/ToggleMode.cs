/// <summary>
/// Two values: AutoLaunchLand is 0 and FreeFlight is 1.
/// </summary>
public enum ToggleMode
{
	AutoLaunchLand,
	FreeFlight
}
