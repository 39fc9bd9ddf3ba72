using UnityEngine;

// The phone's side of the BLE link: switches Bluetooth LE on as host (central) and scans for the transmitter,
// through the Android plug-in com.pellato.ble.BluetoothLE.
public class ConnectBLE : MonoBehaviour
{
    private AndroidJavaClass plugin;

    void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            plugin = new AndroidJavaClass("com.pellato.ble.BluetoothLE");
        }
    }

    public void InitBLE(bool enable)
    {
        if (plugin != null)
        {
            plugin.CallStatic("initialise", enable);
        }
    }

    public void EnableHost()
    {
        if (plugin != null)
        {
            plugin.CallStatic("enableHost");
        }
    }

    public void EnableScanning(bool enable)
    {
        if (plugin != null)
        {
            plugin.CallStatic("enableScanning", enable);
        }
    }

    public bool Found()
    {
        return plugin != null && plugin.CallStatic<bool>("isFound");
    }
}
