using UnityEngine;

// The connected transmitter, through the Android plug-in com.pellato.ble.BluetoothLE.
// Its characteristic 2 carries the sticks and buttons: byte 2 buttons, 3 sensitivity, 4 roll, 5 pitch, 6 throttle, 7 yaw.
public class DroneBLE : MonoBehaviour
{
    private AndroidJavaClass plugin;

    void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            plugin = new AndroidJavaClass("com.pellato.ble.BluetoothLE");
        }
    }

    public bool IsFullyConnected()
    {
        return plugin != null && plugin.CallStatic<bool>("isFullyConnected");
    }

    // Byte at index of the last value received on characteristic 2 (0 when there is none).
    public int GetLastCharacteristic2Byte(int index)
    {
        byte[] value = plugin != null ? plugin.CallStatic<byte[]>("getLastCharacteristicValue", 2) : null;
        return value != null && index < value.Length ? value[index] : 0;
    }
}
