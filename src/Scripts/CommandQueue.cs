/*
 * Bundles one command code with its arguments: up to two ints and seven strings. Each constructor
 * sets the code and fills a fixed subset of those fields in order; every field it skips keeps its
 * default, 0 or null.
 */
using UnityEngine;
using SimpleJSON;

class CommandQueue
{
	public enum Commands
	{
		/// <summary>
		/// Listed first, so a Commands value left at its default of 0 is NONE.
		/// </summary>
		NONE,
		GET_STREAM_INFO,
		START_STREAM,
		GET_TELEMETRY_DATA_2016,
		GET_TELEMETRY_DATA_2017,
		GET_SD_SPACE,
		GET_WIFI_CHANNEL,
		GET_PICS,
		GET_WIFI_STRENGTH,
		SET_PASSWORD,
		SET_WIFI_CHANNEL,
		SET_STREAMING_VIDEO_QUALITY,
		SET_RECORDING_VIDEO_QUALITY,
		TAKE_PICTURE_TO_SD_CARD,
		TOGGLE_SAVE_VIDEO_TO_SD_CARD,
		GET_FILE,
		SEND_FILE_FINISHED,
		GET_VIDEO_LIST,
		DISABLE_SD_SAVE,
		SEND_FW_BIN,
		UPGRADE_FW,
		SEND_VALUE_TO_FLIGHT_CONTROLLER,
		SET_FLIP,
		SET_MIRROR,
		SYNC_TIME
	}
	
	public Commands Command;
	/// <summary>
	/// Reads as 0 whenever the chosen constructor takes no int, so an omitted value looks the same
	/// as a passed 0.
	/// </summary>
	public int para_int1;
	public int para_int2;
	public string para_string1;
	public string para_string2;
	public string para_string3;
	public string para_string4;
	public string para_string5;
	public string para_string6;
	public string para_string7;
	
	
	//
	// Constructors
	//
	
	public CommandQueue(Commands code)
	{
		Command = code;
	}
	
	public CommandQueue(Commands code, int p1)
	{
		Command = code;
		para_int1 = p1;
	}
	
	public CommandQueue(Commands code, int p1, int p2)
	{
		Command = code;
		para_int1 = p1;
		para_int2 = p2;
	}
	
	public CommandQueue(Commands code, string s1)
	{
		Command = code;
		para_string1 = s1;
	}
	
	public CommandQueue(Commands code, string s1, int p1)
	{
		Command = code;
		para_string1 = s1;
		para_int1 = p1;
	}
	
	/// <summary>
	/// Strings come before ints here, so (code, "a", "b", 1, 2) sets para_string1 to "a" and
	/// para_int2 to 2.
	/// </summary>
	public CommandQueue(Commands code, string s1, string s2, int p1, int p2)
	{
		Command = code;
		para_string1 = s1;
		para_string2 = s2;
		para_int1 = p1;
		para_int2 = p2;
	}
	
	public CommandQueue(Commands code, string s1, string s2, string s3, string s4, string s5, string s6, string s7)
	{
		Command = code;
		para_string1 = s1;
		para_string2 = s2;
		para_string3 = s3;
		para_string4 = s4;
		para_string5 = s5;
		para_string6 = s6;
		para_string7 = s7;
	}
};
