/// <summary>
/// Plain field holder for one device's settings: clock and timezone, battery, wifi setup, sensor
/// and firmware values.
/// </summary>
public class DeviceParameters
{
	public string type;
	public int year;
	public int month;
	public int day;
	public int hour;
	public int min;
	public int sec;
	public string timezone;
	public int batterylevel;
	public int wifichannel;
	public string ssid;
	public string pwd;
	public int wifimode;
	public int tx_retry;
	public int powerfrequency;
	public int gsensor_sensitivity;
	public string fwversion;
	public int iqversion;
}
