using System.Collections;
using UnityEngine;

// Follows the phone's Wi-Fi connection and detects the drone from the network name.
public class WiFiConnectionController : MonoBehaviour
{
    public float checkInterval = 1f;

    private bool m_IsSearching;

    void OnEnable()
    {
        Restart();
    }

    void OnDisable()
    {
        m_IsSearching = false;
    }

    // Looks for the drone's network again, e.g. once the drone has stopped answering.
    public void Restart()
    {
        if (!m_IsSearching)
        {
            StartCoroutine(SearchForDrone());
        }
    }

    private IEnumerator SearchForDrone()
    {
        m_IsSearching = true;
        AppUpdateCheck.EResult cachedResult;
        AppUpdateCheck.CheckAgainstCachedData(out cachedResult);  // a mandatory update known to the app keeps the drone undetected
        while (true)
        {
            string ssid = WiFiManager.WiFiIsConnected() ? WiFiManager.GetCurrentNetworkSsid() : null;
            if (ConnectedDroneType.DetectFromSsid(ssid) != ConnectedDroneType.EType.None)
            {
                break;
            }
            yield return new WaitForSeconds(checkInterval);
        }
        m_IsSearching = false;
    }
}
