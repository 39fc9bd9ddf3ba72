/*
 * Enables a UI button only while the drone reports a paired controller. For StreamingGPS drones, a
 * coroutine started on enable polls the drone's HTTP command endpoint every two seconds for
 * SYS_STATUS and stores the result in a flag that Update reads each frame. Other drone types use
 * the RF strength from the shared JSON telemetry instance instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class RePairController : MonoBehaviour {
    public JSONManager manager;
    public UnityEngine.UI.Button button;

    bool mavlinkDoesIndicatePairing = false;

    void OnEnable()
    {
        if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS)
        {
            StartCoroutine(GetControllerPairingFromMavlink()); 
        }
    }
    // Update is called once per frame
    void Update () {
        bool paired;
        if (ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS)
        {
            paired = mavlinkDoesIndicatePairing;
        }
        else
        {
            paired = JSONInstance.GetInstance().Telemetry_RF_Strength < 1;
        }
        button.interactable = paired;

    }

    IEnumerator GetControllerPairingFromMavlink()
    {
        // Each polling run starts as unpaired, so the button stays disabled until a response
        // confirms pairing.
        mavlinkDoesIndicatePairing = false;

        while(true) 
        {
            WWW www = new WWW(DroneConnection.httpPrefix + "ajax/command.json?command1=mavlink_message(SYS_STATUS)");
            yield return www;

            if (www.error == null)
            {
                // A missing key, a wrong type or an unparsable body throws here and is swallowed,
                // so the flag keeps its previous value until the next poll.
                try 
                {
                    Dictionary<string, object> dict = Json.Deserialize(www.text) as Dictionary<string, object>;
                    Dictionary<string, object> mavlinkSysStatus = dict["SYS_STATUS"] as Dictionary<string, object>;
                    long onboard_control_sensors_health = (long)mavlinkSysStatus["onboard_control_sensors_health"];

                    // Check to see that the rc_receiver bit is active
                    mavlinkDoesIndicatePairing = (((onboard_control_sensors_health & 0x00010000) == 0x00010000));
                }
                catch(System.Exception) 
                {
                }
            }
            yield return new WaitForSeconds(2.0f);
        }
    }
}
