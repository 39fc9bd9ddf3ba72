/*
 * Shows the stats panel for the selected drone. SwapStats picks an entry from drones by index.
 * FadeAndSwap fades the CanvasGroup on this object out, swaps texts and images while hidden, then
 * fades back in. The drone shown last is kept, so SwapStatsFromGuards can redraw it with the
 * current guard setting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DroneSelectionCanvas : MonoBehaviour
{

    public DroneSelectionData[] drones;

    public Text speed;
    public Text weight;
    public Text range;
    public Text thrust;
    public Text engine;
    public Text battery;
    public Text descriptionText;
    public Image callsignImage;
    public Image dronePlan;
    public Image callSignBar;

    private GuardToggleButton guardToggleButton;

    public GameObject guardsButton;

    private DroneSelectionData currentDrone;

    void Start()
    {
        guardToggleButton = FindObjectOfType<GuardToggleButton>();
    }

    public void SwapStats(int i)
    {
        DroneSelectionData ds = drones[i];

        StartCoroutine(FadeAndSwap(ds));
    }

    IEnumerator FadeAndSwap(DroneSelectionData ds)
    {
        // The callsign sprite and bar colour change at once, before the fade, so they switch while
        // the old stats are still showing.
        callsignImage.sprite = ds.callsign;
        callSignBar.color = ds.callSignBarColour;
        float alpha = 1;
        // Alpha drops by 4 per second, about 0.25 s out and 0.25 s in. It can overshoot below 0,
        // hence the explicit set to 0 afterwards.
        while (alpha > 0)
        {
            alpha -= 4 * Time.deltaTime;
            GetComponent<CanvasGroup>().alpha = alpha;
            yield return null;
        }
        GetComponent<CanvasGroup>().alpha = 0;

        string shownSpeed = ds.speed;
        string shownThrust = ds.thrust;
        string shownWeight = ds.weight;
        // With guards disabled, every drone except the one named Hover Racer shows its
        // speedGuards, thrustGuards and weightGuards values; otherwise the plain values stay.
        if (DroneSelect.guardsEnabled == false && ds.name != "Hover Racer")
        {
            shownSpeed = ds.speedGuards;
            shownThrust = ds.thrustGuards;
            shownWeight = ds.weightGuards;
        }
        else if (DroneSelect.guardsEnabled == true && ds.name != "Hover Racer")
        {
            shownSpeed = ds.speed;
            shownThrust = ds.thrust;
            shownWeight = ds.weight;
        }

        speed.text = shownSpeed;
        weight.text = shownWeight;
        range.text = ds.range;
        thrust.text = shownThrust;
        engine.text = ds.engine;
        battery.text = ds.battery;
        dronePlan.sprite = ds.dronePlan;
        descriptionText.text = ds.description;

        // A drone with permGuardsOff hides the guards button; any other drone shows it again.
        if (ds.permGuardsOff == true)
        {
            guardsButton.SetActive(false);
        }
        else if (ds.permGuardsOff == false)
        {
            guardsButton.SetActive(true);
        }

        currentDrone = ds;

        while (alpha < 1)
        {
            alpha += 4 * Time.deltaTime;
            GetComponent<CanvasGroup>().alpha = alpha;
            yield return null;
        }
        GetComponent<CanvasGroup>().alpha = 1;

        // The medal lookup runs only after the fade-in ends, and uses the drone's selectionName.
        if (FindObjectOfType<PilotWings>() != null)
        {
            FindObjectOfType<PilotWings>().LookForMedalWithSelectionString(ds.selectionName);
        }
    }

    public void SwapStatsFromGuards()
    {
        StartCoroutine(FadeAndSwap(currentDrone));
    }
}
