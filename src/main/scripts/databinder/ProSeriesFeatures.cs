/*
 * Polls the JSONInstance singleton each frame to track flight mode, GPS readiness and battery
 * level, and uses those flags to decide whether a launch request goes through or a warning object
 * is shown instead. Calibration counts as done as soon as it is requested here. The first GPS
 * event with satellites present triggers a single magnetic declination calculation from the
 * current position and date, which is sent back through the same manager. The GPS event handler is
 * attached in Start and detached in OnDestroy.
 */
using UnityEngine;
using TrueNorth.Geographic;
using TMPro;

/// <summary>
/// Attaches to a manager object outside of Pro Launcher to load in persistant screen-specific elements.
/// </summary>
public class ProSeriesFeatures : MonoBehaviour
{
    /// <summary>
    /// Set in Start and then read by Update every frame, so every command and telemetry read goes
    /// through this instance.
    /// </summary>
    private JSONInstance manager;
    private CurrentFlightMode flightMode;
    public GameObject manualFlightMessage;
    public TextMeshProUGUI flightModeText;
    private bool hasGPS;
    private bool hasPower;
    private bool hasCalibrated;
    private bool hasCalculatedMagneticDeclination;
    public GameObject gpsMessage, powerMessage, callibrationMessage;

    // Use this for initialization
    void Start()
    {
        manager = JSONInstance.GetInstance();

        if (manager != null)
        {
            manager.onReceiveGpsData += HandleReceiveGpsData;
        }
    }

    void OnDestroy()
    {
        if (manager != null)
        {
            manager.onReceiveGpsData -= HandleReceiveGpsData;
        }
    }

    /// <summary>
    /// Determines if conditions are right for auto Launch / Land and brings up messages accordingly.
    /// </summary>
    public void AutoLaunchLand()
    {
        // The checks run in order (GPS, then power, then calibration), so only the first unmet
        // condition shows its message, and launch is requested only when all three hold.
        if (flightMode == CurrentFlightMode.Landing || flightMode == CurrentFlightMode.atRest)
        {
            if (!hasGPS)
            {
                gpsMessage.SetActive(true);
            }
            else
            {
                if (!hasPower)
                {
                    powerMessage.SetActive(true);
                }
                else
                {
                    if (!hasCalibrated)
                    {
                        callibrationMessage.SetActive(true);
                    }
                    else
                    {
                        manager.Call_autoLaunch();
                    }
                }
            }
        }
        // Modes counted as airborne request a landing instead; any other mode does nothing.
        if(flightMode == CurrentFlightMode.AutoHover || flightMode == CurrentFlightMode.Manual)
        {
            manager.Call_autoLand();
        }
    }
    /// <summary>
    /// Changes flightMode throttle behaviour.
    /// </summary>
    public void FlightModeToggle()
    {
        // Only atRest switches to manual and only Manual switches to auto; all other modes are
        // ignored.
        if(flightMode == CurrentFlightMode.atRest)
        {
            manager.Call_enterManualMode();
            manualFlightMessage.SetActive(true);
        }
        if(flightMode == CurrentFlightMode.Manual)
        {
            manager.Call_enterAutoMode();
        }
    }

    /// <summary>
    /// Updates key UI elements on a regular basis.
    /// </summary>
    private void Update()
    {
        // The raw int is cast without a range check, so an undefined value makes Enum.GetName
        // return null for the label.
        UpdateFlightMode(manager.Telemetry_TakeoffState);
        if (flightModeText != null) flightModeText.text = System.Enum.GetName(typeof(CurrentFlightMode), flightMode);
        // GPS counts as ready only with five or more satellites.
        if (manager.Telemetry_GPS_NumSats > 4)
        {
            hasGPS = true;
        }
        else
        {
            hasGPS = false;
        }
        // InverseLerp clamps to 0..1 across 33..41, so 37 gives 0.5, then 50 percent, which is not
        // above 50; power must exceed 37 to count.
        float total = Mathf.InverseLerp(33, 41, manager.Telemetry_Power);
        var percent = Mathf.Lerp(0, 100, total);
        if(percent > 50)
        {
            hasPower = true;
        }
        else
        {
            hasPower = false;
        }
    }
    /// <summary>
    /// Upates flight mode.
    /// </summary>
    /// <param name="i">Flight mode as int.</param>
    private void UpdateFlightMode(int i)
    {
        flightMode = (CurrentFlightMode)i;
    }

    public void StartCompasssCalibration()
    {
        manager.Call_callibrateMagnetometer();
        // Set right after the command is sent, not on any reply.
        hasCalibrated = true;
    }

    // ============================================================================
    #region GPS Hold
    // ============================================================================

    /// <summary>
    /// Determines if conditions are right for Hover / Auto landing and triggers messages accortingly.
    /// </summary>
    public void TriggerGPSHold()
    {
        // Same gating as AutoLaunchLand.
        if (flightMode == CurrentFlightMode.Landing || flightMode == CurrentFlightMode.atRest)
        {
            if (!hasGPS)
            {
                gpsMessage.SetActive(true);
            }
            else
            {
                if (!hasPower)
                {
                    powerMessage.SetActive(true);
                }
                else
                {
                    if (!hasCalibrated)
                    {
                        callibrationMessage.SetActive(true);
                    }
                    else
                    {
                        manager.Call_autoLaunch();
                    }
                }
            }
        }
        if (flightMode == CurrentFlightMode.AutoHover || flightMode == CurrentFlightMode.Manual)
        {
            manager.Call_autoLand();
        }
    }
    #endregion

    private void HandleReceiveGpsData()
    {
        // Needs only one satellite, fewer than hasGPS, and runs once per component because the
        // flag is never reset.
        if (manager.Telemetry_GPS_NumSats > 0 && !hasCalculatedMagneticDeclination)
        {
            int calculatedMagneticDeclination = CalculateMagneticDeclination();
            Debug.Log("Setting magnetic declination to " + calculatedMagneticDeclination);
            manager.Call_setMagneticDeclination(calculatedMagneticDeclination);
            hasCalculatedMagneticDeclination = true;
        }
    }

    private int CalculateMagneticDeclination()
    {
        float latitude = manager.Telemetry_GPS_LAT;
        float longitude = manager.Telemetry_GPS_LON;
        float height = 0.84f;
        int yearsMax = 10;

        // SGMagVar is given radians, and its result is converted back from radians below.
        float inLat = Mathf.Deg2Rad * latitude;
        float inLon = Mathf.Deg2Rad * longitude;

        System.DateTime now = System.DateTime.Now;
        // The cast drops the fraction, so the calculation uses a whole Julian day built from local
        // time.
        long nowJulianDays = (long)ToJulianDays(now);

        MagVar magVarCalculator = new MagVar();
        double magVarRadians = magVarCalculator.SGMagVar(inLat, inLon, height, nowJulianDays, yearsMax, null);
        float magVar = (float)magVarRadians;

        float magVarDegs = Mathf.Rad2Deg * magVar; //-180 - + 180
        // Rounds to whole degrees, so -1.6 becomes -2.
        return Mathf.RoundToInt(magVarDegs);
    }

    private static double ToJulianDays(System.DateTime date)
    {
        // OLE Automation dates count days from midnight on 30 December 1899, which is Julian date
        // 2415018.5, so OADate 0 maps to 2415018.5.
        return date.ToOADate() + 2415018.5;
    }
}
