/*
 * Handles a click by resetting the scene's DroneSelect. When failSafe is set, it also plays the
 * paired sound if an audio controller exists, stops the DroneLED effects and starts its pair
 * flash, then clears failSafe so this runs once per setting.
 */
using UnityEngine;
using UnityEngine.EventSystems;





public class Reset : MonoBehaviour, IPointerClickHandler
{
    DroneLED droneLED;
    public bool failSafe;

    void Start()
    {
        droneLED = FindObjectOfType<DroneLED>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {

        DroneSelect d = FindObjectOfType<DroneSelect>();
        d.Reset();

        if (failSafe == true)
        {
            if (FindObjectOfType<TXAudioController>() != null)
            {
                FindObjectOfType<TXAudioController>().gSfxPaired();
            }
            droneLED.StopAllTheThings();
            droneLED.PairFlash();
            failSafe = false;
        }
    }
}
