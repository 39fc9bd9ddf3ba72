/*
 * Turns the raw bytes of a Bluetooth LE controller, read through DroneBLE, into flight inputs and
 * UI button actions each frame. Update runs only while some DroneBLE exists. ButtonInputs first
 * acts on the button and sensitivity state from the previous read. ControllerData then reads fresh
 * stick, button and sensitivity bytes and normalizes the sticks to -1..1. Finally the sticks are
 * scaled and handed to the Control system. Roll and pitch ranges are calibrated once from the
 * first reading, while throttle and yaw use fixed byte ranges.
 */
using UnityEngine;

public class ConnectedBLEController : MonoBehaviour
{
    public const int MAX_DRONES = 4;

    private ControllerButtons button;
    private ControllerButtons previousButton;
    private bool sensitivityChanged;
    private int buttonInt;

    private int id;
    private float roll;
    private float throttle;
    private float yaw;
    private float pitch;

    public float minimumThrustInput = 1000;
    public float maximumThrustInput = 2000;
    public float yawInputScale = 500;
    public float pitchInputScale = 500;
    public float rollInputScale = 500;

    private Control controlSystem;

    private int sensitivity = 1;

    private bool allCheck;
    private float rollMin;
    private float rollMax;

    private float pitchMin;
    private float pitchMax;

    private float yawMin;
    private float yawMax;

    private string s = string.Empty;
    private string previous = string.Empty;

    private bool usingButtonOne;
    private bool usingButtonTwo;
    public DroneBLE drone;
    private DroneBLE[] drones = new DroneBLE[MAX_DRONES];
    private BleDroneInfo[] droneinfo = new BleDroneInfo[MAX_DRONES];

    private void Start ()
    {
        this.id = 4;
        Debug.Log ("ID: " + 4);
        this.controlSystem = FindObjectOfType<Control>();
        Debug.Log (this.drones.Length);
        this.drone = FindObjectOfType<DroneBLE>();
    }

    private void Update()
    {
        if (FindObjectOfType<DroneBLE>() != null)
        {
            this.ButtonInputs();
            this.ControllerData();
            // Throttle -1..1 maps linearly onto the thrust range: with the defaults, a centered
            // stick (0) gives InverseLerp 0.5 and thrust 1500.
            this.controlSystem.SetInput(ControlType.Thrust, Mathf.Lerp(this.minimumThrustInput, this.maximumThrustInput, Mathf.InverseLerp(-1f, 1f, this.throttle)));
            this.controlSystem.SetInput(ControlType.Roll, this.roll * this.rollInputScale);
            this.controlSystem.SetInput(ControlType.Pitch, this.pitch * this.pitchInputScale);
            // Yaw uses half its scale, so a full yaw of 1 gives 250 with the default of 500.
            this.controlSystem.SetInput(ControlType.Yaw, this.yaw * (this.yawInputScale / 2f));
        }
    }

    /// <summary>
    /// InverseLerp clamps to 0..1, so values outside min..max saturate at ±1. With 20..253, a byte
    /// of 253 gives 1 and anything at or below 20 gives -1. If min equals max, InverseLerp returns
    /// 0 and the result is -1.
    /// </summary>
    private float GetStickValue(int val, int min, int max)
    {
        return Mathf.Lerp(-1f, 1f, Mathf.InverseLerp(min, max, val));
    }

