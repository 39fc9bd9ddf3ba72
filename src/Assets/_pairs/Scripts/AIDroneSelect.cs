/*
 * On start, activates the AI drone and its matching recording object for the name held in
 * DroneSelect.selection. Both arrays are indexed in parallel: Nano 0, Stunt 1, ProVideoSeries 2,
 * MiniVideo 3, WifiVideoStreaming 4, HoverRacer 5. Each array therefore needs at least six entries
 * in that order.
 */
using UnityEngine;

public class AIDroneSelect : MonoBehaviour 
{

	public GameObject[] AIDrones;
	public GameObject[] AIDroneRecording;
	
	// Use this for initialization
	void Start () 
	{
		// A name that matches none of the six leaves every AI drone in its existing state.
		if (DroneSelect.selection == "Nano")
		{
			AIDrones[0].SetActive (true);
			AIDroneRecording[0].SetActive(true);
		}
		
		if (DroneSelect.selection == "Stunt")
		{
			AIDrones[1].SetActive (true);
			AIDroneRecording[1].SetActive(true);
		}
		
		if (DroneSelect.selection == "ProVideoSeries")
		{
			AIDrones[2].SetActive (true);
			AIDroneRecording[2].SetActive(true);
		}
		
		if (DroneSelect.selection == "MiniVideo")
		{
			AIDrones[3].SetActive (true);
			AIDroneRecording[3].SetActive(true);
		}
		
		if (DroneSelect.selection == "WifiVideoStreaming")
		{
			AIDrones[4].SetActive (true);
			AIDroneRecording[4].SetActive(true);
		}
		
		if (DroneSelect.selection == "HoverRacer")
		{
			AIDrones[5].SetActive (true);
			AIDroneRecording[5].SetActive(true);
		}	
	}
}
