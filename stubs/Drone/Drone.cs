// Stand-in for the SkyViper drone (the device at the other end of the phone's Wi-Fi): its state, its ports and the console program.
// State: the public fields of Drone (and the MAVLink parameters of Params), set by --set NAME=VALUE or the stdin line `set NAME VALUE`.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class JsonCommandAttribute : Attribute { public string Name; public JsonCommandAttribute(string name) { Name = name; } }

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class HttpCommandAttribute : Attribute { public string Name; public HttpCommandAttribute(string name) { Name = name; } }

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class MavlinkMessageAttribute : Attribute { public string Name; public MavlinkMessageAttribute(string name) { Name = name; } }

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class MavlinkSendAttribute : Attribute { public string Name; public MavlinkSendAttribute(string name) { Name = name; } }

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class HttpPathAttribute : Attribute { public string Path; public HttpPathAttribute(string path) { Path = path; } }

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class TcpListenerAttribute : Attribute { public int Port; public TcpListenerAttribute(int port) { Port = port; } }

public class HttpFile { public string FileName; public string ContentType; public byte[] Data; }

public class HttpRequest
{
	public string Method, Path, QueryString;
	public Dictionary<string, string> Query = new Dictionary<string, string>();
	public Dictionary<string, HttpFile> Files = new Dictionary<string, HttpFile>();
	public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	public byte[] Body = new byte[0];
	public Stream Stream;
	public bool Responded;

	public void Respond(int status, string contentType, byte[] body)
	{
		BeginResponse(status, contentType, body.Length);
		Stream.Write(body, 0, body.Length);
		Stream.Flush();
	}

	public void Respond(int status, string contentType, string body) { Respond(status, contentType, Encoding.UTF8.GetBytes(body)); }

	public void BeginResponse(int status, string contentType, long length = -1)
	{
		Responded = true;
		var head = new StringBuilder();
		head.Append("HTTP/1.1 ").Append(status).Append(status == 200 ? " OK" : status == 404 ? " Not Found" : " Error").Append("\r\n");
		head.Append("Content-Type: ").Append(contentType).Append("\r\n");
		if (length >= 0) head.Append("Content-Length: ").Append(length).Append("\r\n");
		head.Append("Connection: close\r\n\r\n");
		byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
		Stream.Write(bytes, 0, bytes.Length);
	}
}

public partial class Drone
{
	public string Address;
	public IPAddress IP;
	public string SdFolder;
	public bool Verbose;
	public volatile bool Stopped;
	public DateTime BootTime = DateTime.Now;
	public int HttpRequests;                          // requests served on port 80

	// The drone's state (others add theirs in their own files).
	public string Model = "2017";                     // telemetry byte layout: 2016 (also Pro), 2017 or gps
	public int PhotoCount, VideoCount;                // the Tx photo and video button presses, as telemetry reports them
	public bool Recording, Streaming, PhotoTaken;     // recording to SD, live stream on, a photo since the last telemetry
	public DateTime RecordingSince;
	public string RtspName = "PoseidonX.4.0";
	public int StreamBitrate = 1572864, StreamFps = 30, StreamResolution = 1, RecordBitrate = 5242880, RecordFps = 30, RecordResolution = 1;
	public int Flip, Mirror, SdSaveDisabled, SdError, SdTotalSpace = 7600; // SD card size in MB
	public int Battery = 40, BatteryState = 3;        // battery 0..63 (the app reads 33..41), 2017 level 0..3
	public int RfStrength = 31, Altitude, TakeoffState; // RF 0..31; altitude; 0 landed, 1 armed, 2 flying
	public bool HeadfreeMode, PosHoldMode, ReturnToHome, TxPaired = true, SensorCalibration, PacketLossFailsafe, NoInputFailsafe, UpsideDownFailsafe;
	public int MagCalibrationStage = 3, Magnetometer, Buttons, Throttle, Sensitivity, RollAngle, PitchAngle, YawAngle;
	public int StickRoll, StickPitch, StickThrottle, StickYaw;
	public string GpsPacket = "position";             // what getflightdata's gps bytes carry: position, home or controller
	public int GpsSats = 7, GpsStrength = 30;
	public double Latitude = 51.374935, Longitude = -0.091083, HomeLatitude = 51.374935, HomeLongitude = -0.091083;
	public bool HomeSet;
	public int DroneVersion = 3, TxVersion = 2, DroneSvnVersion = 1234, TxSvnVersion = 567;
	public string FirmwareVersion = "SKYVIPER V2.1.0", FirmwareDate = "20170615"; // getdeviceparameter's fwversion: 16 chars, then the date
	public string Ssid = "SKYVIPER17", WifiPassword = "12345678", ClockSetTo = "";
	public int WifiChannel = 6, WifiMode, WifiStrength = 200, Heartbeats, Unblocked, MagneticDeclination, FenceRadiusTensOfFeet = 25, Reboots;
	public int FlightMode, EkfFlags = 0x33F, TxBeeps, TxButtonPresses; // MAVLink: custom_mode, EKF flags, Tx beeps asked, Tx button events
	public string StatusText = "", TxButton = "SNAPSHOT";              // MAVLink STATUSTEXT; the last Tx button (SNAPSHOT or VIDEOTOG)
	public Dictionary<string, double> Params = new Dictionary<string, double> { { "FENCE_RADIUS", 76 }, { "FENCE_ALT_MAX", 30 }, { "FENCE_ENABLE", 1 } };

