/// <summary>
/// Plain reply holder: type, status, port, seed and sdisfull values.
/// </summary>
public class GetIndexFileReply
{
	public string type;
	public int status;
	public int port;
	public int seed; // encrypted seed
	public int sdisfull;
}
