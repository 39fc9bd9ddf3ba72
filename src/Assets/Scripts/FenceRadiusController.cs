using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

[System.Serializable]
public class FenceRadius
{
	public string name;
	public int value;
}

public class FenceRadiusController : MonoBehaviour
{	
	
	// http://192.168.99.1/ajax/command.json?command1=get_param_list(FENCE_RADIUS)

	private enum ENotificationState
	{
		None,			// Shown when EKF is bad or drone is on the ground
		Approaching,	// Drone is within 10m of the fence
		Limit,			// Drone is within 5m of the fence
		Outside,		// Drone is outside fence
	}

	public GameObject settingGameObject;
	public GameObject rootNotificationGameObject;
	public GameObject approachingFenceNotificationGameObject;
	public GameObject limitFenceNotificationGameObject;
	public GameObject outsideFenceNotificationGameObject;
	
	public NotificationQueue notificationQueue;
	
	public TextMeshProUGUI debuggingText;
	public MavlinkFlightComms mavlinkFlightComms;

	/// <summary>
	/// These are static, so the values are shared by all instances and carry over when a new
	/// controller starts.
	/// </summary>
	private static int radiusInTensOfFeet = 25; // adjusted in steps of 5
	// With the duel stage zoom the max altitude is around 39.
	private static int altitudeInTensOfFeet = 25;
	private IFenceRadiusSetting setting;
	
	private JSONInstance jsonManager = null;
	
	private bool fenceWasActive = false;
	private InflightMapController mapController;
	
	private ENotificationState notificationState = ENotificationState.None;
	public int? straightLineDistanceCm { get; private set; }

