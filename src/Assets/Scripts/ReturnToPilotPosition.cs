/*
 * Decides where the drone should return to and pushes that point to MavlinkFlightComms as its home
 * position. HandleLocationData is fed drone and pilot positions on each update and watches for the
 * moment of arming. At arming, a drone with a fix takes its own GPS position as home; otherwise
 * home follows the pilot whenever the drone is not in RTL mode. Home is resent when the drone
 * first gets a location or, while following, when it moves more than about a metre. Firmware dated
 * before the threshold only mirrors the RTL position passed in.
 */
using UnityEngine;

public class ReturnToPilotPosition : MonoBehaviour
{
	public MavlinkFlightComms flightComms;	// send the commands here

 	// data from the drone in mavlink mode
	bool hasLocatedDrone;
	Vector2 lastSeenDronePosition;
	bool pilotPositionIsKnown;
	Vector2 pilotPosition;
	bool droneWasArmed;

	public bool hasHomePosition { get; private set; }
	public Vector2 homePosition { get; private set; }

	static bool firmwareDoesSupportRtlDestinationSetting
	{
		get {
			// Dates in this year-month-day form compare as text in date order; an empty string
			// counts as unsupported.
			return
				!string.IsNullOrEmpty(FirmwareUpdate.RxFwDateString) &&
				!(FirmwareUpdate.RxFwDateString.CompareTo("2017-09-10") < 0);
		}
	}

	/// <summary>
	/// Returns whether telemetry was valid. isArmed is true only for a valid reading with takeoff
	/// state above zero, read under the telemetry lock.
	/// </summary>
	static bool GetArmedState (out bool isArmed)
	{
		var instance = JSONInstance.GetInstance();

		bool isValid = false;
		isArmed = false;
		
		lock (instance.TelemetryLock) {
			isValid = instance.TelemetryValid;
			if (isValid) {
				isArmed = instance.Telemetry_TakeoffState > 0;
			}
		}

		return isValid;
	}

	bool isInitialised;

	/// <summary>
	/// The baseline armed state comes from the first valid reading, so a drone already armed at
	/// start is not treated as a launch.
	/// </summary>
	void Initialise ()
	{
		if (! isInitialised) {
			bool isArmed;
			var isValid = GetArmedState(out isArmed);
			if (isValid) {
				droneWasArmed = isArmed;
				isInitialised = true;
			}
		}
	}

	bool droneHadLocation;	// previous value of a method parameter

	bool homePositionIsFollowingPilotWhenNotInRtlMode;

	Vector2 lastSentRtlPosition;

	public void HandleLocationData (bool droneHasLocation, Vector2 droneLocation, bool pilotPositionIsKnown, Vector2 pilotPosition, bool rtlPositionIsSet, Vector2 rtlPosition)
	{
		Initialise();

		if (droneHasLocation) {
			hasLocatedDrone = true;
			lastSeenDronePosition = droneLocation;
		}
		this.pilotPositionIsKnown = pilotPositionIsKnown;
		this.pilotPosition = pilotPosition;

		if (firmwareDoesSupportRtlDestinationSetting) {
			var droneIsInRtlMode = flightComms.currentFlightMode == (int)EFlightMode.RTL;

			bool droneIsArmed;
			var armedStateIsValid = GetArmedState(out droneIsArmed);

			// launch detect
			if (isInitialised && armedStateIsValid) {
				// Only the change from unarmed to armed counts as a launch, so it fires once per
				// arming.
				if (droneIsArmed && ! droneWasArmed) {
					HandleLaunch(droneHasLocation);
				}
				droneWasArmed = droneIsArmed;
			}

			// keep the home position following the pilot while not in RTL mode
			if (homePositionIsFollowingPilotWhenNotInRtlMode && ! droneIsInRtlMode &&
				pilotPositionIsKnown) {
				hasHomePosition = true;
				homePosition = pilotPosition;
			}

			if (hasHomePosition && droneHasLocation) {
				bool canSendUpdate = false;
				if (! droneHadLocation) {
					// drone has just got a location - send the home position straight away
					canSendUpdate = true;
				} else if (homePositionIsFollowingPilotWhenNotInRtlMode) {
					// send an update if the home position has moved by more than 1m

					var metresPerKilometre = 1000.0f;
					// The distance is treated as kilometres and rounded to whole metres. So 0.0018
					// gives 2 and sends, while 0.0014 gives 1 and doesn't; the real threshold is
					// about 1.5 m.
					var metresDelta = Mathf.RoundToInt((float)OnlineMapsUtils.DistanceBetweenPointsD(homePosition, lastSentRtlPosition) * metresPerKilometre);
					canSendUpdate = metresDelta > 1;
				}

				if (canSendUpdate) {
					SendHomePosition();
				}
			}

			droneHadLocation = droneHasLocation;
		} else {
			// On old firmware, home simply mirrors the caller's RTL position.
			hasHomePosition = rtlPositionIsSet;
			homePosition = rtlPosition;
		}
	}

	void HandleLaunch (bool droneHasLocation)
	{
		if (droneHasLocation) {
			var instance = JSONInstance.GetInstance();
			Debug.Log("HandleLaunch - setting home to drone location");
			hasHomePosition = true;
			// Vector2 keeps longitude in x and latitude in y, as the senders below expect.
			homePosition = new Vector2(instance.Telemetry_GPS_LON, instance.Telemetry_GPS_LAT);
			homePositionIsFollowingPilotWhenNotInRtlMode = false;
		} else {
			Debug.Log("HandleLaunch - home position will follow pilot");
			homePositionIsFollowingPilotWhenNotInRtlMode = true;
		}
	}

	// RTL to home

	public bool canRtlToHome
	{
		// Doesn't check firmware; SetRtlDestinationToHome does.
		get { return hasHomePosition; }
	}

	public void SetRtlDestinationToHome ()
	{
		if (! firmwareDoesSupportRtlDestinationSetting) {
			return;
		}

		if (! canRtlToHome) {
			return;
		}

		SendHomePosition();
	}

	// RTL to pilot

	public bool canRtlToPilot
	{
		get { return firmwareDoesSupportRtlDestinationSetting && pilotPositionIsKnown; }
	}

	public void SetRtlDestinationToPilot ()
	{
		if (! firmwareDoesSupportRtlDestinationSetting) {
			return;
		}

		if (! canRtlToPilot) {
			return;
		}

		SendPilotPosition();
	}

	void SendPilotPosition ()
	{
		Vector2 returnPosition;

		// Once the drone has been seen, the target is moved 0.002 from the pilot along the bearing
		// toward the drone's last seen position, rather than placed on the pilot.
		if (hasLocatedDrone) {
			var angle = OnlineMapsUtils.InitialBearingBetweenPoints(pilotPosition, lastSeenDronePosition);
			returnPosition = OnlineMapsUtils.DestinationFromStartAndBearing(pilotPosition, angle, 0.002);
		} else {
			returnPosition = pilotPosition;
		}

		Debug.Log("ReturnToPilotPosition sending current pilot position");

		var latitude = returnPosition.y;
		var longitude = returnPosition.x;
		flightComms.SetHomeLatLong(latitude, longitude);

		// Recording the sent point means the follow check measures movement from whatever was sent
		// last, pilot or home.
		lastSentRtlPosition = returnPosition;
	}

	void SendHomePosition ()
	{
		Debug.Log("ReturnToPilotPosition sending home position");

		var latitude = homePosition.y;
		var longitude = homePosition.x;
		flightComms.SetHomeLatLong(latitude, longitude);

		lastSentRtlPosition = homePosition;
	}
}
