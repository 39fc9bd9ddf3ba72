using UnityEngine;
using System.Collections;

public class FirmwareUpdateCheck : MonoBehaviour
{
	public CanvasGroup group;
	public GameObject checking;
	public FirmwareUpdateController ota;
	public string level;

	private MainMenuController mmController;

	private void OnEnable()
	{
		mmController = FindObjectOfType<MainMenuController>();
		StartCheck();
	}

	private void OnDisable()
	{
		StopCheck();
	}

	private void StartCheck()
	{
		StartCoroutine(DoCheck());
	}

	private void StopCheck()
	{
		StopAllCoroutines();
	}
	
	public static bool DroneSvnVersionIsValid()
	{
		JSONInstance json = JSONInstance.GetInstance();
		
		// If the telemetry is invalid obviously we don't know what version the drone is running. Returns false.
		if (!json.TelemetryValid)
			return(false);
		
		// The versions 256 and 512 are "ghost" versions returned sometimes randomly during flight. Returns false.
		if(json.Telemetry_DroneSvnVersion < 1
		   || json.Telemetry_DroneSvnVersion == 256
		   || json.Telemetry_DroneSvnVersion == 512)
		   return(false);
		
		return(true);
	}
	
	public static bool DroneSvnVersionIsKnown()
	{
		JSONInstance json = JSONInstance.GetInstance();
		
		// If the telemetry is invalid obviously we don't know what version the drone is running. Returns false.
		if (!json.TelemetryValid)
			return(false);
		
		// The versions 256 and 512 are "ghost" versions returned sometimes randomly during flight. Returns false.
		if(json.Telemetry_DroneSvnVersion == 256 || json.Telemetry_DroneSvnVersion == 512)
		   return(false);
		
		return(true);
	}

	private IEnumerator DoCheck()
	{
		JSONInstance json = JSONInstance.GetInstance();

		json.Call_getTelemetryData();
		
		// Timeout prevents it getting stuck here 
		int nAttempts = 15;		
		
		// Wait for valid data
		while (nAttempts-- > 0 && DroneSvnVersionIsValid() == false)
		{
			Debug.Log (json.Telemetry_DroneSvnVersion);

			json.Call_getTelemetryData();
			yield return new WaitForSeconds(1.25f);
			Debug.Log ("FIRMWARE VERSION CHECK waiting. Current="+json.Telemetry_DroneSvnVersion+" Wanted="+ota.versionNumber);
			
			group.alpha = 1f;
			group.interactable = true;
			group.blocksRaycasts = true;
			checking.SetActive(true);
		}
		
		Debug.Log ("FIRMWARE VERSION CHECK Current="+json.Telemetry_DroneSvnVersion+" Wanted="+ota.versionNumber);
		 
		if (DroneSvnVersionIsValid() == false)
		{
			Debug.Log ("FIRMWARE VERSION CHECK TIMEOUT!");
			gameObject.SetActive(false);
		}
		else if (json.Telemetry_DroneSvnVersion >= ota.versionNumber)
		{
			gameObject.SetActive(false);
			MainMenuController.fwUpdateComplete = true;
		}
		else
		{
			ota.gameObject.SetActive(true);
			
			group.alpha = 1f;
			group.interactable = true;
			group.blocksRaycasts = true;
			checking.SetActive(false);
		}
	}
}
