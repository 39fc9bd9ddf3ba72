/*
 * Mirrors inspector GPS settings into the shared JSONInstance each frame and drives that instance:
 * when a "TestApp Canvas" object exists at Start it runs TestMode, otherwise it polls the socket
 * and maintains telemetry. Start must run before Update, since it fetches the instance. A Socket
 * extension adds a blocking connect with a timeout.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System;

public class JSONManager : MonoBehaviour 
{
	private JSONInstance instance;

	[Tooltip("use this to override the values coming from the drone")]
	public bool Telemetry_GPS_override = false;

	[Tooltip("use this to set a new home")]
	public bool Telemetry_GPS_set_home = false;

	[Delayed]
	public float Telemetry_GPS_LON = -0.091083f;

	[Delayed]
	public float Telemetry_GPS_LAT = 51.374935f;

	public UnityEngine.UI.Text TestModeText, TestModeText_Right;

	private void Awake()
	{
	}

	void Start () 
	{
		GameObject go = GameObject.Find("TestApp Canvas");
		instance = JSONInstance.GetInstance();    

		if(go != null)
		{
			// Finding the canvas is the only switch into test mode, and its text fields are handed
			// over for TestMode to use.
			instance.isTestMode = true;
			instance.TestModeText = TestModeText;
			instance.TestModeText_Right = TestModeText_Right;
		}
	}
	
	void Update () 
	{
		// Copied every frame, so unticking the box clears the override.
		instance.Telemetry_GPS_override = Telemetry_GPS_override;

		if(Telemetry_GPS_override)
		{
			instance.Telemetry_GPS_LAT = Telemetry_GPS_LAT;
			instance.Telemetry_GPS_LON = Telemetry_GPS_LON;
			instance.Telemetry_GPS_home_set = Telemetry_GPS_set_home;
		}

		// Applies whether or not the override is on.
		if(Telemetry_GPS_set_home)
		{
			instance.Telemetry_GPS_home_LAT = Telemetry_GPS_LAT;
			instance.Telemetry_GPS_home_LON = Telemetry_GPS_LON;
		}
		if(!instance.isTestMode)
		{
			instance.CheckJSONSocket();	
			instance.MaintainTelemetryData();
		}
		else
		{
			instance.TestMode();
		}
	}

	void OnDestroy()
	{
        Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>> JSONManager OnDestroy <<<<<<<<<<<<<<<<<<<<<<<<<<<<<<");
		if(instance != null)
		{
			instance.EmptyCallQueue();
		}
	}

	void OnApplicationPause(bool pauseStatus) 
	{ 
		
	}
}

public static class SocketExtensions 
{
	public static void ConnectWithTimeout (this Socket socket, EndPoint endpoint, TimeSpan timeout) 
	{
        IAsyncResult result = socket.BeginConnect (endpoint, null, null);
        // Blocks the calling thread for up to the timeout, and on expiry the socket is closed
        // before the exception is thrown.
        bool success = result.AsyncWaitHandle.WaitOne (timeout, true);
        if (success) 
		{
                    socket.EndConnect (result);
        } 
		else 
		{
            socket.Close ();
            throw new SocketException (10060); // Connection timed out.
        }
	}
}
