/// <summary>
/// Three drone sizes, Mini, Nano and Normal, numbered 0, 1 and 2.
/// </summary>
public enum DroneSize {
	Mini,
	Nano,
	Normal
}
