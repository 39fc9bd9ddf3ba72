/*
 * Shows the drone's flight mode number from MavlinkFlightComms as a name in a TextMeshPro label,
 * and rewrites the label only when the number changes. Both components are looked up once in
 * Start. On a change, if the CalibrationController has RTL triggered, it keeps that flag while the
 * mode is RTL or LAND. For any other mode it clears the flag and marks RTL as cancelled instead.
 */
using TMPro;
using UnityEngine;

public class GPSFlightMode : MonoBehaviour {

    public TextMeshProUGUI modeText;
    private MavlinkFlightComms mavlinkFlightComms;
    private CalibrationController caliController;

    /// <summary>
    /// Starts at -1 so the first reading of any code from 0 up differs and sets the label.
    /// </summary>
    private int displayedFlightMode = -1;

    void Start () { 
        mavlinkFlightComms = FindObjectOfType<MavlinkFlightComms>();
        caliController = FindObjectOfType<CalibrationController>();
    }

    void Update () {

        if (mavlinkFlightComms)
        {
            int mode = mavlinkFlightComms.currentFlightMode;

            if (displayedFlightMode != mode)
            {
                // Codes with no case here, such as 8, 10 or 12, leave the previous name on the
                // label. They are still stored as displayed below.
                switch (mode)
                {
                    case (0): { modeText.text = "STABILIZE"; break; }
                    case (1): { modeText.text = "ACRO"; break; }
                    case (2): { modeText.text = "INDOOR"; break; }
                    case (3): { modeText.text = "AUTO"; break; }
                    case (4): { modeText.text = "GUIDED"; break; }
                    case (5): { modeText.text = "GPS"; break; }
                    case (6): { modeText.text = "RTL"; break; }
                    case (7): { modeText.text = "CIRCLE"; break; }
                    case (9): { modeText.text = "LAND"; break; }
                    case (11): { modeText.text = "DRIFT"; break; }
                    case (13): { modeText.text = "SPORT"; break; }
                    case (14): { modeText.text = "FLIP"; break; }
                    case (15): { modeText.text = "AUTOTUNE"; break; }
                    case (16): { modeText.text = "POSHOLD"; break; }
                    case (17): { modeText.text = "BRAKE"; break; }
                    case (18): { modeText.text = "THROW"; break; }
                    case (19): { modeText.text = "AVOID_ADSB"; break; }
                    case (20): { modeText.text = "GUIDED_NOGPS"; break; }
                }

                displayedFlightMode = mode;

                // This runs only on a mode change. Switching away from RTL or LAND while RTL was
                // triggered counts as the pilot cancelling it.
                if (caliController.hasTriggeredRTL)
                {
                    if (displayedFlightMode == (int)EFlightMode.RTL || displayedFlightMode == (int)EFlightMode.LAND)
                    {
                        caliController.hasCancelledRTL = false;
                        caliController.hasTriggeredRTL = true;
                        
                    }
                    else
                    {
                        caliController.hasTriggeredRTL = false;
                        caliController.hasCancelledRTL = true;
                        
                    }
                }
            }            
        }
    }
}
