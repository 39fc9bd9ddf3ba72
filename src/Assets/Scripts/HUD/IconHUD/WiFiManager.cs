/*
 * Each public call goes through CallPlugin, which on Android calls the static Java method of the
 * same name. On other platforms it returns the given fallback or does nothing. The Java class
 * handle is created on the first Android call and reused after that.
 */
using UnityEngine;

// Wraps the phone's Wi-Fi and network state plug-in (Java class com.pellato.wifimanager.WiFiManager on Android).
public static class WiFiManager
{
    const string pluginClassName = "com.pellato.wifimanager.WiFiManager";

    static AndroidJavaClass plugin;

    /// <summary>
    /// This also creates the plug-in class on first use, so every plug-in call must check this
    /// before it touches plugin.
    /// </summary>
    static bool IsAndroid
    {
        get
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return false;
            }
            if (plugin == null)
            {
                plugin = new AndroidJavaClass(pluginClassName);
            }
            return true;
        }
    }

    /// <summary>
    /// On other platforms the fallback is returned without any Java call; for example,
    /// WiFiIsConnected returns false and GetModel returns an empty string.
    /// </summary>
    static T CallPlugin<T>(string methodName, T valueOffAndroid)
    {
        return IsAndroid ? plugin.CallStatic<T>(methodName) : valueOffAndroid;
    }

    static void CallPlugin(string methodName)
    {
        if (IsAndroid)
        {
            plugin.CallStatic(methodName);
        }
    }

    // The name of the Wi-Fi network the phone is on, or null when it is on none.
    public static string GetCurrentNetworkSsid()
    {
        return CallPlugin<string>("getCurrentNetworkSsid", null);
    }

    public static bool WiFiIsConnected()
    {
        return CallPlugin<bool>("wifiIsConnected", false);
    }

    public static bool UsingMobileData()
    {
        return CallPlugin<bool>("usingMobileData", false);
    }

    public static bool IsInFlightMode()
    {
        return CallPlugin<bool>("isInFlightMode", false);
    }

    public static string GetManufacturer()
    {
        return CallPlugin<string>("getManufacturer", string.Empty);
    }

    public static string GetModel()
    {
        return CallPlugin<string>("getModel", string.Empty);
    }

    public static void ShowOsWiFiSettings()
    {
        CallPlugin("showOsWiFiSettings");
    }

    public static void ShowAndroidDataRoamingSettings()
    {
        CallPlugin("showAndroidDataRoamingSettings");
    }
}
