/*
 * Each frame, enables and shows the button only while the phone is on a Wi-Fi network whose name
 * passes the filter below; otherwise disables and hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImportButtonController : MonoBehaviour
{
    void Update()
    {
        string ssid = null;
        if(WiFiManager.WiFiIsConnected())
        {
            ssid = WiFiManager.GetCurrentNetworkSsid();
        }

        // Passes only a non-empty name holding either listed substring and no double underscore.
        if(!string.IsNullOrEmpty(ssid) && (ssid.Contains("ALVORIO") || ssid.Contains("PRO")) && !ssid.Contains("__"))
        {
            GetComponent<Button>().interactable = true;
            foreach (Graphic graphic in GetComponentsInChildren<Graphic>()) graphic.enabled = true;
        }
        else
        {
            GetComponent<Button>().interactable = false;
            foreach (Graphic graphic in GetComponentsInChildren<Graphic>()) graphic.enabled = false; // hidden, not made inactive: Update must go on
        }
    }
}
