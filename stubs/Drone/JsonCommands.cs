// Stand-in for the drone's JSON command socket (TCP 8080): telemetry, device parameters, SD card lists and downloads, camera and Wi-Fi settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

public partial class Drone
{
	static Dictionary<string, object> Reply(string type, int status)
	{
		return new Dictionary<string, object> { { "type", type }, { "status", status } };
	}

	static int Int(Dictionary<string, object> request, string key)
	{
		object v;
		return request.TryGetValue(key, out v) && v != null ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;
	}

	[JsonCommand("heartbeat")]
	static object Heartbeat(Drone d, Dictionary<string, object> request)
	{
		d.Heartbeats++;
		return null;
	}

	[JsonCommand("getdeviceparameter")]
	static object GetDeviceParameter(Drone d, Dictionary<string, object> request)
	{
		DateTime now = DateTime.Now;
		return new Dictionary<string, object>
		{
			{ "type", "get_device_parameter_response" }, { "year", now.Year }, { "month", now.Month }, { "day", now.Day },
			{ "hour", now.Hour }, { "min", now.Minute }, { "sec", now.Second }, { "timezone", d.ClockSetTo },
			{ "batterylevel", d.Battery }, { "wifichannel", d.WifiChannel }, { "ssid", d.Ssid }, { "pwd", d.WifiPassword },
			{ "wifimode", d.WifiMode }, { "tx_retry", 0 }, { "powerfrequency", 50 }, { "gsensor_sensitivity", 0 },
			{ "fwversion", d.FirmwareVersion.PadRight(16).Substring(0, 16) + d.FirmwareDate }, { "iqversion", 0 },
		};
	}

	int telemetryCount;

	[JsonCommand("getflightdata")]
	static object GetFlightData(Drone d, Dictionary<string, object> request)
	{
		byte[] data = d.Model == "2017" ? d.Data2017() : d.Data2016();
		d.PhotoTaken = false;
		return new Dictionary<string, object>
		{
			{ "type", "get_flight_data_response" }, { "photo_count", d.PhotoCount }, { "video_count", d.VideoCount },
			{ "data", data }, { "gps", d.Gps() }, { "nav", new byte[4] },
		};
	}

	int Byte10() { return (TakeoffState & 3) | (Recording ? 0x04 : 0) | ((RfStrength & 0x1f) << 3); }

	// 2016/Pro and GPS layout: 12 bytes; the version bytes 5..6 take turns (versions, drone SVN, Tx SVN).
	byte[] Data2016()
	{
		var data = new byte[12];
		int versionType = telemetryCount++ % 3;
		bool gps = Model == "gps";
		data[1] = (byte)((HeadfreeMode ? 1 : 0) | (PosHoldMode ? 2 : 0) | ((MagCalibrationStage & 3) << 2) | (versionType << 4));
		data[2] = (byte)Buttons;
		Put16(data, 3, Magnetometer, gps);
		int version = versionType == 0 ? DroneVersion + TxVersion * 256 : versionType == 1 ? DroneSvnVersion : TxSvnVersion;
		Put16(data, 5, version, false);
		data[7] = (byte)((Battery & 0x3f) | (ReturnToHome ? 0x40 : 0));
		Put16(data, 8, Altitude, gps);
		data[10] = (byte)Byte10();
		data[11] = (byte)data.Take(11).Sum(b => b);
		return data;
	}

	// 2017 layout: 13 bytes, the drone's SVN version in bytes 11..12.
	byte[] Data2017()
	{
		var data = new byte[13];
		data[1] = (byte)(((Throttle & 0x0f) << 4) | ((BatteryState & 3) << 2) | (Sensitivity & 3));
		data[2] = (byte)((PhotoTaken ? 0x20 : 0) | (UpsideDownFailsafe ? 0x10 : 0) | (NoInputFailsafe ? 0x08 : 0) | (PacketLossFailsafe ? 0x04 : 0) | (SensorCalibration ? 0x02 : 0) | (TxPaired ? 0x01 : 0));
		data[4] = (byte)RollAngle;
		data[5] = (byte)PitchAngle;
		data[6] = (byte)YawAngle;
		data[7] = (byte)(Battery & 0x3f);
		Put16(data, 8, Altitude, false);
		data[10] = (byte)Byte10();
		Put16(data, 11, DroneSvnVersion, false);
		return data;
	}

