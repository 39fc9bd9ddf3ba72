/// <summary>
/// The constructor pre-sizes the data, gps and nav buffers to 12, 10 and 4 bytes.
/// </summary>
public class Telemetry
{
	public string type;
	public int photo_count;
	public int video_count;
	public byte[] data;
	public byte[] gps;
	public byte[] nav;
	
	public Telemetry()
	{
		data = new byte[12];
		gps = new byte[10];
		nav = new byte[4];
	}
}
