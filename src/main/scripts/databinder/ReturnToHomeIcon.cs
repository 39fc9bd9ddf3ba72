/*
 * Sets the sprite and interactability of a return-to-home or return-to-pilot button each frame. It
 * checks whether the map allows this destination and whether the drone is in RTL mode toward it,
 * then places either the pressed or the default highlighted sprite in the highlighted slot. A
 * press opens a two-second window that shows the pressed sprite while waiting for telemetry to
 * confirm.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReturnToHomeIcon : MonoBehaviour
{
    public enum EDestination { Home, Pilot }

    public EDestination buttonDestination;
    public Button button;
    Image image;
    SpriteState defaultSpriteState;
    JSONInstance jsonManager;
    MavlinkFlightComms mavlinkFlightComms;
    InflightMapController mapController;

    float flashTimer;
    /// <summary>
    /// Static, so it is shared by every icon: a press on either button records that destination for
    /// both, and the last press wins.
    /// </summary>
    static EDestination dronesCurrentDestination;
    bool waitingForState;

    void Start()
    {
        jsonManager = JSONInstance.GetInstance();
        mavlinkFlightComms = FindObjectOfType<MavlinkFlightComms>();
        mapController = FindObjectOfType<InflightMapController>();

        flashTimer = 0f;

        image = button.targetGraphic as Image;
        defaultSpriteState = button.spriteState;
    }

    void Update()
    {
        bool droneIsInRtlMode = DroneIsInRtlMode();
        bool isMyDestination_RtlMode = droneIsInRtlMode && (dronesCurrentDestination == buttonDestination);
        bool isPossible = (buttonDestination == EDestination.Home) ? mapController.canReturnToHome : mapController.canReturnToPilot;

        SpriteState spriteState = defaultSpriteState;
        Sprite newSprite = spriteState.highlightedSprite;

        if (flashTimer > 0f)
        {
            // The window ends early once RTL toward this icon's destination matches
            // waitingForState; otherwise it counts down, e.g. about 120 frames at 60 fps.
            if (isMyDestination_RtlMode == waitingForState)
            {
                flashTimer = 0f;
            }
            else
            {
                flashTimer -= Time.deltaTime;
            }
        }

        if (isPossible)
        {
            if (flashTimer > 0f)
            {
                if (waitingForState)
                    newSprite = defaultSpriteState.pressedSprite;

                if (waitingForState == false)
                    newSprite = defaultSpriteState.highlightedSprite;
            }
            else
            {
                if (isMyDestination_RtlMode)
                {
                    newSprite = defaultSpriteState.pressedSprite;
                }
                else
                {
                    newSprite = defaultSpriteState.highlightedSprite;
                }
            }
        }

        // Only the highlighted slot is replaced; the other slots stay as captured in Start. A
        // button that is not possible keeps the default and is disabled.
        spriteState.highlightedSprite = newSprite;
        button.spriteState = spriteState;
        button.interactable = isPossible;
    }

    public void HandleButtonPressed()
    {
        Debug.Log("ReturnToHomeIcon HandleButtonPressed " + gameObject.name);

        flashTimer = 2f;
        waitingForState = true;
        dronesCurrentDestination = buttonDestination;
    }

    bool DroneIsInRtlMode()
    {
        bool b;
        // Flight mode from MAVLink is used when such a component exists in the scene; otherwise
        // the JSON RTL telemetry flag is used.
        if (mavlinkFlightComms)
        {
            b = mavlinkFlightComms.currentFlightMode == (int)EFlightMode.RTL;
        }
        else
        {
            b = jsonManager.Telemetry_ReturnToHomeMode;
        }
        return b;
    }
}
