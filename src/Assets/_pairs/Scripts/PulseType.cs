/// <summary>
/// Two values: Normal is 0 and Timed is 1.
/// </summary>
public enum PulseType
{
	Normal,
	Timed
}
