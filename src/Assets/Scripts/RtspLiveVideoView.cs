using UnityEngine;
using UnityEngine.UI;
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using TMPro;

/// <summary>
/// MonoBehaviour that owns the texture, the RTSP and RTP sockets and the worker threads; the
/// volatile fields are the handoff points between the main thread and the worker threads.
/// </summary>
public class RtspLiveVideoView : MonoBehaviour {
    /// <summary>
    /// Do not show any debug/connecting overlay.
    /// </summary>
    [SerializeField]
    private bool m_DoNotShowOverlay = false;
    /// <summary>
    /// Chooses whether Update blanks DebugTextPro or DebugText each frame.
    /// </summary>
    public bool UseTextMeshPro;
    public Text DebugText;
    public TextMeshProUGUI DebugTextPro;
    /// <summary>
    /// Taken from JSONInstance.GetInstance in Awake; its isSocketConnected value gates
    /// reconnecting, display and the overlay.
    /// </summary>
    internal JSONInstance TelemetryAndVideo;
    public RawImage[] rawImagesForMovie;
    public GameObject[] connectingObjects;
    Texture2D movieTexture = null;
    /// <summary>
    /// Set by the RTP thread when decodeFrame reports a picture. It is cleared by the main thread
    /// after the texture upload, and also when the connection drops or the app pauses. It is
    /// volatile so each thread sees the other's write.
    /// </summary>
    volatile bool newFrameIsReadyToDisplay = false;
    /// <summary>
    /// When true, SaverThread writes one muxed frame for each pending entry in framesToSave; when
    /// false, the saver discards the backlog.
    /// </summary>
    public static volatile bool saveVideo = false;
    /// <summary>
    /// Decoded frames not yet given to the muxer: the RTP thread adds one per decoded picture and
    /// SaverThread subtracts one per saved frame. StopStreamingViaRTSP sets it to -100, and while
    /// it is not positive no frame is saved.
    /// </summary>
    static volatile int framesToSave = 0;
    bool Last_isConnected = false;
    /// <summary>
    /// Stream state: 0 before the first attempt, 1 after PLAY succeeded and the threads started, -1
    /// when a reconnect is due after VideoStreamTimeout, and -2 after StopVideo. DecodeVideo shows
    /// frames only in state 1, and Update retries only in state -1.
    /// </summary>
    int VideoStreamStarted = 0;
    bool KeyOnly = false;
    bool DropTest = false;
    public int VideoStreamingQuality;
    /// <summary>
    /// Tally of NAL units seen, indexed by the 5-bit NAL type (0 to 31), which fits well inside the
    /// 128 entries.
    /// </summary>
    int[] NALUnitCounter;
    int FrameCounter = 0;
    int IFrameCounter = 0;
    /// <summary>
    /// Set to 1 by the RTP thread when a type-5 NAL unit arrives and passed to decodeFrame; the
    /// main thread resets it to 0 each time it displays a frame.
    /// </summary>
    int is_IFrame = 0;

    /// <summary>
    /// True while frames are being shown: DecodeVideo sets it when a frame is uploaded, and the
    /// disconnected, retry and pause paths clear it.
    /// </summary>
    public bool isPlaying {
        get;
        private set;
    }

    public Text framesDebugText;
    public Text lostPacketText;
    public Text fpsText;
    public TextMeshProUGUI framesDebugTextPro;
    public TextMeshProUGUI lostPacketTextPro;
    public TextMeshProUGUI fpsTextPro;
    int sequenceGapCount = 0;
    int decodecount = 0;
    int UnityUpdateCount = 0;
    public UpdatesPerSecondCounter unityUpdateFrameCounter = new UpdatesPerSecondCounter();
    int useVideoWidth = -1;
    int useVideoHeight = -1;

    /// <summary>
    /// Runs before Start: stops the app running in the background, takes the quality level chosen
    /// in VideoViewerSettings, and blacks out every RawImage until the first frame arrives.
    /// </summary>
    private void Awake() {
        TelemetryAndVideo = JSONInstance.GetInstance();
        Application.runInBackground = false;
        VideoStreamingQuality = VideoViewerSettings.selectedQualitySetting;
        Debug.Log("VIDEO STREAM QUALITY: " + VideoStreamingQuality);
        foreach (RawImage rawImage in rawImagesForMovie) {
            rawImage.color = Color.black;
        }
    }

    private static void CallBackFunction(string str) {
        Debug.Log("FFmpegStreamPlayerPlugin:" + str + "\n");
    }

    /// <summary>
    /// Order matters: the telemetry requests go out and the native decoder is initialised before
    /// the RTSP threads start feeding it, and the texture exists before any frame is uploaded.
    /// </summary>
    void Start() {
        NALUnitCounter = new int[128];
        for (int i = 0; i < 128; i++) {
            NALUnitCounter[i] = 0;
        }
        // Sets the quality and starts the stream through the telemetry connection before the RTSP
        // handshake below.
        BootVideo(VideoStreamingQuality);
        ffmpegInit();
        // Texture size follows the quality level: below 6 gives 1280×720, otherwise 640×360. With
        // RGB24, LoadRawTextureData in DecodeVideo expects width × height × 3 bytes (2,764,800 for
        // 1280×720), so the plugin's converted image has to match this size.
        if (VideoStreamingQuality < 6) {
            movieTexture = new Texture2D(1280, 720, TextureFormat.RGB24, false);
        } else {
            movieTexture = new Texture2D(640, 360, TextureFormat.RGB24, false);
        }
        foreach (RawImage rawImage in rawImagesForMovie) {
            rawImage.texture = movieTexture;
        }
        VideoStreamStarted = 0;
        // 3 seconds is the delay before Update retries if StartVideo fails and leaves the state at
        // -1.
        VideoStreamTimeout = 3;
        StartVideo();
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // With the overlay suppressed, the connecting objects are hidden and the images made white
        // once here; every later overlay change checks this flag first.
        if (m_DoNotShowOverlay) {
            for (int j = 0; j < connectingObjects.Length; ++j) {
                connectingObjects[j].SetActive(false);
            }
            foreach (RawImage rawImage in rawImagesForMovie) {
                rawImage.color = Color.white;
            }
        }
    }

    /// <summary>
    /// These three telemetry requests go out in this order before every RTSP attempt, at start and
    /// on each retry from Update.
    /// </summary>
    void BootVideo(int quality) {
        TelemetryAndVideo.Call_setStreamingVideoQuality(quality);
        TelemetryAndVideo.Call_getStreamInfo();
        TelemetryAndVideo.Call_startStream();
    }

    /// <summary>
    /// Marks the stream as stopped (-2) and tears it down with the saver thread included; OnDestroy
    /// calls it.
    /// </summary>
    void StopVideo() {
        VideoStreamStarted = -2;
        StopStreamingViaRTSP(true);
    }

