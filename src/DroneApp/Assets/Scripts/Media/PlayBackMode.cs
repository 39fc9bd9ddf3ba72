/// <summary>
/// Three values: None (0), Photo (1) and Video (2).
/// </summary>
public enum PlayBackMode
{
	None,
	Photo,
	Video
}