    private void ControllerData()
    {
        // Calibrates once, treating the first reading as the stick center. The roll and pitch
        // range becomes 0..2×center, so that first reading maps to 0. For example, a center of 128
        // gives 0..256.
        if (!this.allCheck)
        {
            float rollzero = this.drone.GetLastCharacteristic2Byte(4);
            float pitchzero = this.drone.GetLastCharacteristic2Byte(5);
            float yawzero = this.drone.GetLastCharacteristic2Byte(7);
            this.rollMin = rollzero - (rollzero);
            this.rollMax = rollzero + (rollzero);

            this.pitchMin = pitchzero - (pitchzero);
            this.pitchMax = pitchzero + (pitchzero);

            this.yawMin = yawzero - (yawzero * 3f);
            this.yawMax = yawzero + (yawzero * 3f);
            this.allCheck = true;
        }

        // The float limits are truncated to int before normalizing.
        this.roll = GetStickValue (this.drone.GetLastCharacteristic2Byte(4), (int)this.rollMin, (int)this.rollMax);
        this.pitch = GetStickValue (this.drone.GetLastCharacteristic2Byte(5), (int)this.pitchMin, (int)this.pitchMax);
        this.throttle = GetStickValue (this.drone.GetLastCharacteristic2Byte(6), 20, 253);
        this.yaw = GetStickValue (this.drone.GetLastCharacteristic2Byte(7), 15, 253);

        // Keeping the prior button lets ButtonInputs detect new presses. AUTO and MODE fire only
        // on the frame the press starts, while STUNT and the altitude buttons act every frame they
        // are held.
        this.previousButton = this.button;
        this.button = (ControllerButtons)this.drone.GetLastCharacteristic2Byte(2);
        int sens = this.drone.GetLastCharacteristic2Byte(3);
        // The flag carries the new value to the next ButtonInputs call, which applies it once
        // through Control.UpdateSensitivity.
        if (sens != this.sensitivity)	// only updates sensitivity if changed
        {
            this.sensitivity = sens;
            this.sensitivityChanged = true;
        }

        // While DroneBLE reports an incomplete connection, the reconnection panel is notified on
        // every frame this persists.
        if (!this.drone.IsFullyConnected() && FindObjectOfType<ReconnectionPanel>() != null)
        {
            FindObjectOfType<ReconnectionPanel>().DisconnectedBLE();
        }
    }

    private void ButtonInputs()
    {
        if (this.sensitivityChanged)
        {
            Control.UpdateSensitivity(this.sensitivity);
            this.sensitivityChanged = false;
        }
        // If the mission text is showing, it is clicked first and AutoLandLaunch is scheduled 0.1
        // seconds later through Invoke; otherwise AutoLandLaunch runs at once.
        if (this.button == ControllerButtons.AUTO && this.previousButton != ControllerButtons.AUTO)//Change to Launch or Land
        {
            MissionText mission = FindObjectOfType<MissionText>();
            if (mission != null && mission.gameObject.activeSelf)
            {
                mission.DoClick();
                FindObjectOfType<AutoLandLaunchToggle>().Invoke("AutoLandLaunch", 0.1f);
            }
            else
            {
                FindObjectOfType<AutoLandLaunchToggle>().AutoLandLaunch();
            }
        }
        StuntButton stuntButton = FindObjectOfType<StuntButton>();
        if (this.button == ControllerButtons.STUNT && stuntButton != null)
        {
            stuntButton.stuntButtonDown = true;
        }

        if (this.button == ControllerButtons.MODE && this.previousButton != ControllerButtons.MODE)
        {
            FindObjectOfType<AutoLandLaunchToggle>().SwitchMode();
        }

        // The altitude buttons press whichever thrust trim button has the matching sign of
        // adjustment, and bleOverride marks it as driven by the controller.
        if (this.button == ControllerButtons.ALTUP)
        {
            TrimButton[] trims = FindObjectsOfType<TrimButton>();
            foreach (TrimButton trim in trims)
            {
                if (trim.type == ControlType.Thrust && trim.adjustment > 0)
                {
                    trim.bleOverride = true;
                    trim.isDown = true;
                }
            }
        }
        if (this.button == ControllerButtons.ALTDOWN)
        {
            TrimButton[] trims = FindObjectsOfType<TrimButton>();
            foreach (TrimButton trim in trims)
            {
                if (trim.type == ControlType.Thrust && trim.adjustment < 0)
                {
                    trim.bleOverride = true;
                    trim.isDown = true;
                }
            }
        }
        // Only a NONE reading releases the stunt button and clears the override on the thrust
        // trims.
        if (this.button == ControllerButtons.NONE)//no button press
        {
            if (stuntButton != null)
            {
                stuntButton.stuntButtonDown = false;
            }
            TrimButton[] trims = FindObjectsOfType<TrimButton>();
            foreach (TrimButton trim in trims)
            {
                if (trim.type == ControlType.Thrust)
                {
                    trim.bleOverride = false;
                    trim.isDown = false;
                }
            }
        }
    }
}