    /// <summary>
    /// Runs the RTSP handshake only when the type stored in ConnectedDroneType matches the type
    /// detected from the current Wi-Fi SSID. On a mismatch, it leaves the state at -1 with a new
    /// 3-second countdown, so Update tries again.
    /// </summary>
    void StartVideo() {
        ConnectedDroneType.EType type = ConnectedDroneType.type;
        string ssid = WiFiManager.GetCurrentNetworkSsid();
        ConnectedDroneType.EType ssidType = ConnectedDroneType.DetectFromSsid(ssid);
        if (type == ssidType) {
            SetupStreamingViaRTSP();
        } else {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
            Debug.LogError("StartVideo() drone type has changed");
        }
    }

    /// <summary>
    /// Called from every Update on the main thread. It is the only place that writes the texture,
    /// because Unity texture calls must stay on the main thread while decoding runs on the RTP
    /// thread.
    /// </summary>
    void DecodeVideo() {
        // Without the telemetry socket, the overlay returns, the images go black, and any pending
        // decoded frame is dropped by clearing the flag.
        if (!TelemetryAndVideo.isSocketConnected) {
            if (!m_DoNotShowOverlay) {
                for (int i = 0; i < connectingObjects.Length; ++i) {
                    connectingObjects[i].SetActive(true);
                }
                foreach (RawImage rawImage in rawImagesForMovie) {
                    rawImage.color = Color.black;
                }
            }
            isPlaying = false;
            newFrameIsReadyToDisplay = false;
            return;
        }
        // A frame is shown only while the stream is in state 1 and the RTP thread has flagged a
        // new picture.
        if (VideoStreamStarted == 1 && newFrameIsReadyToDisplay) {
            if (!m_DoNotShowOverlay) {
                for (int i = 0; i < connectingObjects.Length; ++i) {
                    connectingObjects[i].SetActive(false);
                }
            }
            isPlaying = true;
            // Converts the decoder's last picture into the buffer whose pointer and size the next
            // calls return. is_IFrame is cleared so the next decode is marked as an I-frame only
            // if another type-5 unit arrives.
            FFmpegStreamPlayer_ConvertImage();
            is_IFrame = 0;
            IntPtr bytePointerToFrameData = FFmpegStreamPlayer_GetImageData();
            int bytePointerToFrameDataLength = FFmpegStreamPlayer_GetImageSize();
            if (!m_DoNotShowOverlay) {
                foreach (RawImage rawImage in rawImagesForMovie) {
                    rawImage.color = Color.white;
                }
            }
            // A size of zero means no image is available; the texture then keeps its previous
            // contents.
            if (bytePointerToFrameDataLength != 0) {
                movieTexture.LoadRawTextureData(bytePointerToFrameData, bytePointerToFrameDataLength);
                movieTexture.Apply();
            }

            newFrameIsReadyToDisplay = false;
        }
    }

