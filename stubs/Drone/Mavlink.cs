// Stand-in for the GPS drone's MAVLink over HTTP (/ajax/command.json): mavlink_message, mavlink_message_send and get_param_list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

public partial class Drone
{
	[HttpCommand("mavlink_message")]
	static object MavlinkMessage(Drone d, string[] args)
	{
		var reply = new Dictionary<string, object>();
		foreach (string name in args)
		{
			MethodInfo m;
			object message = d.mavlinkMessages.TryGetValue(name, out m) ? m.Invoke(null, new object[] { d }) : null;
			if (message != null) reply[name] = message;
		}
		return reply;
	}

	[HttpCommand("mavlink_message_send")]
	static object MavlinkMessageSend(Drone d, string[] args)
	{
		MethodInfo m;
		if (args.Length == 0 || !d.mavlinkSends.TryGetValue(args[0], out m)) { d.Log("mavlink: unknown message " + string.Join(",", args)); return null; }
		return m.Invoke(null, new object[] { d, args.Skip(1).ToArray() });
	}

	[HttpCommand("get_param_list")]
	static object GetParamList(Drone d, string[] args)
	{
		return d.Params.Where(p => args.Length == 0 || args.Contains(p.Key))
			.Select(p => new Dictionary<string, object> { { "name", p.Key }, { "value", p.Value } }).ToList();
	}

	long BootMs() { return (long)(DateTime.Now - BootTime).TotalMilliseconds; }

