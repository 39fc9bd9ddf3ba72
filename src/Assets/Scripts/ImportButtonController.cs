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

        if(!string.IsNullOrEmpty(ssid) && (ssid.Contains("ALVORIO") || ssid.Contains("PRO")) && !ssid.Contains("__"))
        {
            GetComponent<Button>().interactable = true;
        }
        else
        {
            GetComponent<Button>().interactable = false;
            gameObject.SetActive(false);
        }
    }
}