    /// <summary>
    /// Runs the reconnect countdown, then pushes any ready frame to the screen. While the telemetry
    /// socket is down the state is held at -1 with 3 seconds on the clock, so the countdown starts
    /// only once the socket is back.
    /// </summary>
    void Update() {
        if (!TelemetryAndVideo.isSocketConnected) {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
        } else if (VideoStreamStarted == -1) {
            if (!m_DoNotShowOverlay) {
                for (int i = 0; i < connectingObjects.Length; ++i) {
                    connectingObjects[i].SetActive(true);
                }
                foreach (RawImage rawImage in rawImagesForMovie) {
                    rawImage.color = Color.black;
                }
            }
            isPlaying = false;
            // -99 marks a retry already under way and stops the clock; failures in StartVideo or
            // SetupStreamingViaRTSP set it back to 3, and success moves the state to 1. Example: 3
            // seconds at 60 updates per second runs out after about 180 updates, then BootVideo
            // and StartVideo each run once.
            if (VideoStreamTimeout != -99) {
                VideoStreamTimeout -= Time.deltaTime;
            }
            if (VideoStreamTimeout <= 0) {
                VideoStreamTimeout = -99;
                Debug.LogWarning("VideoStreamTimeout");
                BootVideo(VideoStreamingQuality);
                StartVideo();
            }
        }
        UnityUpdateCount += 1;
        DecodeVideo();
        Last_isConnected = TelemetryAndVideo.isSocketConnected;
        int percent = 0;
        if (TelemetryAndVideo.File_Size > 0) {
            percent = (TelemetryAndVideo.File_BytesReceived * 100) / TelemetryAndVideo.File_Size;
        }
        // The debug text is emptied every frame in whichever text component is selected.
        if (UseTextMeshPro) {
            if (DebugTextPro != null) {
                DebugTextPro.text = string.Empty;
            }
        } else {
            if (DebugText != null) {
                DebugText.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Sends quit through OnDestroy so the stream is torn down and the native decoder released on
    /// both paths.
    /// </summary>
    private void OnApplicationQuit() {
        Debug.Log("OnApplicationQuit()");
        OnDestroy();
    }

    /// <summary>
    /// Stops the stream and joins the RTP, RTCP and saver threads first, then closes any UDP
    /// sockets still held in the fields. The native decoder is released last, so those threads have
    /// finished before ffmpegCleanup runs.
    /// </summary>
    private void OnDestroy() {
        Debug.Log("OnDestroy()");
        StopVideo();
        if (videoRtpSocket != null && videoRtpSocket.Connected) {
            videoRtpSocket.Shutdown(SocketShutdown.Both);
            videoRtpSocket.Close();
            videoRtpSocket = null;
        }
        if (videoRtcpSocket != null && videoRtcpSocket.Connected) {
            videoRtcpSocket.Shutdown(SocketShutdown.Both);
            videoRtcpSocket.Close();
            videoRtcpSocket = null;
        }
        ffmpegCleanup();
    }

    string[] TakeoffStates = { "Landed", "Landing", "Taking off or hovering", "Manual" };
    /// <summary>
    /// Seconds left before Update retries the RTSP setup while the state is -1; -99 holds the
    /// countdown during a retry.
    /// </summary>
    float VideoStreamTimeout = 3;
    string MoviePath = "rtsp://" + DroneConnection.ipAddress + "/media/stream2";
    string SaveMovieStreamPath = "/saved_movie.mp4";
    private const int buttonSize = 80;

    /// <summary>
    /// Field initialisers run when the component is created, so these URLs use
    /// DroneConnection.ipAddress as it was then; SetupStreamingViaRTSP reads the address again when
    /// connecting. Port 554 is the standard RTSP port.
    /// </summary>
    private string baseUrl = "rtsp://" + DroneConnection.ipAddress + "/media/stream2";
    private int destPortNum = 554;
    string streamUrl = "rtsp://" + DroneConnection.ipAddress + "/media/stream2";
    /// <summary>
    /// The DESCRIBE step decodes the SPS and PPS from this fixed comma-separated Base64 value, not
    /// from the server's SDP.
    /// </summary>
    string spropParameterSetAsString = "Z01AKZZUAoAtyA==,aO44gA==";
    string videoTrackName = "stream=0";

    /// <summary>
    /// SPS and PPS bytes, filled from the fixed parameter-set string during setup.
    /// </summary>
    byte[] sequenceParameterSet = null;
    byte[] pictureParameterSet = null;
    /// <summary>
    /// Next RTP sequence number expected; it grows past 65535, so comparisons use nextSeq % 65536
    /// to follow the 16-bit wrap.
    /// </summary>
    int nextSeq = -1;
    Thread rtpPacketRecieverThread = null;
    Thread rtcpPacketRecieverThread = null;
    /// <summary>
    /// Signalled by StopStreamingViaRTSP to end the receive loops, and reset before new threads
    /// start; each loop waits on its event and its pending receive together.
    /// </summary>
    ManualResetEvent stopRtcpThread = new ManualResetEvent(false);
    ManualResetEvent stopRtpThread = new ManualResetEvent(false);
    private Thread saverThread = null;
    Socket videoRtpSocket = null;
    Socket videoRtcpSocket = null;
    Socket controlSocket = null;
    string sessionHeaderEntryString = null;
    static volatile bool stopSaverThread = false;
    /// <summary>
    /// Reassembly buffer for one NAL unit (128 KiB), used only on the RTP thread;
    /// mCopyPacketDataLength is its fill level.
    /// </summary>
    byte[] frameData = new byte[1024 * 128];
    byte[] responseBuffer = new byte[1024 * 128];
    private int mCopyPacketDataLength;
    private int mFrameLength;
    /// <summary>
    /// Number of consecutive dropped units after which packetLooseCount starts over.
    /// </summary>
    private int FRAME_LOST_ = 20;
    private bool isFrameCompleted;
    /// <summary>
    /// While true, ProcessVideoFrame discards every unit until an I-frame passes its check; it
    /// starts true, so decoding waits for the first I-frame.
    /// </summary>
    private bool _drop = true;
    private bool startFlag = false;
    private int packetLooseCount = 0;
    private byte[] recvBuf = new byte[1024 * 20];
    int numberOfLostPackets = 0;

    private int _pic;
    private byte[] writeBuf = new byte[BUF_SIZE];
    private const int BUF_SIZE = 4096;
    private int _seq = 0;
    /// <summary>
    /// Holds one NAL unit with its 4-byte start code for decodeFrame; at 2 MiB it is larger than
    /// the 128 KiB frameData it is copied from.
    /// </summary>
    private byte[] VideoFrameData = new byte[1024 * 1024 * 2];
    /// <summary>
    /// True after an X-forceI request has been sent; no further request goes out until an accepted
    /// I-frame clears it.
    /// </summary>
    private bool _waitI;
    private int _poc;
    int decodecount2 = 0;
    byte[] responseBuffer2 = new byte[1024 * 50];

    /// <summary>
    /// Bindings to the native FFmpegStreamPlayerPlugin library, resolved by name on first call.
    /// </summary>
    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_Start(string moviePath, bool doesUseTcp);

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_GetVideoWidth();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_GetVideoHeight();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern bool FFmpegStreamPlayer_StepFrame();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern void FFmpegStreamPlayer_ConvertImage();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern IntPtr FFmpegStreamPlayer_GetImageData();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_GetImageSize();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern void FFmpegStreamPlayer_Cleanup();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_DoSaveStream();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern void FFmpegStreamPlayer_EndSaveStream();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_StartSaveStream(string moviePath, string savePath);

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_NumPlayStreams();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_NumRecordStreams();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_GetDropCount();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern void FFmpegStreamPlayer_SetIFrameOnly(bool a);

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_maxFrames();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_KeyFrameCount();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_DifferenceFrameCount();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_GOPSize();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_NALUnitType();

    [DllImport("FFmpegStreamPlayerPlugin")]
    private static extern int FFmpegStreamPlayer_PTSDifference();

    [DllImport("FFmpegStreamPlayerPlugin")]
    static extern bool ffmpegInit();

    /// <summary>
    /// Decodes one Annex B NAL unit of bufLength bytes, with isIFrame passed through from
    /// is_IFrame. The result becomes newFrameIsReadyToDisplay, so true is read as a picture ready
    /// for conversion.
    /// </summary>
    [DllImport("FFmpegStreamPlayerPlugin")]
    static extern bool decodeFrame(byte[] buf, int bufLength, int isIFrame);

    [DllImport("FFmpegStreamPlayerPlugin")]
    static extern void ffmpegCleanup();

    [DllImport("FFmpegStreamPlayerPlugin")]
    static extern void FFmpegStreamPlayer_DropTest(bool a);

    [DllImport("FFmpegStreamPlayerPlugin")]
    static extern int muxer_setup_file_to_save(string filename, int fps, int w, int h, int bitrate);

    [DllImport("FFmpegStreamPlayerPlugin")]
    static extern int muxer_save_frame();

    [DllImport("FFmpegStreamPlayerPlugin")]
    static extern void muxer_finalise_save_file();

    // Attempt to force destruction of video stream
    void StopStreamingViaRTSP(bool doesStopSaving) {
        // TEARDOWN goes out first, while the control socket is still open.
        tearDown();

        // Signal threads to stop using the ManualResetEvent (otherwise the thread will never stop by itself)
        stopRtcpThread.Set();
        stopRtpThread.Set();
        stopSaverThread = true;

        // Join blocks the calling thread, normally the main thread, until each receive loop has
        // seen its event and closed its socket.
        if (rtpPacketRecieverThread != null) {
            rtpPacketRecieverThread.Join();
        }
        if (rtcpPacketRecieverThread != null) {
            rtcpPacketRecieverThread.Join();
        }
        if (doesStopSaving && saverThread != null) {
            // A negative count stops the saver from calling the muxer in its last passes;
            // stopSaverThread, set above, ends its loop.
            framesToSave = -100;
            saverThread.Join();
        }
        // Shutdown is called only on a connected socket, but Close and the reset to null always
        // happen, so the next setup creates a fresh socket.
        if (controlSocket != null) {
            if (controlSocket.Connected) {
                controlSocket.Shutdown(SocketShutdown.Both);
            }
            controlSocket.Close();
            controlSocket = null;
        }
    }

    /// <summary>
    /// Runs the whole client handshake on the calling thread with blocking socket calls: OPTIONS,
    /// DESCRIBE, an even/odd UDP port pair, SETUP, an opening send to the server ports, PLAY, then
    /// the RTP, RTCP and saver threads. Each step has its own try block. A failure sets state -1
    /// with 3 seconds on the clock for Update to retry, and only full success sets state 1.
    /// </summary>
    void SetupStreamingViaRTSP() {
        IPAddress serverAddress = IPAddress.Parse(DroneConnection.ipAddress);
        byte[] buf = null;
        byte[] response = new byte[20000];
        int count = 0;
        string responseAsString;
        IPEndPoint videoRtpRemoteName = null;
        IPEndPoint videoRtcpRemoteName = null;

        try {
            // Sometimes the port is still in-use if the user has repeatedly clicked the "play video" button.
            // Let's shut down that connection before trying again
            if (controlSocket != null) {
                // A control socket left from an earlier attempt is torn down first; with false
                // here, the saver thread is not waited for.
                StopStreamingViaRTSP(false);
            }
        } catch (Exception ex) {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
            Debug.LogError("SetupStreamingViaRTSP() exception 0: " + ex);
        }

        // Connect to RTSP server as a client
        try {
            Debug.Log("serverAddress = " + serverAddress);
            controlSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Debug.Log("Default value of ExclusiveAddressUse is " + controlSocket.ExclusiveAddressUse);
            Debug.Log("Default value of SocketOptionName.ReuseAddress is " + controlSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress));
            // ReuseAddress lets the control socket bind even if a recent connection left its
            // address in use; the system picks the local port (0).
            controlSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            
            IPEndPoint controlLocalName = new IPEndPoint(IPAddress.Any, 0);
            controlSocket.Bind(controlLocalName);

            IPEndPoint controlRemoteName = new IPEndPoint(serverAddress, destPortNum);
            controlSocket.Connect(controlRemoteName);
        } catch (Exception ex) {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
            Debug.LogWarning("SetupStreamingViaRTSP() exception 1: " + ex);
            return;
        }

        // Send OPTIONS message
        try {
            // CSeq values 2 to 5 are fixed in the handshake, while later SET_PARAMETER and
            // TEARDOWN messages use _seq. The OPTIONS reply is only logged.
            string options_cmd = "OPTIONS " + baseUrl + " RTSP/1.0\r\nUser-Agent: AlvoRio\r\nCSeq: 2\r\n\r\n";
            Debug.Log(options_cmd);
            buf = Encoding.ASCII.GetBytes(options_cmd);
            controlSocket.Send(buf);
            EndPoint responseEndPoint = new IPEndPoint(IPAddress.None, 0);
            // One receive is taken as the whole reply, reading up to 20000 bytes.
            count = controlSocket.ReceiveFrom(response, 0, 20000, SocketFlags.None, ref responseEndPoint);
            responseAsString = Encoding.ASCII.GetString(response, 0, count);
            Debug.Log(responseAsString);
        } catch (Exception ex) {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
            Debug.LogError("SetupStreamingViaRTSP() exception 2: " + ex);
            return;
        }

        // Send DESCRIBE message
        try {
            // Up to three attempts: a receive of 0 bytes sends DESCRIBE again, and any data ends
            // the loop.
            int retryCount = 3;
            EndPoint responseEndPoint = null;
            while (retryCount > 0) {
                string describe_cmd = "DESCRIBE " + baseUrl + " RTSP/1.0\r\nUser-Agent: AlvoRio\r\nCSeq: 3\r\nAccept: application/sdp\r\n\r\n";
                Debug.Log(describe_cmd);
                buf = Encoding.ASCII.GetBytes(describe_cmd);
                controlSocket.Send(buf);
                responseEndPoint = new IPEndPoint(IPAddress.None, 0);

                count = controlSocket.ReceiveFrom(response, 0, 20000, SocketFlags.None, ref responseEndPoint);
                responseAsString = Encoding.ASCII.GetString(response, 0, count);
                Debug.Log("DESCRIBE response: " + responseAsString);
                if (count != 0) {
                    retryCount = 0;
                } else {
                    --retryCount;
                }
            }

            // Work out how much content data is in the response (i.e. words we're gonna ignore)
            int headerIndex = responseAsString.IndexOf("Content-length:");
            // The header name is tried in three spellings, all 15 characters long, so the fixed
            // offset below lands just past whichever matched. Example: "Content-Length: 312\r\n"
            // yields 312.
            if (headerIndex < 0) {
                headerIndex = responseAsString.IndexOf("Content-Length:");
            }
            if (headerIndex < 0) {
                headerIndex = responseAsString.IndexOf("content-Length:");
            }
            headerIndex += "Content-length:".Length;
            int headerEndIndex = responseAsString.IndexOf("\r\n", headerIndex);
            string contentLengthAsString = responseAsString.Substring(headerIndex, headerEndIndex - headerIndex).Trim();
            int contentLength = int.Parse(contentLengthAsString);

            // Work out how much content data has already been received
            int messageBodyStartIndex = responseAsString.IndexOf("\r\n\r\n") + 4;
            // Body bytes already read are the bytes received minus the index just past the blank
            // line that ends the headers. Example: 500 bytes with the blank line at 184 gives 500
            // - 188 = 312 body bytes.
            int messageBodyLength = (count - messageBodyStartIndex);

            // Reads until the whole body has arrived, appending each read to the text. A read of 0
            // bytes means the server closed the connection, and the resulting exception lands in
            // the handler below.
            while (messageBodyLength < contentLength) {
                Debug.LogWarning("Waiting for further message content - we have " + messageBodyLength + " of " + contentLength);
                int moreMessageBodyLength = controlSocket.ReceiveFrom(response, 0, 20000, SocketFlags.None, ref responseEndPoint);
                if (moreMessageBodyLength == 0) {
                    throw new Exception("Connection closed with " + messageBodyLength + " of " + contentLength + " bytes of the DESCRIBE response");
                }
                messageBodyLength += moreMessageBodyLength;
                string moreMessageBodyResponseAsString = Encoding.ASCII.GetString(response, 0, moreMessageBodyLength);
                responseAsString += moreMessageBodyResponseAsString;
                count += moreMessageBodyLength;
            }

            Debug.Log(responseAsString);

            // The SDP body is only logged; the SPS and PPS come from spropParameterSetAsString,
            // split at the comma and Base64-decoded.
            string[] paramSetStrings = spropParameterSetAsString.Split(',');
            sequenceParameterSet = Convert.FromBase64String(paramSetStrings[0]);
            pictureParameterSet = Convert.FromBase64String(paramSetStrings[1]);
        } catch (Exception ex) {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
            Debug.LogError("SetupStreamingViaRTSP() exception 3: " + ex);
            return;
        }

        // Pick valid client RTP and RTCP port numbers
        int clientPortNum = 0;
        int clientControlPortNum = 0;
        try {
            videoRtpSocket = null;
            // Lets the system pick a free UDP port and retries until the port is even, as RTP
            // uses, with RTCP on the next odd port. Example: 50123 is rejected, while 50124 gives
            // an RTCP port of 50125.
            do {
                videoRtpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                videoRtpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                IPEndPoint videoRtpLocalName = new IPEndPoint(IPAddress.Any, 0);
                videoRtpSocket.Bind(videoRtpLocalName);
                clientPortNum = ((IPEndPoint)videoRtpSocket.LocalEndPoint).Port;
                Debug.Log("checking clientPortNum = " + clientPortNum);
                bool clientPortOkay = (clientPortNum % 2) == 0;
                if (!clientPortOkay) {
                    Debug.LogWarning("To be usable for RTP, the client port number must be even");
                    videoRtpSocket = null;
                }
            } while (videoRtpSocket == null);

            Debug.Log("clientPortNum = " + clientPortNum);
            clientControlPortNum = clientPortNum + 1;
            videoRtcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            videoRtcpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
            IPEndPoint videoRtcpLocalName = new IPEndPoint(IPAddress.Any, clientControlPortNum);
            videoRtcpSocket.Bind(videoRtcpLocalName);

            videoRtpSocket.ReceiveBufferSize = 1024 * 128;
            videoRtpSocket.SendBufferSize = 1024 * 128;
            videoRtcpSocket.SendBufferSize = 1024 * 128;
            videoRtpRemoteName = new IPEndPoint(serverAddress, clientPortNum);
            videoRtcpRemoteName = new IPEndPoint(serverAddress, clientControlPortNum);
        } catch (Exception ex) {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
            Debug.LogError("SetupStreamingViaRTSP() exception 4: " + ex);
            return;
        }

        // Send SETUP message
        try {
            int retryCount = 3;
            while (retryCount > 0) {
                // Requests the track at streamUrl/videoTrackName over RTP/UDP with the client
                // pair, for example client_port=50124-50125; like DESCRIBE, it retries up to three
                // times on an empty reply.
                string setup_cmd = "SETUP " + streamUrl + "/" + videoTrackName + " RTSP/1.0" +
                                        "\r\nUser-Agent: AlvoRio" +
                                        "\r\nCSeq: 4" +
                                        "\r\nTransport: RTP/AVP;unicast;client_port=" + clientPortNum + "-" + clientControlPortNum +
                                        "\r\n\r\n";
                Debug.Log(setup_cmd);
                buf = Encoding.ASCII.GetBytes(setup_cmd);
                controlSocket.Send(buf);
                EndPoint responseEndPoint = new IPEndPoint(IPAddress.None, 0);
                count = controlSocket.ReceiveFrom(response, 0, 20000, SocketFlags.None, ref responseEndPoint);
                responseAsString = Encoding.ASCII.GetString(response, 0, count);
                Debug.Log(responseAsString);
                if (count != 0) {
                    retryCount = 0;
                } else {
                    --retryCount;
                }
            }

            // Keeps the whole Session line, prefix and any parameters included, up to its line
            // end, for PLAY and TEARDOWN; without one, PLAY goes out with no Session header.
            int s = responseAsString.IndexOf("Session:");
            if (s >= 0) {
                int e = responseAsString.IndexOf("\r\n", s);
                sessionHeaderEntryString = responseAsString.Substring(s, e - s);
            } else {
                Debug.LogWarning("No session header string");
            }

            // Work out the server's port number
            int i = responseAsString.IndexOf("Transport:");
            // Reads the first number of server_port=a-b in the Transport header, and takes RTCP as
            // that number plus one. Example: server_port=6970-6971 gives RTP 6970 and RTCP 6971.
            i = responseAsString.IndexOf("server_port=", i);
            i += "server_port=".Length;
            int dashIndex = responseAsString.IndexOf("-", i);
            String serverPortNumAsString = responseAsString.Substring(i, dashIndex - i);
            Int32 serverPortNum = Int32.Parse(serverPortNumAsString);

            // Need to update the remote RTP and RTCP port numbers
            videoRtpRemoteName = new IPEndPoint(serverAddress, serverPortNum);
            videoRtcpRemoteName = new IPEndPoint(serverAddress, serverPortNum + 1);

            // Send "punch through" packets (UDP hole punching)
            byte[] sendBuffer = new byte[] { 0xfe, 0xed, 0xfa, 0xce };
            // Each client socket sends the same 4 bytes to its matching server port, RTP then
            // RTCP, and the pair is repeated, so each path gets two packets; 255 is the largest
            // TTL.
            videoRtpSocket.Ttl = 255;
            int bytesSentVideoRtp = videoRtpSocket.SendTo(sendBuffer, videoRtpRemoteName);
            int localVideoRtpPort = ((IPEndPoint)videoRtpSocket.LocalEndPoint).Port;
            videoRtcpSocket.Ttl = 255;
            bytesSentVideoRtp = videoRtcpSocket.SendTo(sendBuffer, videoRtcpRemoteName);
            int localVideoRtcpPort = ((IPEndPoint)videoRtcpSocket.LocalEndPoint).Port;
            // Send the payload twice, in case the first gets lost
            bytesSentVideoRtp = videoRtpSocket.SendTo(sendBuffer, videoRtpRemoteName);
            bytesSentVideoRtp = videoRtcpSocket.SendTo(sendBuffer, videoRtcpRemoteName);
        } catch (Exception ex) {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
            Debug.LogError("SetupStreamingViaRTSP() exception 5: " + ex);
            return;
        }

        // Send PLAY message
        try {
            // PLAY carries the saved Session line when there is one and asks for playback from the
            // start of the range (npt=0.000-).
            string play_cmd = "PLAY " + streamUrl + "/ RTSP/1.0" +
                                    "\r\nUser-Agent: AlvoRio" +
                                    "\r\n" + (sessionHeaderEntryString == null ? string.Empty : sessionHeaderEntryString + "\r\n") + 
                                    "CSeq: 5" +
                                    "\r\nRange: npt=0.000-" +
                                    "\r\n\r\n";
            Debug.Log(play_cmd);
            buf = Encoding.ASCII.GetBytes(play_cmd);
            controlSocket.Send(buf);
            EndPoint responseEndPoint = new IPEndPoint(IPAddress.None, 0);
            count = controlSocket.ReceiveFrom(response, 0, 20000, SocketFlags.None, ref responseEndPoint);
            responseAsString = Encoding.ASCII.GetString(response, 0, count);
            Debug.Log(responseAsString);

            // Start threads that send/receive UDP packets (run in background until we're done using them)
            stopRtcpThread.Reset();
            // The events and the stop flag are cleared before the threads start; otherwise the new
            // loops would exit at once after an earlier stop.
            stopRtpThread.Reset();
            stopSaverThread = false;
            // Both receive threads are background threads, so they do not keep the process alive;
            // each gets its socket and server endpoint through the lambda.
            rtpPacketRecieverThread = new Thread(() => RtpPacketHandlerThread(videoRtpSocket, videoRtpRemoteName)) { IsBackground = true };
            rtpPacketRecieverThread.Start();
            rtcpPacketRecieverThread = new Thread(() => RtcpPacketHandlerThread(videoRtcpSocket, videoRtcpRemoteName)) { IsBackground = true };
            rtcpPacketRecieverThread.Start();
            // Start MUXER-SAVER thread here
            framesToSave = 0;
            // The saver starts with an empty backlog, because framesToSave was set to 0 just
            // above.
            saverThread = new Thread(() => SaverThread()) { IsBackground = true };
            saverThread.Start();
            // State 1 is set last, so DecodeVideo shows frames only after all three threads are
            // running.
            VideoStreamStarted = 1;
        } catch (Exception ex) {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 3;
            Debug.LogError("SetupStreamingViaRTSP() exception 6: " + ex);
        }
    }

    /// <summary>
    /// Thread body for RTP: any exception ends the thread after it logs the exception, how long the
    /// thread ran, and any entries in Exception.Data.
    /// </summary>
    private void RtpPacketHandlerThread(Socket rtpSocket, IPEndPoint rtpName) {
        DateTime start = DateTime.Now;
        try {
            RtpPacketHandler(rtpSocket, rtpName);
        } catch (Exception ex) {
            TimeSpan dur = DateTime.Now - start;
            Debug.LogError("RtpPacketHandlerThread " + ex);
            Debug.LogError(dur);
            if (ex.Data.Count > 0) {
                Debug.LogError("  Extra details:");
                foreach (System.Collections.DictionaryEntry entry in ex.Data) {
                    Debug.LogErrorFormat("    Key: {0,-20}      Value: {1}", "'" + entry.Key.ToString() + "'", entry.Value);
                }
            }
        }
    }

    /// <summary>
    /// Loops until stopRtpThread is signalled. Each pass starts an asynchronous receive into
    /// responseBuffer and waits for the datagram or the stop event, whichever comes first; on stop,
    /// this thread closes the socket itself. Each datagram is parsed before the next receive
    /// starts.
    /// </summary>
    private void RtpPacketHandler(Socket rtpSocket, EndPoint rtpName) {
        while (true) {
            if (rtpSocket != null) {
                IAsyncResult receiveRtpDataAsyncResult = rtpSocket.BeginReceive(responseBuffer, 0, responseBuffer.Length, SocketFlags.None, null, null);
                WaitHandle[] waitHandles = new WaitHandle[] { receiveRtpDataAsyncResult.AsyncWaitHandle, stopRtpThread };
                int whichWaitHandleCompleted = WaitHandle.WaitAny(waitHandles);
                // Stop if signalled to finish
                if (whichWaitHandleCompleted == 1) {
                    rtpSocket.Close();
                    rtpSocket = null;
                    break;
                }
                // EndReceive returns the datagram length; a socket error throws here and ends the
                // thread through the handler above.
                int bytesReceivedRtp = rtpSocket.EndReceive(receiveRtpDataAsyncResult);
                ProcessStreamBuffer(responseBuffer, bytesReceivedRtp);
            }
        }
    }

    /// <summary>
    /// Checks picture order for one complete NAL unit before decoding it: _pic is the expected
    /// value of byte 2 in P-frame slices, and _drop holds back everything until an accepted
    /// I-frame.
    /// </summary>
    private void ProcessVideoFrame(byte[] buf, int frameLen, int timestamp) {
        if (buf[0] == 0x65) { // I-Frame
            // An I-frame is accepted only if the bytes 8 and 7 before its end are 0x53 and 0x4E;
            // any other I-frame is skipped without changing the drop state.
            if (frameLen >= 8 && buf[frameLen - 8] == 0x53 && buf[frameLen - 7] == 0x4E) {
            } else {
                return;
            }
            // An accepted I-frame resets the counters (_pic 2, _poc 3), ends dropping, and allows
            // a new X-forceI request.
            _pic = 2;
            _poc = 3;
            _drop = false;
            setForceIFlag(false);
        } else if (buf[0] == 0x41) { // P-Frame
            // Byte 2 is compared with _pic and byte 3 is kept as _poc. Example: after an I-frame
            // _pic is 2, so a slice with byte 2 equal to 2 passes and _pic becomes 4; if the next
            // slice carries 6, it does not match 4 and dropping starts.
            _poc = buf[3];
            if (_pic != buf[2]) {
                _drop = true;
            }
            _pic += 2;
        } else if (buf[0] == 0x01) { // P-Frame
            // Slices starting with 0x01 are checked the same way but do not advance _pic.
            _poc = buf[3];
            if (_pic != buf[2]) {
                _drop = true;
            }
        }

        // Once dropping starts, only an accepted I-frame ends it; each dropped unit can trigger an
        // X-forceI request through forceI_start_end.
        if (_drop) {
            forceI_start_end();
            return;
        }
        const int start_code_len = 4;
        int dataLen = 0;
        // Puts the Annex B start code 00 00 00 01 in front of the unit, then copies the payload
        // after it.
        byte[] NAL_StartCode = new byte[] { 0x00, 0x00, 0x00, 0x01 };
        // add NAL_StartCode
        for (int i = 0; i < start_code_len; i++) {
            VideoFrameData[dataLen + i] = NAL_StartCode[i];
        }
        dataLen += start_code_len;
        // add RTPpayload
        System.Buffer.BlockCopy(buf, 0, VideoFrameData, dataLen, frameLen);
        dataLen += frameLen;
        decodecount2 += 1;
        // Decoding runs here on the RTP thread; a true result hands the picture to the main thread
        // and queues one frame for the saver.
        newFrameIsReadyToDisplay = decodeFrame(VideoFrameData, dataLen, is_IFrame);
        if (newFrameIsReadyToDisplay) {
            framesToSave += 1;
            FrameCounter += 1;
            if (is_IFrame != 0) {
                IFrameCounter += 1;
            }
        }
    }

    private void setForceIFlag(bool v) {
        _waitI = v;
    }

    /// <summary>
    /// Sends X-forceI only when no request is pending and the last _poc is at most 21, then marks
    /// one as pending.
    /// </summary>
    private void forceI_start_end() {
        if (_waitI) return;
        if (_poc <= 21) {
            setParameterForceI();
            setForceIFlag(true);
        }
    }

    /// <summary>
    /// Used when a complete unit had lost packets. If no request is pending, it sends X-forceI for
    /// an I-frame slice, or for a 0x41 slice whose byte 3 is at most 21.
    /// </summary>
    private void forceI_middle(byte[] frameData) {
        if (_waitI) return;
        if (frameData[0] == 0x65) {
            setParameterForceI();
            _waitI = true;
        } else if (frameData[0] == 0x41 && frameData[3] <= 21) {
            setParameterForceI();
            _waitI = true;
        }
    }

    /// <summary>
    /// Sends SET_PARAMETER with X-forceI: 1, both as a header and as the text body, numbered with
    /// _seq, then blocks for a reply on the control socket. Because it runs on the RTP thread, no
    /// RTP datagrams are read until the server answers.
    /// </summary>
    private void setParameterForceI() {
        byte[] response = new byte[20000];
        string parameter = "X-forceI: 1\r\n";
        string set_parameter_cmd = "SET_PARAMETER " + baseUrl + " RTSP/1.0" +
                                        "\r\nCSeq: " + _seq +
                                        "\r\nContent-length: " + parameter.Length +
                                        "\r\nContent-type: text/parameters" +
                                        "\r\nX-forceI: 1" +
                                        "\r\n\r\n" + parameter;
        _seq += 1;
        Debug.Log("setParameterForceI()");
        byte[] buf = Encoding.ASCII.GetBytes(set_parameter_cmd);
        int retVal = controlSocket.Send(buf);
        if (retVal == -1) {
            Debug.Log("===========retVal == -1==========\n");
        }
        EndPoint responseEndPoint = new IPEndPoint(IPAddress.None, 0);
        int count = controlSocket.ReceiveFrom(response, 0, 20000, SocketFlags.None, ref responseEndPoint);
        string responseAsString = Encoding.ASCII.GetString(response, 0, count);
        Debug.Log("setParameterForceI response: " + responseAsString);
    }

    /// <summary>
    /// Builds TEARDOWN from the saved Session line and _seq. Both branches produce one "Session:
    /// value" header: the 2016 type strips and re-adds the prefix, and the other adds it only if
    /// missing. With no session, the header is "Session: " with nothing after it. It is sent only
    /// if a control socket exists, and no reply is read.
    /// </summary>
    private void tearDown() {
        if (sessionHeaderEntryString == null) {
            sessionHeaderEntryString = string.Empty;
        }
        string teardown_cmd;
        if (JSONInstance.Is_JSON_Type_2016_Drone()) {
            teardown_cmd = "TEARDOWN " + baseUrl + " RTSP/1.0" +
                                "\r\nUser-Agent: AlvoRio" +
                                "\r\nSession: " + sessionHeaderEntryString.Replace("Session: ", "") +
                                "\r\nCSeq: " + _seq +
                                "\r\n\r\n";
        } else {
            if (!sessionHeaderEntryString.Contains("Session:")) {
                sessionHeaderEntryString = "Session: " + sessionHeaderEntryString;
            }
            teardown_cmd = "TEARDOWN " + baseUrl + " RTSP/1.0" +
                                "\r\nUser-Agent: AlvoRio" +
                                "\r\n" + sessionHeaderEntryString +
                                "\r\nCSeq: " + _seq +
                                "\r\n\r\n";
        }
        _seq += 1;
        Debug.Log("teardown()");
        if (controlSocket != null) {
            byte[] buf = Encoding.ASCII.GetBytes(teardown_cmd);
            int retVal = controlSocket.Send(buf);
            if (retVal == -1) {
                Debug.Log("===========retVal == -1==========\n");
            }
        }
    }

    /// <summary>
    /// Parses one RTP datagram: the 12-byte fixed header plus CC 4-byte CSRC entries, then the
    /// sequence check, then the H.264 payload by NAL type. Complete units go to ProcessVideoFrame
    /// unless packets were lost.
    /// </summary>
    private void ProcessStreamBuffer(byte[] buffer, int bytesRead) {
        string debugText;
        if (bytesRead < 12) {
            return;
        }
        // seq and timestamp are big-endian 16-bit and 32-bit fields; CC is the number of CSRC
        // entries.
        int V = (buffer[0] & 0xC0) >> 6;
        int P = (buffer[0] & 0x40) >> 5;
        int X = (buffer[0] & 0x20) >> 4;
        int CC = buffer[0] & 0x0F;
        int M = (buffer[1] & 0x80) >> 7;
        int PT = (buffer[1] & 0x7F);
        int seq = (buffer[2] << 8) + (buffer[3] << 0);
        int timestamp = (buffer[4] << 24) + (buffer[5] << 16) + (buffer[6] << 8) + (buffer[7] << 0);
        int SRC = (buffer[8] << 24) + (buffer[9] << 16) + (buffer[10] << 8) + (buffer[11] << 0);

        // The payload begins at (3 + CC) × 4: 12 with no CSRC entries, 20 with two. Datagrams with
        // nothing after that offset are ignored.
        if ((3 + CC) * 4 >= bytesRead) {
            return;
        }

        // The first packet after start sets the expected sequence number, so the stream can begin
        // at any value.
        if (!startFlag) {
            startFlag = true;
            nextSeq = seq;
            packetLooseCount = 0;
        }

        // Gap check. Example: if 100 is expected and 103 arrives, 3 packets count as lost and the
        // expectation moves to 104. If 98 arrives instead, it counts as late and is discarded, and
        // the expectation becomes 98.
        if(nextSeq % 65536 != seq) {
            debugText = "Next = " + nextSeq + " Seq = " + seq;
            Debug.Log(debugText);
            int deltaPackets = (seq - (nextSeq % 65536));
            if (deltaPackets > 0) {
                numberOfLostPackets += deltaPackets;
                sequenceGapCount += 1;
            } else {
                sequenceGapCount += 1;
                debugText = "Late packet: " + seq + " vs " + (nextSeq % 65536);
                nextSeq = seq;
                Debug.Log(debugText);
                return;
            }
            nextSeq = seq;
        }
        nextSeq += 1;

        int payloadStart = (3 + CC) * 4;

        // The low 5 bits of the first payload byte give the NAL type: 28 (FU-A) carries a fragment
        // whose real type is in the next byte, and 1 to 23 carry a whole unit.
        int NALUnitType = buffer[payloadStart] & 0x1F;
        // record information for NALUnitType
        NALUnitCounter[NALUnitType] += 1;
        // check for IFrame
        if (NALUnitType == 5) {
            // A fragment shows type 28 here, so for fragments depacketizer sets is_IFrame from the
            // FU header instead.
            is_IFrame = 1;
        }

        // Types 0, 24 to 27, 29, 30 and 31 are not decoded; 29 and 31 are logged.
        switch (NALUnitType) {
            case 0x00:
                // reserved
                break;

            case 0x18:
                // STAP-A
                break;

            case 0x19:
                // STAP-B
                break;

            case 0x1A:
                // MTAP16
                break;

            case 0x1B:
                // MTAP24
                break;

            // Fragments are appended into frameData; isFrameCompleted turns true only on the
            // fragment carrying the end bit.
            case 0x1C:
                // FU-A
                isFrameCompleted = depacketizer(buffer, bytesRead, payloadStart);
                break;

            case 0x1D:
                // FU-B
                debugText = "Unsupported packetization type: " + NALUnitType;
                Debug.Log(debugText);
                break;

            case 0x1E:
                // Undefined
                break;

            case 0x1F:
                // Undefined
                debugText = "Undefined NAL type: " + NALUnitType;
                Debug.Log(debugText);
                break;

            default: {
                    // Single NAL unit packet
                    Array.Clear(frameData, 0, frameData.Length);
                    // A whole unit replaces any partial reassembly, after the full 128 KiB is
                    // zeroed. Resetting the loss count lets this unit decode even after a sequence
                    // gap.
                    Buffer.BlockCopy(buffer, payloadStart, frameData, 0, bytesRead - payloadStart);
                    mCopyPacketDataLength = bytesRead - payloadStart;
                    numberOfLostPackets = 0;
                    isFrameCompleted = true;
                    break;
                }
        }

        // With no loss, the unit is decoded and the run of drops resets. With loss, an X-forceI
        // request may go out and the unit is dropped; packetLooseCount counts consecutive drops
        // and returns to 0 once it passes FRAME_LOST_.
        if (isFrameCompleted) {
            if (numberOfLostPackets > 0) {
                forceI_middle(frameData);
            }
            if (numberOfLostPackets == 0) {
                ProcessVideoFrame(frameData, mCopyPacketDataLength, timestamp);
                packetLooseCount = 0;
            } else {
                Debug.Log("Lost packet!\n");
                packetLooseCount += 1;
                if (packetLooseCount > FRAME_LOST_) {
                    packetLooseCount = 0;
                    return;
                }
            }
            numberOfLostPackets = 0;
        }
    }

    /// <summary>
    /// Handles one FU-A packet. offset points at the FU indicator, followed by the FU header and
    /// the fragment data. It returns true only for the end fragment, when frameData holds the full
    /// unit with its rebuilt 1-byte header.
    /// </summary>
    private bool depacketizer(byte[] buf, int len, int offset) {
        bool complete = false;

        if (offset + 2 > len) {
            return false;
        }

        byte FU_indicator = buf[offset]; ++offset;
        byte FU_header = buf[offset]; ++offset;

        // On the start fragment, the NAL header is rebuilt from the indicator's top three bits (F
        // and NRI) and the header's type. Example: indicator 0x7C and header 0x85 give (0x7C &
        // 0xE0) | 5 = 0x65, which ProcessVideoFrame treats as an I-frame.
        if ((FU_header >> 7 & 0x01) == 1) {  // Start
            mCopyPacketDataLength = 0;
            byte F_bit = (byte)(FU_indicator & 0x80);
            byte NRI = (byte)(FU_indicator & 0x60);
            byte Type = (byte)(FU_header & 0x1F);
            // count NALUnitCount for Type
            NALUnitCounter[Type] += 1;
            // check for IFrame
            if (Type == 5) {
                is_IFrame = 1;
            }
            byte FU_indicator_type = (byte)((FU_indicator & 0xE0) | Type);
            frameData[0] = FU_indicator_type;
            ++mCopyPacketDataLength;
            appendFragment(buf, offset, len - offset);
        } else {
            // Middle and end fragments are appended after what is already there; a missing
            // fragment shows up only as a sequence gap in ProcessStreamBuffer.
            appendFragment(buf, offset, len - offset);
        }

        // A single packet can carry both the start and the end bit.
        if ((FU_header >> 6 & 0x01) == 1) { // End
            complete = true;
        }
        return complete;
    }

    /// <summary>
    /// Appends to frameData at mCopyPacketDataLength. A fragment that would overflow the 128 KiB
    /// buffer is not copied and counts as a lost packet, so the unit is dropped when it completes.
    /// </summary>
    private void appendFragment(byte[] buf, int offset, int length) {
        if (length > frameData.Length - mCopyPacketDataLength) {
            numberOfLostPackets += 1;
            return;
        }
        Buffer.BlockCopy(buf, offset, frameData, mCopyPacketDataLength, length);
        mCopyPacketDataLength += length;
    }

    /// <summary>
    /// Thread body for RTCP, with the same logging as the RTP thread when an exception ends it.
    /// </summary>
    private void RtcpPacketHandlerThread(Socket rtcpSocket, IPEndPoint rtcpName) {
        DateTime start = DateTime.Now;
        try {
            RtcpPacketHandler(rtcpSocket, rtcpName);
        } catch (Exception ex) {
            TimeSpan dur = DateTime.Now - start;
            Debug.LogError("RtcpPacketHandlerThread " + ex);
            Debug.LogError(dur);
            if (ex.Data.Count > 0) {
                Debug.LogError("  Extra details:");
                foreach (System.Collections.DictionaryEntry entry in ex.Data) {
                    Debug.LogErrorFormat("    Key: {0,-20}      Value: {1}", "'" + entry.Key.ToString() + "'", entry.Value);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the RTCP socket drained until stopRtcpThread is signalled. Received reports are read
    /// into responseBuffer2 and not parsed, and nothing is sent from this loop.
    /// </summary>
    private void RtcpPacketHandler(Socket rtcpSocket, EndPoint rtcpName) {
        while (true) {
            if (rtcpSocket != null) {
                IAsyncResult receiveRtcpDataAsyncResult = rtcpSocket.BeginReceive(responseBuffer2, 0, responseBuffer2.Length, SocketFlags.None, null, null);
                WaitHandle[] waitHandles = new WaitHandle[] { receiveRtcpDataAsyncResult.AsyncWaitHandle, stopRtcpThread };
                int whichWaitHandleCompleted = WaitHandle.WaitAny(waitHandles);
                if (whichWaitHandleCompleted == 1) {
                    rtcpSocket.Close();
                    rtcpSocket = null;
                    break;
                }
                int bytesReceivedRtcp = rtcpSocket.EndReceive(receiveRtcpDataAsyncResult);
            }
        }
    }

    /// <summary>
    /// Pausing stops the stream fully, saver included, and shows the connecting overlay. Resuming
    /// sets state -1 with a 1-second countdown, so Update reconnects about a second later once the
    /// telemetry socket is up.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        Debug.Log("RtspLiveVideoView OnApplicationPause: " + pauseStatus);
        if (pauseStatus) {
            StopStreamingViaRTSP(true);
            if (!m_DoNotShowOverlay) {
                for (int i = 0; i < connectingObjects.Length; ++i) {
                    connectingObjects[i].SetActive(true);
                }
                foreach (RawImage rawImage in rawImagesForMovie) {
                    rawImage.color = Color.black;
                }
            }
            isPlaying = false;
            newFrameIsReadyToDisplay = false;
        } else {
            VideoStreamStarted = -1;
            VideoStreamTimeout = 1;
        }
    }

    /// <summary>
    /// Runs without sleeping, checking the flags in a tight loop. Each pass with saving on and
    /// frames pending writes one frame through muxer_save_frame. Turning saving off drops the
    /// backlog, and stopSaverThread ends the loop.
    /// </summary>
    private void SaverThread() {
        while (true) {
            if (stopSaverThread) {
                break;
            }
            if (saveVideo && framesToSave > 0) {
                muxer_save_frame();
                --framesToSave;
            } else if (!saveVideo) {
                framesToSave = 0;
            }
        }
    }
}
