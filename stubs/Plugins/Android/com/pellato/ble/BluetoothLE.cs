// Stand-in for the Java BLE plug-in com.pellato.ble.BluetoothLE: the phone finds and connects to a transmitter only when one is in range (set by the host or a test).
namespace com.pellato.ble
{
	public class BluetoothLE
	{
		// The transmitter in range: the value it sends on characteristic 2 (bytes 2..7 buttons, sensitivity, roll, pitch, throttle, yaw). null = none.
		public static byte[] transmitter;

		static bool enabled, host, found, connected;

		public static void initialise(bool enable)
		{
			enabled = enable;
			if (!enable) host = found = connected = false;
		}

		public static void enableHost()
		{
			host = enabled;
		}

		// A scan as host finds the transmitter in range and connects to it.
		public static void enableScanning(bool enable)
		{
			if (enable && host && transmitter != null) found = connected = true;
		}

		public static bool isFound()
		{
			return found;
		}

		public static bool isFullyConnected()
		{
			if (transmitter == null) connected = false;
			return connected;
		}

		public static byte[] getLastCharacteristicValue(int characteristic)
		{
			return characteristic == 2 && isFullyConnected() ? (byte[])transmitter.Clone() : null;
		}
	}
}
