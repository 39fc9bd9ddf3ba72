using UnityEngine;

/// <summary>
/// The ublox update controller that ProSafetyMessage unhides once the ublox download has ended.
/// Sends the downloaded ublox data to the drone.
/// </summary>
public class UbloxUpdateController : MonoBehaviour
{
    public UbloxUpdate comms;

    void OnEnable()
    {
        UbloxDownload.LoadCache();
        if (UbloxDownload.hasData)
        {
            comms.StartUpdateUblox(UbloxDownload.data);
        }
    }
}
