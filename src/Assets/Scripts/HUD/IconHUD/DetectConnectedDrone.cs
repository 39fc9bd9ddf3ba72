/*
 * Each frame, maps the connected drone type to one of the scene names set in the inspector and
 * stores it in the static sceneToLoad.
 */
using UnityEngine;

// Picks the scene for the drone the phone is connected to; MainMenuController.GoToScene loads it.
public class DetectConnectedDrone : MonoBehaviour
{
    public static string sceneToLoad;

    /// <summary>
    /// Empty unless set in the inspector; only the 2016 scene name has a default.
    /// </summary>
    public string streaming2015SceneName;
    public string streaming2016SceneName = "str2016_inflight";
    public string proSeriesSceneName;
    public string streaming2017SceneName;
    public string streamingGpsSceneName;

    void Update()
    {
        switch (ConnectedDroneType.type)
        {
            case ConnectedDroneType.EType.Streaming2015: sceneToLoad = streaming2015SceneName; break;
            case ConnectedDroneType.EType.Streaming2016: sceneToLoad = streaming2016SceneName; break;
            case ConnectedDroneType.EType.ProSeries: sceneToLoad = proSeriesSceneName; break;
            case ConnectedDroneType.EType.Streaming2017: sceneToLoad = streaming2017SceneName; break;
            case ConnectedDroneType.EType.StreamingGPS: sceneToLoad = streamingGpsSceneName; break;
            // None and any unlisted type set sceneToLoad to null, so a reader never sees the scene
            // of the last detected drone.
            default: sceneToLoad = null; break;
        }
    }
}
