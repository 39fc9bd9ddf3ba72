/*
 * Once a second, after a five-second delay, checks whether the phone is still on the drone's Wi-Fi
 * and whether the transmitter RF link is alive, and toggles the matching warning panels. The Wi-Fi
 * panel takes priority: showing it hides the TX and low-battery panels. A static flag lets a
 * streaming GPS drone count as connected until it first reports a valid RF strength.
 */
using UnityEngine;
using UnityEngine.UI;

public class Disconnect : MonoBehaviour
{
    public GameObject droneDisconnect;
    public GameObject txDisconnect;
    public GameObject lowBatteryWarning;
    public bool isGps;

    public MavlinkFlightComms mavlinkComms;

    private static bool isWaitingForStreamingWithGpsTxConnection = false;

    private string ssidOnStart;

    void Start()
    {
        ssidOnStart = WiFiManager.GetCurrentNetworkSsid();

        InvokeRepeating("CheckWiFi", 5.0f, 1.0f);

        InvokeRepeating("CheckTX", 5.0f, 1.0f);
    }

    void CheckWiFi()
    {
        string expectedSsidPrefix = isGps ? "GPS" : "PRO";
        string currentSsid = WiFiManager.GetCurrentNetworkSsid();
        // An empty SSID is bad, and so is one that differs from the SSID at start and lacks the
        // GPS or PRO prefix. For example, starting on PRO_1 and then joining PRO_2 is still valid.
        bool invalidWifi = string.IsNullOrEmpty(currentSsid) || (currentSsid != ssidOnStart && !currentSsid.Contains(expectedSsidPrefix));
        if (invalidWifi)
        {
            droneDisconnect.SetActive(true);
            if (lowBatteryWarning)
            {
                lowBatteryWarning.SetActive(false);
            }
            if (txDisconnect)
            {
                txDisconnect.SetActive(false);
            }
        }
        else
        {
            droneDisconnect.SetActive(false);
        }
    }

    public static void SetToWaitForStreamingWithGpsTxConnection(bool doesWait)
    {
        isWaitingForStreamingWithGpsTxConnection = doesWait;
    }

    void CheckTX()
    {
        // RF strength comes from the MAVLink comms when assigned, otherwise from the JSON
        // telemetry, and any value of 1 or more counts as a link.
        int rfSignalStrength = mavlinkComms ? mavlinkComms.rfStrength : JSONInstance.GetInstance().Telemetry_RF_Strength;
        bool validRfStrength = rfSignalStrength >= 1;
        bool validTxConnection;
        if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS)
        {
            if (isWaitingForStreamingWithGpsTxConnection && validRfStrength)
            {
                isWaitingForStreamingWithGpsTxConnection = false;
            }
            validTxConnection = isWaitingForStreamingWithGpsTxConnection || validRfStrength;
        }
        else
        {
            validTxConnection = validRfStrength;
        }

        if (!validTxConnection)
        {
            // The TX panel stays hidden while the Wi-Fi panel is up or the telemetry is not valid.
            if (!droneDisconnect.activeSelf && txDisconnect && JSONInstance.GetInstance().TelemetryValid)
            {
                txDisconnect.SetActive(true);
            }
        }
        else
        {
            if (txDisconnect)
            {
                txDisconnect.SetActive(false);
            }
        }
    }
}
