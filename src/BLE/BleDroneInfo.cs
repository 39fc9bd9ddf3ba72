// A transmitter seen by the BLE plug-in (ConnectController and ConnectedBLEController only keep empty slots).
public class BleDroneInfo
{
}
