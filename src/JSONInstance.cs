/*
 * Keeps one background TCP connection to a drone, sends it JSON commands and parses the replies
 * into public fields that other code polls. Public Call_ methods build CommandQueue entries and
 * enqueue them under a lock. The background thread, started by the private constructor, opens the
 * command socket on port 8080 once a supported drone type appears, then takes one entry at a time
 * and dispatches it to a private handler that sends the request and stores the reply. File and
 * list downloads open a second socket on a port named in a reply, read a 4-byte big-endian length,
 * then read the payload. Per-frame code is expected to call CheckJSONSocket and
 * MaintainTelemetryData, which accumulate Time.deltaTime to raise the reconnect flag and to queue
 * telemetry polls about once a second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Reached only through GetInstance. Fields written by the background thread are read by UI code;
/// telemetry, device parameters and SD space are written under TelemetryLock, DeviceParametersLock
/// and SDSpaceLock, while the reply objects and list arrays are replaced without a lock.
/// </summary>
public class JSONInstance
{
    const int IP_ADDR_0 = 192;
    const int IP_ADDR_1 = 168;
    const int IP_ADDR_2 = 99;
    const int IP_ADDR_3 = 1;

    /// <summary>
    /// Assigned only in GetInstance; GetInstanceIfExists returns it without creating one, so it can
    /// return null.
    /// </summary>
    private static JSONInstance singleton;
	/// <summary>
	/// Host object that survives scene loads and carries a JSONThreadCloser component. GetInstance
	/// rebuilds it whenever it has been destroyed, independently of the singleton itself.
	/// </summary>
	private static GameObject singletonGameObject;

	/// <summary>
	/// Command-connection state. OpenSocketForJSON rebuilds all three on each connect, and
	/// JSONsender is shared by SendJSONCommand, SendJSONCommandNoReply and CloseJSONSocket.
	/// </summary>
	private IPAddress JSONipAddress;
	private IPEndPoint JSONremoteEP;
	private Socket JSONsender;

    /// <summary>
    /// Display text set by CheckJSONSocket to "Socket is null", "Connected" or "Disconnected"; it
    /// is not updated anywhere else.
    /// </summary>
    public string SocketStatusMessage = String.Empty;
    /// <summary>
    /// Gate for every send. It becomes true only after a connect attempt in OpenSocketForJSON does
    /// not throw. Any exception in a send, about five seconds of silence in ReadBytes, or a socket
    /// that reports itself not connected in CheckJSONSocket sets it back to false.
    /// </summary>
    public bool isSocketConnected = false;

    private byte[] JSONadd = new byte[4];
    /// <summary>
    /// Retry depth for GetFile. It is raised before each recursive call and set back to 0 when
    /// GetFile returns, so one request makes at most five attempts (depths 0 to 4).
    /// </summary>
    int GetFileRetry = 0;

    /// <summary>
    /// Connection used only by SendResourceStream; it is replaced on each call.
    /// </summary>
    private IPAddress sendfile_ipAddress;
    private IPEndPoint sendfile_remoteEP;
    private Socket sendfile_socket;

    /// <summary>
    /// Reconnect pacing. While disconnected, CheckJSONSocket adds frame time to SocketRetryTimer
    /// and raises AttemptReOpenSocketForJSON each time the total exceeds 3 seconds.
    /// </summary>
    private float SOCKETRETRY_FREQUENCY = 3.0f;
    private float SocketRetryTimer = 0.0f;
    /// <summary>
    /// Seconds between telemetry polls in MaintainTelemetryData. TestMode lowers it to 0.2, and
    /// each parse copies it into Telemetry_UpdateFrequency.
    /// </summary>
    private float TELEMETRY_FREQUENCY = 1.0f;
    private float TelemetryTimer = 0.0f;
    private int WIFI_LOW_STRENGTH_THRESHOLD = 170;

    /// <summary>
    /// SD card results written by getSDSpace under SDSpaceLock. With no reply the error code
    /// becomes -99 and both space values become 0, and the timestamp is still refreshed.
    /// </summary>
    public int Telemetry_SDSpace_ErrorCode = 0;
    public int Telemetry_SDSpace_TotalSpace = 0;
    public int Telemetry_SDSpace_FreeSpacePercent = 0;
    public DateTime Telemetry_SDSpace_Timestamp = DateTime.MinValue;

    /// <summary>
    /// Set only when a telemetry reply was parsed; a failed poll leaves the previous time in place.
    /// </summary>
    public System.DateTime Telemetry_Timestamp = System.DateTime.MinValue;

    //MAG SENSOR INFO

    public Int16 Telemetry_MAG_X = 0;
    /// <summary>
    /// Filled from bytes 3 and 4 of the 2016 layout. For the GPS drone type the bytes are read
    /// big-endian and sign-folded; otherwise BitConverter reads them in machine order. X and Z are
    /// always reset to 0.
    /// </summary>
    public Int32 Telemetry_MAG_Y = 0;
    public Int16 Telemetry_MAG_Z = 0;
    /// <summary>
    /// Low six bits of byte 7, so 0 to 63, in both layouts.
    /// </summary>
    public Int16 Telemetry_Power = 0;
    /// <summary>
    /// Signed 16-bit altitude from bytes 8 and 9.
    /// </summary>
    public Int32 Telemetry_Altitude = 0;
    /// <summary>
    /// Previous altitude minus the new one, so a fall from 120 to 100 gives +20 and a climb gives a
    /// negative value.
    /// </summary>
    public Int32 Telemetry_AltitudeDifference = 0;
    public float Telemetry_UpdateFrequency = 0.0f;
    /// <summary>
    /// Low two bits of byte 10 (0 to 3) in both layouts.
    /// </summary>
    public int Telemetry_TakeoffState = 0;
    /// <summary>
    /// Bits 3 to 7 of byte 10, giving 0 to 31, which matches the "of 31" shown by TestMode.
    /// </summary>
    public int Telemetry_RF_Strength = 0;
    /// <summary>
    /// Raw byte 11 of the 2016 layout, stored as received; nothing here checks it against the other
    /// bytes.
    /// </summary>
    public int Telemetry_Checksum = 0;
    /// <summary>
    /// Bit 2 of byte 10 in both layouts.
    /// </summary>
    public bool Telemetry_isRecordingVideo = false;

    //WIFI INFO

    public int Telemetry_WifiChannel = 0;
    /// <summary>
    /// Latest strength from getWifiStrength; 0 when the query got no reply. TestMode shows it as a
    /// value out of 255.
    /// </summary>
    public int Telemetry_Strength = 0;
    /// <summary>
    /// Counts taken straight from the telemetry reply; both are zeroed when a poll gets no reply.
    /// </summary>
    public int Telemetry_Photo_Count = 0;
    public int Telemetry_Video_Count = 0;

    //FLIGHT MODES

    public bool Telemetry_PosHoldMode = false;
    public bool Telemetry_GeoFencingMode = false;
    public bool Telemetry_HeadfreeMode = false;
    public bool Telemetry_ReturnToHomeMode = false;

    //GPS STUFF

    public int Telemetry_MagnetometerCalibrationStage = 3;
    /// <summary>
    /// Grows while a home position is set, by the distance between the previous and the new fix
    /// times 0.621371. The first accumulation after resetDistanceTravelled is set is zeroed
    /// instead.
    /// </summary>
    public float Telemetry_GPS_distance_travelled = 0.0f;
    /// <summary>
    /// Current position, each decoded from four big-endian bytes divided by 10,000,000. For
    /// example, bytes 1D CD 65 00 form 500,000,000 and give 50.0.
    /// </summary>
    public float Telemetry_GPS_LON = 0.0f;
    public float Telemetry_GPS_LAT = 0.0f;
    /// <summary>
    /// While true, ordinary GPS packets leave LAT and LON untouched and force the satellite count
    /// to 5.
    /// </summary>
    public bool Telemetry_GPS_override = false;
    /// <summary>
    /// Starts true, so the first distance accumulation after home is set zeroes the counter and
    /// clears this flag.
    /// </summary>
    public bool resetDistanceTravelled = true;
    /// <summary>
    /// Satellite count and signal from gps[0] and gps[1] of ordinary packets, meaning packets
    /// without the 0xff/0xfe markers.
    /// </summary>
    public int Telemetry_GPS_NumSats = 0;
    public int Telemetry_GPS_Strength = 0;
    /// <summary>
    /// Set by a home packet (gps[0]=0xfe, gps[1]=0xff) and cleared when an ordinary packet reports
    /// zero satellites.
    /// </summary>
    public bool Telemetry_GPS_home_set = false;
    /// <summary>
    /// Home coordinates, using the same four-byte big-endian, divide-by-10,000,000 encoding as the
    /// current position.
    /// </summary>
    public float Telemetry_GPS_home_LON = 0.0f;
    public float Telemetry_GPS_home_LAT = 0.0f;
    /// <summary>
    /// Raw bytes 5 and 6 of the 2016 layout, taken only when the version-type nibble of byte 1 is
    /// 0.
    /// </summary>
    public byte Telemetry_DroneVersion = 0;
    public byte Telemetry_TXVersion = 0;
    /// <summary>
    /// Button bitmask from byte 2 of the 2016 layout. Bit i matches ButtonNames[i] and the
    /// PROKEYCODE values, so 0x05 means Photo and Auto.
    /// </summary>
    public byte Telemetry_Buttons = 0;
    /// <summary>
    /// Little-endian pairs. In the 2016 layout the drone value comes from bytes 5 and 6 when the
    /// version type is 1, and the transmitter value when it is 2. The 2017 layout reads the drone
    /// value from bytes 11 and 12.
    /// </summary>
    public short Telemetry_DroneSvnVersion = 0;
    public short Telemetry_TXSvnVersion = 0;

    public string Telemetry_DroneUUID;
    public string Telemetry_TXUUID;

    /// <summary>
    /// Stick values from a controller packet (gps[0] and gps[1] both 0xff). Each is two big-endian
    /// bytes cast to short, so FF 9C reads as -100.
    /// </summary>
    public short Telemetry_Controller_Roll = 0;
    public short Telemetry_Controller_Pitch = 0;
    public short Telemetry_Controller_Throttle = 0;
    public short Telemetry_Controller_Yaw = 0;

    //DRONE 2017

    public ushort Telemetry_Throttle = 0;
    public ushort Telemetry_BatteryState = 0;
    public ushort Telemetry_Sensitivity = 0;

    /// <summary>
    /// Two-bit trim-change fields: roll-left from the top of byte 2, the next four from byte 3 from
    /// high to low, and yaw-clockwise from the top of byte 7.
    /// </summary>
    public ushort Telemetry_RollLeftTrimChange = 0;
    public ushort Telemetry_YawCounterTrimChange = 0;
    public ushort Telemetry_PitchForwardTrimChange = 0;
    public ushort Telemetry_PitchBackwardTrimChange = 0;
    public ushort Telemetry_RollRightTrimChange = 0;
    public ushort Telemetry_YawClockwiseTrimChange = 0;

    /// <summary>
    /// Single-bit flags from byte 2 of the 2017 layout, bits 0 to 5 in the order paired, sensor
    /// calibration, packet loss, no input, upside down and photo taken.
    /// </summary>
    public bool Telemetry_TxPairedState = false;
    public bool Telemetry_SensorCalibState = false;
    public bool Telemetry_PacketLossFailSafeState = false;
    public bool Telemetry_NoInputFailsafeState = false;
    public bool Telemetry_UpsideDownFailsafeState = false;
    public bool Telemetry_PhotoTakenEvent = false;

    /// <summary>
    /// Bytes 4, 5 and 6 of the 2017 layout, zero-extended, so each holds 0 to 255 and is never
    /// negative.
    /// </summary>
    public short Telemetry_RollAngle = 0;
    public short Telemetry_PitchAngle = 0;
    public short Telemetry_YawAngle = 0;

    /// <summary>
    /// Integer parsed from the eight characters at offset 16 of the fwversion string in the
    /// device-parameter reply.
    /// </summary>
    public int FW_Version_Date = 0;

    /// <summary>
    /// When false, MaintainTelemetryData returns at once and queues no polls.
    /// </summary>
    public bool DoTelemetry = true;

    //FILE TRANSFER

    public volatile bool File_Transfering = false;
    public volatile bool File_Transfer_Ok = false;
    public volatile bool File_Transfer_Cancel = false;
    private volatile NetworkStream File_Transfer_Stream = null;
    public volatile int File_Size = 0;
    public volatile int File_BytesReceived = 0;

    /// <summary>
    /// startStream sets -1 before sending, then 1 when the reply has live equal to 1 and 0
    /// otherwise, so callers can tell "pending" from "refused".
    /// </summary>
    public volatile int StreamJSONCommandIssued = 0;

    /// <summary>
    /// The Completed flags are cleared by Call_GetVideoList and Call_getPicsList and set by the
    /// handlers when they finish. The Success flags record how each fetch ended.
    /// </summary>
    public volatile bool GetVideoListCompleted = false;
    public volatile bool GetPicListCompleted = false;
    public volatile bool GetVideoListSuccess = false;
    public volatile bool GetPicListSuccess = false;

    /// <summary>
    /// Raised on the main thread by CheckJSONSocket and consumed by BGThreadLoop, which reconnects
    /// and then lowers it.
    /// </summary>
    private volatile bool AttemptReOpenSocketForJSON = false;
    /// <summary>
    /// Incremented on every 2017-layout telemetry poll, including polls that got no reply.
    /// </summary>
    static public int fupdates2 = 0;

    /// <summary>
    /// Each is set false before its reply is examined and true only after a reply is parsed, under
    /// TelemetryLock and DeviceParametersLock respectively.
    /// </summary>
    public bool TelemetryValid = false;
    public bool DeviceParametersValid = false;

    /// <summary>
    /// Refreshed by every SendJSONCommand call that finishes without an exception, even when the
    /// reply is empty.
    /// </summary>
    public DateTime timeAtLastResponse { get; private set; }

    /// <summary>
    /// Raised for the length of a send. BGThreadLoop skips queue work while it is set.
    /// </summary>
    private bool JSONIsSending = false;

    /// <summary>
    /// Indexed by setStreamingVideoQuality. Bitrates are bytes per second derived from 1024-based
    /// units, for example 1024*1024*1.5 = 1,572,864 for the first entry and 350*1024*2 = 716,800
    /// for the VGA high entry. An out-of-range index throws inside the dispatch, which logs the
    /// error and drops the command.
    /// </summary>
    public VideoQuality[] StreamingQualitySettings = new VideoQuality[] {
        new VideoQuality("HD@30fps High bitrate", (int)(1024.0f * 1024.0f * 1.5f), 30, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720),
        new VideoQuality("HD@30fps Medium bitrate", (int)(1024.0f * 1024.0f * 1.2f), 30, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720),
        new VideoQuality("HD@30fps Low bitrate", (int)(1024.0f * 1024.0f), 30, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720),
        new VideoQuality("HD@20fps High bitrate", (int)(1024.0f * 1024.0f * 1.2f), 20, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720),
        new VideoQuality("HD@20fps Low bitrate", (int)(1024.0f * 1024.0f), 20, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720),
        new VideoQuality("HD@15fps Low bitrate", (int)(1024.0f * 1024.0f), 15, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720),
        new VideoQuality("VGA@30fps High bitrate", (int)(350.0f * 1024.0f * 2), 30, (int)CameraCtrl.CAMERA_RESOLUTION.RES_VGA, 640, 360),
        new VideoQuality("VGA@15fps Low bitrate", (int)(250.0f * 1024.0f * 2), 15, (int)CameraCtrl.CAMERA_RESOLUTION.RES_VGA, 640, 360)
    };

    /// <summary>
    /// Indexed by setRecordingVideoQuality; the first entry is 5 * 1,048,576 = 5,242,880.
    /// </summary>
    private VideoQuality[] RecordQualitySettings = new VideoQuality[] {
        new VideoQuality("HD@30fps High bitrate", (int)(1024.0f * 1024.0f * 5.0f), 30, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720),
        new VideoQuality("HD@30fps Medium bitrate", (int)(1024.0f * 1024.0f * 4.0f), 30, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720),
        new VideoQuality("HD@30fps Low bitrate", (int)(1024.0f * 1024.0f * 3.0f), 30, (int)CameraCtrl.CAMERA_RESOLUTION.RES_720P, 1280, 720)
    };

    /// <summary>
    /// Replaced by the list parsers and set to empty arrays when a fetch fails.
    /// </summary>
    public volatile string[] PictureList = new string[0];
    public volatile VideoFileList[] VideoList = new VideoFileList[0];

    /// <summary>
    /// Set whenever a command is enqueued and reset by the loop when it finds the queue empty. The
    /// loop then waits on it for at most one second, so a new command wakes it at once.
    /// </summary>
    private ManualResetEvent waitForCommand = new ManualResetEvent(false);

    /// <summary>
    /// Each reply object is replaced by the parsed reply on success. On failure it is kept, or
    /// created if null, and its type is set to "not found" so pollers can tell a miss from an old
    /// answer.
    /// </summary>
    public GetVideoStatusReply GVSR = new GetVideoStatusReply();
    public GetWifiStrengthReply GWSRT = new GetWifiStrengthReply();
    public Telemetry TelemetryData = new Telemetry();

    public object TelemetryLock = new object();
    /// <summary>
    /// Written by setWiFiChannel.
    /// </summary>
    public GenericStatusReply SCR = new GenericStatusReply();
    /// <summary>
    /// Replaced on each successful getWifiChannel and reset to a new object with wifimode 0 on
    /// every reconnect.
    /// </summary>
    public DeviceParameters DP = new DeviceParameters();

    public object DeviceParametersLock = new object();
    public object SDSpaceLock = new object();

    /// <summary>
    /// Written by setPassword.
    /// </summary>
    public GenericStatusReply SPR = new GenericStatusReply();
    /// <summary>
    /// Shared by both video-quality setters, so it holds whichever of the two answered last.
    /// </summary>
    public GenericStatusReply SVQR = new GenericStatusReply();
    /// <summary>
    /// Written by ToggleSaveVideoToSDCard.
    /// </summary>
    public GenericStatusReply TSVR = new GenericStatusReply();
    /// <summary>
    /// Written by TakePicturetoSDCard.
    /// </summary>
    public GenericStatusReply TP = new GenericStatusReply();
    /// <summary>
    /// Reply to the downloadfile request; its port and filesize drive CopyStream.
    /// </summary>
    public DownloadFileReply DFR = new DownloadFileReply();
    /// <summary>
    /// Reply to downloadfilefinish, which CopyStream sends after every transfer.
    /// </summary>
    public DownloadFileFinishReply DFFR = new DownloadFileFinishReply();
    /// <summary>
    /// Reply to getindexfile; its port is where the picture list is fetched from.
    /// </summary>
    public GetIndexFileReply GIFR = new GetIndexFileReply();
    /// <summary>
    /// Reply to streamvideo; its live value sets StreamJSONCommandIssued.
    /// </summary>
    public StreamVideoReply SVR = new StreamVideoReply();
    /// <summary>
    /// Written by disableSDSave.
    /// </summary>
    public GenericStatusReply DSDSR = new GenericStatusReply();
    /// <summary>
    /// Shared by upgradeFW, setFlightResponse and syncDateTime, so it reflects the last of those to
    /// run.
    /// </summary>
    public GenericStatusReply UFWR = new GenericStatusReply();

    /// <summary>
    /// The timestamp is set after every sendFWBin, whether or not a reply came, so a poller can
    /// detect a new result by comparing times.
    /// </summary>
    public SendFWBinReply SFWBR = new SendFWBinReply();
    public System.DateTime SFWBR_Timestamp = System.DateTime.MinValue;

    /// <summary>
    /// Shared by setFlip and setMirror.
    /// </summary>
    public GenericStatusReply SFR = new GenericStatusReply();
    public GenericStatusReply SMR = new GenericStatusReply();

    /// <summary>
    /// Background worker that runs BGThreadLoop; StopThread joins it.
    /// </summary>
    Thread BGThread;

    /// <summary>
    /// Signalled by StopThread. The loop polls it every pass, and OpenSocketForJSON waits on it
    /// while looking for a drone.
    /// </summary>
    ManualResetEvent stopThread = new ManualResetEvent(false);

    /// <summary>
    /// Pending commands. The queue object is also the lock used by QueueCommand, EmptyCallQueue and
    /// the loop.
    /// </summary>
    Queue<CommandQueue> commandQueue = new Queue<CommandQueue>();

    /// <summary>
    /// Used to count how many consecutive strength readings came back unchanged.
    /// </summary>
    private int lastTelemetry_Strength = 0;
    private int lastTelemetry_Strength_SameCount = 0;

    public bool isTestMode = false;
    /// <summary>
    /// Must be assigned before TestMode runs, because TestMode writes their text on every call.
    /// </summary>
    public Text TestModeText;
    public Text TestModeText_Right;

    /// <summary>
    /// Labels for the eight button bits in bit order. EverPressed keeps a bit once it has been
    /// seen; PressedNow is rebuilt on each TestMode call.
    /// </summary>
    private string[] ButtonNames = new string[] { "\nPhoto Button: ", "\nVideo Button: ", "\nAuto Button: ", "\nLaunch Button: ", "\nB Pitch Button: ", "\nF Pitch Button: ", "\nL Roll Button: ", "\nR Roll Button: " };
    private bool[] EverPressed = new bool[8];
    private bool[] PressedNow = new bool[8];

    /// <summary>
    /// Invoked on the background thread after an ordinary GPS packet is parsed, and outside
    /// TelemetryLock, so handlers must not touch Unity objects directly.
    /// </summary>
    public Action onReceiveGpsData;

    /// <summary>
    /// Incremented once per pass of the background loop.
    /// </summary>
    public int ThreadCount = 0;
    int sendFWBinCount = 0;

    #region singleton pattern
    /// <summary>
    /// Starting the thread here means the command loop begins as soon as the singleton exists. It
    /// is a background thread, so it does not keep the process alive.
    /// </summary>
    private JSONInstance()
    {
        Log("Start Thread");
        BGThread = new Thread(BGThreadLoop);
        BGThread.IsBackground = true;
        BGThread.Start();

    }
    #endregion

    #region IP_function
    public static string GetIPaddr()
    {
        // Reads the shared address; every socket in this class parses this value.
        return DroneConnection.ipAddress;
    }
    #endregion

    #region Constructor + Destructor

    /// <summary>
    /// Creates the singleton and its host GameObject independently: the GameObject is rebuilt if a
    /// scene change or explicit destroy removed it, while the thread is started only with the first
    /// instance.
    /// </summary>
    public static JSONInstance GetInstance()
    {
        if (singleton == null)
        {
            singleton = new JSONInstance();
        }

        if (singletonGameObject == null)
        {
			singletonGameObject = new GameObject();
			singletonGameObject.name = "JSON Singleton";
			GameObject.DontDestroyOnLoad( singletonGameObject );
			singletonGameObject.AddComponent<JSONThreadCloser>();
        }
        return singleton;
    }

    public static JSONInstance GetInstanceIfExists()
    {
        return singleton;
    }

    /// <summary>
    /// True for every type other than the two named ones, including the 2016 streaming type, the
    /// pro series and any unconnected state.
    /// </summary>
    public static bool Is_JSON_Type_2016_Drone()
    {
        var type = ConnectedDroneType.type;
        if (type == ConnectedDroneType.EType.Streaming2017 || type == ConnectedDroneType.EType.StreamingGPS)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Blocks until the loop exits. The thread may be inside OpenSocketForJSON's fixed 2468 ms
    /// sleep, a connect with its five-second timeout, or a ReadBytes wait of about five seconds, so
    /// the call can stall that long.
    /// </summary>
    public void StopThread()
    {
        stopThread.Set();
        BGThread.Join();
        Log( "Stop Thread" );
    }

    #endregion

    /// <summary>
    /// Discards its argument, so the Log calls throughout produce no output; only the Debug.Log
    /// calls in OpenSocketForJSON reach the Unity console.
    /// </summary>
    private void Log(string s)
    {
    }

    #region JSON_Comms

    public int GetResourceSize(string resourceName)
    {
        // A missing resource or one that is not a TextAsset makes the cast yield null, and the
        // next line then throws.
        TextAsset txt = Resources.Load(resourceName) as TextAsset;

        return txt.bytes.Length;
    }

    /// <summary>
    /// Runs on the caller's thread, outside the command queue. It opens a fresh TCP connection to
    /// the given port, writes the whole TextAsset and closes it; any failure is logged and
    /// swallowed.
    /// </summary>
    public void SendResourceStream(string resourceName, int port)
    {
        Log("SendResourceStream start");

        try
        {
            byte[] ipadd = new byte[4];
            ipadd[0] = IP_ADDR_0;
            ipadd[1] = IP_ADDR_1;
            ipadd[2] = IP_ADDR_2;
            ipadd[3] = IP_ADDR_3;
            sendfile_ipAddress = IPAddress.Parse(DroneConnection.ipAddress);
            sendfile_remoteEP = new IPEndPoint(sendfile_ipAddress, port);

            // Create a TCP/IP  socket.
            sendfile_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Connect the socket to the remote endpoint. Catch any errors.
            sendfile_socket.Connect(sendfile_remoteEP);

            Log("Socket connected to " + sendfile_socket.RemoteEndPoint.ToString());


            TextAsset txt = Resources.Load(resourceName) as TextAsset;

            Stream readFileStream = new MemoryStream(txt.bytes);

            NetworkStream outStream = new NetworkStream(sendfile_socket);
            // The whole payload goes out in one write; closing the socket right afterwards ends
            // the connection.
            outStream.Write(txt.bytes, 0, txt.bytes.Length);

            sendfile_socket.Close();
        }
        catch (Exception e)
        {
            Log(e.ToString());
            Console.WriteLine(e.ToString());
        }
        Log("SendResourceStream end");
    }
    #endregion

    #region filelist

    /// <summary>
    /// Two passes over the same bytes. Pass 0 counts every "picture_" + four digits + ".jpg" match
    /// and sizes PictureList. Pass 1 rebuilds each name. For "picture_0012.jpg picture_0013.jpg",
    /// pass 0 finds 2 and pass 1 fills both slots. Any text between names is ignored.
    /// </summary>
    void ParsePictureList(byte[] data)
    {
        int len = data.Length;

        int i = 0;
        int filenum = 0;

        for (i = 0; i < 2; i++)
        {
            int state = 0;

            filenum = 0;

            for (int j = 0; j < len; j++)
            {
                if (i == 1 && filenum == PictureList.Length) break; // a partial name after the last full one

                // State counts matched characters, 0 to 15. A mismatch returns to state 0 without
                // testing that same byte against 'p' again.
                if ((state == 0) && (data[j] == 'p')) //picture_XXXX.jpg
                {
                    state++;
                }
                else if (state == 1)
                {
                    if (data[j] == 'i')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 2)
                {
                    if (data[j] == 'c')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 3)
                {
                    if (data[j] == 't')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 4)
                {
                    if (data[j] == 'u')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 5)
                {
                    if (data[j] == 'r')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 6)
                {
                    if (data[j] == 'e')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 7)
                {
                    if (data[j] == '_')
                    {
                        // The name is started only once the whole prefix has matched; the digit
                        // states then append the four digits one at a time.
                        if (i == 1)
                        {
                            PictureList[filenum] = "picture_";
                        }
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 8)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            PictureList[filenum] = PictureList[filenum] + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 9)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            PictureList[filenum] = PictureList[filenum] + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 10)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            PictureList[filenum] = PictureList[filenum] + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 11)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            PictureList[filenum] = PictureList[filenum] + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 12)
                {
                    if (data[j] == '.')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 13)
                {
                    if (data[j] == 'j')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 14)
                {
                    if (data[j] == 'p')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 15)
                {
                    // In the last state any byte returns to state 0; only 'g' completes a name and
                    // advances filenum.
                    if (data[j] == 'g')
                    {
                        if (i == 1)
                        {
                            PictureList[filenum] = PictureList[filenum] + ".jpg";
                        }
                        filenum++;
                    }

                    state = 0;
                }
            }

            // Allocating after pass 0 gives pass 1 exactly one slot per complete name.
            if (i == 0)
            {
                Log("Pass 0 Found " + filenum + "files");
                PictureList = new string[filenum];
            }
        }

        Log("Found " + PictureList.Length + " JPEG Files");

        for (int i2 = 0; i2 < filenum; i2++)
        {
            Log(PictureList[i2]);
        }
    }

    /// <summary>
    /// Same two-pass matcher as ParsePictureList for "record_" + four digits + "_" + four digits +
    /// ".mp4". Pass 1 also derives the thumbnail name and the length. For "record_0003_0125.mp4"
    /// the length is 125 seconds and the thumbnail is "record_0003_0000.jpg".
    /// </summary>
    void ParseVideoList(byte[] data)
    {
        int len = data.Length;

        int i = 0;
        int filenum = 0;

        for (i = 0; i < 2; i++)
        {
            int state = 0;

            filenum = 0;

            for (int j = 0; j < len; j++)
            {
                if (i == 1 && filenum == VideoList.Length) break; // a partial name after the last full one

                if ((state == 0) && (data[j] == 'r'))//record_XXXX.mp4
                {
                    state++;
                }
                else if (state == 1)
                {
                    if (data[j] == 'e')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 2)
                {
                    if (data[j] == 'c')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 3)
                {
                    if (data[j] == 'o')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 4)
                {
                    if (data[j] == 'r')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 5)
                {
                    if (data[j] == 'd')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 6)
                {
                    // A VideoFileList object is created when the prefix completes, so each later
                    // digit state can append to its Filename.
                    if (data[j] == '_')
                    {
                        if (i == 1)
                        {
                            VideoList[filenum] = new VideoFileList();
                            VideoList[filenum].Filename = "record_";
                        }
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 7)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 8)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 9)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 10)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 11)
                {
                    // The separator after the first four digits is kept in the name, which puts
                    // the second digit group at character positions 12 to 15.
                    if (data[j] == '_')
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + '_';
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 12)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 13)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 14)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 15)
                {
                    if ((data[j] >= '0') && (data[j] <= '9'))
                    {
                        state++;
                        if (i == 1)
                        {
                            VideoList[filenum].Filename = VideoList[filenum].Filename + (char)data[j];
                        }
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 16)
                {
                    if (data[j] == '.')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 17)
                {
                    if (data[j] == 'm')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 18)
                {
                    if (data[j] == 'p')
                    {
                        state++;
                    }
                    else
                    {
                        state = 0;
                    }
                }
                else if (state == 19)
                {
                    if (data[j] == '4')
                    {
                        if (i == 1)
                        {
                            VideoList[filenum].Thumb_Filename = VideoList[filenum].Filename + ".jpg";
                            VideoList[filenum].Filename = VideoList[filenum].Filename + ".mp4";

                            // Positions 12 to 15 hold the second digit group; zeroing them turns
                            // "record_0003_0125.jpg" into "record_0003_0000.jpg".
                            StringBuilder sb = new StringBuilder(VideoList[filenum].Thumb_Filename);
                            sb[12] = '0';
                            sb[13] = '0';
                            sb[14] = '0';
                            sb[15] = '0';

                            VideoList[filenum].Thumb_Filename = sb.ToString();

                            // The four digits at positions 12 to 15 read as a decimal number:
                            // '0','1','2','5' gives 0*1000 + 1*100 + 2*10 + 5 = 125.
                            VideoList[filenum].LengthInSeconds =
                                ((VideoList[filenum].Filename[12] - '0') * 1000) +
                                ((VideoList[filenum].Filename[13] - '0') * 100) +
                                ((VideoList[filenum].Filename[14] - '0') * 10) +
                                ((VideoList[filenum].Filename[15] - '0'));
                        }
                        filenum++;
                    }

                    state = 0;
                }
            }

            // Sizing after pass 0 matches the array to the number of complete names found.
            if (i == 0)
            {
                Log("Pass 0 Found " + filenum + " files");
                VideoList = new VideoFileList[filenum];
            }
        }

        Log("Found " + VideoList.Length + " JPEG Files");

        for (int i2 = 0; i2 < filenum; i2++)
        {
            Log(VideoList[i2].Filename + " is " + VideoList[i2].LengthInSeconds + "seconds long, thumb " + VideoList[i2].Thumb_Filename);
        }
    }

    /// <summary>
    /// Fetches the raw picture list from the given port into memory and parses it. The 262,144-byte
    /// size only feeds File_Size for progress; CopyStream reads the real length from the stream.
    /// The filename passed differs by drone type and is used only in the finish message that
    /// CopyStream sends.
    /// </summary>
    public void GetFileList(int port)
    {
        Log("GetFileList()");

        int size = 2 * 128 * 1024;

        System.IO.MemoryStream ms = new System.IO.MemoryStream();

        bool getFileFailed;

        if (Is_JSON_Type_2016_Drone())
        {
            getFileFailed = !CopyStream("filelist.txt", port, size, ms, 7);
        }
        else
        {
            getFileFailed = !CopyStream("picturefilelist.txt", port, size, ms, 7);
        }

        // File_BytesReceived is the count from the transfer that just ran, so a successful but
        // empty transfer yields an empty list while GetPicListSuccess still becomes true.
        if (!getFileFailed && File_BytesReceived > 0)
        {
            ParsePictureList(ms.ToArray());
        }
        else
        {
            PictureList = new string[0];
        }

        GetPicListSuccess = !getFileFailed;
    }

    delegate bool CancelCallback();

    /// <summary>
    /// Collects bytes from the stream. It stops when size bytes have arrived (size &gt; 0), after
    /// the first burst of data (size 0), when cancel returns true, or when isSocketConnected is
    /// false. If nothing has arrived after 51 idle polls of 100 ms it clears isSocketConnected and
    /// returns an empty list.
    /// </summary>
    List<byte> ReadBytes(NetworkStream stream, int size, CancelCallback cancel = null)
    {
        // A size of 0 means "whatever arrives first", read in chunks of up to 1024 bytes.
        int resize = size > 0 ? size : 1024;

        byte[] buffer = new byte[resize];

        List<byte> outputvar = new List<byte>(resize);

        int counter = 0;

        while ((cancel == null || !cancel()) && (size == 0 || outputvar.Count < size) && isSocketConnected)
        {
            if (stream.DataAvailable)
            {
                int byte_recieved = stream.Read(buffer, 0, resize);
                // For a fixed size, each later read asks only for the bytes still missing, so the
                // result never grows past size. With size 4, a first read of 3 makes the next read
                // ask for 1.
                if (size > 0) resize -= byte_recieved;

                for (int i = 0; i < byte_recieved; i++)
                {
                    outputvar.Add(buffer[i]);
                }

                continue;
            }

            // Idle polls are counted only before the first byte arrives; after data starts flowing
            // this branch no longer runs.
            if (outputvar.Count == 0)
            {
                counter++;

                if (counter % 10 == 0)
                {
                    Log(String.Format("Waiting for response... {0} seconds", (counter / 10)));
                }

                if (counter > 50)
                {
                    isSocketConnected = false;
                    break;
                }

                Thread.Sleep(100);

                continue;
            }

            // With no fixed size, the first burst ends the read once the stream has nothing more
            // ready.
            if ((size == 0))
            {
                break;
            }
        }

        return outputvar;
    }

    /// <summary>
    /// Passed to ReadBytes as the cancel check, so it runs on every pass of a transfer read and
    /// keeps heartbeats going on the command socket during long downloads.
    /// </summary>
    bool CheckCopyStreamCancel()
    {
        CheckHeartbeat();

        if (File_Transfer_Cancel)
        {
            Log("current file copy cancelled!");
        }

        return File_Transfer_Cancel;
    }

    /// <summary>
    /// Connects to the transfer port, reads a 4-byte length and then the payload into outputStream,
    /// and reports success only when exactly that many bytes arrived. The size argument only seeds
    /// progress. SendFileFinished is sent afterwards in every case, including exceptions and short
    /// reads.
    /// </summary>
    public bool CopyStream(string filename, int port, int size, System.IO.Stream outputStream, int filetype)
    {
        File_Transfer_Ok = false;

        try
        {
            int receivedsize = 0;
            int playloadreceived = 0;

            byte[] ipadd = new byte[4];
            ipadd[0] = IP_ADDR_0;
            ipadd[1] = IP_ADDR_1;
            ipadd[2] = IP_ADDR_2;
            ipadd[3] = IP_ADDR_3;
            IPAddress ipAddress = IPAddress.Parse(DroneConnection.ipAddress);
            IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

            // Create a TCP/IP  socket.
            using (Socket sender = new Socket(AddressFamily.InterNetwork,
                                              SocketType.Stream, ProtocolType.Tcp))
            {
                // Connect the socket to the remote endpoint. Catch any errors.
                sender.Connect(remoteEP);

                Log("Socket connected to " + sender.RemoteEndPoint.ToString());

                File_Size = size;
                File_BytesReceived = 0;

                File_Transfer_Stream = new NetworkStream(sender);
                {
                    // The length header is big-endian. Reversing it lets BitConverter read it on a
                    // little-endian machine: 00 00 10 00 becomes 00 10 00 00 and reads as 4096.
                    List<byte> lengthBuffer = ReadBytes(File_Transfer_Stream, 4, CheckCopyStreamCancel);

                    // With a short header nothing is written and File_Transfer_Ok stays false.
                    if (lengthBuffer.Count == 4)
                    {
                        lengthBuffer.Reverse();
                        receivedsize = BitConverter.ToInt32(lengthBuffer.ToArray(), 0);

                        // Disposing the writer also closes outputStream. MemoryStream.ToArray
                        // still works on a closed stream, which GetFileList relies on.
                        using (BinaryWriter writer = new BinaryWriter(outputStream))
                        {
                            while (playloadreceived < receivedsize)
                            {
                                // Reads in chunks of at most 16,400 bytes; a 40,000-byte payload
                                // arrives as 16,400, 16,400 and 7,200.
                                List<byte> dataBuffer = ReadBytes(File_Transfer_Stream, Mathf.Min(16384+16, receivedsize - playloadreceived), CheckCopyStreamCancel);
                                if (dataBuffer.Count > 0)
                                {
                                    playloadreceived += dataBuffer.Count;
                                    
                                    File_BytesReceived = playloadreceived;

                                    writer.Write(dataBuffer.ToArray());
                                }
                                else
                                {
                                    // An empty chunk means a timeout, a cancel or a lost
                                    // connection; the loop stops and the size check below reports
                                    // failure.
                                    break;
                                }
                            }

                            writer.Close();
                            File_Transfer_Stream = null;

                            File_Transfer_Ok = (playloadreceived == receivedsize);

                            Log("Finally receiving " + playloadreceived + " bytes");
                            Log("Size " + size + " 2nd size " + receivedsize);
                        }
                    }
                }

                sender.Close();
            }
        }
        catch (Exception e)
        {
            File_Transfer_Ok = false;

            Log(e.ToString());
        }

        // Runs on the background thread inside whichever handler called CopyStream, so the finish
        // message shares the command socket with that handler.
        SendFileFinished(filename, filetype);

        return File_Transfer_Ok;
    }

    /// <summary>
    /// Shutting down before closing asks both directions to end; the field keeps the closed socket
    /// until OpenSocketForJSON replaces it.
    /// </summary>
    public void CloseJSONSocket()
    {
        // Release the socket.

        if (JSONsender != null)
        {
            JSONsender.Shutdown(SocketShutdown.Both);

            JSONsender.Close();
        }
    }

    /// <summary>
    /// Meant for the main thread, since it uses Time.deltaTime. At 60 frames per second each call
    /// adds about 0.0167, so the reconnect flag goes up about 181 calls after the connection drops,
    /// and again every 3 seconds after that.
    /// </summary>
    public void CheckJSONSocket()
    {
        if (JSONsender == null)
        {
            SocketStatusMessage = "Socket is null";
            
            Log("Sender set to null");
            isSocketConnected = false;
        }
        else
        {
            if (!JSONsender.Connected)
            {
                Log("Sender not connected");
                isSocketConnected = false;
            }

            if (isSocketConnected == true)
            {
                SocketStatusMessage = "Connected";
            }
            else
            {
                SocketStatusMessage = "Disconnected";
            }
        }

        if (isSocketConnected == false)
        {
            SocketRetryTimer += Time.deltaTime;
            {
                if (SocketRetryTimer > SOCKETRETRY_FREQUENCY)
                {
                    SocketRetryTimer = 0.0f;
                    AttemptReOpenSocketForJSON = true;
                }
            }
        }
        else
        {
            SocketRetryTimer = 0.0f;
        }
    }

    /// <summary>
    /// Polls the connected drone type every 1357 ms until it is one of the four listed types, and
    /// returns early if StopThread is signalled. It then waits a fixed 2468 ms and connects to port
    /// 8080 with a five-second timeout. Any exception leaves isSocketConnected false.
    /// </summary>
    void OpenSocketForJSON()
    {
        Log("OpenSocketForJSON()");

        while (true)
        {
            var type = ConnectedDroneType.type;
            if (type == ConnectedDroneType.EType.Streaming2016
                || type == ConnectedDroneType.EType.ProSeries
                || type == ConnectedDroneType.EType.Streaming2017
                || type == ConnectedDroneType.EType.StreamingGPS)
            {
                break;
            }
            if (stopThread.WaitOne(1357))
            {
                return; // no connection established
            }
        }

        // found drone; allow time for its server to start
        Debug.Log("OpenSocketForJSON sleep on connection");
        Thread.Sleep(2468);

        try
        {
            JSONadd[0] = IP_ADDR_0;
            JSONadd[1] = IP_ADDR_1;
            JSONadd[2] = IP_ADDR_2;
            JSONadd[3] = IP_ADDR_3;
            JSONipAddress = IPAddress.Parse(DroneConnection.ipAddress);
            // Port 8080 carries only commands; file data moves over ports that the device names in
            // its replies.
            JSONremoteEP = new IPEndPoint(JSONipAddress, 8080);

            JSONsender = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.Tcp);

            Debug.Log("OpenSocketForJSON Connect with time-out");
            JSONsender.ConnectWithTimeout(JSONremoteEP, TimeSpan.FromSeconds(5));

            if (JSONsender.RemoteEndPoint == null)
            {
                Debug.Log("OpenSocketForJSON Socket connected to null");
            }
            else
            {
                Debug.Log("OpenSocketForJSON Socket connected to " + JSONsender.RemoteEndPoint.ToString());
            }

            // Set whenever the connect call returns without throwing; CheckJSONSocket clears it
            // later if the socket reports that it is not connected.
            isSocketConnected = true;
        }
        catch (Exception e)
        {
            isSocketConnected = false;

            Debug.Log("OpenSocketForJSON() exception: " + e.ToString());
        }
    }

    /// <summary>
    /// Sends cmd as ASCII and reads the reply from the same socket. With returnsLength, a 4-byte
    /// big-endian length comes first and exactly that many bytes follow; otherwise the first burst
    /// is taken. It returns null when not connected or on any exception, and an empty string when
    /// the header is short or zero.
    /// </summary>
    public string SendJSONCommand(string cmd, bool returnsLength = false)
    {
        if (isSocketConnected == false) return null;

        JSONIsSending = true;

        try
        {
            Log("SendJSONCommand: " + cmd);

            byte[] msg = Encoding.ASCII.GetBytes(cmd);
            int bytesSent = JSONsender.Send(msg);

            StringBuilder builder = new StringBuilder();

            // A new stream wrapper is made each call over the shared socket. Only one command is
            // in flight at a time because every caller runs on the background thread.
            NetworkStream stream = new NetworkStream(JSONsender);

            int bytesToRead = 0;

            if (returnsLength)
            {
                List<byte> lengthBuffer = ReadBytes(stream, 4);
                if (lengthBuffer.Count == 4)
                {
                    lengthBuffer.Reverse();
                    bytesToRead = BitConverter.ToInt32(lengthBuffer.ToArray(), 0);
                }
            }

            if ((returnsLength == false) || (bytesToRead > 0))
            {
                List<byte> dataBuffer = ReadBytes(stream, bytesToRead);

                builder.Append(Encoding.ASCII.GetString(dataBuffer.ToArray()));
            }

            Log(string.Format("SendJSONCommand: Reply was {0} bytes: {1}", builder.Length, builder));

            JSONIsSending = false;

            timeAtLastResponse = DateTime.Now;

            return builder.ToString();
        }
        catch (ArgumentNullException ane2)
        {
            // Each failure clears the connection flag, so the loop skips work until
            // CheckJSONSocket raises the reconnect flag.
            isSocketConnected = false;

            Log("ArgumentNullException : " + ane2.ToString());

        }
        catch (SocketException se2)
        {
            isSocketConnected = false;

            Log("SocketException : " + se2.ToString());
        }
        catch (Exception e2)
        {
            isSocketConnected = false;

            Log("Unexpected exception : " + e2.ToString());
        }

        JSONIsSending = false;

        return null;
    }

    /// <summary>
    /// Send-only version used for the heartbeat. Failures clear the connection flag just as in
    /// SendJSONCommand.
    /// </summary>
    public void SendJSONCommandNoReply(string cmd)
    {
        if (isSocketConnected == false) return;

        JSONIsSending = true;

        try
        {
            Log("SendJSONCommandNoReply: " + cmd);

            byte[] msg = Encoding.ASCII.GetBytes(cmd);
            int bytesSent = JSONsender.Send(msg);

            JSONIsSending = false;

            return;
        }
        catch (ArgumentNullException ane2)
        {
            isSocketConnected = false;

            Log("ArgumentNullException : " + ane2.ToString());

        }
        catch (SocketException se2)
        {
            isSocketConnected = false;

            Log("SocketException : " + se2.ToString());
        }
        catch (Exception e2)
        {
            isSocketConnected = false;

            Log("Unexpected exception : " + e2.ToString());
        }

        JSONIsSending = false;

        return;
    }
    #endregion

    #region Telemetry_Data

    /// <summary>
    /// Main-thread pacing: once TELEMETRY_FREQUENCY has passed it queues telemetry, Wi-Fi strength
    /// and device-parameter requests. All three use DoNotRepeat, so a slow link never holds more
    /// than one of each.
    /// </summary>
    public void MaintainTelemetryData()
    {
        if (DoTelemetry == false) return;

        TelemetryTimer += Time.deltaTime;

        if (TelemetryTimer >= TELEMETRY_FREQUENCY)
        {
            TelemetryTimer = 0.0f;

            Call_getTelemetryData();
            Call_getWifiStrength();
            Call_getWifiChannel();
        }
    }

    /// <summary>
    /// Connects, queues a first device-parameter request, then loops until StopThread is signalled.
    /// Each pass reconnects if asked, skips work while disconnected, sends a due heartbeat, and
    /// takes one command or waits up to a second for one. Commands run one at a time in queue
    /// order.
    /// </summary>
    void BGThreadLoop()
    {
        AttemptReOpenSocketForJSON = false;

        OpenSocketForJSON();

        Call_getWifiChannel();

        while (!stopThread.WaitOne(0))
        {
            ThreadCount++;

            if (stopThread.WaitOne(0))
            {
                CloseJSONSocket();
                continue;
            }

            // A reconnect discards the device parameters and marks them invalid, so old channel or
            // firmware data is not shown for the new link.
            if (AttemptReOpenSocketForJSON)
            {
                OpenSocketForJSON();

                AttemptReOpenSocketForJSON = false;

                lock (DeviceParametersLock)
                {
                    DP = new DeviceParameters();
                    DP.wifimode = 0;
                    DeviceParametersValid = false;
                }
            }

            if (isSocketConnected == false || JSONIsSending == true)
            {
                continue;
            }

            // Runs on every connected pass, and the idle wait is at most one second, so heartbeats
            // go out about every five seconds even with an empty queue.
            CheckHeartbeat();

            CommandQueue commandObj = null;

            lock (commandQueue)
            {
                if (commandQueue.Count > 0)
                {
                    commandObj = commandQueue.Dequeue();
                }
                else
                {
                    // Reset while holding the queue lock, so an enqueue that follows still sets
                    // the event and the wait below returns at once.
                    waitForCommand.Reset();
                }
            }

            if (commandObj != null)
            {
                Log(commandObj.Command.ToString());

                try
                {
                    // Any exception from a handler is logged and the command is dropped; it is not
                    // re-queued.
                    switch (commandObj.Command)
                    {
                        case CommandQueue.Commands.GET_VIDEO_LIST: GetVideoList(); break;
                        case CommandQueue.Commands.SEND_FILE_FINISHED: SendFileFinished(commandObj.para_string1, commandObj.para_int1); break;
                        case CommandQueue.Commands.GET_FILE: GetFile(commandObj.para_string1, commandObj.para_string2, commandObj.para_int1, commandObj.para_int2); break;
                        case CommandQueue.Commands.TAKE_PICTURE_TO_SD_CARD: TakePicturetoSDCard(commandObj.para_int1); break;
                        case CommandQueue.Commands.TOGGLE_SAVE_VIDEO_TO_SD_CARD: ToggleSaveVideoToSDCard(commandObj.para_int1); break;
                        case CommandQueue.Commands.SET_STREAMING_VIDEO_QUALITY: setStreamingVideoQuality(commandObj.para_int1); break;
                        case CommandQueue.Commands.SET_RECORDING_VIDEO_QUALITY: setRecordingVideoQuality(commandObj.para_int1); break;
                        case CommandQueue.Commands.START_STREAM: startStream(); break;
                        case CommandQueue.Commands.GET_STREAM_INFO: getStreamInfo(); break;
                        case CommandQueue.Commands.GET_TELEMETRY_DATA_2016: getTelemetryData_2016(); break;
                        case CommandQueue.Commands.GET_TELEMETRY_DATA_2017: getTelemetryData_2017(); break;
                        case CommandQueue.Commands.GET_SD_SPACE: getSDSpace(); break;
                        case CommandQueue.Commands.GET_WIFI_CHANNEL: getWifiChannel(); break;
                        case CommandQueue.Commands.GET_PICS: getPicsList(); break;
                        case CommandQueue.Commands.GET_WIFI_STRENGTH: getWifiStrength(); break;
                        case CommandQueue.Commands.SET_PASSWORD: setPassword(commandObj.para_string1); break;
                        case CommandQueue.Commands.SET_WIFI_CHANNEL: setWiFiChannel(commandObj.para_int1); break;
                        case CommandQueue.Commands.DISABLE_SD_SAVE: disableSDSave(commandObj.para_int1); break;
                        case CommandQueue.Commands.UPGRADE_FW: upgradeFW(); break;
                        case CommandQueue.Commands.SEND_FW_BIN: sendFWBin(commandObj.para_int1); break;
                        case CommandQueue.Commands.SEND_VALUE_TO_FLIGHT_CONTROLLER: setFlightResponse(commandObj.para_int1, commandObj.para_int2); break;
                        case CommandQueue.Commands.SET_FLIP: setFlip(commandObj.para_int1); break;
                        case CommandQueue.Commands.SET_MIRROR: setMirror(commandObj.para_int1); break;
                        case CommandQueue.Commands.SYNC_TIME: syncDateTime(commandObj.para_string1, commandObj.para_string2, commandObj.para_string3, commandObj.para_string4, commandObj.para_string5, commandObj.para_string6, commandObj.para_string7); break;
                    }
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                }
            }
            else
            {
                waitForCommand.WaitOne(1000);
            }
        }
    }

    /// <summary>
    /// Main-thread diagnostic view. It polls the socket state, speeds telemetry to every 0.2
    /// seconds and writes the button, signal and stick readouts into the two Text fields each call.
    /// </summary>
    public void TestMode()
    {
        CheckJSONSocket();
        TELEMETRY_FREQUENCY = 0.2f;

        MaintainTelemetryData();

        // Bit i of the button byte maps to index i; 0x05 marks Photo and Auto as pressed now and
        // remembered as ever pressed.
        for (int i = 0; i < 8; i++)
        {
            PressedNow[i] = false;
            if ((Telemetry_Buttons & (1 << i)) != 0)
            {
                PressedNow[i] = true;
                EverPressed[i] = true;
            }
        }

        // The left text is rebuilt from scratch on every call, then the button lines and signal
        // lines are appended.
        TestModeText.text =
            "--- PRO Drone Test App ---\n\n\n" +
            "Connected: " + isSocketConnected + "\n" +
            "Firmware Date: " + FW_Version_Date + "\n";


        for (int i= 0; i<8; i++) 
        {
            // A button shows "O" while it is held and "X" otherwise.
            if (EverPressed[i])
            {
                if (PressedNow[i])
                {
                    TestModeText.text += ButtonNames[i] + " O";
                }
                else
                {
                    TestModeText.text += ButtonNames[i] + " X";
                }
            }
            else 
            {
                if (PressedNow[i])
                {
                    TestModeText.text += ButtonNames[i] + " -";
                }
                else
                {
                    TestModeText.text += ButtonNames[i] + " X";
                }
            }
        }

        TestModeText.text +=
            "\n\nRF Strength: " + Telemetry_RF_Strength + " of 31\n" +
            "Wifi Strength: " + Telemetry_Strength + " of 255\n";

        TestModeText_Right.text = 
            "\n\n\n\n"+
            "Controller Roll: " + Telemetry_Controller_Roll + "\n" +
            "Controller Pitch: " + Telemetry_Controller_Pitch + "\n" +
            "Controller Throttle: " + Telemetry_Controller_Throttle + "\n" +
            "Controller Yaw: " + Telemetry_Controller_Yaw;
    }

    #endregion

    #region SendFileFinished

    /// <summary>
    /// Tells the device a transfer has ended, whether it succeeded or not. Drones outside the two
    /// newer types omit download_method; the name is inserted into the JSON as given.
    /// </summary>
    void SendFileFinished(string name, int filetype)
    {
        if (isSocketConnected)
        {
            string cmd;

            if (JSONInstance.Is_JSON_Type_2016_Drone())
            {
                cmd = "{ \"type\":\"downloadfilefinish\",\"filename\":\"" + name + "\",\"filetype\":" + filetype + ",\"tag\":1}";
            }
            else
            {
                cmd = "{ \"type\":\"downloadfilefinish\",\"filename\":\"" + name + "\",\"filetype\":" + filetype + ",\"download_method\":" + 1 + ",\"tag\":1}";
            }
            
            string reply = SendJSONCommand(cmd);

            if ((reply != null) && (reply != string.Empty))
            {
                DFFR = JsonUtility.FromJson<DownloadFileFinishReply>(reply);
            }
            else
            {
                if (DFFR == null)
                {
                    DFFR = new DownloadFileFinishReply();
                }

                DFFR.type = "not found";
            }
        }
    }

    #endregion

    #region GetFile

    /// <summary>
    /// Only takes effect while a transfer is pending or running; ReadBytes sees the flag through
    /// CheckCopyStreamCancel and stops early.
    /// </summary>
    public void CancelFileTransfer() 
    {
        if (File_Transfering == true)
        {
            File_Transfer_Cancel = true;
        }
    }

    /// <summary>
    /// Asks for the file, then streams it from the port in the reply into savename. A filesize of
    /// -1 in the reply skips the transfer. A failed copy deletes the partial file. While connected,
    /// not cancelled and not yet successful, it calls itself again up to four more times.
    /// </summary>
    void GetFile(string name, string savename, int filetype, int tag)
    {
        Log("GetFile():  Attempt " + (GetFileRetry + 1));

        if (isSocketConnected)
        {
            string cmd;

            if (JSONInstance.Is_JSON_Type_2016_Drone())
            {
                cmd = "{ \"type\":\"downloadfile\",\"filename\":\"" + name + "\",\"pos\":0,\"filetype\":" + filetype + ",\"tag\":" + tag + "}";
            }
            else 
            {
                cmd = "{ \"type\":\"downloadfile\",\"filename\":\"" + name + "\",\"pos\":0,\"filetype\":" + filetype + ",\"download_method\":" + 1 + ",\"tag\":" + tag + "}";
            }

            string reply = SendJSONCommand(cmd);

            if ((reply != null) && (reply != string.Empty))
            {
                DFR = JsonUtility.FromJson<DownloadFileReply>(reply);
                

                if (DFR.filesize != -1)
                {
                    bool failed = true;

                    // File.Create overwrites any existing file, so a retry starts from an empty
                    // file.
                    using (System.IO.Stream file = System.IO.File.Create(savename))
                    {
                        failed = !CopyStream(name, DFR.port, DFR.filesize, file, filetype);
                        file.Close();
                    }

                    if (failed)
                    {
                        System.IO.File.Delete(savename);
                    }
                }
            }
            else
            {
                if (DFR == null)
                {
                    DFR = new DownloadFileReply();
                }

                DFR.type = "not found";
            }
        }

        // CheckCopyStreamCancel may also send a due heartbeat here. A failure that also cleared
        // isSocketConnected stops the retries.
        if (isSocketConnected && !CheckCopyStreamCancel() && !File_Transfer_Ok && GetFileRetry < 4)
        {
            GetFileRetry++;
            GetFile(name, savename, filetype, tag);
        }

        // Clearing these here means UI code sees the end of the request only after every retry has
        // finished.
        File_Transfering = false;
        File_Transfer_Stream = null;

        GetFileRetry = 0;
    }

    #endregion

    #region TakePicturetoSDCard

    /// <summary>
    /// Index 0 sends a plain takepicture; any other value adds pic_num "1".
    /// </summary>
    void TakePicturetoSDCard(int index)
    {
        if (isSocketConnected)
        {
            string cmd = string.Empty;

            if (index == 0)
            {
                cmd = "{\"type\":\"takepicture\" }";
            }
            else
            {
                cmd = "{\"type\":\"takepicture\",\"pic_num\":\"1\" }";
            }

            string reply = SendJSONCommand(cmd);

            if ((reply != null) && (reply != string.Empty))
            {
                TP = JsonUtility.FromJson<GenericStatusReply>(reply);
            }
            else
            {
                if (TP == null)
                {
                    TP = new GenericStatusReply();
                }

                TP.type = "not found";
            }
        }
    }

    #endregion

    #region TurnOffVideobutton

    /// <summary>
    /// The toggle value is sent as a quoted string in the status field.
    /// </summary>
    void ToggleSaveVideoToSDCard(int toggle)
    {
        if (isSocketConnected)
        {
            string cmd = "{\"type\":\"setrecordstatus\", \"status\": \"" + toggle + "\" }";

            string reply = SendJSONCommand(cmd);

            if ((reply != null) && (reply != string.Empty))
            {
                TSVR = JsonUtility.FromJson<GenericStatusReply>(reply);
            }
            else
            {
                if (TSVR == null)
                {
                    TSVR = new GenericStatusReply();
                }

                TSVR.type = "not found";
            }
        }
    }

    #endregion

    #region getStreamInfo

    /// <summary>
    /// The reply replaces GVSR, which UI code reads for the device's video status.
    /// </summary>
    void getStreamInfo()
    {
        if (isSocketConnected)
        {
            string cmd = "{\"type\":\"getvideostatus\"}";

            string reply = SendJSONCommand(cmd);

            if ((reply != null) && (reply != string.Empty))
            {
                GVSR = JsonUtility.FromJson<GetVideoStatusReply>(reply);
            }
            else
            {
                if (GVSR == null)
                {
                    GVSR = new GetVideoStatusReply();
                }

                GVSR.type = "not found";
            }
        }
    }

    #endregion

    #region startStream

    /// <summary>
    /// Sends the stream request with its fixed fields. StreamJSONCommandIssued is -1 while the
    /// request is outstanding; it becomes 1 only if the reply reports live equal to 1.
    /// </summary>
    void startStream()
    {
        if (isSocketConnected)
        {
            StreamJSONCommandIssued = -1;

            string cmd = "{  \"type\": \"streamvideo\",\"live\": 1,\"filename\": \"\",\"filetype\": -1,\"mask\": \"j7Wl6WI\" }";

            string reply = SendJSONCommand(cmd);

            if ((reply != null) && (reply != string.Empty))
            {
                SVR = JsonUtility.FromJson<StreamVideoReply>(reply);
                if (SVR.live == 1)
                {
                    StreamJSONCommandIssued = 1;
                }
                else
                {
                    StreamJSONCommandIssued = 0;
                }
            }
            else
            {
                if (SVR == null)
                {
                    SVR = new StreamVideoReply();
                }

                SVR.type = "not found";

                StreamJSONCommandIssued = 0;
            }
        }
    }

    #endregion

    #region GetVideoList

    /// <summary>
    /// Requests the list with a length-prefixed reply and runs ParseVideoList on the text. Success
    /// is true whenever the socket was connected at the start, even if the reply was null and the
    /// list became empty.
    /// </summary>
    void GetVideoList()
    {
        if (isSocketConnected)
        {
            string cmd = "{  \"type\": \"getvideolist\" }";

            string reply = SendJSONCommand(cmd, true);

            if (reply != null)
            {
                ParseVideoList(System.Text.Encoding.ASCII.GetBytes(reply));
            }
            else
            {
                VideoList = new VideoFileList[0];
            }

            GetVideoListSuccess = true;
        }
        else
        {
            GetVideoListSuccess = false;
        }

        GetVideoListCompleted = true;
    }

    #endregion

    #region getTelemetryData_2016
    /// <summary>
    /// Decodes the 2016 byte layout: byte 1 holds mode bits and the version type, byte 2 buttons,
    /// bytes 3 and 4 the MAG_Y value, byte 7 power and return-to-home, bytes 8 and 9 altitude, byte
    /// 10 flight status and byte 11 a checksum. The gps bytes are either a controller packet, a
    /// home packet or an ordinary fix.
    /// </summary>
    void getTelemetryData_2016()
    {
        bool shouldPoke = false;

        string cmd = "{\"type\":\"getflightdata\"}";

        string reply = SendJSONCommand(cmd);

        lock (TelemetryLock)
        {
            // Cleared before the reply is examined, so readers holding TelemetryLock never see a
            // true flag paired with a failed poll.
            TelemetryValid = false;

            if ((reply != null) && (reply != string.Empty))
            {
                TelemetryData = JsonUtility.FromJson<Telemetry>(reply);

                TelemetryValid = true;

                Telemetry_Timestamp = DateTime.Now;
            }
            else
            {
                if (TelemetryData == null)
                {
                    TelemetryData = new Telemetry();
                }
                TelemetryData.type = "not found";

                // Zeroing the first 12 bytes lets the decoding below run on a failed poll and
                // produce zero values.
                for (int i = 0; i < 12; i++)
                {
                    TelemetryData.data[i] = 0;
                }

                TelemetryData.photo_count = 0;
                TelemetryData.video_count = 0;
            }

            if (TelemetryData != null)
            {
                Telemetry_PosHoldMode = false;
                Telemetry_GeoFencingMode = false;
                Telemetry_HeadfreeMode = false;
                Telemetry_ReturnToHomeMode = false;

                // Byte 1: bit 0 head-free, bit 1 position hold, bits 2 and 3 calibration stage,
                // high nibble the version type.
                byte tb = TelemetryData.data[1];

                if ((tb & 0x01) != 0) Telemetry_HeadfreeMode = true;
                if ((tb & 0x02) != 0) Telemetry_PosHoldMode = true;
                Telemetry_MagnetometerCalibrationStage = (tb >> 2) & 0x03;

                // The high nibble chooses how bytes 5 and 6 are read: 0 as two raw version bytes,
                // 1 or 2 as a little-endian number such as 0x34 + 0x12*256 = 4660. Other values
                // leave all version fields alone.
                byte versionType = (byte)((tb >> 4) & 0x0f);
                switch (versionType)
                {
                    case 0:
                        Telemetry_DroneVersion = TelemetryData.data[5];
                        Telemetry_TXVersion = TelemetryData.data[6];
                        break;
                    case 1:
                        Telemetry_DroneSvnVersion = (short)(TelemetryData.data[5] + TelemetryData.data[6] * 256);
                        break;
                    case 2:
                        Telemetry_TXSvnVersion = (short)(TelemetryData.data[5] + TelemetryData.data[6] * 256);
                        break;
                }

                Telemetry_Buttons = TelemetryData.data[2];

                //bytes 3,4
                if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS)
                {
                    // Big-endian, folded to a signed value: FF F6 forms 65,526, which becomes -10.
                    int rawAlt = (TelemetryData.data[3] << 8) + TelemetryData.data[4];
                    Telemetry_MAG_X = 0;
                    Telemetry_MAG_Y = (rawAlt < 32768) ? rawAlt : rawAlt - 65536;
                }
                else
                {
                    Telemetry_MAG_X = 0;
                    Telemetry_MAG_Y = System.BitConverter.ToInt16(TelemetryData.data, 3);
                }

                Telemetry_MAG_Z = 0;

                //byte 7
                {
                    byte b = TelemetryData.data[7];
                    // Low six bits are power; bit 6 turns on return-to-home.
                    Telemetry_Power = (short)((b & 0x3f));
                    if ((b & 0x40) != 0) Telemetry_ReturnToHomeMode = true;
                }

                // Captured before the new altitude is decoded so the difference below compares two
                // consecutive polls.
                int oldAltitude = Telemetry_Altitude;

                //byte 8,9
                if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS)
                {
                    // Same big-endian sign folding as bytes 3 and 4 for the GPS type; the other
                    // types read the two bytes with BitConverter in machine order.
                    int rawAlt = (TelemetryData.data[8] << 8) + TelemetryData.data[9];
                    Telemetry_Altitude = (rawAlt < 32768) ? rawAlt : rawAlt - 65536;
                }
                else
                {
                    Telemetry_Altitude = System.BitConverter.ToInt16(TelemetryData.data, 8);
                }
                //byte 10

                {
                    // Byte 10: bits 0 and 1 takeoff state, bit 2 recording, bits 3 to 7 RF
                    // strength.
                    byte b = TelemetryData.data[10];
                    Telemetry_TakeoffState = (b & 3);
                    Telemetry_isRecordingVideo = (((b >> 2) & 1) == 1);
                    Telemetry_RF_Strength = ((b >> 3) & 0x1f);
                }

                Telemetry_Checksum = TelemetryData.data[11];

                Telemetry_AltitudeDifference = (oldAltitude - Telemetry_Altitude);
                Telemetry_UpdateFrequency = TELEMETRY_FREQUENCY;

                Telemetry_Photo_Count = TelemetryData.photo_count;
                Telemetry_Video_Count = TelemetryData.video_count;

                //GPS
                if (TelemetryData.gps[0] == 0xff && TelemetryData.gps[1] == 0xff)
                {
                    //this is a controller info packet
                    Telemetry_Controller_Roll = (short)((TelemetryData.gps[2] << 8) | TelemetryData.gps[3]);
                    // Each axis is two big-endian bytes cast to short, so values of 0x8000 and
                    // above read as negative.
                    Telemetry_Controller_Pitch = (short)((TelemetryData.gps[4] << 8) | TelemetryData.gps[5]);
                    Telemetry_Controller_Throttle = (short)((TelemetryData.gps[6] << 8) | TelemetryData.gps[7]);
                    Telemetry_Controller_Yaw = (short)((TelemetryData.gps[8] << 8) | TelemetryData.gps[9]);
                }
                else if (TelemetryData.gps[0] == 0xfe && TelemetryData.gps[1] == 0xff)
                {
                    //this is a home info packet
                    Telemetry_GPS_home_set = true;
                    // Shifting the first byte by 24 puts its top bit into the int's sign bit, so
                    // FF FF FF FF gives -1 and then -0.0000001.
                    Telemetry_GPS_home_LAT = ((TelemetryData.gps[2] << 24) +
                                              (TelemetryData.gps[3] << 16) +
                                              (TelemetryData.gps[4] << 8) +
                                              (TelemetryData.gps[5] << 0)) / 10000000.0f;
                    Telemetry_GPS_home_LON = ((TelemetryData.gps[6] << 24) +
                                              (TelemetryData.gps[7] << 16) +
                                              (TelemetryData.gps[8] << 8) +
                                              (TelemetryData.gps[9] << 0)) / 10000000.0f;
                }
                else
                {
                    // Stored as (LON, LAT) so the distance call below gets the previous and new
                    // points in the same order.
                    Vector2 oldLatLon = new Vector2(Telemetry_GPS_LON, Telemetry_GPS_LAT);
                    Telemetry_GPS_NumSats = TelemetryData.gps[0];
                    Telemetry_GPS_Strength = TelemetryData.gps[1];
                    if (Telemetry_GPS_override)
                    {
                        Telemetry_GPS_NumSats = 5;
                    }
                    else
                    {
                        Telemetry_GPS_LAT = ((TelemetryData.gps[2] << 24) +
                                            (TelemetryData.gps[3] << 16) +
                                            (TelemetryData.gps[4] << 8) +
                                            (TelemetryData.gps[5] << 0)) / 10000000.0f;

                        Telemetry_GPS_LON = ((TelemetryData.gps[6] << 24) +
                                             (TelemetryData.gps[7] << 16) +
                                             (TelemetryData.gps[8] << 8) +
                                             (TelemetryData.gps[9] << 0)) / 10000000.0f;
                    }

                    // Zero satellites drops the home position, which also stops distance
                    // accumulation until a new home packet arrives.
                    if (Telemetry_GPS_NumSats == 0)
                    {
                        Telemetry_GPS_home_set = false;
                    }

                    float kilometerstomileconvert = 0.621371f;

                    // The reset check runs after the addition, so on the first fix after a reset
                    // the added distance is thrown away and the total starts at 0.
                    if (Telemetry_GPS_home_set)
                    {
                        Telemetry_GPS_distance_travelled += (float)OnlineMapsUtils.DistanceBetweenPointsD(oldLatLon, new Vector2(Telemetry_GPS_LON, Telemetry_GPS_LAT)) * kilometerstomileconvert;

                        if (resetDistanceTravelled)
                        {
                            Telemetry_GPS_distance_travelled = 0.0f;
                            resetDistanceTravelled = false;
                        }
                    }

                    // +++ POI
                    shouldPoke = true;
                    // --- POI
                }
            }
        }
        // +++ POI
        if( shouldPoke && TelemetryValid && onReceiveGpsData != null )
        {
            // Called outside TelemetryLock and only when the poll was valid and the packet was an
            // ordinary fix, not a controller or home packet.
            onReceiveGpsData();
        }
        // --- POI
    }
    #endregion

    #region getTelemetryData_2017
    /// <summary>
    /// Decodes the 2017 byte layout: byte 1 throttle, battery and sensitivity; byte 2 trim and
    /// status flags; byte 3 trims; bytes 4 to 6 angles; byte 7 trim and power; bytes 8 and 9
    /// altitude; byte 10 flight status; bytes 11 and 12 the drone version. The gps handling matches
    /// the 2016 decoder.
    /// </summary>
    void getTelemetryData_2017()
    {
        fupdates2++;

        bool shouldPoke = false;

        string cmd = "{\"type\":\"getflightdata\"}";

        string reply = SendJSONCommand(cmd);

        lock (TelemetryLock)
        {
            TelemetryValid = false;

            if ((reply != null) && (reply != string.Empty))
            {
                TelemetryData = JsonUtility.FromJson<Telemetry>(reply);

                TelemetryValid = true;

                Telemetry_Timestamp = DateTime.Now;
            }
            else
            {
                if (TelemetryData == null)
                {
                    TelemetryData = new Telemetry();
                }
                TelemetryData.type = "not found";

                // Clears the whole data array so every field decoded below falls to zero after a
                // failed poll.
                for (int i = 0; i < TelemetryData.data.Length; i++)
                {
                    TelemetryData.data[i] = 0;
                }

                TelemetryData.photo_count = 0;
                TelemetryData.video_count = 0;
            }

            if (TelemetryData != null)
            {
                Telemetry_PosHoldMode = false;
                Telemetry_GeoFencingMode = false;
                Telemetry_HeadfreeMode = false;
                Telemetry_ReturnToHomeMode = false;

                int k = 1;
                Telemetry_Throttle = (ushort)((TelemetryData.data[k] >> 4) & 0x0f);
                Telemetry_BatteryState = (ushort)((TelemetryData.data[k] >> 2) & 0x03);
                Telemetry_Sensitivity = (ushort)((TelemetryData.data[k] >> 0) & 0x03);

                k=2;
                Telemetry_RollLeftTrimChange = (ushort)((TelemetryData.data[k] >> 6) & 0x03);
                Telemetry_PhotoTakenEvent = ((TelemetryData.data[k] & 0x20) == 0x20);
                Telemetry_UpsideDownFailsafeState = ((TelemetryData.data[k] & 0x10) == 0x10);
                Telemetry_NoInputFailsafeState = ((TelemetryData.data[k] & 0x08) == 0x08);
                Telemetry_PacketLossFailSafeState = ((TelemetryData.data[k] & 0x04) == 0x04);
                Telemetry_SensorCalibState = ((TelemetryData.data[k] & 0x02) == 0x02);
                Telemetry_TxPairedState = ((TelemetryData.data[k] & 0x01) == 0x01);

                k=3;
                Telemetry_YawCounterTrimChange = (ushort)((TelemetryData.data[k] >> 6) & 0x03);
                Telemetry_PitchForwardTrimChange = (ushort)((TelemetryData.data[k] >> 4) & 0x03);
                Telemetry_PitchBackwardTrimChange = (ushort)((TelemetryData.data[k] >> 2) & 0x03);
                Telemetry_RollRightTrimChange = (ushort)((TelemetryData.data[k] >> 0) & 0x03);

                k=4;
                // Masking with 0xff and casting through ushort keeps each angle in 0 to 255.
                Telemetry_RollAngle = (short)((ushort)(TelemetryData.data[k] & 0xff));

                k=5;
                Telemetry_PitchAngle = (short)((ushort)(TelemetryData.data[k] & 0xff));

                k=6;
                Telemetry_YawAngle = (short)(TelemetryData.data[k] & 0xff);

                k=7;
                Telemetry_YawClockwiseTrimChange = (ushort)((TelemetryData.data[k] >> 6) & 0x03);
                Telemetry_Power = (short)((TelemetryData.data[k] & 0x3f));

                int oldAltitude = Telemetry_Altitude;

                k=8;
                // Read in machine byte order, unlike the big-endian handling used for the GPS type
                // in the 2016 layout.
                Telemetry_Altitude = System.BitConverter.ToInt16(TelemetryData.data, k);

                k=10;
                Telemetry_TakeoffState = (TelemetryData.data[k] & 3);
                Telemetry_isRecordingVideo = ((TelemetryData.data[k] & 0x04) == 0x04);
                Telemetry_RF_Strength = ((TelemetryData.data[k] >> 3) & 0x1f);

                k=11;
                // Reads bytes 11 and 12, so this layout needs at least 13 data bytes.
                Telemetry_DroneSvnVersion = System.BitConverter.ToInt16(TelemetryData.data, k);

                Telemetry_AltitudeDifference = (oldAltitude - Telemetry_Altitude);
                Telemetry_UpdateFrequency = TELEMETRY_FREQUENCY;

                Telemetry_Photo_Count = TelemetryData.photo_count;
                Telemetry_Video_Count = TelemetryData.video_count;

                //GPS
                if (TelemetryData.gps[0] == 0xff && TelemetryData.gps[1] == 0xff)
                {
                    //this is a controller info packet
                    Telemetry_Controller_Roll = (short)((TelemetryData.gps[2] << 8) | TelemetryData.gps[3]);
                    Telemetry_Controller_Pitch = (short)((TelemetryData.gps[4] << 8) | TelemetryData.gps[5]);
                    Telemetry_Controller_Throttle = (short)((TelemetryData.gps[6] << 8) | TelemetryData.gps[7]);
                    Telemetry_Controller_Yaw = (short)((TelemetryData.gps[8] << 8) | TelemetryData.gps[9]);
                }
                else if (TelemetryData.gps[0] == 0xfe && TelemetryData.gps[1] == 0xff)
                {
                    //this is a home info packet
                    Telemetry_GPS_home_set = true;
                    // Same sign-carrying four-byte encoding as the 2016 home packet.
                    Telemetry_GPS_home_LAT = ((TelemetryData.gps[2] << 24) +
                                              (TelemetryData.gps[3] << 16) +
                                              (TelemetryData.gps[4] << 8) +
                                              (TelemetryData.gps[5] << 0)) / 10000000.0f;
                    Telemetry_GPS_home_LON = ((TelemetryData.gps[6] << 24) +
                                              (TelemetryData.gps[7] << 16) +
                                              (TelemetryData.gps[8] << 8) +
                                              (TelemetryData.gps[9] << 0)) / 10000000.0f;
                }
                else
                {
                    Vector2 oldLatLon = new Vector2(Telemetry_GPS_LON, Telemetry_GPS_LAT);
                    Telemetry_GPS_NumSats = TelemetryData.gps[0];
                    Telemetry_GPS_Strength = TelemetryData.gps[1];
                    if (Telemetry_GPS_override)
                    {
                        Telemetry_GPS_NumSats = 5;
                    }
                    else
                    {
                        Telemetry_GPS_LAT = ((TelemetryData.gps[2] << 24) +
                                            (TelemetryData.gps[3] << 16) +
                                            (TelemetryData.gps[4] << 8) +
                                            (TelemetryData.gps[5] << 0)) / 10000000.0f;

                        Telemetry_GPS_LON = ((TelemetryData.gps[6] << 24) +
                                             (TelemetryData.gps[7] << 16) +
                                             (TelemetryData.gps[8] << 8) +
                                             (TelemetryData.gps[9] << 0)) / 10000000.0f;
                    }

                    if (Telemetry_GPS_NumSats == 0)
                    {
                        Telemetry_GPS_home_set = false;
                    }

                    float kilometerstomileconvert = 0.621371f;

                    // As in the 2016 decoder, the first accumulation after a reset is discarded
                    // and the total restarts at 0.
                    if (Telemetry_GPS_home_set)
                    {
                        Telemetry_GPS_distance_travelled += (float)OnlineMapsUtils.DistanceBetweenPointsD(oldLatLon, new Vector2(Telemetry_GPS_LON, Telemetry_GPS_LAT)) * kilometerstomileconvert;

                        if (resetDistanceTravelled)
                        {
                            Telemetry_GPS_distance_travelled = 0.0f;
                            resetDistanceTravelled = false;
                        }
                    }
                    // +++ POI
                    shouldPoke = true;
                    // --- POI
                }
            }
            else
            {
                Log("Telemetry data is null");
                TelemetryValid = false;
            }
        }
        // +++ POI
        if( shouldPoke && TelemetryValid && onReceiveGpsData != null )
        {
            onReceiveGpsData();
        }
        // --- POI
    }

    #endregion

    #region getSDSpace
    /// <summary>
    /// The reply is parsed outside the lock; only the copy into the shared fields holds
    /// SDSpaceLock, so readers see all four values from one poll.
    /// </summary>
    void getSDSpace()
    {
        string cmd = "{\"type\":\"getsdspace\"}";

        string reply = SendJSONCommand(cmd);

        SDSpace data = null;

        if ((reply != null) && (reply != string.Empty))
        {
            data = JsonUtility.FromJson<SDSpace>(reply);
        }
        else
        {
            data = new SDSpace();
            data.error = -99;
            data.type = "not found";
            data.sdspace = 0;
            data.totalspace = 0;
        }

        lock (SDSpaceLock)
        {
			Telemetry_SDSpace_ErrorCode = data.error;
            Telemetry_SDSpace_FreeSpacePercent = data.sdspace;
            Telemetry_SDSpace_TotalSpace = data.totalspace;
            Telemetry_SDSpace_Timestamp = DateTime.Now;
        }
    }

    #endregion

    #region getWifiChannel

    /// <summary>
    /// Fetches device parameters, copies the Wi-Fi channel and parses FW_Version_Date from
    /// characters 16 to 23 of fwversion; "abcdefghijklmnop12345678" gives 12345678. If that string
    /// is shorter or not numeric, an exception escapes after DeviceParametersValid was already set
    /// true, leaving the previous firmware date.
    /// </summary>
    void getWifiChannel()
    {
        string cmd = "{\"type\":\"getdeviceparameter\" }";

        string reply = SendJSONCommand(cmd);

        lock (DeviceParametersLock)
        {
            DeviceParametersValid = false;
            
            if ((reply != null) && (reply != string.Empty))
            {
                DP = JsonUtility.FromJson<DeviceParameters>(reply);

                DeviceParametersValid = true;

                Telemetry_WifiChannel = DP.wifichannel;
                
                //FIRMWARE PARSING

                string fwString = DP.fwversion;

                byte[] bytes = new byte[9];

                byte[] fw = Encoding.ASCII.GetBytes(fwString);
                Buffer.BlockCopy(fw, 16, bytes, 0, 8);
                bytes[8] = 0;

                Log("FW_Version_Date: " + System.Text.Encoding.ASCII.GetString(bytes));
                FW_Version_Date = int.Parse(System.Text.Encoding.ASCII.GetString(bytes));
            }
            else
            {
                // A failed query keeps the last parameters but leaves DeviceParametersValid false.
                if (DP == null)
                {
                    DP = new DeviceParameters();
                }
            }
        }
    }
    #endregion

    #region getPicsList

    /// <summary>
    /// Asks for the picture index, then downloads and parses the list from the port in the reply.
    /// The download runs inside this handler, so queued commands wait until it ends. Older drones
    /// get a numeric list value; the newer types get the quoted string "2".
    /// </summary>
    void getPicsList()
    {
        Log("getPicsList Start");

        string cmd;

        if (JSONInstance.Is_JSON_Type_2016_Drone())
        {
            cmd = "{\"type\":\"getindexfile\", \"list\": 1 }";
        }
        else 
        {
            cmd = "{\"type\":\"getindexfile\", \"list\":\"" + 2 + "\"}";
        }

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            GIFR = JsonUtility.FromJson<GetIndexFileReply>(reply);

            GetFileList(GIFR.port);
        }
        else
        {
            if (GIFR == null)
            {
                GIFR = new GetIndexFileReply();
            }

            GIFR.type = "not found";

            GetPicListSuccess = false;
        }

        // Set on every path, after GetFileList has already set GetPicListSuccess, so pollers can
        // read both once this flag is true.
        GetPicListCompleted = true;

        Log("getPicsList End");
    }

    #endregion

    #region getWifiStrength

    /// <summary>
    /// Stores the reported strength, or 0 without a reply, and counts consecutive unchanged
    /// readings; any change resets the count to 0.
    /// </summary>
    void getWifiStrength()
    {
        string cmd = "{\"type\":\"getwifistatus\" }";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            GWSRT = JsonUtility.FromJson<GetWifiStrengthReply>(reply);
        }
        else
        {
            if (GWSRT == null)
            {
                GWSRT = new GetWifiStrengthReply();
            }

            GWSRT.type = "not found";
            GWSRT.strength = 0;
        }

        lastTelemetry_Strength = Telemetry_Strength;

        Telemetry_Strength = GWSRT.strength;

        if (lastTelemetry_Strength == Telemetry_Strength)
        {
            lastTelemetry_Strength_SameCount++;
        }
        else
        {
            lastTelemetry_Strength_SameCount = 0;
        }
    }

    #endregion

    #region setPassword

    /// <summary>
    /// Escapes backslashes first so the backslashes added for quotes are not doubled: a"b\c becomes
    /// a\"b\\c. Null is returned unchanged.
    /// </summary>
    static string EscapeJsonString(string value)
    {
        if (value == null) return value;

        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    /// <summary>
    /// The escaped password is placed inside quotes; an empty reply leaves SPR with status 0.
    /// </summary>
    void setPassword(string password)
    {
        string cmd = "{\"type\":\"setpwd\",\"pwd\": \"" + EscapeJsonString(password) + "\" }";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            SPR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (SPR == null)
            {
                SPR = new GenericStatusReply();
            }

            SPR.type = "not found";
            SPR.status = 0;
        }
    }
    #endregion

    #region setWiFiChannel

    /// <summary>
    /// The channel is inserted as a bare JSON number.
    /// </summary>
    void setWiFiChannel(int channel)
    {
        string cmd = "{\"type\":\"setwifiparameters\",\"channel\": " + channel + "}";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            SCR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (SCR == null)
            {
                SCR = new GenericStatusReply();
            }

            SCR.type = "not found";
            SCR.status = 0;
        }
    }
    #endregion

    #region setStreamingVideoQuality

    /// <summary>
    /// Sends the bitrate, fps and resolution of the chosen entry; index 0 sends bitrate 1572864 and
    /// fps 30.
    /// </summary>
    void setStreamingVideoQuality(int num)
    {
        string cmd = "{\"type\":\"setvideoparameters\",\"bitrate\": " + StreamingQualitySettings[num].bitrate + ",\"fps\": " + StreamingQualitySettings[num].fps + ",\"resolution\": " + StreamingQualitySettings[num].resolution + "}";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            SVQR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (SVQR == null)
            {
                SVQR = new GenericStatusReply();
            }

            SVQR.type = "not found";
            SVQR.status = 0;
        }
    }
    #endregion

    #region setRecordingVideoQuality

    /// <summary>
    /// Sends the chosen recording entry; it reports through SVQR, the same object the streaming
    /// setter uses.
    /// </summary>
    void setRecordingVideoQuality(int num)
    {
        string cmd = "{\"type\":\"setrecordparameters\",\"bitrate\": " + RecordQualitySettings[num].bitrate + ",\"fps\": " + RecordQualitySettings[num].fps + ",\"resolution\": " + RecordQualitySettings[num].resolution + "}";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            SVQR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (SVQR == null)
            {
                SVQR = new GenericStatusReply();
            }

            SVQR.type = "not found";
            SVQR.status = 0;
        }
    }
    #endregion

    #region disableSDSave

    /// <summary>
    /// The value is inserted as a bare JSON number.
    /// </summary>
    void disableSDSave(int num)
    {
        string cmd = "{\"type\":\"disablesdsave\",\"value\": " + num + "}";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            DSDSR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (DSDSR == null)
            {
                DSDSR = new GenericStatusReply();
            }

            DSDSR.type = "not found";
            DSDSR.status = 0;
        }
    }
    #endregion

    #region sendFWBin

    /// <summary>
    /// Announces a firmware upload of the given size. The reply carries the port and status that
    /// the uploader needs; with no reply, port and status are zeroed.
    /// </summary>
    void sendFWBin(int size)
    {
        sendFWBinCount ++;

        string cmd = "{\"type\":\"sendfwbin\",\"fileSize\": " + size + "}";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            Log("sendFWBin reply:  " + reply);

            SFWBR = JsonUtility.FromJson<SendFWBinReply>(reply);
        }
        else
        {
            if (SFWBR == null)
            {
                SFWBR = new SendFWBinReply();
            }

            SFWBR.type = "not found";
            SFWBR.status = 0;
            SFWBR.port = 0;
        }

        SFWBR_Timestamp = DateTime.Now;
    }

    #endregion

    #region setFlip

    /// <summary>
    /// Reports through SFR, which setMirror also writes.
    /// </summary>
    void setFlip(int status)
    {
        string cmd = "{\"type\":\"setflip\",\"status\":" + status + "}";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            SFR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (SFR == null)
            {
                SFR = new GenericStatusReply();
            }

            SFR.type = "not found";
            SFR.status = 0;
        }
    }
    
    #endregion

    #region setMirror

    /// <summary>
    /// Reports through SFR, shared with setFlip.
    /// </summary>
    void setMirror(int status)
    {
        string cmd = "{\"type\":\"setmirror\",\"status\":" + status + "}";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            SFR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (SFR == null)
            {
                SFR = new GenericStatusReply();
            }

            SFR.type = "not found";
            SFR.status = 0;
        }
    }

    #endregion
    #region upgradeFW

    /// <summary>
    /// Only sends the request; the result is left in UFWR for the caller to poll.
    /// </summary>
    void upgradeFW()
    {
        string cmd = "{\"type\":\"upgradefw\"}";

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            Log("upgradeFW reply:  " + reply);

            UFWR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (UFWR == null)
            {
                UFWR = new GenericStatusReply();
            }

            UFWR.type = "not found";
            UFWR.status = 0;
        }
    }

    #endregion

    #region setFlightResponse
    /// <summary>
    /// Doubled braces in the format string produce literal braces: index 5 and value 133 give
    /// {"type":"setflightresponse","index":5,"value":133}.
    /// </summary>
    void setFlightResponse(int index, int value)
    {
        string cmd = String.Format("{{\"type\":\"setflightresponse\",\"index\":{0},\"value\":{1}}}", index, value);

        string reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            Log("setflightresponse reply:  " + reply);

            UFWR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (UFWR == null)
            {
                UFWR = new GenericStatusReply();
            }

            UFWR.type = "not found";
            UFWR.status = 0;
        }
    }

    /// <summary>
    /// The date and time parts are inserted as unquoted JSON numbers, so each must be numeric text.
    /// The zone is wrapped as a string, so "+02:00" becomes "(UTC+02:00)".
    /// </summary>
    private void syncDateTime(string year, string month, string day, string hour, string min, string sec, string timeZone)
    {
        string cmd = "{\"type\":\"synctime\",\"year\":" + year + ",\"month\":" + month + ",\"day\":" + day  + ",\"hour\":" + hour + ",\"min\":" + min + ",\"sec\":" + sec + ",\"timezone\":\"(UTC" + timeZone + ")\"}";

        String reply = SendJSONCommand(cmd);

        if ((reply != null) && (reply != string.Empty))
        {
            Log("setflightresponse reply:  " + reply);

            UFWR = JsonUtility.FromJson<GenericStatusReply>(reply);
        }
        else
        {
            if (UFWR == null)
            {
                UFWR = new GenericStatusReply();
            }

            UFWR.type = "not found";
            UFWR.status = 0;
        }
    }
    #endregion
    #region handle command queue

    /// <summary>
    /// Returns the first pending entry for the command, or null. It is called only from
    /// QueueCommand while the queue lock is held.
    /// </summary>
    CommandQueue FindCommandInQueue(Queue<CommandQueue> queue, CommandQueue.Commands command)
    {
        CommandQueue inQueueCommand = null;

        foreach (CommandQueue item in commandQueue)
        {
            if (item.Command == command)
            {
                inQueueCommand = item;

                break;
            }
        }

        return inQueueCommand;
    }

    /// <summary>
    /// Pass always enqueues. DoNotRepeat drops the request when the same command is already
    /// pending. CopyParameters writes the new parameters into the pending entry so only the latest
    /// values are sent, and that entry keeps its place in the queue.
    /// </summary>
    enum ERepeatedCommandBehaviour
    {
        Pass = 0,
        DoNotRepeat,
        CopyParameters,
    }

    /// <summary>
    /// The search, the parameter copy and the enqueue all happen under one lock, so the loop cannot
    /// dequeue an entry between being found and being updated.
    /// </summary>
    void QueueCommand(CommandQueue command, ERepeatedCommandBehaviour repeatedCommandBehaviour = ERepeatedCommandBehaviour.Pass)
    {
        lock (commandQueue)
        {
            bool addToQueue = false;

            if (repeatedCommandBehaviour == ERepeatedCommandBehaviour.Pass)
            {
                addToQueue = true;
            }
            else if (repeatedCommandBehaviour == ERepeatedCommandBehaviour.DoNotRepeat)
            {
                addToQueue = FindCommandInQueue(commandQueue, command.Command) == null;
            }
            else if (repeatedCommandBehaviour == ERepeatedCommandBehaviour.CopyParameters)
            {
                CommandQueue inQueueCommand = FindCommandInQueue(commandQueue, command.Command);
                if (inQueueCommand == null)
                {
                    addToQueue = true;
                }
                else
                {
                    inQueueCommand.para_int1 = command.para_int1;
                    inQueueCommand.para_int2 = command.para_int2;
                    inQueueCommand.para_string1 = command.para_string1;
                    inQueueCommand.para_string2 = command.para_string2;
                    inQueueCommand.para_string3 = command.para_string3;
                    inQueueCommand.para_string4 = command.para_string4;
                    inQueueCommand.para_string5 = command.para_string5;
                    inQueueCommand.para_string6 = command.para_string6;
                    inQueueCommand.para_string7 = command.para_string7;
                }
            }
            
            if (addToQueue)
            {
                commandQueue.Enqueue(command);

                // Signalling after enqueueing wakes the loop from its one-second wait straight
                // away.
                waitForCommand.Set();
            }
        }
    }

    /// <summary>
    /// Drops pending commands only; one already dequeued still runs. Completed flags cleared by
    /// Call_ methods stay false until a later request finishes.
    /// </summary>
    public void EmptyCallQueue()
    {
        lock (commandQueue)
        {
            commandQueue.Clear();
        }
    }

    public void Call_upgradeFW()
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.UPGRADE_FW));
    }

    /// <summary>
    /// Pass behaviour: every call sends its own announcement, even with another pending.
    /// </summary>
    public void Call_sendFWBin(int size)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SEND_FW_BIN, size));
    }

    /// <summary>
    /// Repeated calls before the command runs collapse into one, carrying the newest status.
    /// </summary>
    public void Call_setFlip(int status)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SET_FLIP, status), ERepeatedCommandBehaviour.CopyParameters);
    }

    public void Call_setMirror(int status)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SET_MIRROR, status), ERepeatedCommandBehaviour.CopyParameters);
    }
    public void Call_getStreamInfo()
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.GET_STREAM_INFO));
    }

    public void Call_startStream()
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.START_STREAM));
    }

    /// <summary>
    /// The layout is chosen from the current network name: a name containing the marker text
    /// selects the 2017 decoder, and any other name or a null name selects the 2016 one.
    /// </summary>
    public void Call_getTelemetryData()
    {
		string currentSSID = WiFiManager.GetCurrentNetworkSsid();

        if (currentSSID!=null && currentSSID.Contains("SKYVIPER17"))
        {
            QueueCommand(new CommandQueue(CommandQueue.Commands.GET_TELEMETRY_DATA_2017), ERepeatedCommandBehaviour.DoNotRepeat);
        }
        else
        {
            QueueCommand(new CommandQueue(CommandQueue.Commands.GET_TELEMETRY_DATA_2016), ERepeatedCommandBehaviour.DoNotRepeat);
        }
    }

    public void Call_getSDSpace()
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.GET_SD_SPACE), ERepeatedCommandBehaviour.DoNotRepeat);
    }

    public void Call_getWifiChannel()
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.GET_WIFI_CHANNEL), ERepeatedCommandBehaviour.DoNotRepeat);
    }

    /// <summary>
    /// Clearing the flag first keeps a waiting caller from seeing the previous result. If a request
    /// is already pending, this call is dropped and the caller waits for that one.
    /// </summary>
    public void Call_getPicsList()
    {
        GetPicListCompleted = false;
        QueueCommand(new CommandQueue(CommandQueue.Commands.GET_PICS), ERepeatedCommandBehaviour.DoNotRepeat);
    }

    public void Call_getWifiStrength()
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.GET_WIFI_STRENGTH), ERepeatedCommandBehaviour.DoNotRepeat);
    }

    public void Call_setPassword(string password)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SET_PASSWORD, password));
    }

    public void Call_setWiFiChannel(int channel)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SET_WIFI_CHANNEL, channel));
    }

    public void Call_setStreamingVideoQuality(int num)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SET_STREAMING_VIDEO_QUALITY, num));
    }

    public void Call_setRecordingVideoQuality(int num)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SET_RECORDING_VIDEO_QUALITY, num));
    }

    public void Call_TakePicturetoSDCard(int index)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.TAKE_PICTURE_TO_SD_CARD, index));
    }

    public void Call_ToggleSaveVideoToSDCard(int playstop)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.TOGGLE_SAVE_VIDEO_TO_SD_CARD, playstop));
    }

    /// <summary>
    /// The flags are set before queuing so a CancelFileTransfer issued while the request waits is
    /// seen by the first ReadBytes of the transfer.
    /// </summary>
    public void Call_GetFile(string name, string savename, int filetype, int tag)
    {
        File_Transfering = true;
        File_Transfer_Cancel = false;

        QueueCommand(new CommandQueue(CommandQueue.Commands.GET_FILE, name, savename, filetype, tag));
    }

    public void Call_SendFileFinished(string filename, int filetype)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SEND_FILE_FINISHED, filename, filetype));
    }

    /// <summary>
    /// Clearing the flag first gives callers a clean completion signal; a duplicate request is
    /// dropped in favour of the pending one.
    /// </summary>
    public void Call_GetVideoList()
    {
        GetVideoListCompleted = false;
        QueueCommand(new CommandQueue(CommandQueue.Commands.GET_VIDEO_LIST), ERepeatedCommandBehaviour.DoNotRepeat);
    }

    /// <summary>
    /// Repeated calls collapse into one pending entry carrying the newest value.
    /// </summary>
    public void Call_disableSDSave(int num)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.DISABLE_SD_SAVE, num), ERepeatedCommandBehaviour.CopyParameters);
    }

    public void Call_SyncDateTime(string year, string month, string day, string hour, string min, string sec, string timeZone)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SYNC_TIME, year, month, day, hour, min, sec, timeZone));
    }

    #endregion
    #region flight controller commands
    /// <summary>
    /// Index values sent in the setflightresponse command; each selects how the device reads the
    /// value sent with it.
    /// </summary>
    enum EFlightControllerValueIdx
    {
        DroneCommands = 1,
        Unused = 2,
        Unblock = 4,
        MagneticDeclination = 5,
        FenceRadius = 6,
    }
    
    /// <summary>
    /// Values sent under DroneCommands; the two unblock values are sent under the Unblock index.
    /// </summary>
    const int flightControllerTakeOff = 1;
    const int flightControllerLand = 2;
    const int flightControllerCalibrateMagnetometer = 3;
    const int flightControllerEnterManual = 4;
    const int flightControllerEnterAuto = 5;
    const int flightControllerEnterHeadfreeMode = 6;
    const int flightControllerLeaveHeadfreeMode = 7;
    const int flightControllerEnterReturnToHomeMode = 8;
	const int flightControllerToggleVideoRecording = 9;
	const int flightControllerUnblockTemporary = 1;
    const int flightControllerUnblockPermanent = 2;

    /// <summary>
    /// Every flight-controller request travels as a setflightresponse command with Pass behaviour,
    /// so repeated calls each go out.
    /// </summary>
    void Call_sendValueToFlightController(EFlightControllerValueIdx index, int value)
    {
        QueueCommand(new CommandQueue(CommandQueue.Commands.SEND_VALUE_TO_FLIGHT_CONTROLLER, (int)index, value));
    }

    public void Call_RebootFB()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, 0xb2);
    }

    public void Call_RebootFB_Bootloader()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, 0xb3);
    }

    public void Call_unblockTemporarily()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.Unblock, flightControllerUnblockTemporary);
    }

    public void Call_unblockPermanently()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.Unblock, flightControllerUnblockPermanent);
    }

    public void Call_autoLaunch()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerTakeOff);
    }

    public void Call_autoLand()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerLand);
    }

    public void Call_callibrateMagnetometer()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerCalibrateMagnetometer);
    }

    public void Call_enterManualMode()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerEnterManual);
    }

    public void Call_enterAutoMode()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerEnterAuto);
    }

    public void Call_enterHeadfreeMode()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerEnterHeadfreeMode);
    }

    public void Call_leaveHeadfreeMode()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerLeaveHeadfreeMode);
    }

    public void Call_enterReturnToHomeMode()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerEnterReturnToHomeMode);
    }

    public void Call_toggleVideoRecording()
    {
        Call_sendValueToFlightController(EFlightControllerValueIdx.DroneCommands, flightControllerToggleVideoRecording);
    }
	/// <summary>
	/// Clamps to -64..63, keeps the low seven bits and sets bit 7. For -5, -5 &amp; 0x7f is 0x7B,
	/// and with bit 7 set the value is 0xFB (251); for 10 it is 0x8A (138).
	/// </summary>
	public void Call_setMagneticDeclination(int declinationInDegrees)
	{
		int declination = Mathf.Clamp(declinationInDegrees, -64, 63);
		int encoded = (1 << 7) | (declination & 0x7f);
		Call_sendValueToFlightController(EFlightControllerValueIdx.MagneticDeclination, encoded);
	}
	/// <summary>
	/// The value is sent unchanged, with no range check.
	/// </summary>
	public void Call_setFenceRadius(int fenceRadiusInTensOfFeet)
	{
		Call_sendValueToFlightController(EFlightControllerValueIdx.FenceRadius, fenceRadiusInTensOfFeet);
	}
	#endregion
	internal bool IsConnected()
	{
		return isSocketConnected;
	}

    #region Heartbeat
    /// <summary>
    /// nextHeartbeat starts at construction time, so the first check after connecting sends a
    /// heartbeat at once.
    /// </summary>
    TimeSpan heartbeatInterval = new TimeSpan(0, 0, 5);
    DateTime nextHeartbeat = DateTime.Now;

    /// <summary>
    /// Called from the loop and from CheckCopyStreamCancel, both on the background thread. It
    /// always uses the command socket, even during a file transfer.
    /// </summary>
    void CheckHeartbeat()
    {
        if (DateTime.Now > nextHeartbeat)
        {
            SendJSONCommandNoReply("{\"type\":\"heartbeat\"}");

            nextHeartbeat = DateTime.Now + heartbeatInterval;
        }
    }
    #endregion

    /// <summary>
    /// Bit values in the same order as ButtonNames, one bit per button: bit i equals 1 &lt;&lt; i.
    /// </summary>
    private enum PROKEYCODE : int
    {
        PROKEY_NONE = 0x0000,
        PROKEY_PHOTO = 0x0001,
        PROKEY_VIDEO = 0x0002,
        PROKEY_AUTO = 0x0004,
        PROKEY_LAUNCH = 0x0008,
        PROKEY_B_PITCH = 0x0010,
        PROKEY_F_PITCH = 0x0020,
        PROKEY_L_ROLL = 0x0040,
        PROKEY_R_ROLL = 0x0080,
    };
}