	static double Number(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

	[MavlinkMessage("HEARTBEAT")]
	static object Heartbeat(Drone d)
	{
		return new Dictionary<string, object>
		{
			{ "type", 2 }, { "autopilot", 3 }, { "base_mode", 81 | (d.TakeoffState > 0 ? 128 : 0) }, { "custom_mode", d.FlightMode },
			{ "system_status", d.TakeoffState > 0 ? 4 : 3 }, { "mavlink_version", 3 },
		};
	}

	[MavlinkMessage("EKF_STATUS_REPORT")]
	static object EkfStatusReport(Drone d)
	{
		return new Dictionary<string, object>
		{
			{ "flags", d.EkfFlags }, { "velocity_variance", 0.1 }, { "pos_horiz_variance", 0.1 }, { "pos_vert_variance", 0.1 },
			{ "compass_variance", 0.1 }, { "terrain_alt_variance", 0 },
		};
	}

	[MavlinkMessage("STATUSTEXT")]
	static object StatusTextMessage(Drone d)
	{
		return new Dictionary<string, object> { { "severity", 6 }, { "text", d.StatusText } };
	}

	int stampedPresses;
	long stampedMs;

	// The last Tx button event (NAMED_VALUE_INT SNAPSHOT or VIDEOTOG), stamped when TxButtonPresses moves; none before the first.
	[MavlinkMessage("NAMED_VALUE_INT")]
	static object NamedValueInt(Drone d)
	{
		if (d.TxButtonPresses == 0) return null;
		if (d.TxButtonPresses != d.stampedPresses) { d.stampedPresses = d.TxButtonPresses; d.stampedMs = d.BootMs(); }
		return new Dictionary<string, object> { { "time_boot_ms", d.stampedMs }, { "name", d.TxButton }, { "value", 1 } };
	}

	[MavlinkMessage("SYS_STATUS")]
	static object SysStatus(Drone d)
	{
		int health = 0xFFFF | (d.TxPaired ? 0x10000 : 0);
		return new Dictionary<string, object>
		{
			{ "onboard_control_sensors_present", 0x1FFFF }, { "onboard_control_sensors_enabled", 0x1FFFF }, { "onboard_control_sensors_health", health },
			{ "load", 300 }, { "voltage_battery", d.Battery * 100 }, { "current_battery", d.TakeoffState > 0 ? 800 : 50 },
			{ "battery_remaining", Math.Max(0, Math.Min(100, (d.Battery - 33) * 100 / 8)) }, { "drop_rate_comm", 0 }, { "errors_comm", 0 },
		};
	}

	// Channels 1..4 the sticks (1000..2000), channel 9 the RF strength the Tx reports (0..31).
	[MavlinkMessage("RC_CHANNELS")]
	static object RcChannels(Drone d)
	{
		var m = new Dictionary<string, object> { { "time_boot_ms", d.BootMs() }, { "chancount", 9 } };
		int[] sticks = { d.StickRoll, d.StickPitch, d.StickThrottle, d.StickYaw };
		for (int i = 1; i <= 18; i++) m["chan" + i + "_raw"] = i <= 4 ? 1500 + sticks[i - 1] : i == 9 ? d.RfStrength : 0;
		m["rssi"] = d.RfStrength * 255 / 31;
		return m;
	}

	[MavlinkMessage("ATTITUDE")]
	static object Attitude(Drone d)
	{
		const double rad = Math.PI / 180;
		// In this stub, rollspeed, pitchspeed and yawspeed stay at 0 even while the angles change,
		// unlike a real autopilot, which reports the measured rates.
		return new Dictionary<string, object>
		{
			{ "time_boot_ms", d.BootMs() }, { "roll", d.RollAngle * rad }, { "pitch", d.PitchAngle * rad }, { "yaw", d.YawAngle * rad },
			{ "rollspeed", 0 }, { "pitchspeed", 0 }, { "yawspeed", 0 },
		};
	}

	[MavlinkMessage("GPS_RAW_INT")]
	static object GpsRawInt(Drone d)
	{
		return new Dictionary<string, object>
		{
			{ "time_usec", d.BootMs() * 1000 }, { "fix_type", d.GpsSats >= 4 ? 3 : 1 }, { "lat", (long)Math.Round(d.Latitude * 1e7) },
			{ "lon", (long)Math.Round(d.Longitude * 1e7) }, { "alt", d.Altitude * 10 }, { "eph", 120 }, { "epv", 180 }, { "vel", 0 }, { "cog", 0 },
			{ "satellites_visible", d.GpsSats },
		};
	}

	[MavlinkMessage("RAW_IMU")]
	static object RawImu(Drone d)
	{
		// Only xmag follows the drone's state here; the other axes are fixed, with zacc at -1000,
		// unlike a real IMU, whose readings change with motion and noise.
		return new Dictionary<string, object>
		{
			{ "time_usec", d.BootMs() * 1000 }, { "xacc", 0 }, { "yacc", 0 }, { "zacc", -1000 }, { "xgyro", 0 }, { "ygyro", 0 }, { "zgyro", 0 },
			{ "xmag", d.Magnetometer }, { "ymag", 0 }, { "zmag", 0 },
		};
	}

	[MavlinkMessage("SCALED_PRESSURE")]
	static object ScaledPressure(Drone d)
	{
		return new Dictionary<string, object>
		{
			{ "time_boot_ms", d.BootMs() }, { "press_abs", 1013.25 - d.Altitude / 100.0 * 0.12 }, { "press_diff", 0 }, { "temperature", 2000 },
		};
	}

	[MavlinkMessage("VFR_HUD")]
	static object VfrHud(Drone d)
	{
		// In this stub, airspeed, groundspeed and climb stay at 0 even as altitude or position
		// change; a flying drone reports its measured speeds.
		return new Dictionary<string, object>
		{
			{ "airspeed", 0 }, { "groundspeed", 0 }, { "heading", (d.YawAngle % 360 + 360) % 360 }, { "throttle", d.Throttle },
			{ "alt", d.Altitude / 100.0 }, { "climb", 0 },
		};
	}

	// PARAM_SET,target_system,target_component,NAME,value
	[MavlinkSend("PARAM_SET")]
	static object ParamSet(Drone d, string[] args)
	{
		d.Params[args[2]] = Number(args[3]);
		return new Dictionary<string, object> { { "name", args[2] }, { "value", d.Params[args[2]] } };
	}

	// SET_MODE,target_system,base_mode,custom_mode
	[MavlinkSend("SET_MODE")]
	static object SetMode(Drone d, string[] args)
	{
		d.FlightMode = (int)Number(args[2]);
		return new Dictionary<string, object> { { "custom_mode", d.FlightMode } };
	}

	// COMMAND_INT,target_system,target_component,frame,command,current,autocontinue,param1..4,x,y,z; 179 = DO_SET_HOME (x, y in 1e-7 degrees)
	[MavlinkSend("COMMAND_INT")]
	static object CommandInt(Drone d, string[] args)
	{
		int command = (int)Number(args[3]);
		if (command == 179)
		{
			d.HomeLatitude = Number(args[10]) / 1e7;
			d.HomeLongitude = Number(args[11]) / 1e7;
			d.HomeSet = true;
		}
		return new Dictionary<string, object> { { "command", command }, { "result", command == 179 ? 0 : 3 } };
	}

	// NAMED_VALUE_INT,time_boot_ms,NAME,value; VNOTIFY makes the Tx beep.
	[MavlinkSend("NAMED_VALUE_INT")]
	static object NamedValueIntSend(Drone d, string[] args)
	{
		if (args[1] == "VNOTIFY") d.TxBeeps++;
		return new Dictionary<string, object> { { "name", args[1] }, { "value", (int)Number(args[2]) } };
	}
}
