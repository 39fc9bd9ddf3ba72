// Stand-in for the drone's update side: firmware images sent over JSON (sendfwbin, upgradefw) or uploaded over HTTP, upload progress, firmware versions, u-blox data and UTC time.
/*
An image is what the app sends: text header lines, then "--", then the body (the placeholders in src/Resources hold them):
  build date: 2018-06-12      the version the flashed component then reports (sonix_build_date, AUTOPILOT_VERSION dates)
  svn version: 1300           the SVN version a JSON drone then reports (Telemetry_DroneSvnVersion)
  MD5: <hex of the body>      when present, a body that does not match fails with "Bad MD5 on image"
State: SonixBuildDate, RxBuildDate, TxBuildDate ("" = that board does not answer), the SD card (SdTotalSpace 0: none; the
Sonix image and fs files are written to it), FlashSeconds (how long a flash takes, progress 0..100), RebootSeconds (until the new
version is reported), UploadProgress/UploadMessage (/ajax/upgrade.json), UbloxData/UbloxUploadedAt, TimeUtcMicroseconds.
*/
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public partial class Drone
{
	public string SonixBuildDate = "2018-03-09", RxBuildDate = "2018-03-12", TxBuildDate = "2018-02-21";
	public double FlashSeconds = 1, RebootSeconds = 2;
	public int UploadProgress;
	public string UploadMessage = "";
	public byte[] UbloxData = new byte[0];
	public string UbloxUploadedAt = "";
	public long TimeUtcMicroseconds;
	public int FirmwareImagesReceived, Upgrades;

	byte[] receivedImage;   // what the last sendfwbin data port took
	int announcedImageSize;

	// The header field of an image ("build date", "svn version"), or null.
	static string ImageField(byte[] image, string name)
	{
		string text = Encoding.ASCII.GetString(image, 0, Math.Min(image.Length, 1024));
		Match m = Regex.Match(text, "^" + name + ":\\s*(\\S+)", RegexOptions.Multiline);
		return m.Success ? m.Groups[1].Value : null;
	}

	static bool ImageIsIntact(byte[] image)
	{
		string md5 = ImageField(image, "MD5");
		if (md5 == null) return true;
		string text = Encoding.ASCII.GetString(image);
		int body = text.IndexOf("\n--\n");
		if (body < 0) return false;
		body += 4;
		using (var hash = MD5.Create())
			return BitConverter.ToString(hash.ComputeHash(image, body, image.Length - body)).Replace("-", "").Equals(md5, StringComparison.OrdinalIgnoreCase);
	}

	// ---- JSON socket: the 2016/2017/Pro update -------------------------------------------------------------------------
	[JsonCommand("sendfwbin")]
	static object SendFwBin(Drone d, Dictionary<string, object> request)
	{
		d.announcedImageSize = Convert.ToInt32(request.ContainsKey("fileSize") ? request["fileSize"] : 0);
		d.receivedImage = null;
		int port = d.OpenDataPort(s =>
		{
			var image = new MemoryStream();
			var buffer = new byte[65536];
			int n;
			while (image.Length < d.announcedImageSize && (n = s.Receive(buffer)) > 0) image.Write(buffer, 0, n);
			lock (d)
			{
				d.receivedImage = image.ToArray();
				d.FirmwareImagesReceived++;
			}
			d.Log("sendfwbin: received " + image.Length + " of " + d.announcedImageSize + " bytes");
		});
		return new Dictionary<string, object> { { "type", "sendfwbin" }, { "status", 0 }, { "port", port } };
	}

	[JsonCommand("upgradefw")]
	static object UpgradeFw(Drone d, Dictionary<string, object> request)
	{
		byte[] image = d.receivedImage;
		bool whole = image != null && image.Length == d.announcedImageSize && ImageIsIntact(image);
		if (whole)
		{
			d.Upgrades++;
			string svn = ImageField(image, "svn version");
			string date = ImageField(image, "build date");
			d.After(d.RebootSeconds, () =>
			{
				if (svn != null) d.DroneSvnVersion = int.Parse(svn);
				if (date != null) d.FirmwareDate = date.Replace("-", "");
			});
		}
		return new Dictionary<string, object> { { "type", "upgradefw" }, { "status", whole ? 0 : 1 } };
	}

	// Runs the change under lock (d) after that many seconds (a flash, a reboot), unless the drone is stopped.
	void After(double seconds, Action change)
	{
		new Thread(() =>
		{
			Thread.Sleep(TimeSpan.FromSeconds(seconds));
			if (!Stopped) lock (this) change();
		}) { IsBackground = true }.Start();
	}

	// ---- HTTP: the GPS drone's update ----------------------------------------------------------------------------------
	// POST /ajax/command.json, command1=file_upload(), uploadtype=sonix|ArduPilot|TX|fs|ublox, file=<image>[, FILENAME=name]
	[HttpCommand("file_upload")]
	static object FileUpload(Drone d, string[] args, HttpRequest request)
	{
		string type;
		HttpFile file;
		request.Query.TryGetValue("uploadtype", out type);
		if (!request.Files.TryGetValue("file", out file)) return new Dictionary<string, object> { { "file_upload", "no file" } };
		byte[] image = file.Data;
		d.UploadProgress = 0;
		d.UploadMessage = "";
		if (type == "ublox")
		{
			bool ubx = image.Length > 2 && image[0] == 0xB5 && image[1] == 0x62;
			if (ubx)
			{
				d.UbloxData = image;
				d.UbloxUploadedAt = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
			}
			return new Dictionary<string, object> { { "file_upload", ubx ? "ublox data loaded" : "not u-blox data" } };
		}
		if (type == "fs")
		{
			string name;
			request.Query.TryGetValue("FILENAME", out name);
			d.Flash(() =>
			{
				if (d.SdTotalSpace <= 0) return "Failed to write file to microSD";
				File.WriteAllBytes(Path.Combine(d.SdFolder, Path.GetFileName(name ?? file.FileName)), image);
				return "file upload complete";
			});
		}
		else if (type == "sonix" || type == "ArduPilot" || type == "TX")
		{
			string date = ImageField(image, "build date");
			d.Flash(() =>
			{
				if (!ImageIsIntact(image)) return "Bad MD5 on image";
				if (type == "sonix")
				{
					if (d.SdTotalSpace <= 0) return "Failed to write image to microSD";
					File.WriteAllBytes(Path.Combine(d.SdFolder, file.FileName), image);
				}
				d.After(d.RebootSeconds, () =>
				{
					if (type == "sonix") d.SonixBuildDate = date;
					else if (type == "ArduPilot") d.RxBuildDate = date;
					else d.TxBuildDate = date;
				});
				return type == "sonix" ? "starting upgrade" : type == "ArduPilot" ? "upgrade finished" : "Finished transfer to transmitter";
			});
		}
		else return new Dictionary<string, object> { { "file_upload", "unknown uploadtype" } };
		return new Dictionary<string, object> { { "file_upload", "received " + image.Length + " bytes" } };
	}

	// Moves UploadProgress to 100 over FlashSeconds, then sets UploadMessage to what the step returns.
	void Flash(Func<string> finish)
	{
		new Thread(() =>
		{
			for (int p = 10; p <= 100 && !Stopped; p += 10)
			{
				Thread.Sleep(TimeSpan.FromSeconds(FlashSeconds / 10));
				lock (this) UploadProgress = p;
			}
			if (!Stopped) lock (this) UploadMessage = finish();
		}) { IsBackground = true }.Start();
	}

	[HttpPath("/ajax/upgrade.json")]
	static void UpgradeProgress(Drone d, HttpRequest request)
	{
		string reply;
		lock (d) reply = ToJson(new Dictionary<string, object> { { "upload_progress", d.UploadProgress }, { "upload_message", d.UploadMessage } });
		request.Respond(200, "application/json", reply);
	}

	[HttpCommand("sonix_version")]
	static object SonixVersion(Drone d, string[] args)
	{
		return new Dictionary<string, object> { { "sonix_build_date", d.SonixBuildDate } };
	}

	// The flight board's version: os_sw_version is its date as yyyymmdd; vendor_id the transmitter's, (year-2017)<<12 | month<<8 | day.
	[MavlinkMessage("AUTOPILOT_VERSION")]
	static object AutopilotVersion(Drone d)
	{
		if (d.RxBuildDate == "") return null;
		DateTime rx = DateTime.ParseExact(d.RxBuildDate, "yyyy-MM-dd", null);
		long vendorId = 0;
		if (d.TxBuildDate != "")
		{
			DateTime tx = DateTime.ParseExact(d.TxBuildDate, "yyyy-MM-dd", null);
			vendorId = ((tx.Year - 2017) << 12) | (tx.Month << 8) | tx.Day;
		}
		return new Dictionary<string, object> { { "os_sw_version", long.Parse(rx.ToString("yyyyMMdd")) }, { "vendor_id", vendorId }, { "product_id", 1 } };
	}

	[HttpCommand("ublox_status")]
	static object UbloxStatus(Drone d, string[] args)
	{
		return new Dictionary<string, object> { { "ublox_status", new Dictionary<string, object> { { "size", d.UbloxData.Length }, { "uploaded", d.UbloxUploadedAt } } } };
	}

	// mavlink_message_send(SYSTEM_TIME,time_unix_usec,time_boot_ms): the GPS drone's UTC time.
	[MavlinkSend("SYSTEM_TIME")]
	static object SystemTime(Drone d, string[] args)
	{
		d.TimeUtcMicroseconds = long.Parse(args[0]);
		return new Dictionary<string, object> { { "SYSTEM_TIME", "set" } };
	}
}
