/*
 * Restores the remembered drone 0.1 s after start, passing the static SetCurrentDrone name to the
 * DroneSelector on this object and to the scene's DroneCarousel.
 */
using UnityEngine;

public class LastSelectedDrone : MonoBehaviour 
{
	public static string SetCurrentDrone = "Nano";
	public string[] drones;
	 
	void Start()
	{
		Invoke("GetCurrentDrone", 0.1f);	
	}

	public void GetCurrentDrone()
	{
		var drone = SetCurrentDrone;

		Debug.Log("SETTING LAST SELECTED: " + drone);

		GetComponent<DroneSelector>().SelectDefault(drone);

		DroneCarousel carousel = FindObjectOfType<DroneCarousel>();
		carousel.SelectDrone(drone);
	}


	 
}
