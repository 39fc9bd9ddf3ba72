// Stand-in for the maker's web servers and the map services: one HTTP server on 127.0.0.1, replies computed from its folder and options.
//
// Start:  mono stubs/WebServices/bin/Debug/net48/WebServices.exe --port 8000 --root DIR [--version X.Y.Z] [--minimum X.Y.Z] [--mandatory]
// In-process (tests):  var web = WebServices.Start(8010, dir, "1.0.0");  ...  web.Stop();
// Options: --port N (default 8000); --root DIR the folder it serves from (default .); --version the app's latest version
// (default 1.0.0); --minimum the oldest version still allowed (default: --version); --mandatory the update is mandatory.
// Standard input lines `set version|minimum|mandatory VALUE` change them live (the same public fields in-process).
// Routes:
//   GET /v1.1/version_check.php?app_id=3&platform_id=2  the app version check: JSON ["minimum","version","0"|"1"] (1 = mandatory)
//   GET /V2450GPS/stable/                               the firmware directory: HTML listing, <a href="NAME">, of the firmware
//                                                       files in DIR (*.bin, *.abin, *.img: sonix-YYYY-MM-DD.bin,
//                                                       arducopter-YYYY-MM-DD.abin, transmitter-YYYY-MM-DD.img)
//   GET /V2450GPS/stable/NAME                           that firmware file's bytes (404 if it is not in DIR)
//   GET /GetOfflineData.ashx?...                        the u-blox assist data: the bytes of DIR/mgaoffline.ubx (404 if missing)
//   GET /tiles/{zoom}/{x}/{y}.png                       a blank 256x256 PNG map tile (404 outside 0..2^zoom-1, zoom 0..20)
//   GET /geocode/xml?address=QUERY                      place search, Google-geocode-like XML: status OK with the place's
//                                                       <location><lat/><lng/></location>, ZERO_RESULTS when unknown, INVALID_REQUEST
//                                                       when empty; places from places.txt beside WebServices.exe (name;lat;lon)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;

public class WebServices
{
	public const string UbloxFileName = "mgaoffline.ubx";
	static readonly string[] FirmwareExtensions = { ".bin", ".abin", ".img" };

	public string root;
	public string version = "1.0.0";
	public string minimum;
	public bool mandatory;
	// Each request as "GET /path"; the console program prints them.
	public Action<string> log;

