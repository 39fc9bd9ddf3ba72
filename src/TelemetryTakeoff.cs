/// <summary>
/// Values of JSONInstance.Telemetry_TakeoffState (0 = landed).
/// </summary>
public enum TelemetryTakeoff
{
	ArmedForFlight = 1,
	Flying = 2
}
