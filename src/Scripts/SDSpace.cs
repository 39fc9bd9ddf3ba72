/// <summary>
/// Plain reply holder: error code, type, sdspace and totalspace values.
/// </summary>
public class SDSpace
{
	public int error;
	public string type;
	public int sdspace;
	public int totalspace;
}
