/*
 * Static fields carry the chosen drone name, guard setting and hover racer colour across scenes.
 * On Awake, the first matching Control prefab is instantiated, placed at start, disabled and given
 * those settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class DroneSelect : MonoBehaviour
{

    public static string selection = "WifiVideoStreaming";
    public static bool guardsEnabled = true;
    public static int hoverRacerColour = 0;

    public Control[] drones;
    internal Control instance;
    public Transform start;

    void Awake()
    {
        foreach (Control drone in drones)
        {
            if (drone.name == selection)
            {
                instance = Instantiate<Control>(drone);
                this.Reset();
                // The drone is left disabled, so its Control does not update until another script
                // enables it.
                instance.enabled = false;
                break;
            }
        }

        if (instance.GetComponent<DroneGuardController>() != null)
        {
            instance.GetComponent<DroneGuardController>().ToggleGuards(guardsEnabled);
        }
        if (instance.GetComponent<HoverColourChange>() != null)
        {
            instance.GetComponent<HoverColourChange>().SetColour(hoverRacerColour);
        }
    }

    /// <summary>
    /// Places the instance on the start transform, then calls the drone's own Reset.
    /// </summary>
    internal void Reset()
    {
        instance.transform.position = start.position;
        instance.transform.rotation = start.rotation;
        instance.Reset();
    }
}
