/*
 * Shows exactly one of four HUD roots on start, chosen by the drone name in DroneSelect.selection;
 * any unrecognized name falls back to defaultUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDSwitch : MonoBehaviour 
{

	public GameObject defaultUI;
	public GameObject proSeriesUI;
	public GameObject hoverRacerSquareUI;
	public GameObject nanoUI;

    void Start () 
    {

		// Every branch sets all four objects, so the result does not depend on how they were left
		// in the scene.
		if(DroneSelect.selection == "ProVideoSeries")
		{
			hoverRacerSquareUI.SetActive(false);
			defaultUI.SetActive(false);
			nanoUI.SetActive(false);
			proSeriesUI.SetActive(true);
			
		}

		else if(DroneSelect.selection == "HoverRacer")
		{
			defaultUI.SetActive(false);
			proSeriesUI.SetActive(false);
			nanoUI.SetActive(false);
			hoverRacerSquareUI.SetActive(true);
		}

		else if(DroneSelect.selection == "Nano")
		{
			defaultUI.SetActive(false);
			proSeriesUI.SetActive(false);
			hoverRacerSquareUI.SetActive(false);
			nanoUI.SetActive(true);
		}

		else
		{
			defaultUI.SetActive(true);
			proSeriesUI.SetActive(false);
			nanoUI.SetActive(false);
			hoverRacerSquareUI.SetActive(false);
		}

    }

}