	readonly HttpListener listener = new HttpListener();
	readonly Dictionary<string, double[]> places = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);
	static byte[] blankTile;

	public static WebServices Start(int port, string root, string version = "1.0.0", string minimum = null, bool mandatory = false)
	{
		var web = new WebServices { root = Path.GetFullPath(root), version = version, minimum = minimum, mandatory = mandatory };
		web.LoadPlaces(Path.Combine(Path.GetDirectoryName(typeof(WebServices).Assembly.Location), "places.txt"));
		web.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		web.listener.Start();
		new Thread(web.Serve) { IsBackground = true, Name = "WebServices" }.Start();
		return web;
	}

	public void Stop()
	{
		listener.Close();
	}

	public static int Main(string[] args)
	{
		int port = 8000;
		string root = ".", version = "1.0.0", minimum = null;
		bool mandatory = false;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--port": port = int.Parse(args[++i]); break;
				case "--root": root = args[++i]; break;
				case "--version": version = args[++i]; break;
				case "--minimum": minimum = args[++i]; break;
				case "--mandatory": mandatory = true; break;
				default: Console.Error.WriteLine("webservices: unknown option " + args[i]); return 2;
			}
		}
		WebServices web = Start(port, root, version, minimum, mandatory);
		web.log = Console.WriteLine;
		Console.WriteLine("web services on http://127.0.0.1:" + port + "/ serving " + web.root);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 3 && words[0] == "set" && words[1] == "version") web.version = words[2];
			else if (words.Length == 3 && words[0] == "set" && words[1] == "minimum") web.minimum = words[2];
			else if (words.Length == 3 && words[0] == "set" && words[1] == "mandatory") web.mandatory = words[2] == "1" || words[2] == "true";
			else Console.Error.WriteLine("webservices: expected set version|minimum|mandatory VALUE");
		}
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	void LoadPlaces(string file)
	{
		foreach (string line in File.ReadAllLines(file))
		{
			string[] f = line.Split(';');
			if (line.StartsWith("#") || f.Length != 3) continue;
			places[f[0].Trim()] = new[] { double.Parse(f[1], CultureInfo.InvariantCulture), double.Parse(f[2], CultureInfo.InvariantCulture) };
		}
	}

	void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			ThreadPool.QueueUserWorkItem(_ => Handle(context));
		}
	}

	void Handle(HttpListenerContext context)
	{
		HttpListenerResponse response = context.Response;
		try
		{
			string path = context.Request.Url.AbsolutePath;
			if (log != null) log(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
			int status = 200;
			string type = "text/html";
			byte[] body = Reply(path, context.Request.QueryString, ref type);
			if (body == null)
			{
				status = 404;
				body = Encoding.UTF8.GetBytes("<html><body><h1>404 Not Found</h1>" + SecurityElement.Escape(path) + "</body></html>");
			}
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
		catch (Exception e)
		{
			if (log != null) log("error: " + e.Message);
		}
		finally
		{
			try { response.Close(); } catch (Exception) { }
		}
	}

	// The reply body for a path (null: not found) and its content type.
	byte[] Reply(string path, System.Collections.Specialized.NameValueCollection query, ref string type)
	{
		const string firmwareDirectory = "/V2450GPS/stable/";
		if (path == "/v1.1/version_check.php")
		{
			type = "application/json";
			return Text(string.Format("[\"{0}\",\"{1}\",\"{2}\"]", minimum ?? version, version, mandatory ? "1" : "0"));
		}
		if (path == firmwareDirectory)
			return Text(FirmwareListing(firmwareDirectory));
		if (path.StartsWith(firmwareDirectory))
		{
			type = "application/octet-stream";
			string name = path.Substring(firmwareDirectory.Length);
			return FirmwareFiles().Contains(name) ? File.ReadAllBytes(Path.Combine(root, name)) : null;
		}
		// The query is not read: the same file comes back whatever systems or period are asked
		// for, unlike the u-blox service, which builds its data from them.
		if (path == "/GetOfflineData.ashx")
		{
			type = "application/octet-stream";
			string file = Path.Combine(root, UbloxFileName);
			return File.Exists(file) ? File.ReadAllBytes(file) : null;
		}
		if (path.StartsWith("/tiles/") && path.EndsWith(".png"))
		{
			type = "image/png";
			string[] zxy = path.Substring(7, path.Length - 11).Split('/');
			int z, x, y;
			if (zxy.Length != 3 || !int.TryParse(zxy[0], out z) || !int.TryParse(zxy[1], out x) || !int.TryParse(zxy[2], out y)) return null;
			if (z < 0 || z > 20 || x < 0 || y < 0 || x >= 1 << z || y >= 1 << z) return null;
			return BlankTile();
		}
		if (path == "/geocode/xml")
		{
			type = "text/xml";
			return Text(Geocode((query["address"] ?? "").Trim()));
		}
		return null;
	}

	static byte[] Text(string s)
	{
		return Encoding.UTF8.GetBytes(s);
	}

	string[] FirmwareFiles()
	{
		if (!Directory.Exists(root)) return new string[0];
		return Directory.GetFiles(root).Select(Path.GetFileName)
			.Where(n => FirmwareExtensions.Contains(Path.GetExtension(n).ToLowerInvariant()))
			.OrderBy(n => n, StringComparer.Ordinal).ToArray();
	}

	string FirmwareListing(string directory)
	{
		var page = new StringBuilder();
		page.Append("<html><head><title>Index of ").Append(directory).Append("</title></head><body><h1>Index of ").Append(directory).Append("</h1><ul>\n");
		page.Append("<li><a href=\"/V2450GPS/\"> Parent Directory</a></li>\n");
		foreach (string name in FirmwareFiles())
		{
			long size = new FileInfo(Path.Combine(root, name)).Length;
			page.AppendFormat("<li><a href=\"{0}\">{0}</a> {1}</li>\n", SecurityElement.Escape(name), size);
		}
		page.Append("</ul></body></html>\n");
		return page.ToString();
	}

	string Geocode(string address)
	{
		double[] place;
		// Only a whole place name from places.txt is found, in any letter case; Google's geocoder
		// also matches partial and loosely written addresses.
		string status = address.Length == 0 ? "INVALID_REQUEST" : places.TryGetValue(address, out place) ? "OK" : "ZERO_RESULTS";
		var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<GeocodeResponse>\n <status>").Append(status).Append("</status>\n");
		if (status == "OK")
		{
			place = places[address];
			xml.Append(" <result>\n  <formatted_address>").Append(SecurityElement.Escape(places.Keys.First(k => string.Equals(k, address, StringComparison.OrdinalIgnoreCase)))).Append("</formatted_address>\n");
			xml.AppendFormat(CultureInfo.InvariantCulture, "  <geometry>\n   <location>\n    <lat>{0}</lat>\n    <lng>{1}</lng>\n   </location>\n  </geometry>\n", place[0], place[1]);
			xml.Append(" </result>\n");
		}
		return xml.Append("</GeocodeResponse>\n").ToString();
	}

	// A 256x256 PNG of one light grey (8-bit RGB, no filter, zlib-wrapped deflate).
	static byte[] BlankTile()
	{
		if (blankTile != null) return blankTile;
		const int size = 256;
		byte[] raw = new byte[(size * 3 + 1) * size];
		for (int i = 0; i < raw.Length; i++) raw[i] = i % (size * 3 + 1) == 0 ? (byte)0 : (byte)0xE5;
		var z = new MemoryStream();
		z.WriteByte(0x78); z.WriteByte(0x9C);
		using (var d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(raw, 0, raw.Length);
		uint a = 1, b = 0;
		foreach (byte v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
		Int(z, (b << 16) | a);

		var png = new MemoryStream();
		png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
		var ihdr = new MemoryStream();
		Int(ihdr, size); Int(ihdr, size);
		ihdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
		Chunk(png, "IHDR", ihdr.ToArray());
		Chunk(png, "IDAT", z.ToArray());
		Chunk(png, "IEND", new byte[0]);
		return blankTile = png.ToArray();
	}

	static void Int(Stream s, uint v)
	{
		s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
	}

	static void Chunk(Stream s, string kind, byte[] body)
	{
		byte[] head = Encoding.ASCII.GetBytes(kind);
		Int(s, (uint)body.Length);
		s.Write(head, 0, 4);
		s.Write(body, 0, body.Length);
		uint crc = 0xFFFFFFFF;
		foreach (byte v in head.Concat(body))
		{
			crc ^= v;
			for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
		}
		Int(s, crc ^ 0xFFFFFFFF);
	}
}
