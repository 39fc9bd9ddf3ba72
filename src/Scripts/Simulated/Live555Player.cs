/*
 * Receives a live H.264 stream over RTSP and RTP from the drone address and shows it in a
 * RawImage. A background control thread runs the RTSP exchange, decodes the parameter sets from a
 * fixed string and starts two UDP receiver threads. The RTP thread strips each packet header and
 * passes the payload to a NalUnitComposer, which queues finished NAL units under a mutex. On the
 * main thread, MaintainVideoPlayer opens the movie player once the parameter sets exist and hands
 * the queued units to every listener. Cleanup closes all sockets, which ends the blocking receive
 * loops, and then detaches and closes the listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class Live555Player : MonoBehaviour
{
    /// <summary>
    /// Awake sizes it to the full screen, and HandlePlayerTextureChange gives it the decoder
    /// texture.
    /// </summary>
    public RawImage movieRenderer;

    Thread streamControlThread;
    Thread rtpPacketRecieverThread;
    Thread rtcpPacketRecieverThread;

    /// <summary>
    /// InitVideoPlayer must set this before BeginForRecording, because the RTP thread writes into
    /// it and MaintainVideoPlayer drains it; Cleanup sets it back to null.
    /// </summary>
    NalUnitComposer nalUnitComposer;

    /// <summary>
    /// Written by the control thread; MaintainVideoPlayer waits until pictureParameterSet is
    /// non-null before it opens the player.
    /// </summary>
    byte[] sequenceParameterSet, pictureParameterSet;

    bool recordButtonHasBeenPressed;
    bool recordingHasStarted;
    bool isCleaningUp;
    /// <summary>
    /// Set by the RTP thread: the start value is taken once from the first packet with a full
    /// header, and the last value is updated on every such packet.
    /// </summary>
    double rtpTimestampInSecondsAtStart, lastRtpTimestampInSeconds;

    OV_MovieFileWriter movieFileWriter;

    /// <summary>
    /// Each counter gets one count per event, except the bit counter, which gets eight per received
    /// byte.
    /// </summary>
    public UpdatesPerSecondCounter unityUpdateFrameCounter = new UpdatesPerSecondCounter();
    public UpdatesPerSecondCounter videoReceiveFrameCounter = new UpdatesPerSecondCounter();
    public UpdatesPerSecondCounter videoReceiveBitCounter = new UpdatesPerSecondCounter();
    public UpdatesPerSecondCounter videoTextureUpdateFrameCounter = new UpdatesPerSecondCounter();
    public UpdatesPerSecondCounter decoderOutputBufferDequeueFrameCounter = new UpdatesPerSecondCounter();
    public UpdatesPerSecondCounter decoderOutputBufferDrawFrameCounter = new UpdatesPerSecondCounter();

    /// <summary>
    /// Every socket that StreamControl opens is added here so that Cleanup can close them all.
    /// </summary>
    public List<Socket> socketsToClose = new List<Socket>();
    Mutex socketsToCloseMutex = new Mutex();

    // For simulated camera in flight mode
    string baseUrl = "rtsp://" + DroneConnection.ipAddress + "/media/stream2";
    int destPortNum = 554;
    string streamUrl = "rtsp://" + DroneConnection.ipAddress + "/media/stream2";
    string videoTrackName = "stream=0";
    /// <summary>
    /// RTP clock rate in ticks per second, used to turn packet timestamps into seconds.
    /// </summary>
    int timestampFrequency = 90000;
    /// <summary>
    /// Two base64 parameter sets separated by a comma: the first part is decoded as the sequence
    /// parameter set and the second as the picture parameter set.
    /// </summary>
    string spropParameterSetAsString = "Z01AKZZUAoAtyA==,aO44gA==";
    /// <summary>
    /// The width and the display height are the size the movie player is opened with.
    /// </summary>
    int videoWidth = 1280, videoDisplayHeight = 720;
    int videoHeight = 720;

    void Awake()
    {
        movieRenderer.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    /// <summary>
    /// Must run before BeginForRecording, because the RTP thread calls into the composer for every
    /// packet that has a full header.
    /// </summary>
    public void InitVideoPlayer()
    {
        nalUnitComposer = new NalUnitComposer();
    }

    bool moviePlayerIsPrepared = false;
    OV_MoviePlayer moviePlayer = null;

    /// <summary>
    /// Opens the player once, on the first call after the parameter sets have been decoded. After
    /// that, each call counts an update, passes queued NAL units to the listeners and updates the
    /// player.
    /// </summary>
    public void MaintainVideoPlayer()
    {
        if (!moviePlayerIsPrepared && pictureParameterSet != null)
        {
            moviePlayer = new OV_MoviePlayer();

            moviePlayer.onReceiveVideoFrame += HandleReceiveVideoFrame;
            moviePlayer.onUpdateVideoTexture += HandleUpdateVideoTexture;
            moviePlayer.onDecoderOutputBufferDequeue += HandleDecoderOutputBufferDequeue;
            moviePlayer.onDecoderOutputBufferDraw += HandleDecoderOutputBufferDraw;
            moviePlayer.onTextureChange += HandlePlayerTextureChange;
            moviePlayer.Open(sequenceParameterSet, pictureParameterSet, videoWidth, videoDisplayHeight);

            // Registering the player as a listener is what sends every later NAL unit from the
            // composer into the decoder.
            nalUnitComposer.nalUnitListeners.Add(moviePlayer);


            // Fires the texture event once by hand, so the RawImage shows the decoder texture
            // straight away.
            if (moviePlayer.onTextureChange != null)
            {
                moviePlayer.onTextureChange(moviePlayer.decoder.movieTexture);
            }

            
            moviePlayerIsPrepared = true;
        }

        unityUpdateFrameCounter.CountUpdate(1);

        if (nalUnitComposer != null)
        {
            // Listeners run on the thread that calls this method, not on the RTP thread.
            nalUnitComposer.Update();
        }

        if (moviePlayer != null)
        {
            moviePlayer.Update();
        }
    }

    void HandleReceiveVideoFrame(int sizeInBytes)
    {
        videoReceiveFrameCounter.CountUpdate(1);
        // Example: a 1500-byte frame adds 12000 to the bit counter.
        videoReceiveBitCounter.CountUpdate(sizeInBytes * 8);
    }

    void HandleUpdateVideoTexture()
    {
        videoTextureUpdateFrameCounter.CountUpdate(1);
    }

    void HandlePlayerTextureChange(Texture2D playerTexture)
    {
        movieRenderer.texture = playerTexture;
    }

    void HandleDecoderOutputBufferDequeue()
    {
        decoderOutputBufferDequeueFrameCounter.CountUpdate(1);
    }
    void HandleDecoderOutputBufferDraw()
    {
        decoderOutputBufferDrawFrameCounter.CountUpdate(1);
    }

    /// <summary>
    /// Runs StreamControl and then Cleanup on a background thread, so the thread does not keep the
    /// process alive.
    /// </summary>
    public void BeginForRecording()
    {
        streamControlThread = new Thread(StreamControlThread);
        streamControlThread.IsBackground = true;
        streamControlThread.Start();
    }

    public void Cleanup()
    {
        // A second call returns at once; the flag is never reset, so the body runs at most once
        // for each instance.
        if (isCleaningUp)
        {
            return;
        }

        isCleaningUp = true;

        // The list is closed and cleared under the lock. Closing a socket that a receiver thread
        // is blocked on makes that Receive throw, which ends the thread through its catch.
        socketsToCloseMutex.WaitOne();
        foreach (Socket s in socketsToClose)
        {
            try
            {
                s.Close();
            }
            catch (Exception xpn)
            {
                Debug.LogError("Closing sockets exception " + xpn);
            }
        }
        socketsToClose.Clear();
        socketsToCloseMutex.ReleaseMutex();

        // For recording only:
        if (movieFileWriter != null)
        {
            // The writer is removed from the listeners before SignalEnd, so no unit reaches it
            // after its held unit has been flushed.
            nalUnitComposer.nalUnitListeners.Remove(movieFileWriter);
            movieFileWriter.SignalEnd();
        }

        if (moviePlayer != null)
        {
            moviePlayer.onReceiveVideoFrame -= HandleReceiveVideoFrame;
            moviePlayer.onUpdateVideoTexture -= HandleUpdateVideoTexture;
            moviePlayer.onDecoderOutputBufferDequeue -= HandleDecoderOutputBufferDequeue;
            moviePlayer.onDecoderOutputBufferDraw -= HandleDecoderOutputBufferDraw;
            nalUnitComposer.nalUnitListeners.Remove(moviePlayer);
            moviePlayer.Close();
        }

        // With the composer set to null, MaintainVideoPlayer skips the drain step.
        nalUnitComposer = null;

    }

    /// <summary>
    /// Reached through SendMessage from OV_AvcMuxer.SignalEnd when this component is on the object
    /// that call targets. "0" counts as a good end, and any other text does not.
    /// </summary>
    void HandleMuxerEnded(string message)
    {
        Debug.Log("Live555Simulator HandleMuxerEnded " + message);

        bool didEndWell = message == "0";
        movieFileWriter.Close(didEndWell);
    }

    /// <summary>
    /// Exceptions from the RTSP exchange are logged, and Cleanup runs whether StreamControl returns
    /// or throws.
    /// </summary>
    void StreamControlThread()
    {
        try
        {
            StreamControl();
        }
        catch (Exception xpn)
        {
            Debug.LogError(xpn);
        }

        Debug.Log("StreamControlThread closing " + socketsToClose.Count + " sockets");

        Cleanup();

        Debug.Log("StreamControlThread closed sockets");
    }

    /// <summary>
    /// Sends OPTIONS, DESCRIBE, SETUP, PLAY and SET_PARAMETER over one TCP connection with CSeq 2
    /// to 6, logging each request and reply. Apart from the DESCRIBE body, each reply is read with
    /// a single receive into the 20000-byte buffer. The method returns only after one of the
    /// receiver threads has ended.
    /// </summary>
    void StreamControl()
    {
        byte[] outBuff, result = new byte[20000];
        string outMessage;
        string inMessage;
        int receivedBytes;
        EndPoint responseEndPoint;

        IPAddress serverAddress = IPAddress.Parse(DroneConnection.ipAddress);
        Debug.Log("serverAddress = " + serverAddress);

        // Bind RTSP socket
        Socket controlSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        socketsToClose.Add(controlSocket);

        Debug.Log("Default value of ExclusiveAddressUse is " + controlSocket.ExclusiveAddressUse);
        Debug.Log("Default value of SocketOptionName.ReuseAddress is " + controlSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress));
        controlSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

        // Port 0 lets the system pick the local port.
        IPEndPoint controlLocalName = new IPEndPoint(IPAddress.Any, 0);
        controlSocket.Bind(controlLocalName);

        IPEndPoint controlRemoteName = new IPEndPoint(serverAddress, destPortNum);
        controlSocket.Connect(controlRemoteName);



        outMessage = "OPTIONS " + baseUrl + " RTSP/1.0\r\nUser-Agent: LIVE555 Streaming Media v2012.02.04\r\nCSeq: 2\r\n\r\n";
        Debug.Log(outMessage);
        outBuff = Encoding.ASCII.GetBytes(outMessage);
        controlSocket.Send(outBuff);


        responseEndPoint = new IPEndPoint(IPAddress.None, 0);
        receivedBytes = controlSocket.ReceiveFrom(result, 0, 20000, SocketFlags.None, ref responseEndPoint);
        inMessage = Encoding.ASCII.GetString(result, 0, receivedBytes);

        Debug.Log(inMessage);



        outMessage = "DESCRIBE " + baseUrl + " RTSP/1.0\r\nUser-Agent: LIVE555 Streaming Media v2012.02.04\r\nCSeq: 3\r\nAccept: application/sdp\r\n\r\n";
        Debug.Log(outMessage);
        outBuff = Encoding.ASCII.GetBytes(outMessage);
        controlSocket.Send(outBuff);


        responseEndPoint = new IPEndPoint(IPAddress.None, 0);
        receivedBytes = controlSocket.ReceiveFrom(result, 0, 20000, SocketFlags.None, ref responseEndPoint);
        inMessage = Encoding.ASCII.GetString(result, 0, receivedBytes);

        Debug.Log(inMessage);


        // All three spellings are the same length, so adding one length skips the header name
        // whichever spelling matched; for example, "Content-Length: 512" gives "512" after
        // trimming.
        int idx = inMessage.IndexOf("Content-length:");
        if (idx < 0) idx = inMessage.IndexOf("Content-Length:");
        if (idx < 0) idx = inMessage.IndexOf("content-Length:");
        idx += "Content-length:".Length;
        int end = inMessage.IndexOf("\r\n", idx);
        string contentLengthString = inMessage.Substring(idx, end - idx).Trim();

        int contentLength = int.Parse(contentLengthString);

        int bodyOffset = inMessage.IndexOf("\r\n\r\n") + 4;

        // Body bytes already received: with 600 bytes read and the blank line found at character
        // 400, the body starts at 404, so 196 bytes are present.
        int remaining = (receivedBytes - bodyOffset);

        // Keeps reading until the whole body has arrived; a read of zero bytes means the server
        // closed the connection, and the exchange is aborted with an exception.
        while (remaining < contentLength)
        {
            Debug.LogWarning("Waiting for further message content - we have " + remaining + " of " + contentLength);

            int contentReceivedBytes = controlSocket.ReceiveFrom(result, 0, 20000, SocketFlags.None, ref responseEndPoint);
            if (contentReceivedBytes == 0)
            {
                throw new Exception("Connection closed with " + remaining + " of " + contentLength + " bytes of the DESCRIBE response");
            }

            remaining += contentReceivedBytes;

            // Only the new bytes are decoded and appended, because each read writes into the
            // buffer from offset 0.
            string moreMessage = Encoding.ASCII.GetString(result, 0, contentReceivedBytes);

            inMessage += moreMessage;
            receivedBytes += contentReceivedBytes;
        }

        Debug.Log(inMessage);

        // The parameter sets come from the fixed string, not from the DESCRIBE body. Setting
        // pictureParameterSet is what lets MaintainVideoPlayer open the player.
        string[] spropParameterSetParts = spropParameterSetAsString.Split(',');

        sequenceParameterSet = Convert.FromBase64String(spropParameterSetParts[0]);
        pictureParameterSet = Convert.FromBase64String(spropParameterSetParts[1]);

        Socket videoRtpSocket = null;
        int clientPortNum;
        // Binds UDP sockets to system-chosen ports until one lands on an even port, because RTP
        // uses the even port and RTCP the next odd one. For example, 50001 is rejected and 50002
        // accepted; rejected sockets stay in socketsToClose so that Cleanup closes them.
        do
        {
            videoRtpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socketsToClose.Add(videoRtpSocket);
            videoRtpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);

            IPEndPoint videoRtpLocalName = new IPEndPoint(IPAddress.Any, 0);
            videoRtpSocket.Bind(videoRtpLocalName);

            clientPortNum = ((IPEndPoint)videoRtpSocket.LocalEndPoint).Port;

            Debug.Log("checking clientPortNum = " + clientPortNum);

            bool canUseClientPortNumber = (clientPortNum & 1) == 0;
            if (!canUseClientPortNumber)
            {
                Debug.LogWarning("To be usable for RTP, the client port number must be even");
                videoRtpSocket = null;
            }
        } while (videoRtpSocket == null);
        Debug.Log("clientPortNum = " + clientPortNum);

        // Setting the low bit gives the next port up: 50002 | 1 = 50003.
        int rtcpPortNum = clientPortNum | 1;

        Socket videoRtcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socketsToClose.Add(videoRtcpSocket);
        videoRtcpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
        // If this port is taken, Bind throws, and the exception ends StreamControl through the
        // catch in StreamControlThread.
        IPEndPoint videoRtcpLocalName = new IPEndPoint(IPAddress.Any, rtcpPortNum);
        videoRtcpSocket.Bind(videoRtcpLocalName);

        // Increase buffer size (if we can)
        videoRtpSocket.ReceiveBufferSize = 51200;
        videoRtpSocket.SendBufferSize = 51200;
        videoRtcpSocket.SendBufferSize = 51200;

        IPEndPoint videoRtpRemoteName = new IPEndPoint(serverAddress, clientPortNum);
        // Both receiver threads start before SETUP, so the sockets are already being read when the
        // server begins sending.
        rtpPacketRecieverThread = new Thread(() => { RtpPacketHandlerThread(videoRtpSocket, videoRtpRemoteName); });
        rtpPacketRecieverThread.IsBackground = true;
        rtpPacketRecieverThread.Start();


        IPEndPoint videoRtcpRemoteName = new IPEndPoint(serverAddress, rtcpPortNum);
        rtcpPacketRecieverThread = new Thread(() => { RtcpPacketHandlerThread(videoRtcpSocket, videoRtcpRemoteName); });
        rtcpPacketRecieverThread.IsBackground = true;
        rtcpPacketRecieverThread.Start();


        // Announces the chosen port pair, for example client_port=50002-50003.
        outMessage = "SETUP " + streamUrl + "/" + videoTrackName + " RTSP/1.0\r\nUser-Agent: LIVE555 Streaming Media v2012.02.04\r\nCSeq: 4\r\nTransport: RTP/AVP;unicast;client_port=" + clientPortNum + "-" + rtcpPortNum + "\r\n\r\n";

        Debug.Log(outMessage);
        outBuff = Encoding.ASCII.GetBytes(outMessage);
        controlSocket.Send(outBuff);


        responseEndPoint = new IPEndPoint(IPAddress.None, 0);
        receivedBytes = controlSocket.ReceiveFrom(result, 0, 20000, SocketFlags.None, ref responseEndPoint);
        inMessage = Encoding.ASCII.GetString(result, 0, receivedBytes);

        Debug.Log(inMessage);


        
        // sessionID holds the whole header line, including the "Session:" name, so it can be put
        // into the PLAY request unchanged; if it is missing, PLAY is sent without a session
        // header.
        string sessionID = null;
        idx = inMessage.IndexOf("Session:");
        if (idx >= 0)
        {
            end = inMessage.IndexOf("\r\n", idx);
            sessionID = inMessage.Substring(idx, end - idx);
        }
        else
        {
            Debug.LogWarning("No session header string");
        }

        // Takes the number between "server_port=" and the next dash: "server_port=6970-6971" gives
        // 6970, and the RTCP peer becomes 6971.
        idx = inMessage.IndexOf("Transport:");
        idx = inMessage.IndexOf("server_port=", idx);
        idx += "server_port=".Length;
        end = inMessage.IndexOf("-", idx);
        string videoRtpPortStr = inMessage.Substring(idx, end - idx);
        int videoRtpPort = int.Parse(videoRtpPortStr);

        // Fix up the videoRtpRemoteName and videoRtcpName..
        videoRtpRemoteName = new IPEndPoint(serverAddress, videoRtpPort);
        videoRtcpRemoteName = new IPEndPoint(serverAddress, videoRtpPort + 1);


        // When the Transport is RTP/UDP, we have to send dummy packets to make the server remember our NAT association.

        byte[] dummy = new byte[] { 254, 237, 250, 206 };

        // The four dummy bytes are sent twice to each server port before PLAY is issued.
        videoRtpSocket.Ttl = 255;
        int numberOfBytesSent = videoRtpSocket.SendTo(dummy, videoRtpRemoteName);
        int videoRtpSocketPort = ((IPEndPoint)videoRtpSocket.LocalEndPoint).Port;

        videoRtcpSocket.Ttl = 255;
        numberOfBytesSent = videoRtcpSocket.SendTo(dummy, videoRtcpRemoteName);
        int videoRtcpSocketPort = ((IPEndPoint)videoRtcpSocket.LocalEndPoint).Port;

        numberOfBytesSent = videoRtpSocket.SendTo(dummy, videoRtpRemoteName);
        numberOfBytesSent = videoRtcpSocket.SendTo(dummy, videoRtcpRemoteName);

        // The request names streamUrl with a trailing slash, and the open-ended range starting at
        // 0.000 asks for playback from the start.
        outMessage = "PLAY " + streamUrl + "/ RTSP/1.0\r\nUser-Agent: LIVE555 Streaming Media v2012.02.04\r\n" +
                    (sessionID == null ? "" : (sessionID + "\r\n")) +
                    "CSeq: 5\r\nRange: npt=0.000-\r\n\r\n";
        Debug.Log(outMessage);
        outBuff = Encoding.ASCII.GetBytes(outMessage);
        controlSocket.Send(outBuff);


        responseEndPoint = new IPEndPoint(IPAddress.None, 0);
        receivedBytes = controlSocket.ReceiveFrom(result, 0, 20000, SocketFlags.None, ref responseEndPoint);
        inMessage = Encoding.ASCII.GetString(result, 0, receivedBytes);

        Debug.Log(inMessage);


        // Sends the X-forceI header with the value 1; the reply is only logged.
        outMessage = "SET_PARAMETER " + streamUrl + "/ RTSP/1.0\r\nCSeq: 6\r\nContent-length: 10\r\nContent-type: text/parameters\r\nX-forceI: 1\r\n\r\n";
        Debug.Log(outMessage);
        outBuff = Encoding.ASCII.GetBytes(outMessage);
        controlSocket.Send(outBuff);


        responseEndPoint = new IPEndPoint(IPAddress.None, 0);
        receivedBytes = controlSocket.ReceiveFrom(result, 0, 20000, SocketFlags.None, ref responseEndPoint);
        inMessage = Encoding.ASCII.GetString(result, 0, receivedBytes);

        Debug.Log(inMessage);

        // Keeps the control thread, and with it the TCP connection, until either receiver thread
        // ends; StreamControlThread then runs Cleanup.
        while (rtpPacketRecieverThread.IsAlive && rtcpPacketRecieverThread.IsAlive)
        {
        }
    }

    /// <summary>
    /// Logs any exception from the receive loop together with how long the thread ran and each
    /// entry in the exception's Data; the thread then ends.
    /// </summary>
    void RtpPacketHandlerThread(Socket rtpSocket, IPEndPoint rtpName)
    {
        // Debug
        DateTime timeStarted = DateTime.Now;
        try
        {
            RtpPacketHandler(rtpSocket, rtpName);
        }
        catch (Exception xpn)
        {
            TimeSpan threadRunningTime = DateTime.Now - timeStarted;

            Debug.LogError("RtpPacketHandlerThread " + xpn);
            Debug.LogError(threadRunningTime);

            if (xpn.Data.Count > 0)
            {
                Debug.LogError("  Extra details:");
                foreach (DictionaryEntry entry in xpn.Data)
                {
                    Debug.LogErrorFormat("    Key: {0,-20}      Value: {1}",
                        "'" + entry.Key.ToString() + "'", entry.Value);
                }
            }
        }
    }

    /// <summary>
    /// Loops until Receive throws, for example once Cleanup closes the socket. Packets shorter than
    /// the 12-byte fixed RTP header are ignored.
    /// </summary>
    void RtpPacketHandler(Socket rtpSocket, EndPoint rtpName)
    {
        Debug.Log("RTP socket reading...");

        byte[] result = new byte[51200];

        while (true)
        {
            int receivedBytes = rtpSocket.Receive(result);

            Debug.Log("RTP socket received " + receivedBytes + " bytes!");

            if (receivedBytes >= 12)
            {
                // The RTP header is big-endian; the timestamp is at bytes 4, 5, 6, 7:
                uint rtpTimestampOffset = (uint)(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(result, 4)));

                // NetworkToHostOrder returns a signed value, and the cast to uint keeps timestamps
                // above int.MaxValue positive; at 90000 ticks per second, 180000 ticks give 2.0
                // seconds.
                double rtpTimestampInSeconds = ((double)rtpTimestampOffset / this.timestampFrequency);

                Debug.Log("rtpTimestampInSeconds " + rtpTimestampInSeconds);

                // The payload after the fixed 12-byte header goes to the composer, which queues
                // any NAL unit it completes.
                nalUnitComposer.HandleMediaPacket(result, 12, receivedBytes - 12, rtpTimestampInSeconds);

                if (!this.recordingHasStarted)
                {
                    this.recordingHasStarted = true;
                    this.rtpTimestampInSecondsAtStart = rtpTimestampInSeconds;
                }

                this.lastRtpTimestampInSeconds = rtpTimestampInSeconds;
            }
        }
    }


    void RtcpPacketHandlerThread(Socket rtcpSocket, IPEndPoint rtcpName)
    {
        // Debug
        DateTime timeStarted = DateTime.Now;
        try
        {
            RtcpPacketHandler(rtcpSocket, rtcpName);
        }
        catch (Exception xpn)
        {
            TimeSpan threadRunningTime = DateTime.Now - timeStarted;

            Debug.LogError("RtcpPacketHandlerThread " + xpn);
            Debug.LogError(threadRunningTime);

            if (xpn.Data.Count > 0)
            {
                Debug.LogError("  Extra details:");
                foreach (DictionaryEntry entry in xpn.Data)
                {
                    Debug.LogErrorFormat("    Key: {0,-20}      Value: {1}",
                        "'" + entry.Key.ToString() + "'", entry.Value);
                }
            }
        }
    }

    /// <summary>
    /// Reads RTCP packets only to log their sizes and throws their contents away; like the RTP
    /// loop, it ends when the socket is closed.
    /// </summary>
    void RtcpPacketHandler(Socket rtcpSocket, EndPoint rtcpName)
    {
        Debug.Log("RTCP socket reading...");

        byte[] result = new byte[51200];

        while (true)
        {
            int receivedBytes = rtcpSocket.Receive(result);

            Debug.Log("RTCP socket received " + receivedBytes + " bytes!");
        }
    }

    /// <summary>
    /// Connects the RTP thread and the main thread: HandleMediaPacket runs on the receiver thread
    /// and queues finished NAL units, and Update runs on its caller's thread and hands them out.
    /// </summary>
    class NalUnitComposer
    {
        Queue<MediaPacketHandler.NalUnit> nalUnitQueue = new Queue<MediaPacketHandler.NalUnit>();
        Mutex nalUnitQueueMutex = new Mutex();

        /// <summary>
        /// Used only from HandleMediaPacket, so only the RTP thread touches it.
        /// </summary>
        MediaPacketHandler packetHandler = new MediaPacketHandler();

        public List<INalUnitHandler> nalUnitListeners = new List<INalUnitHandler>();

        public void HandleMediaPacket(byte[] buffer, int offset, int size, double presentTime)
        {
            MediaPacketHandler.NalUnit nalUnit = packetHandler.HandleMediaPacket(buffer, offset, size, presentTime);

            // A null result from the packet handler is not queued.
            if (nalUnit != null)
            {
                nalUnitQueueMutex.WaitOne();
                nalUnitQueue.Enqueue(nalUnit);
                nalUnitQueueMutex.ReleaseMutex();
            }
        }

        public void Update()
        {
            MediaPacketHandler.NalUnit[] nalUnitsToSubmit = null;

            nalUnitQueueMutex.WaitOne();
            if (nalUnitQueue.Count > 0)
            {
                // The queue is copied and cleared under the lock, and the listeners run only after
                // the lock is released, so slow listeners do not hold up enqueues from the RTP
                // thread.
                nalUnitsToSubmit = nalUnitQueue.ToArray();
                nalUnitQueue.Clear();
            }
            nalUnitQueueMutex.ReleaseMutex();

            if (nalUnitsToSubmit != null)
            {
                Debug.Log("Considering submission for " + nalUnitsToSubmit.Length + " NAL units");

                // Each unit goes to every listener, in list order, before the next unit is
                // handled, so listeners see units in the order they arrived.
                foreach (MediaPacketHandler.NalUnit nalUnit in nalUnitsToSubmit)
                {
                    foreach (INalUnitHandler nalUnitListener in nalUnitListeners)
                    {
                        nalUnitListener.HandleNalUnit(nalUnit);

                    }
                }
            }
        }
    }

}
