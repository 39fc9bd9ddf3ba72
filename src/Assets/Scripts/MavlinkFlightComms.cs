/*
 * Keeps a drone's settings in step with its web command endpoint and reads back its state over
 * HTTP. Public setters store a value in a Setting and mark it dirty. A coroutine, started in Start
 * only for a streaming GPS drone, then loops: it sends every dirty setting in one URL or, when
 * none are dirty and a poll is due, fetches a JSON status report. The report is parsed section by
 * section into the read-only properties, and button-press counts and a clamped signal strength are
 * derived along the way. A failed send marks its settings dirty again so the loop retries them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class MavlinkFlightComms : MonoBehaviour
{
    /// <summary>
    /// Settings go out in one query string: this prefix, then commands joined by the separator, for
    /// example "command1=mavlink_message_send(SET_MODE,0,1,5)".
    /// </summary>
    const string settingsUrlStartFormat = "http://{0}/ajax/command.json?";
    const string settingsUrlCommandFormat = "command{0}=mavlink_message_send({1})";
    const string settingsUrlCommandSeparator = "&";

    const string statusReportUrlFormat = "http://{0}/ajax/command.json?command1=mavlink_message(HEARTBEAT,EKF_STATUS_REPORT,STATUSTEXT,NAMED_VALUE_INT,SYS_STATUS,RC_CHANNELS,ATTITUDE,GPS_RAW_INT,RAW_IMU,SCALED_PRESSURE,VFR_HUD)";

	/// <summary>
	/// Each Setting holds one or more message formats whose {0} is filled with the setting's
	/// current value at send time.
	/// </summary>
	Setting fenceRadiusInMeters = new Setting("PARAM_SET,0,0,FENCE_RADIUS,{0}");
	Setting fenceAltitudeInMeters = new Setting("PARAM_SET,0,0,FENCE_ALT_MAX,{0}");

	Setting flightMode = new Setting("SET_MODE,0,1,{0}");
	Setting homePosition = new Setting("COMMAND_INT,0,0,3,179,1,0,0,0,0,0,{0}");

	/// <summary>
	/// This format has no {0}, so the same message is sent each time SetTxToBeep marks it dirty.
	/// </summary>
	Setting txBeep = new Setting("NAMED_VALUE_INT,0,VNOTIFY,1");

	/// <summary>
	/// Only settings in this array are ever sent, and its order is the order of the commands in the
	/// URL.
	/// </summary>
	Setting[] settings;
	/// <summary>
	/// Set by ChangeSetting and checked first by the loop, so sending takes priority over status
	/// polling.
	/// </summary>
	bool settingsAreDirty = false;

	/// <summary>
	/// Time.time at which the next poll may start; set 0.5 s after each poll ends.
	/// </summary>
	float timeAtNextStatusReportRequest = 0.0f;

	public bool ekfStatusIsGood
	{
		get; private set;
	}

	public int currentFlightMode
	{
		get; private set;
	}

	public bool calibrationRequired
	{
		get; private set;
	}

	public bool accelerometerCalibrationRequired
	{
		get; private set;
	}

	public bool lowBatteryRTLTriggered
	{
		get; private set;
	}

	public int txPhotoButtonPressCount
	{
		get; private set;
	}

	public int txVideoButtonPressCount
	{
		get; private set;
	}

	/// <summary>
	/// Boot-time stamp of the last NAMED_VALUE_INT acted on; a press is counted only when a later
	/// stamp arrives.
	/// </summary>
	long previousNamedValueIntTimestamp;
	bool hasHandledNamedValueInt;

	public int rfStrength { get; private set; }

    bool isLogging;
    float lastLogLineTime;

	// Use this for initialization
	void Start ()
	{
		settings = new Setting[] {
			fenceRadiusInMeters,
			fenceAltitudeInMeters,
			homePosition,
			flightMode,
			txBeep,
		};

        // For any other drone type the loop never runs, so changed settings stay dirty and no
        // status is read.
        if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS) {
            StartCoroutine(UpdateStreamingGPSCoroutine());
        }
    }

    IEnumerator UpdateStreamingGPSCoroutine () {

        timeAtNextStatusReportRequest = Time.time;

        // Each pass waits on at most one request, so a send and a poll never overlap. When neither
        // is due, the loop just yields a frame.
        while (true) {
            if (settingsAreDirty) {
                yield return StartCoroutine(MavlinkSendDirtySettings());
            } else if (Time.time >= timeAtNextStatusReportRequest) {
                yield return StartCoroutine(MavlinkGetStatusReport());
            } else {
                yield return null;
            }
        }
    }

	/// <summary>
	/// Dirty flags are cleared before the request, not after. A change made while it runs marks the
	/// setting dirty again, and it is sent on a later pass.
	/// </summary>
	IEnumerator MavlinkSendDirtySettings ()
	{
		bool didSucceed = false;

		var builder = new StringBuilder();
		var settingsBeingSent = new List<Setting>();
		int commandCount = 0;

		builder.AppendFormat(settingsUrlStartFormat, DroneConnection.ipAddress);

		foreach (var setting in settings) {
			if (setting.isDirty) {
				foreach (var messageFormat in setting.mavlinkMessageFormats) {
					string value;
					// A null value becomes an empty string, a LatLongAlt becomes "lat,long,alt"
					// such as "515000000,-1270000,0", and anything else uses ToString.
					if (setting.value == null) {
						value = string.Empty;
					} else if (setting.value is LatLongAlt) {
						var latLongAlt = (LatLongAlt)setting.value;
						value = string.Format("{0},{1},{2}", latLongAlt.latitude, latLongAlt.longitude, latLongAlt.altitude);
					} else {
						value = setting.value.ToString();
					}

					var messageParametersString = string.Format(messageFormat, value);

					if (commandCount > 0) {
						builder.Append(settingsUrlCommandSeparator);
					}

					// Numbering starts at 1, so two commands give command1=...&command2=....
					builder.AppendFormat(settingsUrlCommandFormat, commandCount + 1, messageParametersString);

					++commandCount;
				}

				setting.isDirty = false;
				settingsBeingSent.Add(setting);
			}
		}
		settingsAreDirty = false;

		// Reached when no setting in the array had a message to send; the global flag is already
		// cleared, so the loop goes back to polling.
		if (commandCount == 0) {
			Debug.LogWarning("commandCount == 0");
			yield break;
		}

		var settingsUrl = builder.ToString();
		Debug.Log("URL=" + settingsUrl);

		var settingsWww = new WWW(settingsUrl);
		// After 4 seconds of game time the request is disposed and counts as a failure.
		var queryTimeoutAt = Time.time + 4.0f;
		var didTimeout = false;
		while (! settingsWww.isDone) {
			if (Time.time > queryTimeoutAt) {
				didTimeout = true;
				break;
			}
			yield return null;
		}

		if (didTimeout) {
			Debug.Log("didTimeout sending settings - disposing of WWW");
			settingsWww.Dispose();
		} else {
			if (string.IsNullOrEmpty(settingsWww.error)) {
				didSucceed = true;
			} else {
				Debug.LogWarning(settingsWww.error);
			}
			Debug.Log("Response=" + settingsWww.text);
		}

		// On failure it waits 1.3 s, then marks dirty again exactly the settings taken in this
		// attempt, so an unreachable device is retried at a slower pace.
		if (! didSucceed) {
			yield return new WaitForSeconds(1.3f);
			foreach (var setting in settingsBeingSent) {
				setting.isDirty = true;
			}
			settingsAreDirty = true;
		}
	}

	/// <summary>
	/// Uses the same 4-second timeout as sending. Failures add a 1.3 s pause. The next poll is set
	/// 0.5 s after this one ends, so polls never queue up.
	/// </summary>
	IEnumerator MavlinkGetStatusReport ()
	{
		var didTimeout = false;
		var didSucceed = false;

        var statusReportRequestUrl = string.Format(statusReportUrlFormat, DroneConnection.ipAddress);
		var statusReportRequestWww = new WWW(statusReportRequestUrl);

		var queryTimeoutAt = Time.time + 4.0f;
		while (! statusReportRequestWww.isDone) {
			if (Time.time > queryTimeoutAt) {
				didTimeout = true;
				break;
			}
			yield return null;
		}

		if (didTimeout) {
			Debug.Log("didTimeout getting status report - disposing of WWW");
			statusReportRequestWww.Dispose();
		} else {
			if (string.IsNullOrEmpty(statusReportRequestWww.error)) {
				didSucceed = true;
			} else {
				Debug.LogWarning(statusReportRequestWww.error);
			}
		}

		if (didSucceed) {
            var statusReportJson = statusReportRequestWww.text;
            ParseMavlinkStatusReport(statusReportJson);

            if (isLogging) {
                // realtimeSinceStartup limits log lines to one per real second even when game time
                // is scaled or paused.
                var secondsSinceLastLog = Time.realtimeSinceStartup - lastLogLineTime;
                if (secondsSinceLastLog >= 1.0f) {
                    FlightTelemetryLogManager.AppendToLog(statusReportJson);
                    lastLogLineTime = Time.realtimeSinceStartup;
                }
            }
		}
        else {
            yield return new WaitForSeconds(1.3f);
        }
		statusReportRequestWww.Dispose();

		timeAtNextStatusReportRequest = Time.time + 0.5f;
	}

	/// <summary>
	/// If the whole document fails to parse, every property stays unchanged. Each section has its
	/// own try block, so a missing or mistyped section only logs a warning and leaves its own
	/// property as it was.
	/// </summary>
	void ParseMavlinkStatusReport (string json)
	{
		Dictionary<string, object> mavlinkDictionaries = null;
		try {
			mavlinkDictionaries = Json.Deserialize(json) as Dictionary<string, object>;
		} catch (System.Exception error) {
			Debug.LogWarning("Unable to parse MAVLink status report " + error);
		}

		if (mavlinkDictionaries != null) {

			try {
				var heartbeatDictionary = mavlinkDictionaries["HEARTBEAT"] as Dictionary<string, object>;
				// Unboxing needs the number boxed as a long; any other type throws into the catch.
				currentFlightMode = (int)(long)heartbeatDictionary["custom_mode"];
			} catch (System.Exception error) {
				Debug.LogWarning("Unable to parse MAVLink heartbeat" + error);
			}

			try {
				var mavlinkDictionary = mavlinkDictionaries["EKF_STATUS_REPORT"] as Dictionary<string, object>;
				var flags = (long)mavlinkDictionary["flags"];
				// Good only when both bits of mask 48 are set: flags 49 passes, 33 fails.
				ekfStatusIsGood = (flags & 48) == 48;
			} catch (System.Exception error) {
				Debug.LogWarning("Unable to parse MAVLink EKF status report" + error);
			}

			try
			{
				var statustextDictionary = mavlinkDictionaries["STATUSTEXT"] as Dictionary<string, object>;
				string statusText = (string)statustextDictionary["text"];
				// This check needs an exact match, while the two below use Contains. Each flag is
				// cleared whenever the latest text doesn't match, so all three reflect only the
				// most recent status text.
				if (statusText == "PreArm: Check mag field")
				{
					calibrationRequired = true;
				}
				else
				{
					calibrationRequired = false;
				}
			}
			catch (System.Exception error)
			{
				Debug.LogWarning("Unable to parse MAVLink status text" + error);
			}

			try
			{
				var statustextDictionary = mavlinkDictionaries["STATUSTEXT"] as Dictionary<string, object>;
				string statusText = (string)statustextDictionary["text"];
				if (statusText.Contains("3D Accel calibration needed"))
				{
					accelerometerCalibrationRequired = true;
				}
				else
				{
					accelerometerCalibrationRequired = false;
				}
			}
			catch (System.Exception error)
			{
				Debug.LogWarning("Unable to parse MAVLink status text" + error);
			}

			try
			{
				var statustextDictionary = mavlinkDictionaries["STATUSTEXT"] as Dictionary<string, object>;
				string statusText = (string)statustextDictionary["text"];
				if (statusText.Contains("Low battery"))
				{
					lowBatteryRTLTriggered = true;
				}
				else
				{
					lowBatteryRTLTriggered = false;
				}
			}
			catch (System.Exception error)
			{
				Debug.LogWarning("Unable to parse MAVLink status text" + error);
			}

			long timeBootMs = 0;
			string namedValueName = null;

			try {
				object mavlinkDictionaryObject;
				// When this section is absent, null and 0 are passed on, and HandleNamedValueInt
				// compares that 0 against the stored stamp like any other.
				var valueIsSet = mavlinkDictionaries.TryGetValue("NAMED_VALUE_INT", out mavlinkDictionaryObject);
				if (valueIsSet) {
					var mavlinkDictionary = mavlinkDictionaryObject as Dictionary<string, object>;
					timeBootMs = (long)mavlinkDictionary ["time_boot_ms"];
					namedValueName = (string)mavlinkDictionary ["name"];
				}
			} catch (System.Exception error) {
				Debug.LogWarning("Unable to parse MAVLink NAMED_VALUE_INT" + error);
			}

			HandleNamedValueInt(namedValueName, timeBootMs);

			bool rcIsOk = false;
			long rcChannel9RawValue = 0;

			try {
				var mavlinkDictionary = mavlinkDictionaries["SYS_STATUS"] as Dictionary<string, object>;
				var onboardControlSensorsHealth = (long)mavlinkDictionary["onboard_control_sensors_health"];
				// RC counts as healthy only when bit 65536 of the health mask is set; if this
				// section fails, rcIsOk stays false.
				rcIsOk = (onboardControlSensorsHealth & 65536) == 65536;
			} catch (System.Exception error) {
				Debug.LogWarning("Unable to parse MAVLink system status" + error);
			}

			try {
				var mavlinkDictionary = mavlinkDictionaries["RC_CHANNELS"] as Dictionary<string, object>;
				rcChannel9RawValue = (long)mavlinkDictionary["chan9_raw"];
			} catch (System.Exception error) {
				Debug.LogWarning("Unable to parse MAVLink RC channels" + error);
			}

			HandleRcData(rcIsOk, rcChannel9RawValue);
		}
	}

	/// <summary>
	/// The first call only records a baseline, so a press already in the first report is not
	/// counted. Later calls act only when the stamp increases: repeats count nothing, and unknown
	/// names advance the stamp without counting.
	/// </summary>
	void HandleNamedValueInt (string name, long timestamp)
	{
		if (!hasHandledNamedValueInt) {
			previousNamedValueIntTimestamp = timestamp;
			hasHandledNamedValueInt = true;
		} else {
			if (timestamp > previousNamedValueIntTimestamp) {
				switch (name) {
				case "SNAPSHOT":
					++txPhotoButtonPressCount;
					break;

				case "VIDEOTOG":
					++txVideoButtonPressCount;
					break;

				default:
					break;
				}

                previousNamedValueIntTimestamp = timestamp;
			}
		}
	}

	/// <summary>
	/// Channel 9 is clamped to 0..31: 45 gives 31, -3 gives 0, 12 stays 12. An unhealthy RC link
	/// gives 0 whatever the channel reads.
	/// </summary>
	void HandleRcData (bool rcIsOk, long rcChannel9RawValue)
	{
		if (rcIsOk) {
			if (rcChannel9RawValue < 0) {
				rfStrength = 0;
			} else if (rcChannel9RawValue > 31) {
				rfStrength = 31;
			} else {
				rfStrength = (int)rcChannel9RawValue;
			}
		} else {
			rfStrength = 0;
		}
	}

	/// <summary>
	/// Several changes before the next send collapse into one command carrying the latest value.
	/// </summary>
	void ChangeSetting (Setting setting, object value = null)
	{
		setting.value = value;
		setting.isDirty = true;
		settingsAreDirty = true;
	}

    public bool hasChangedSliderValue;

    public void SetFenceRadiusAndAltitude(int radiusInTensOfFeet, int altitudeInTensOfFeet)
    {
        // Ten feet is 3.048 m, so 10 (100 ft) gives 30.48, which rounds to 30 m.
        ChangeSetting(fenceRadiusInMeters, Mathf.RoundToInt(radiusInTensOfFeet * 3.048f));

        // Altitude is queued only once hasChangedSliderValue is true; until then only the radius
        // is sent.
        if (hasChangedSliderValue)
        {
            ChangeSetting(fenceAltitudeInMeters, Mathf.RoundToInt(altitudeInTensOfFeet * 3.048f));
        }
    }

	// ArduCopter custom_mode numbers (see GPSFlightMode)
	public enum CurrentFlightMode
	{
		Stabilize = 0,
		Acro = 1,
		Indoor = 2,
		Auto = 3,
		Guided = 4,
		GPS = 5,
		Return_to_home = 6,
		Circle = 7,
		Land = 9,
		Drift = 11,
		Sport = 13,
		Flip = 14,
		Autotune = 15,
		Poshold = 16,
		Brake = 17,
		Throw = 18,
		Avoid_ADSB = 19,
		Guided_NoGPS = 20
	}

	public void SetFlightMode (int requestedFlightMode)
	{
		ChangeSetting(flightMode, requestedFlightMode);
	}

	struct LatLongAlt
	{
		public int latitude;
		public int longitude;
		public int altitude;

		public LatLongAlt (int latitude, int longitude, int altitude)
		{
			this.latitude = latitude;
			this.longitude = longitude;
			this.altitude = altitude;
		}
	}

	public void SetHomeLatLong (float latitude, float longitude)
	{
		// Degrees are scaled by 1e7 and truncated to int, so 51.5 becomes 515000000; altitude is
		// always 0.
		ChangeSetting(homePosition, new LatLongAlt((int)(latitude * 1e7f), (int)(longitude * 1e7f), 0));
	}

	public void SetTxToBeep ()
	{
		ChangeSetting(txBeep, null);
	}

    public void SetIsLogging (bool isLogging)
    {
        this.isLogging = isLogging;
    }

	/// <summary>
	/// Shared between the setters and the send coroutine; value is boxed so one type holds ints,
	/// null and LatLongAlt.
	/// </summary>
	class Setting
	{
		public object value = null;
		public bool isDirty = false;
		public readonly string[] mavlinkMessageFormats;

		public Setting (params string[] mavlinkMessageFormats)
		{
			this.mavlinkMessageFormats = mavlinkMessageFormats;
		}
	}
}
