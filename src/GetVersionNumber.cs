using UnityEngine;
using UnityEngine.UI;

public class GetVersionNumber : MonoBehaviour {

    //use this script to show the user the version number of the ota file,
    // more specifically to the Telemetry number

    public FirmwareUpdateController ota;

    public Text versionNumber;

    void Update () {
        versionNumber.text = JSONInstance.GetInstance().Telemetry_DroneSvnVersion.ToString();
    }
}
