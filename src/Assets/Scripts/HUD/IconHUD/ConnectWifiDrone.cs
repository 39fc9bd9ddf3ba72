using UnityEngine;
using UnityEngine.UI;

// The offline panel: shows which Wi-Fi network the phone is on while the user connects it to the drone.
public class ConnectWifiDrone : MonoBehaviour
{
    public Text networkNameText;
    public GameObject noWiFiMessage;

    // Looking for the drone again only makes sense while the phone is on a Wi-Fi network.
    public bool canRestart
    {
        get { return WiFiManager.WiFiIsConnected(); }
    }

    public void RefreshUIState()
    {
        bool isConnected = WiFiManager.WiFiIsConnected();
        if (networkNameText)
        {
            networkNameText.text = isConnected ? WiFiManager.GetCurrentNetworkSsid() : string.Empty;
        }
        if (noWiFiMessage)
        {
            noWiFiMessage.SetActive(!isConnected);
        }
    }
}
