/// <summary>
/// Five values: None plus thrust, yaw, pitch and roll, numbered 0 to 4.
/// </summary>
public enum ControlType {
	None,
	Thrust,
	Yaw,
	Pitch,
	Roll
}
