// Stand-in for the Android plug-in com.pellato.wifimanager.WiFiManager (OS Wi-Fi and phone state): answers from the phone's state, which the host sets.
using System;

namespace com.pellato.wifimanager
{
	public class WiFiManager
	{
		public static string Ssid = "";
		public static bool Connected;
		public static bool MobileData;
		public static bool FlightMode;
		public static string Manufacturer = "";
		public static string Model = "";

		public static string getCurrentNetworkSsid()
		{
			return Connected ? Ssid : null;
		}

		public static bool wifiIsConnected()
		{
			return Connected;
		}

		public static bool usingMobileData()
		{
			return MobileData;
		}

		public static bool isInFlightMode()
		{
			return FlightMode;
		}

		public static string getManufacturer()
		{
			return Manufacturer;
		}

		public static string getModel()
		{
			return Model;
		}

		public static void showOsWiFiSettings()
		{
			Console.WriteLine("open: android.settings.WIFI_SETTINGS");
		}

		public static void showAndroidDataRoamingSettings()
		{
			Console.WriteLine("open: android.settings.DATA_ROAMING_SETTINGS");
		}
	}
}
