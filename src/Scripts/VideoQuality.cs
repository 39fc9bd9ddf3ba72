/// <summary>
/// Groups a named quality preset: bitrate, fps, resolution code and w by h size, all set through
/// the constructor.
/// </summary>
public class VideoQuality
{
	public string name;
	public int bitrate;
	public int fps;
	public int resolution;
	public int w;
	public int h;
	
	public VideoQuality(string name, int bitrate, int fps, int resolution, int w, int h)
	{
		this.name = name;
		this.bitrate = bitrate;
		this.fps = fps;
		this.resolution = resolution;
		this.w = w;
		this.h = h;
	}
}
