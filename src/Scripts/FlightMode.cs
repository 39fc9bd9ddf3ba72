/*
 * Holds a set of flight features that Control reads and toggles; each value is a distinct power of
 * two, so several combine in one field.
 */
using System;

public class FlightMode {
	
	public FlightMode() {
	}

	[Flags]
	public enum Feature {
		Angle = 1,
		Horizon = 2,
		Magnetometer = 4,
		Barometer = 8,
		GPSHome = 16,
		GPSHold = 32,
		Headfree = 64,
		Autotune = 128,
		Passthrough = 256,
		Sonar = 512,
		Failsafe = 1024
	}

	Feature features;

	internal bool IsSet(Feature feature) {
		return (features & feature) == feature;
	}
	
	internal void Enable(Feature feature) {
		features |= feature;
	}
	
	internal void Disable(Feature feature) {
		features = features & ~feature;
	}
}