	readonly List<System.Net.Sockets.TcpListener> listeners = new List<System.Net.Sockets.TcpListener>();
	readonly List<Socket> connections = new List<Socket>();
	Dictionary<string, MethodInfo> jsonCommands, httpCommands, httpPaths, mavlinkMessages, mavlinkSends;

	public static Drone Start(string address, string sdFolder)
	{
		var d = new Drone { Address = address, IP = IPAddress.Parse(address), SdFolder = Path.GetFullPath(sdFolder) };
		Directory.CreateDirectory(d.SdFolder);
		d.jsonCommands = Handlers<JsonCommandAttribute>(a => a.Name);
		d.httpCommands = Handlers<HttpCommandAttribute>(a => a.Name);
		d.httpPaths = Handlers<HttpPathAttribute>(a => a.Path);
		d.mavlinkMessages = Handlers<MavlinkMessageAttribute>(a => a.Name);
		d.mavlinkSends = Handlers<MavlinkSendAttribute>(a => a.Name);
		d.Listen(8080, d.ServeJson);
		d.Listen(80, d.ServeHttp);
		foreach (var pair in Handlers<TcpListenerAttribute>(a => a.Port.ToString()))
		{
			MethodInfo m = pair.Value;
			d.Listen(int.Parse(pair.Key), s => { using (var c = new TcpClient { Client = s }) m.Invoke(null, new object[] { d, c }); });
		}
		return d;
	}

	public void Stop()
	{
		Stopped = true;
		lock (listeners) foreach (var l in listeners) l.Stop();
		lock (connections) { foreach (var s in connections) try { s.LingerState = new LingerOption(true, 0); s.Close(); } catch { } connections.Clear(); }
	}

	public void Log(string text) { if (Verbose) Console.WriteLine("drone: " + text); }

	static Dictionary<string, MethodInfo> Handlers<A>(Func<A, string> key) where A : Attribute
	{
		var found = new Dictionary<string, MethodInfo>();
		foreach (Type t in typeof(Drone).Assembly.GetTypes())
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				foreach (A a in m.GetCustomAttributes(typeof(A), false))
					found[key(a)] = m;
		return found;
	}

