/*
 * Mirrors flags from a MavlinkFlightComms component onto UI objects every frame. The two
 * calibration panels simply follow their flags. The low-battery return-to-launch (RTL) message is
 * latched: once it is shown, hasTriggeredRTL stays true and Update stops touching either RTL
 * object. hasCancelledRTL is never set to true in this class; while it is true, the cancelled
 * message is shown instead, until CloseLowBatteryRTLCancelledMessage clears the flag and destroys
 * that object.
 */
using UnityEngine;

public class CalibrationController : MonoBehaviour
{
    public MavlinkFlightComms flightComms;
    public GameObject calibration;
    public GameObject accelerometerCalibration;
    public GameObject lowBatteryRTL;
    public GameObject lowBatteryRTLCancelled;

    [HideInInspector] public bool hasTriggeredRTL = false;
    [HideInInspector] public bool hasCancelledRTL = false;


    private void Update()
    {
        //CALIBRATION
        if (calibration != null)
        {
            calibration.SetActive(flightComms.calibrationRequired);
        }
        else
        {
            Debug.LogWarning("Calibration Game Object Not Found!");
        }

        //ACCEL CALIBRATION
        if (accelerometerCalibration != null)
        {
            accelerometerCalibration.SetActive(flightComms.accelerometerCalibrationRequired);
        }
        else
        {
            Debug.LogWarning("Accelerometer Calibration Game Object Not Found!");
        }

        //LOW BATTERY RTL
        if (lowBatteryRTL != null)
        {
            // Once hasTriggeredRTL is true, this block is skipped, so the RTL message is never
            // hidden again by Update.
            if (!hasTriggeredRTL)
            {
                lowBatteryRTL.SetActive(false);

                if (lowBatteryRTLCancelled != null)
                {
                    if (hasCancelledRTL)
                    {
                        lowBatteryRTL.SetActive(false);
                        lowBatteryRTLCancelled.SetActive(true);
                    }
                    else
                    {
                        lowBatteryRTLCancelled.SetActive(false);
                    }
                }

                // Checking activeInHierarchy keeps the RTL message hidden while the cancelled
                // message is visible. After the cancelled object is destroyed, Unity's overloaded
                // null check treats it as missing.
                if (flightComms.lowBatteryRTLTriggered && (lowBatteryRTLCancelled == null || !lowBatteryRTLCancelled.activeInHierarchy))
                {
                    lowBatteryRTL.SetActive(true);
                    hasTriggeredRTL = true;
                }
            }
        }
        else
        {
            Debug.Log("Low Battery RTL Game Object Not Found!");
        }
    }

    public void CloseLowBatteryRTLCancelledMessage()
    {
        hasCancelledRTL = false;
        // Destroying the object, rather than hiding it, makes every later frame take the null
        // paths above.
        Destroy(lowBatteryRTLCancelled);
    }

}
