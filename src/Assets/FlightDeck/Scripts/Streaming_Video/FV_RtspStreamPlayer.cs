/*
 * The thread that StartStream creates opens the RTSP session with OPTIONS, DESCRIBE, SETUP and
 * PLAY, then reads RTP datagrams over UDP and feeds their payloads to the packet handler. Each NAL
 * unit the handler completes goes onto a locked queue, and Update drains that queue on the main
 * thread. Update opens the movie player once the session has published the sequence parameter set.
 * StopStream unblocks the thread by closing both sockets, joins it, and clears the shared state so
 * that StartStream can run again. A timeout or error ends the thread, and unless a stop was
 * requested it raises hasStoppedReceiving and resetFeed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Plays the drone's live RTSP stream. A worker thread sets up the RTSP session and receives
/// the RTP video packets; Update() passes the completed NAL units to the movie player (whose
/// texture is published through onTextureChange) and, while recording, to the movie file writer.
/// </summary>
public class FV_RtspStreamPlayer
{
	public Action<Texture2D> onTextureChange;
	public Action onWillStartStream;

	// Set when the stream stops arriving; the owner restarts the stream and clears it
	public bool resetFeed;

	private const int rtspPort = 554;
	/// <summary>
	/// RTP video timestamps tick 90000 times a second, so a difference of 45000 ticks is 0.5 s.
	/// </summary>
	private const double rtpClockRate = 90000.0;
	private const int receiveTimeoutMilliseconds = 3000;
	// Used when the session description has no sprop-parameter-sets (as in the project's other RTSP clients)
	private const string defaultParameterSets = "Z01AKZZUAoAtyA==,aO44gA==";

	private string ipAddress;
	private string streamUrl;
	private int videoWidth;
	private int videoHeight;

	private Thread streamThread;
	private Socket controlSocket;
	private Socket rtpSocket;
	/// <summary>
	/// CSeq counter for RTSP requests, reset for each stream and incremented before each request is
	/// sent.
	/// </summary>
	private int cseq;
	/// <summary>
	/// Set by StopStream so that exceptions from the closed sockets are not reported as an
	/// unexpected end of the feed.
	/// </summary>
	private volatile bool isStopping;
	private volatile bool isReceiving;
	private volatile bool hasStoppedReceiving;

	/// <summary>
	/// The stream thread writes these and the main thread reads them, so they are volatile to make
	/// the published values visible.
	/// </summary>
	private volatile byte[] sequenceParameterSet;
	private volatile byte[] pictureParameterSet;
	private FV_MediaPacketHandler packetHandler;
	/// <summary>
	/// The stream thread enqueues and Update drains, and each access locks the queue object itself.
	/// </summary>
	private Queue<FV_MediaPacketHandler.FV_NalUnit> nalUnitQueue = new Queue<FV_MediaPacketHandler.FV_NalUnit>();

	private FV_MoviePlayer moviePlayer;
	private FV_MovieFileWriter movieFileWriter;

	public void Init(string ip)
	{
		ipAddress = ip;
		streamUrl = "rtsp://" + ip + "/media/stream2";

		VideoQuality quality = JSONInstance.GetInstance().StreamingQualitySettings[VideoViewerSettings.selectedQualitySetting];
		videoWidth = quality.w;
		videoHeight = quality.h;
	}

	public void StartStream()
	{
		// Only one stream runs at a time; a call while the thread exists does nothing.
		if (streamThread != null)
			return;

		if (onWillStartStream != null)
			onWillStartStream();

		isStopping = false;
		isReceiving = false;
		hasStoppedReceiving = false;
		cseq = 0;

		packetHandler = new FV_MediaPacketHandler();
		packetHandler.missingPacketsBehaviour = FV_MediaPacketHandler.EMissingPacketsBehaviour.WaitForNextSyncFrame;

		controlSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		rtpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		// Port 0 lets the OS choose a free UDP port, which SetUpSession reads back for the SETUP
		// Transport header.
		rtpSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
		// If no datagram arrives for 3 s, Receive throws, which ends the thread and flags the feed
		// for a restart.
		rtpSocket.ReceiveTimeout = receiveTimeoutMilliseconds;

		streamThread = new Thread(StreamThread) { IsBackground = true };
		streamThread.Start();
	}

	public void StopStream()
	{
		StopRecording();

		if (streamThread != null)
		{
			isStopping = true;
			// Closing the sockets makes a blocked Connect or Receive throw, so the Join below does
			// not wait out the timeout.
			controlSocket.Close();
			rtpSocket.Close();
			streamThread.Join();
			streamThread = null;
		}

		if (moviePlayer != null)
		{
			moviePlayer.Close();
			moviePlayer = null;
		}

		// Cleared so that the next Update cannot reopen a player with the old parameter sets.
		sequenceParameterSet = null;
		pictureParameterSet = null;
		isReceiving = false;

		lock (nalUnitQueue)
			nalUnitQueue.Clear();
	}

	public void Update()
	{
		// The player is created on the main thread, and only after SetUpSession has published the
		// parameter sets.
		if (moviePlayer == null && sequenceParameterSet != null)
		{
			moviePlayer = new FV_MoviePlayer();
			moviePlayer.Open(sequenceParameterSet, pictureParameterSet, videoWidth, videoHeight);

			if (onTextureChange != null)
				onTextureChange(moviePlayer.movieTexture);
		}

		FV_MediaPacketHandler.FV_NalUnit[] nalUnits;
		lock (nalUnitQueue)
		{
			// The queue is copied and cleared under the lock and decoded outside it, so decoding
			// never blocks the stream thread.
			nalUnits = nalUnitQueue.ToArray();
			nalUnitQueue.Clear();
		}

		foreach (FV_MediaPacketHandler.FV_NalUnit nalUnit in nalUnits)
		{
			if (moviePlayer != null)
				moviePlayer.HandleFV_NalUnit(nalUnit);
			if (movieFileWriter != null)
				movieFileWriter.HandleFV_NalUnit(nalUnit);
		}

		if (moviePlayer != null)
			moviePlayer.Update();
	}

	public bool HasStoppedReceiving()
	{
		return hasStoppedReceiving;
	}

	public bool IsStreaming()
	{
		return isReceiving;
	}

	public void StartRecording(string filename, bool doesAutoExport)
	{
		// Recording needs the parameter sets, so it cannot start before the session is set up.
		if (sequenceParameterSet == null || IsRecording())
			return;

		movieFileWriter = new FV_MovieFileWriter();
		movieFileWriter.Open(filename, sequenceParameterSet, pictureParameterSet, videoWidth, videoHeight, doesAutoExport);
	}

	public void StopRecording()
	{
		if (movieFileWriter != null)
		{
			movieFileWriter.SignalEnd();
			movieFileWriter = null;
		}
	}

	public bool IsRecording()
	{
		return movieFileWriter != null && movieFileWriter.state == FV_MovieFileWriter.EState.Writing;
	}

	private void StreamThread()
	{
		try
		{
			SetUpSession();
			ReceiveRtpPackets();
		}
		catch (Exception e)
		{
			if (!isStopping)
				Debug.LogWarning("FV_RtspStreamPlayer stopped receiving: " + e.Message);
		}

		isReceiving = false;
		// An end caused by a requested stop is expected; only an unexpected end tells the owner to
		// restart.
		if (!isStopping)
		{
			hasStoppedReceiving = true;
			resetFeed = true;
		}
	}

	private void SetUpSession()
	{
		controlSocket.Connect(ipAddress, rtspPort);

		SendRequest("OPTIONS " + streamUrl, "");

		string description = SendRequest("DESCRIBE " + streamUrl, "Accept: application/sdp\r\n");
		string parameterSets = defaultParameterSets;
		// For example, a description containing "sprop-parameter-sets=AAA,BBB;..." yields
		// "AAA,BBB"; without the attribute the default sets are used.
		int start = description.IndexOf("sprop-parameter-sets=");
		if (start >= 0)
		{
			start += "sprop-parameter-sets=".Length;
			int end = description.IndexOfAny(new char[] { ';', '\r', '\n' }, start);
			parameterSets = description.Substring(start, (end < 0 ? description.Length : end) - start);
		}
		// Index 0 is the sequence parameter set and index 1 the picture set; a list with no comma
		// throws when decoded, which ends the thread.
		string[] parameterSetStrings = parameterSets.Split(',');

		int clientPort = ((IPEndPoint)rtpSocket.LocalEndPoint).Port;
		// client_port names the bound port and the port after it, for example 50000-50001.
		string setup = SendRequest("SETUP " + streamUrl + "/stream=0", "Transport: RTP/AVP;unicast;client_port=" + clientPort + "-" + (clientPort + 1) + "\r\n");

		string session = HeaderValue(setup, "Session");
		// The Session header can carry ";timeout=..." after the id, so only the part before ";" is
		// sent back with PLAY.
		string sessionHeader = (session == null) ? "" : "Session: " + session.Split(';')[0] + "\r\n";
		SendRequest("PLAY " + streamUrl + "/", sessionHeader + "Range: npt=0.000-\r\n");

		// Set last: Update() opens the movie player once the sequence parameter set is known
		pictureParameterSet = Convert.FromBase64String(parameterSetStrings[1]);
		sequenceParameterSet = Convert.FromBase64String(parameterSetStrings[0]);
	}

	// Sends an RTSP request and returns the whole response (with its body); throws unless it is 200 OK.
	private string SendRequest(string requestLine, string headers)
	{
		// Incremented first, so the OPTIONS request goes out with CSeq 1.
		cseq++;
		controlSocket.Send(Encoding.ASCII.GetBytes(requestLine + " RTSP/1.0\r\nCSeq: " + cseq + "\r\n" + headers + "\r\n"));

		byte[] buffer = new byte[20000];
		string response = "";
		int bodyStart;
		// Reading continues until the blank line after the headers and Content-Length body bytes
		// have arrived; for example, headers ending at index 100 with Content-Length 300 need 404
		// characters.
		do
		{
			int count = controlSocket.Receive(buffer);
			if (count == 0)
				throw new Exception("RTSP connection closed");
			response += Encoding.ASCII.GetString(buffer, 0, count);
			bodyStart = response.IndexOf("\r\n\r\n");
		}
		while (bodyStart < 0 || response.Length < bodyStart + 4 + int.Parse(HeaderValue(response, "Content-Length") ?? "0"));

		// Any status other than 200 throws with the status line, which aborts session setup.
		if (!response.StartsWith("RTSP/1.0 200"))
			throw new Exception(requestLine + ": " + response.Substring(0, response.IndexOf("\r\n")));

		return response;
	}

	/// <summary>
	/// Returns the trimmed text after "name:" on the first matching line, comparing names
	/// case-insensitively; returns null when the header is absent.
	/// </summary>
	private static string HeaderValue(string message, string name)
	{
		foreach (string line in message.Split(new string[] { "\r\n" }, StringSplitOptions.None))
		{
			// The first empty line ends the headers, so the body is never searched.
			if (line.Length == 0)
				break;
			if (line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
				return line.Substring(name.Length + 1).Trim();
		}
		return null;
	}

	private void ReceiveRtpPackets()
	{
		byte[] buffer = new byte[65536];
		// -1 means no packet has arrived yet; the first packet sets the timestamp origin.
		int lastSequenceNumber = -1;
		uint firstTimestamp = 0;

		while (!isStopping)
		{
			// Throws when nothing arrives within the receive timeout
			int size = rtpSocket.Receive(buffer);

			// An RTP packet needs at least the 12-byte fixed header and version 2 in the top two
			// bits; other datagrams are skipped.
			if (size < 12 || (buffer[0] >> 6) != 2)
				continue;

			// The payload starts after the fixed header and the CSRC list; a CSRC count of 2 gives
			// offset 12 + 8 = 20.
			int offset = 12 + (buffer[0] & 0x0f) * 4;
			// The X bit adds an extension made of a 4-byte header plus its 16-bit length counted
			// in 32-bit words.
			if ((buffer[0] & 0x10) != 0 && offset + 4 <= size)
				offset += 4 + 4 * ((buffer[offset + 2] << 8) | buffer[offset + 3]);
			// The P bit means padding whose byte count is in the last byte, so that many bytes are
			// cut from the end.
			if ((buffer[0] & 0x20) != 0)
				size -= buffer[size - 1];
			if (offset >= size)
				continue;

			ushort sequenceNumber = (ushort)((buffer[2] << 8) | buffer[3]);
			uint timestamp = (uint)((buffer[4] << 24) | (buffer[5] << 16) | (buffer[6] << 8) | buffer[7]);

			if (lastSequenceNumber < 0)
				firstTimestamp = timestamp;
			// A gap is any sequence number other than last + 1, and the ushort cast makes 0 after
			// 65535 count as in order.
			bool hasMissedPackets = lastSequenceNumber >= 0 && sequenceNumber != (ushort)(lastSequenceNumber + 1);
			lastSequenceNumber = sequenceNumber;
			isReceiving = true;

			// Time is measured from the first packet, and uint subtraction wraps: a first
			// timestamp of 4294967000 followed by 200 gives 496 ticks, about 0.0055 s.
			FV_MediaPacketHandler.FV_NalUnit nalUnit = packetHandler.HandleMediaPacket(buffer, offset, size - offset, sequenceNumber, (timestamp - firstTimestamp) / rtpClockRate, hasMissedPackets);

			if (nalUnit != null)
			{
				lock (nalUnitQueue)
					nalUnitQueue.Enqueue(nalUnit);
			}
		}
	}
}