	// Accepts connections on port of the drone's address; each runs serve on its own thread until it returns.
	System.Net.Sockets.TcpListener Listen(int port, Action<Socket> serve, bool once = false)
	{
		var listener = new System.Net.Sockets.TcpListener(IP, port);
		try { listener.Start(); }
		catch (SocketException)
		{
			// Only closed connections hold the port (a restart): take it over. Mono's ReuseAddress would share a live one.
			bool live;
			using (var probe = new TcpClient())
				try { live = probe.ConnectAsync(IP, port).Wait(500); } catch (AggregateException) { live = false; }
			if (live) throw new InvalidOperationException(Address + ":" + port + " is in use");
			listener = new System.Net.Sockets.TcpListener(IP, port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
		}
		lock (listeners) listeners.Add(listener);
		var thread = new Thread(() =>
		{
			do
			{
				Socket s;
				try { s = listener.AcceptSocket(); } catch { break; }
				lock (connections) connections.Add(s);
				var worker = new Thread(() =>
				{
					try { serve(s); }
					catch (Exception e) { if (!Stopped) Log("port " + port + ": " + e.Message); }
					finally { try { s.Close(); } catch { } lock (connections) connections.Remove(s); }
				}) { IsBackground = true };
				worker.Start();
			} while (!once && !Stopped);
			if (once) { listener.Stop(); lock (listeners) listeners.Remove(listener); }
		}) { IsBackground = true };
		thread.Start();
		return listener;
	}

	public int OpenDataPort(Action<Socket> serve)
	{
		return ((IPEndPoint)Listen(0, serve, true).LocalEndpoint).Port;
	}

	// The JSON command socket: commands are JSON objects, back to back; each reply goes out in one write.
	void ServeJson(Socket s)
	{
		var pending = new StringBuilder();
		var buffer = new byte[65536];
		while (!Stopped)
		{
			int n = s.Receive(buffer);
			if (n <= 0) break;
			pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
			string text;
			while ((text = TakeObject(pending)) != null)
			{
				var request = ParseJson(text) as Dictionary<string, object>;
				string type = request != null && request.ContainsKey("type") ? Convert.ToString(request["type"], CultureInfo.InvariantCulture) : null;
				MethodInfo m;
				if (type == null || !jsonCommands.TryGetValue(type, out m)) { Log("json: unknown command " + text); continue; }
				Log("json: " + text);
				object reply;
				lock (this) reply = m.Invoke(null, new object[] { this, request });
				if (reply == null) continue;
				byte[] bytes = reply as byte[] ?? Encoding.ASCII.GetBytes(reply as string ?? ToJson(reply));
				s.Send(bytes);
			}
		}
	}

	// Removes and returns the first complete top-level JSON object of the text, or null while it is incomplete.
	static string TakeObject(StringBuilder text)
	{
		int depth = 0, start = -1;
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted) { if (c == '\\') i++; else if (c == '"') quoted = false; continue; }
			if (c == '"') quoted = true;
			else if (c == '{') { if (depth++ == 0) start = i; }
			else if (c == '}' && depth > 0 && --depth == 0)
			{
				string obj = text.ToString(start, i - start + 1);
				text.Remove(0, i + 1);
				return obj;
			}
		}
		if (depth == 0) text.Clear();
		return null;
	}

	// Reads a request's head (HTTP or RTSP) to its blank line: returns its first line and puts its headers in the table; null when the connection ends first.
	internal static string ReadHead(Stream stream, IDictionary<string, string> headers)
	{
		var head = new List<byte>();
		while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' || head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
		{
			int b = stream.ReadByte();
			if (b < 0) return null;
			head.Add((byte)b);
		}
		string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string line in lines.Skip(1))
		{
			int colon = line.IndexOf(':');
			if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
		}
		return lines[0];
	}

	// The HTTP server on port 80: one request per connection.
	void ServeHttp(Socket s)
	{
		var stream = new NetworkStream(s);
		var request = new HttpRequest { Stream = stream };
		string firstLine = ReadHead(stream, request.Headers);
		if (firstLine == null) return;
		string[] first = firstLine.Split(' ');
		request.Method = first[0];
		string target = first.Length > 1 ? first[1] : "/";
		int q = target.IndexOf('?');
		request.Path = q < 0 ? target : target.Substring(0, q);
		request.QueryString = q < 0 ? "" : target.Substring(q + 1);
		string lengthText;
		if (request.Headers.TryGetValue("Content-Length", out lengthText))
		{
			request.Body = new byte[int.Parse(lengthText)];
			for (int read = 0; read < request.Body.Length; )
			{
				int n = stream.Read(request.Body, read, request.Body.Length - read);
				if (n <= 0) break;
				read += n;
			}
		}
		ParseForm(request.QueryString, request.Query);
		string contentType;
		request.Headers.TryGetValue("Content-Type", out contentType);
		if (contentType != null && contentType.StartsWith("application/x-www-form-urlencoded"))
			ParseForm(Encoding.ASCII.GetString(request.Body), request.Query);
		else if (contentType != null && contentType.StartsWith("multipart/form-data"))
			ParseMultipart(request, contentType.Substring(contentType.IndexOf("boundary=") + 9).Trim('"'));
		Interlocked.Increment(ref HttpRequests);
		Log("http: " + request.Method + " " + target);

		MethodInfo m;
		if (request.Path == "/ajax/command.json") ServeCommands(request);
		else if (httpPaths.TryGetValue(request.Path, out m)) m.Invoke(null, new object[] { this, request });
		if (!request.Responded) request.Respond(404, "text/plain", "not found");
		stream.Flush();
	}

	void ServeCommands(HttpRequest request)
	{
		var body = new StringBuilder();
		var keys = request.Query.Keys.Where(k => k.StartsWith("command")).OrderBy(k => { int n; int.TryParse(k.Substring(7), out n); return n; });
		foreach (string key in keys)
		{
			string command = request.Query[key];
			int open = command.IndexOf('(');
			string name = (open < 0 ? command : command.Substring(0, open)).Trim();
			string inside = open < 0 ? "" : command.Substring(open + 1).TrimEnd().TrimEnd(')');
			string[] args = inside.Length == 0 ? new string[0] : inside.Split(',').Select(a => a.Trim()).ToArray();
			MethodInfo m;
			if (!httpCommands.TryGetValue(name, out m)) { Log("http: unknown command " + command); continue; }
			object[] parameters = m.GetParameters().Length == 3 ? new object[] { this, args, request } : new object[] { this, args };
			object reply;
			lock (this) reply = m.Invoke(null, parameters);
			if (reply != null) body.Append(ToJson(reply));
		}
		request.Respond(200, "application/json", body.ToString());
	}

	static void ParseForm(string text, Dictionary<string, string> into)
	{
		foreach (string pair in text.Split('&'))
		{
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
			into[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
		}
	}

	static void ParseMultipart(HttpRequest request, string boundary)
	{
		byte[] body = request.Body;
		byte[] mark = Encoding.ASCII.GetBytes("--" + boundary);
		int at = IndexOf(body, mark, 0);
		while (at >= 0)
		{
			int start = at + mark.Length;
			if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-') break;
			start += 2;
			int next = IndexOf(body, mark, start);
			if (next < 0) break;
			int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
			string head = Encoding.UTF8.GetString(body, start, headEnd - start);
			int dataStart = headEnd + 4, dataEnd = next - 2;
			var data = new byte[Math.Max(0, dataEnd - dataStart)];
			Array.Copy(body, dataStart, data, 0, data.Length);
			string name = HeaderParam(head, "name"), fileName = HeaderParam(head, "filename");
			if (name != null)
			{
				if (fileName != null)
				{
					string type = head.Split(new[] { "\r\n" }, StringSplitOptions.None).Where(l => l.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase)).Select(l => l.Substring(13).Trim()).FirstOrDefault();
					request.Files[name] = new HttpFile { FileName = fileName, ContentType = type, Data = data };
				}
				else request.Query[name] = Encoding.UTF8.GetString(data);
			}
			at = next;
		}
	}

	static string HeaderParam(string head, string param)
	{
		int i = head.IndexOf(" " + param + "=\"");
		if (i < 0) i = head.IndexOf(";" + param + "=\"");
		if (i < 0) return null;
		i += param.Length + 3;
		return head.Substring(i, head.IndexOf('"', i) - i);
	}

	static int IndexOf(byte[] data, byte[] what, int from)
	{
		for (int i = from; i <= data.Length - what.Length; i++)
		{
			int j = 0;
			while (j < what.Length && data[i + j] == what[j]) j++;
			if (j == what.Length) return i;
		}
		return -1;
	}

	// JSON text of dictionaries, lists, arrays, strings, numbers, bools, null; other objects by their public fields.
	public static string ToJson(object value)
	{
		var b = new StringBuilder();
		WriteJson(b, value);
		return b.ToString();
	}

	static void WriteJson(StringBuilder b, object value)
	{
		if (value == null) b.Append("null");
		else if (value is string) WriteString(b, (string)value);
		else if (value is bool) b.Append((bool)value ? "true" : "false");
		else if (value is float || value is double || value is decimal) b.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
		else if (value is Enum) b.Append(Convert.ToInt64(value));
		else if (value.GetType().IsPrimitive) b.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		else if (value is IDictionary)
		{
			b.Append('{');
			bool first = true;
			foreach (DictionaryEntry e in (IDictionary)value)
			{
				if (!first) b.Append(',');
				first = false;
				WriteString(b, e.Key.ToString());
				b.Append(':');
				WriteJson(b, e.Value);
			}
			b.Append('}');
		}
		else if (value is IEnumerable)
		{
			b.Append('[');
			bool first = true;
			foreach (object item in (IEnumerable)value)
			{
				if (!first) b.Append(',');
				first = false;
				WriteJson(b, item);
			}
			b.Append(']');
		}
		else
		{
			var fields = new Dictionary<string, object>();
			foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) fields[f.Name] = f.GetValue(value);
			WriteJson(b, fields);
		}
	}

	static void WriteString(StringBuilder b, string s)
	{
		b.Append('"');
		foreach (char c in s)
		{
			if (c == '"' || c == '\\') b.Append('\\').Append(c);
			else if (c == '\n') b.Append("\\n");
			else if (c == '\r') b.Append("\\r");
			else if (c == '\t') b.Append("\\t");
			else if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
			else b.Append(c);
		}
		b.Append('"');
	}

	// Parses JSON text into Dictionary<string, object>, List<object>, string, long, double, bool or null.
	public static object ParseJson(string text)
	{
		int i = 0;
		try { return ParseValue(text, ref i); } catch { return null; }
	}

	static object ParseValue(string t, ref int i)
	{
		while (char.IsWhiteSpace(t[i])) i++;
		char c = t[i];
		if (c == '{')
		{
			var d = new Dictionary<string, object>();
			i++;
			while (true)
			{
				while (char.IsWhiteSpace(t[i]) || t[i] == ',') i++;
				if (t[i] == '}') { i++; return d; }
				string key = (string)ParseValue(t, ref i);
				while (char.IsWhiteSpace(t[i]) || t[i] == ':') i++;
				d[key] = ParseValue(t, ref i);
			}
		}
		if (c == '[')
		{
			var l = new List<object>();
			i++;
			while (true)
			{
				while (char.IsWhiteSpace(t[i]) || t[i] == ',') i++;
				if (t[i] == ']') { i++; return l; }
				l.Add(ParseValue(t, ref i));
			}
		}
		if (c == '"')
		{
			var s = new StringBuilder();
			for (i++; t[i] != '"'; i++)
			{
				if (t[i] != '\\') { s.Append(t[i]); continue; }
				char e = t[++i];
				if (e == 'n') s.Append('\n');
				else if (e == 'r') s.Append('\r');
				else if (e == 't') s.Append('\t');
				else if (e == 'b') s.Append('\b');
				else if (e == 'f') s.Append('\f');
				else if (e == 'u') { s.Append((char)Convert.ToInt32(t.Substring(i + 1, 4), 16)); i += 4; }
				else s.Append(e);
			}
			i++;
			return s.ToString();
		}
		int start = i;
		while (i < t.Length && ",}] \t\r\n".IndexOf(t[i]) < 0) i++;
		string word = t.Substring(start, i - start);
		if (word == "true") return true;
		if (word == "false") return false;
		if (word == "null") return null;
		long n;
		if (long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return n;
		return double.Parse(word, CultureInfo.InvariantCulture);
	}

	// Sets a public field by name from text (see the top comment for the forms).
	public string Set(string name, string value)
	{
		FieldInfo f = Field(name);
		if (f == null && Params.ContainsKey(name)) { lock (this) Params[name] = double.Parse(value, CultureInfo.InvariantCulture); return name + " = " + value; }
		if (f == null) return "no field " + name;
		Type t = f.FieldType;
		object v;
		if (t == typeof(byte[]))
		{
			string hex = new string(value.Where(Uri.IsHexDigit).ToArray());
			v = Enumerable.Range(0, hex.Length / 2).Select(k => Convert.ToByte(hex.Substring(k * 2, 2), 16)).ToArray();
		}
		else if (t.IsArray)
		{
			string[] parts = value.Length == 0 ? new string[0] : value.Split(',');
			Array a = Array.CreateInstance(t.GetElementType(), parts.Length);
			for (int k = 0; k < parts.Length; k++) a.SetValue(Convert.ChangeType(parts[k].Trim(), t.GetElementType(), CultureInfo.InvariantCulture), k);
			v = a;
		}
		else if (t.IsEnum) v = Enum.Parse(t, value, true);
		else v = Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
		lock (this) f.SetValue(this, v);
		return name + " = " + Get(name);
	}

	public string Get(string name)
	{
		FieldInfo f = Field(name);
		if (f == null && Params.ContainsKey(name)) return Params[name].ToString(CultureInfo.InvariantCulture);
		if (f == null) return "no field " + name;
		object v = f.GetValue(this);
		if (v is byte[]) return string.Concat(((byte[])v).Select(x => x.ToString("x2")));
		if (v is Array) return string.Join(",", ((Array)v).Cast<object>().Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)));
		return Convert.ToString(v, CultureInfo.InvariantCulture);
	}

	FieldInfo Field(string name)
	{
		return GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance)
			?? GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
	}

	public static void Main(string[] args)
	{
		string address = "127.0.0.1", sd = "sd";
		var sets = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--address") address = args[++i];
			else if (args[i] == "--sd") sd = args[++i];
			else if (args[i] == "--set") sets.Add(args[++i]);
		}
		Drone d = Start(address, sd);
		d.Verbose = true;
		foreach (string s in sets)
		{
			int eq = s.IndexOf('=');
			Console.WriteLine(d.Set(s.Substring(0, eq), s.Substring(eq + 1)));
		}
		Console.WriteLine("drone on " + address + ", SD card " + d.SdFolder);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 3);
			if (words[0] == "set" && words.Length >= 2) Console.WriteLine(d.Set(words[1], words.Length > 2 ? words[2] : ""));
			else if (words[0] == "get" && words.Length == 2) Console.WriteLine(d.Get(words[1]));
			else if (words[0] == "quit") break;
		}
		if (line == null) Thread.Sleep(Timeout.Infinite);
		d.Stop();
	}
}
