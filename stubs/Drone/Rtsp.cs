// Stand-in for the drone's live video server: RTSP on TCP 554 (rtsp://ADDRESS/media/stream2, track stream=0) and its camera's H.264 stream as RTP over UDP (single NAL units and FU-A) to each playing session while streaming is on.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public partial class Drone
{
	// The camera's stream (its size and rate: StreamResolution, StreamFps): frames from one I-frame to the next
	public int VideoGop = 15;
	// Set by SET_PARAMETER X-forceI: the next frame is an I-frame
	public bool ForceIFrame;
	// What went out: frames and I-frames encoded while a session played, RTP packets sent
	public int VideoFrames, VideoIFrames, RtpPackets;
	// RTSP: sessions set up, playing now and torn down, the status line of the last reply
	public int RtspSetups, RtspPlaying, RtspTeardowns;
	public string RtspLastReply = "";
	// The body of the last request that announced one (as far as it came); set: the connection drops 20 bytes short of the end of a DESCRIBE reply
	public string RtspLastBody = "";
	public bool RtspCutDescribe;

	const int RtpPayloadSize = 1400;
	static readonly byte[] PictureParameterSet = { 0x68, 0xEE, 0x38, 0x80 };

	class RtspSession
	{
		public string Id;
		public Socket Rtp;
		public bool Playing;
	}

	readonly List<RtspSession> rtspSessions = new List<RtspSession>();
	readonly Random videoRandom = new Random();
	// The camera's RTP sender: one sequence of packets, whoever receives them
	ushort rtpSequence = (ushort)new Random().Next(65536);
	readonly uint rtpSsrc = (uint)new Random().Next();
	Thread cameraThread;

	[TcpListener(554)]
	static void ServeRtsp(Drone d, TcpClient client)
	{
		NetworkStream stream = client.GetStream();
		IPAddress clientAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
		while (!d.Stopped)
		{
			var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string firstLine = ReadHead(stream, headers);
			if (firstLine == null) return;
			// a body is taken as far as it came with the request
			string length;
			if (headers.TryGetValue("Content-Length", out length))
			{
				var body = new StringBuilder();
				for (int n = int.Parse(length), b; n > 0 && stream.DataAvailable && (b = stream.ReadByte()) >= 0; n--) body.Append((char)b);
				d.RtspLastBody = body.ToString();
			}
			string[] request = firstLine.Split(' ');
			d.Log("rtsp: " + firstLine);
			string reply;
			lock (d) reply = d.RtspReply(request[0], request.Length > 1 ? request[1] : "", headers, clientAddress);
			string cseq;
			headers.TryGetValue("CSeq", out cseq);
			int end = reply.IndexOf("\r\n");
			d.RtspLastReply = end < 0 ? reply : reply.Substring(0, end);
			d.Log("rtsp: " + d.RtspLastReply);
			reply = end < 0 ? reply + "\r\nCSeq: " + cseq + "\r\n\r\n" : reply.Insert(end, "\r\nCSeq: " + cseq);
			byte[] bytes = Encoding.ASCII.GetBytes(reply);
			if (d.RtspCutDescribe && request[0] == "DESCRIBE")
			{
				stream.Write(bytes, 0, bytes.Length - 20);
				client.Close();
				return;
			}
			stream.Write(bytes, 0, bytes.Length);
		}
	}

	// The reply to one request: its status line, then its headers and body (CSeq is added by the caller).
	string RtspReply(string method, string url, Dictionary<string, string> headers, IPAddress clientAddress)
	{
		if (!url.Contains("/media/stream2") && url != "*")
			return "RTSP/1.0 404 Not Found";
		string session;
		headers.TryGetValue("Session", out session);
		RtspSession found = session == null ? null : rtspSessions.Find(s => s.Id == session.Split(';')[0].Trim());
		switch (method)
		{
			case "OPTIONS":
				return "RTSP/1.0 200 OK\r\nPublic: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, SET_PARAMETER\r\n\r\n";
			case "DESCRIBE":
				string sdp = "v=0\r\no=- 0 0 IN IP4 " + Address + "\r\ns=stream2\r\nc=IN IP4 0.0.0.0\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
					"a=rtpmap:96 H264/90000\r\na=control:stream=0\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=" +
					Convert.ToBase64String(SequenceParameterSet()) + "," + Convert.ToBase64String(PictureParameterSet) + "\r\n";
				return "RTSP/1.0 200 OK\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
			case "SETUP":
				string transport;
				int clientPort;
				if (!url.EndsWith("/stream=0") || !headers.TryGetValue("Transport", out transport) || transport.IndexOf("client_port=") < 0 ||
					!int.TryParse(transport.Substring(transport.IndexOf("client_port=") + 12).Split('-', ';')[0], out clientPort))
					return "RTSP/1.0 461 Unsupported Transport";
				var s = new RtspSession { Id = videoRandom.Next(0x10000000, int.MaxValue).ToString("X8") };
				s.Rtp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				s.Rtp.Bind(new IPEndPoint(IP, 0));
				s.Rtp.Connect(new IPEndPoint(clientAddress, clientPort));
				rtspSessions.Add(s);
				RtspSetups++;
				int serverPort = ((IPEndPoint)s.Rtp.LocalEndPoint).Port;
				return "RTSP/1.0 200 OK\r\nTransport: RTP/AVP;unicast;client_port=" + clientPort + "-" + (clientPort + 1) +
					";server_port=" + serverPort + "-" + (serverPort + 1) + "\r\nSession: " + s.Id + "\r\n\r\n";
			case "PLAY":
				if (found == null)
					return "RTSP/1.0 454 Session Not Found";
				if (!found.Playing) { found.Playing = true; RtspPlaying++; ForceIFrame = true; }
				if (cameraThread == null)
				{
					cameraThread = new Thread(Camera) { IsBackground = true };
					cameraThread.Start();
				}
				return "RTSP/1.0 200 OK\r\nSession: " + found.Id + "\r\nRange: npt=0.000-\r\n\r\n";
			case "SET_PARAMETER":
				if (headers.ContainsKey("X-forceI"))
					ForceIFrame = true;
				return "RTSP/1.0 200 OK\r\n\r\n";
			case "TEARDOWN":
				if (found == null)
					return "RTSP/1.0 454 Session Not Found";
				EndSession(found);
				RtspTeardowns++;
				return "RTSP/1.0 200 OK\r\n\r\n";
		}
		return "RTSP/1.0 405 Method Not Allowed";
	}

	void EndSession(RtspSession s)
	{
		if (s.Playing) RtspPlaying--;
		s.Playing = false;
		s.Rtp.Close();
		rtspSessions.Remove(s);
	}

	// The camera: encodes a frame each 1/fps s while a session plays and streaming is on, and sends it to every playing session.
	void Camera()
	{
		uint timestamp = (uint)videoRandom.Next();
		int sinceIFrame = 0;
		while (!Stopped)
		{
			int fps;
			lock (this)
			{
				fps = Math.Max(1, StreamFps);
				if (RtspPlaying > 0 && Streaming)
				{
					bool iFrame = ForceIFrame || sinceIFrame >= VideoGop;
					var nalUnits = new List<byte[]>();
					if (iFrame)
					{
						nalUnits.Add(SequenceParameterSet());
						nalUnits.Add(PictureParameterSet);
						sinceIFrame = 0;
						ForceIFrame = false;
						VideoIFrames++;
					}
					nalUnits.Add(Picture(VideoFrames, sinceIFrame));
					SendFrame(nalUnits, timestamp);
					VideoFrames++;
					sinceIFrame++;
				}
				else
					sinceIFrame = VideoGop;
				timestamp += (uint)(90000 / fps);
			}
			Thread.Sleep(1000 / fps);
		}
		lock (this) foreach (RtspSession s in rtspSessions.ToArray()) EndSession(s);
	}

	// A picture of the placeholder stream: an I-frame ends with "SN" and its serial number in six digits; the k-th
	// P-frame after it carries 2k in its third and fourth bytes (picture and order count, as the drone's encoder writes them).
	static byte[] Picture(int serial, int k)
	{
		byte[] nal = new byte[k == 0 ? 4000 : 700];
		for (int i = 0; i < nal.Length; i++)
			nal[i] = (byte)(1 + (serial * 31 + i) % 251);
		if (k == 0)
		{
			nal[0] = 0x65;
			Encoding.ASCII.GetBytes("SN" + (serial % 1000000).ToString("D6")).CopyTo(nal, nal.Length - 8);
		}
		else
		{
			nal[0] = 0x41;
			nal[2] = nal[3] = (byte)(2 * k);
		}
		return nal;
	}

	// Packs the frame's NAL units (one to a packet, or FU-A fragments) and sends each packet to every playing session.
	void SendFrame(List<byte[]> nalUnits, uint timestamp)
	{
		for (int n = 0; n < nalUnits.Count; n++)
		{
			byte[] nal = nalUnits[n];
			bool last = n == nalUnits.Count - 1;
			if (nal.Length <= RtpPayloadSize)
			{
				SendRtp(nal, 0, nal.Length, null, last, timestamp);
				continue;
			}
			for (int at = 1; at < nal.Length; at += RtpPayloadSize)
			{
				int size = Math.Min(RtpPayloadSize, nal.Length - at);
				byte fuHeader = (byte)((at == 1 ? 0x80 : 0) | (at + size == nal.Length ? 0x40 : 0) | (nal[0] & 0x1f));
				SendRtp(nal, at, size, new byte[] { (byte)((nal[0] & 0xe0) | 28), fuHeader }, last && at + size == nal.Length, timestamp);
			}
		}
	}

	void SendRtp(byte[] data, int offset, int size, byte[] fuPrefix, bool marker, uint timestamp)
	{
		int prefix = fuPrefix == null ? 0 : fuPrefix.Length;
		byte[] packet = new byte[12 + prefix + size];
		packet[0] = 0x80;
		packet[1] = (byte)((marker ? 0x80 : 0) | 96);
		packet[2] = (byte)(rtpSequence >> 8);
		packet[3] = (byte)rtpSequence;
		packet[4] = (byte)(timestamp >> 24); packet[5] = (byte)(timestamp >> 16); packet[6] = (byte)(timestamp >> 8); packet[7] = (byte)timestamp;
		packet[8] = (byte)(rtpSsrc >> 24); packet[9] = (byte)(rtpSsrc >> 16); packet[10] = (byte)(rtpSsrc >> 8); packet[11] = (byte)rtpSsrc;
		if (prefix > 0) fuPrefix.CopyTo(packet, 12);
		Array.Copy(data, offset, packet, 12 + prefix, size);
		rtpSequence++;
		RtpPackets++;
		foreach (RtspSession s in rtspSessions.ToArray())
		{
			if (!s.Playing) continue;
			try { s.Rtp.Send(packet); }
			catch (SocketException e)
			{
				Log("rtp: session " + s.Id + " ended: " + e.Message);
				EndSession(s);
			}
		}
	}

	// The SPS of the stream's size (Main profile, level 4.1, cropped to the height), with emulation prevention.
	byte[] SequenceParameterSet()
	{
		int videoWidth = Width(StreamResolution), videoHeight = Height(StreamResolution);
		int widthInMbs = (videoWidth + 15) / 16, heightInMbs = (videoHeight + 15) / 16;
		var bits = new List<int>();
		Action<int, int> put = (value, count) => { for (int i = count - 1; i >= 0; i--) bits.Add((value >> i) & 1); };
		Action<int> ue = value => { int v = value + 1, n = 0; while ((v >> n) > 1) n++; put(0, n); put(v, n + 1); };
		put(77, 8); put(0x40, 8); put(41, 8);
		ue(0); ue(4); ue(0); ue(4); ue(1); put(0, 1);
		ue(widthInMbs - 1); ue(heightInMbs - 1);
		put(1, 1); put(1, 1);
		int cropRight = (widthInMbs * 16 - videoWidth) / 2, cropBottom = (heightInMbs * 16 - videoHeight) / 2;
		put(cropRight > 0 || cropBottom > 0 ? 1 : 0, 1);
		if (cropRight > 0 || cropBottom > 0) { ue(0); ue(cropRight); ue(0); ue(cropBottom); }
		put(0, 1); put(1, 1);
		while (bits.Count % 8 != 0) bits.Add(0);
		var sps = new List<byte> { 0x67 };
		int zeros = 0;
		for (int i = 0; i < bits.Count; i += 8)
		{
			int b = 0;
			for (int j = 0; j < 8; j++) b = (b << 1) | bits[i + j];
			if (zeros >= 2 && b <= 3) { sps.Add(3); zeros = 0; }
			sps.Add((byte)b);
			zeros = b == 0 ? zeros + 1 : 0;
		}
		return sps.ToArray();
	}
}
