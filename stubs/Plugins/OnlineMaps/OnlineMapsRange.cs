// Stand-in for OnlineMaps' OnlineMapsRange: an integer range (the allowed zooms).
public class OnlineMapsRange
{
	public int min;
	public int max;

	public OnlineMapsRange(int min, int max)
	{
		this.min = min;
		this.max = max;
	}
}