	private void Start()
	{
		mapController = FindObjectOfType<InflightMapController>();
		setting = settingGameObject.GetComponent<IFenceRadiusSetting>();
		jsonManager = JSONInstance.GetInstance();

		// On StreamingGPS, CheckRadius starts only after the fence has been fetched. This keeps
		// the default of 25 from being sent first.
		if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS)
			StartCoroutine(GetFence());
		else
		{
			radiusInTensOfFeet = 25;
			InvokeRepeating("CheckRadius", 0, 1);
		}
	}
	private IEnumerator GetFence()
	{
		// We check the radius in mavlink
		WWW www = new WWW(getFence);
		
		yield return www;
		
		string reply = www.text;
		fenceRadiusJson = reply.Trim();
		
		// Drops the first and last characters. Replies of two characters or fewer are passed on
		// unchanged.
		if (fenceRadiusJson.Length > 2)
			fenceRadiusJson = fenceRadiusJson.Substring(1, fenceRadiusJson.Length-2);		
		
		ParseMavlinkParam(fenceRadiusJson);
	}
	
	private void ParseMavlinkParam(string json)
	{
		FenceRadius fenceRadius = JsonUtility.FromJson<FenceRadius>(json);
		
		// No radius in the reply: the setting's value is sent as it is
		if (fenceRadius != null)
		{
			fenceValue = fenceRadius.value;
			
			// We convert this into tens of feet so that we can multiply and divide it by 5 easily
			radiusInTensOfFeet = Mathf.RoundToInt(fenceValue/3.048f);
			SetFenceAltitude();

			setting.SetValue(radiusInTensOfFeet);
		}
		
		// Forces the first CheckRadius call to send, even if the value matches.
		lastSentValue = -1;
		
		InvokeRepeating("CheckRadius", 0, 1);
	}
	
	static string getFence { get { return DroneConnection.httpPrefix + "ajax/command.json?command1=get_param_list(FENCE_RADIUS)"; } }
	
	private int fenceValue;
	
	int lastSentValue = -1;
	
	string fenceRadiusJson;
	
	private void Update()
	{
		bool isDroneLanded = jsonManager.Telemetry_TakeoffState == 0;
		bool isEkfStatusOk = mavlinkFlightComms ? mavlinkFlightComms.ekfStatusIsGood : (jsonManager.Telemetry_GPS_NumSats >= 5);
		bool shouldBeInteractable = jsonManager.isSocketConnected && isDroneLanded && isEkfStatusOk;
		
		setting.SetInteractable(shouldBeInteractable);
		
		// The setting is read every frame, so any value not pushed into it with SetValue is
		// overwritten here.
		radiusInTensOfFeet = setting.GetValue();
		
		SetFenceAltitude();
		
		UpdateNotifications();
	}
	
	private void SetFenceAltitude()
	{
		if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS)
		{
			// Integer division applies here: a radius of 25 gives 12, and a radius of 100 gives
			// 50, which is capped to 39.
			altitudeInTensOfFeet = Mathf.Min(radiusInTensOfFeet / 2, 39);
		}
		else
		{
			altitudeInTensOfFeet = radiusInTensOfFeet;
		}
	}
	
	private void CheckRadius()
	{
		if (!jsonManager.isSocketConnected)
		{
			lastSentValue = -1;		// Will force a send on next value when we're next connected (even if value hasn't changed)
			fenceWasActive = false;
		}
		else if (radiusInTensOfFeet != lastSentValue)
		{
			// Send the new setting if the user has changed it
			if (mavlinkFlightComms)
				mavlinkFlightComms.SetFenceRadiusAndAltitude(radiusInTensOfFeet, altitudeInTensOfFeet);
			else
				jsonManager.Call_setFenceRadius(radiusInTensOfFeet);
			
			lastSentValue = radiusInTensOfFeet;
		}
	}
	
	private void UpdateNotifications()
	{
		JSONInstance json = JSONInstance.GetInstance();
		
		int droneHeightCm = json.Telemetry_Altitude;
		// For example, 25 × 304.8 = 7620 cm.
		int fenceToleranceCm = Mathf.RoundToInt(radiusInTensOfFeet * 304.8f);

		int distanceFromFenceCentreCm = 0;
		int proximityToleranceCm = 0;
		
		bool isEkfStatusOk = mavlinkFlightComms ? mavlinkFlightComms.ekfStatusIsGood : (json.Telemetry_GPS_NumSats >= 5);

		bool doesFenceExist;
		
		if (json.isSocketConnected && isEkfStatusOk && mapController.fenceCentreIsSet)
		{
			Vector2 latLon = new Vector2(json.Telemetry_GPS_LON, json.Telemetry_GPS_LAT);
			Vector2 fenceCentre = mapController.fenceCentrePosition;

			const float MapUnitToCm = 100000.0f;
			
			distanceFromFenceCentreCm = Mathf.RoundToInt((float)OnlineMapsUtils.DistanceBetweenPointsD (latLon, fenceCentre) * MapUnitToCm);

			straightLineDistanceCm = (int)new Vector2(distanceFromFenceCentreCm, droneHeightCm).magnitude;
			
			// At any given time, the drone distance to the centre is the largest of the height/ground distance
			proximityToleranceCm = Mathf.Max(droneHeightCm, distanceFromFenceCentreCm);
			
			// Notifications are only needed in takeoff states 1 and 2
			doesFenceExist = (json.Telemetry_TakeoffState == 1 || json.Telemetry_TakeoffState == 2);
		}
		else
		{
			straightLineDistanceCm = null;
			doesFenceExist = false;
		}
		
		// Debug
		if (debuggingText)
		{
			float droneHeightFeet = droneHeightCm * 0.0328084f;
			float groundDistanceFeet = distanceFromFenceCentreCm * 0.0328084f;
			debuggingText.text = 
				string.Format("Debug -\u000C" + 
				              "enceCentreIsSet: {0}\n"+
				              "Gound distance: {1} ft\n"+
				              "Height: {2} ft",
				              mapController.fenceCentreIsSet,
				              groundDistanceFeet,
				              droneHeightFeet
				              );
		}
		
		if (doesFenceExist)
		{
			int distanceToFenceCm = fenceToleranceCm - proximityToleranceCm;
			
			// On the first active frame the previous state is None, so only Outside can be set.
			if (fenceWasActive == false)
			{
				if (distanceToFenceCm <= 0)
					notificationState = ENotificationState.Outside;
			}
			else
			{
				// Use different threshold for staying outside fence to prevent messages on/off boundary
				if (notificationState == ENotificationState.Outside)
				{
					// Leaving Outside needs a positive margin and always goes to Limit first.
					if (distanceToFenceCm > 0)
						notificationState = ENotificationState.Limit;
				}
				else
				{
					if (distanceToFenceCm < 500)
						notificationState = ENotificationState.Limit;
					else if (distanceToFenceCm < 1000)
						notificationState = ENotificationState.Approaching;
					else
						notificationState = ENotificationState.None;
				}
			}
		}
		else
		{
			notificationState = ENotificationState.None;
		}
		
		fenceWasActive = doesFenceExist;
		
		GameObject[] notificationObjects = { approachingFenceNotificationGameObject, limitFenceNotificationGameObject, outsideFenceNotificationGameObject };
		// This relies on the enum order matching the array order. None gives −1, which hides all
		// three.
		int notificationIdx = (int)notificationState - 1;
		
		for (int i = 0; i < notificationObjects.Length; i++)
		{
			bool isObjectActive = (i == notificationIdx);
			notificationObjects[i].SetActive(isObjectActive);
		}

		if (notificationState == ENotificationState.None)
		{
			notificationQueue.Remove(rootNotificationGameObject);
		}
		else
		{
			notificationQueue.Add(rootNotificationGameObject, 60);
		}
	}

	public void HasChangedRadiusSlider()
	{
		if (mavlinkFlightComms)
			mavlinkFlightComms.hasChangedSliderValue = true;
	}
}