	byte[] Gps()
	{
		var gps = new byte[10];
		if (GpsPacket == "controller")
		{
			gps[0] = gps[1] = 0xff;
			Put16(gps, 2, StickRoll, true); Put16(gps, 4, StickPitch, true); Put16(gps, 6, StickThrottle, true); Put16(gps, 8, StickYaw, true);
			return gps;
		}
		bool home = GpsPacket == "home";
		gps[0] = (byte)(home ? 0xfe : GpsSats);
		gps[1] = (byte)(home ? 0xff : GpsStrength);
		Put32(gps, 2, (int)Math.Round((home ? HomeLatitude : Latitude) * 1e7));
		Put32(gps, 6, (int)Math.Round((home ? HomeLongitude : Longitude) * 1e7));
		return gps;
	}

	static void Put16(byte[] b, int at, int v, bool bigEndian)
	{
		b[at + (bigEndian ? 0 : 1)] = (byte)(v >> 8);
		b[at + (bigEndian ? 1 : 0)] = (byte)v;
	}

	static void Put32(byte[] b, int at, int v)
	{
		for (int i = 0; i < 4; i++) b[at + i] = (byte)(v >> (24 - 8 * i));
	}

	static byte[] BigEndianLength(int n) { return new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }; }

	[JsonCommand("getwifistatus")]
	static object GetWifiStatus(Drone d, Dictionary<string, object> request)
	{
		return new Dictionary<string, object> { { "type", "get_wifi_strength_response" }, { "strength", d.WifiStrength } };
	}

	[JsonCommand("getsdspace")]
	static object GetSdSpace(Drone d, Dictionary<string, object> request)
	{
		return new Dictionary<string, object>
		{
			{ "type", "get_sd_space_response" }, { "error", d.SdError }, { "sdspace", d.FreePercent() }, { "totalspace", d.SdTotalSpace },
		};
	}

	int FreePercent()
	{
		if (SdTotalSpace <= 0) return 0; // no card
		long used = Directory.GetFiles(SdFolder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
		return (int)Math.Max(0, 100 - used * 100 / ((long)SdTotalSpace * 1024 * 1024));
	}

	// The SD card's files of one kind, by name.
	string[] SdFiles(string pattern)
	{
		if (SdTotalSpace <= 0) return new string[0]; // no card
		return Directory.GetFiles(SdFolder, pattern).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
	}

	// A data port that sends a 4-byte big-endian length and the bytes.
	int SendOnDataPort(byte[] bytes)
	{
		return OpenDataPort(s => s.Send(BigEndianLength(bytes.Length).Concat(bytes).ToArray()));
	}

	[JsonCommand("getindexfile")]
	static object GetIndexFile(Drone d, Dictionary<string, object> request)
	{
		byte[] list = Encoding.ASCII.GetBytes(string.Concat(d.SdFiles("picture_*.jpg").Select(n => n + "\n")));
		var reply = Reply("get_index_file_response", 0);
		reply["port"] = d.SendOnDataPort(list);
		reply["seed"] = 0;
		reply["sdisfull"] = d.FreePercent() == 0 ? 1 : 0;
		return reply;
	}

	[JsonCommand("getvideolist")]
	static object GetVideoList(Drone d, Dictionary<string, object> request)
	{
		byte[] list = Encoding.ASCII.GetBytes(string.Concat(d.SdFiles("record_*.mp4").Select(n => n + "\n")));
		return BigEndianLength(list.Length).Concat(list).ToArray();
	}

	[JsonCommand("downloadfile")]
	static object DownloadFile(Drone d, Dictionary<string, object> request)
	{
		string name = Convert.ToString(request["filename"]);
		string path = Path.Combine(d.SdFolder, name.TrimStart('/'));
		var reply = Reply("download_file_response", 0);
		reply["tag"] = Int(request, "tag");
		if (name.Length == 0 || !File.Exists(path))
		{
			reply["status"] = 1;
			reply["port"] = 0;
			reply["filesize"] = -1;
			return reply;
		}
		byte[] bytes = File.ReadAllBytes(path);
		int pos = Math.Min(Int(request, "pos"), bytes.Length);
		bytes = bytes.Skip(pos).ToArray();
		reply["port"] = d.SendOnDataPort(bytes);
		reply["filesize"] = bytes.Length;
		return reply;
	}

	[JsonCommand("downloadfilefinish")]
	static object DownloadFileFinish(Drone d, Dictionary<string, object> request)
	{
		var reply = Reply("download_file_finish_response", 0);
		reply["port"] = 0;
		reply["filename"] = request.ContainsKey("filename") ? request["filename"] : "";
		reply["tag"] = Int(request, "tag");
		return reply;
	}

	// The next free number of picture_NNNN.jpg / record_NNNN_LLLL.mp4 on the card.
	int NextNumber(string pattern)
	{
		return SdFiles(pattern).Select(n => { int v; return int.TryParse(n.Split('_')[1].Split('.')[0], out v) ? v : 0; }).DefaultIfEmpty(0).Max() + 1;
	}

	// A camera frame as the stand-in's camera takes it: a JPEG header of that size, blank body.
	static byte[] Jpeg(int w, int h)
	{
		return new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x22, 0, 2, 0x11, 1, 3, 0x11, 1, 0xFF, 0xD9 };
	}

	int Width(int resolution) { return resolution == 0 ? 640 : resolution == 2 ? 1920 : 1280; }
	int Height(int resolution) { return resolution == 0 ? 360 : resolution == 2 ? 1080 : 720; }

	[JsonCommand("takepicture")]
	static object TakePicture(Drone d, Dictionary<string, object> request)
	{
		string name = string.Format("picture_{0:0000}.jpg", d.NextNumber("picture_*.jpg"));
		File.WriteAllBytes(Path.Combine(d.SdFolder, name), Jpeg(d.Width(d.RecordResolution), d.Height(d.RecordResolution)));
		d.PhotoTaken = true;
		d.Log("photo " + name);
		return Reply("take_picture_to_sd_card_response", 0);
	}

	[JsonCommand("setrecordstatus")]
	static object SetRecordStatus(Drone d, Dictionary<string, object> request)
	{
		d.Record(Int(request, "status") == 1);
		return Reply("toggle_save_video_to_sd_card_response", 0);
	}

	// Starts or stops recording; a stopped recording lands on the card as record_NNNN_LLLL.mp4 (LLLL: seconds) with its thumbnail.
	void Record(bool on)
	{
		if (on == Recording) return;
		Recording = on;
		if (on) { RecordingSince = DateTime.Now; return; }
		int n = NextNumber("record_*.mp4"), seconds = Math.Min(9999, (int)Math.Round((DateTime.Now - RecordingSince).TotalSeconds));
		string name = string.Format("record_{0:0000}_{1:0000}", n, seconds);
		// In this stub the recording holds only this 20-byte ftyp box and no video, and its
		// thumbnail is the header-only Jpeg; a real drone's recording holds the recorded video and
		// an actual thumbnail image.
		byte[] ftyp = { 0, 0, 0, 20, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0, (byte)'m', (byte)'p', (byte)'4', (byte)'1' };
		File.WriteAllBytes(Path.Combine(SdFolder, name + ".mp4"), ftyp);
		File.WriteAllBytes(Path.Combine(SdFolder, string.Format("record_{0:0000}_0000.jpg", n)), Jpeg(Width(RecordResolution), Height(RecordResolution)));
		Log("video " + name + ".mp4");
	}

	[JsonCommand("getvideostatus")]
	static object GetVideoStatus(Drone d, Dictionary<string, object> request)
	{
		var reply = new Dictionary<string, object>
		{
			{ "type", "video_get_status_response" }, { "wdr", 0 }, { "mirror", d.Mirror }, { "flip", d.Flip }, { "fps", d.StreamFps },
			{ "bitrate", d.StreamBitrate }, { "resolution", d.StreamResolution }, { "capability", 8 }, { "usbdclassmode", 0 }, { "gop", 30 },
		};
		foreach (string zero in new[] { "pre_ext_pframe_num", "pre_ext_qp_range", "pre_ext_qp_max", "pre_ext_upper_pframe", "pre_ext_upper_pframe_dup1", "pre_qp_max", "pre_qp_min", "resume", "suspend" })
			reply[zero] = 0;
		return reply;
	}

	[JsonCommand("streamvideo")]
	static object StreamVideo(Drone d, Dictionary<string, object> request)
	{
		d.Streaming = Int(request, "live") == 1;
		var reply = Reply("start_stream_response", 0);
		reply["live"] = d.Streaming ? 1 : 0;
		reply["rtspname"] = d.RtspName;
		return reply;
	}

	[JsonCommand("setvideoparameters")]
	static object SetVideoParameters(Drone d, Dictionary<string, object> request)
	{
		d.StreamBitrate = Int(request, "bitrate");
		d.StreamFps = Int(request, "fps");
		d.StreamResolution = Int(request, "resolution");
		return Reply("set_streaming_video_quality_response", 0);
	}

	[JsonCommand("setrecordparameters")]
	static object SetRecordParameters(Drone d, Dictionary<string, object> request)
	{
		d.RecordBitrate = Int(request, "bitrate");
		d.RecordFps = Int(request, "fps");
		d.RecordResolution = Int(request, "resolution");
		return Reply("set_recording_video_quality_response", 0);
	}

	[JsonCommand("setpwd")]
	static object SetPwd(Drone d, Dictionary<string, object> request)
	{
		d.WifiPassword = Convert.ToString(request["pwd"]);
		return Reply("set_password_response", 0);
	}

	[JsonCommand("setwifiparameters")]
	static object SetWifiParameters(Drone d, Dictionary<string, object> request)
	{
		d.WifiChannel = Int(request, "channel");
		return Reply("set_wifi_parameters_response", 0);
	}

	[JsonCommand("disablesdsave")]
	static object DisableSdSave(Drone d, Dictionary<string, object> request)
	{
		d.SdSaveDisabled = Int(request, "value");
		return Reply("disable_sd_save_response", 0);
	}

	[JsonCommand("setflip")]
	static object SetFlip(Drone d, Dictionary<string, object> request)
	{
		d.Flip = Int(request, "status");
		return Reply("set_flip_response", 0);
	}

	[JsonCommand("setmirror")]
	static object SetMirror(Drone d, Dictionary<string, object> request)
	{
		d.Mirror = Int(request, "status");
		return Reply("set_mirror_response", 0);
	}

	// The flight controller's values: index 1 drone commands, 4 unblock, 5 magnetic declination, 6 fence radius (tens of feet).
	[JsonCommand("setflightresponse")]
	static object SetFlightResponse(Drone d, Dictionary<string, object> request)
	{
		int index = Int(request, "index"), value = Int(request, "value");
		if (index == 1)
		{
			switch (value)
			{
				case 1: d.TakeoffState = 2; break;
				case 2: d.TakeoffState = 0; d.ReturnToHome = false; break;
				case 3: d.MagCalibrationStage = 0; break;
				case 4: d.PosHoldMode = false; break;
				case 5: d.PosHoldMode = true; break;
				case 6: d.HeadfreeMode = true; break;
				case 7: d.HeadfreeMode = false; break;
				case 8: d.ReturnToHome = true; break;
				case 9: d.Record(!d.Recording); break;
				case 0xb2: case 0xb3: d.Reboots++; break;
			}
		}
		else if (index == 4) d.Unblocked = value;
		else if (index == 5) d.MagneticDeclination = (sbyte)(byte)(value << 1) >> 1;
		else if (index == 6) d.FenceRadiusTensOfFeet = value;
		return Reply("set_flight_response", 0);
	}

	[JsonCommand("synctime")]
	static object SyncTime(Drone d, Dictionary<string, object> request)
	{
		d.ClockSetTo = string.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00} {6}", Int(request, "year"), Int(request, "month"), Int(request, "day"),
			Int(request, "hour"), Int(request, "min"), Int(request, "sec"), request.ContainsKey("timezone") ? request["timezone"] : "");
		return Reply("sync_time_response", 0);
	}
}
