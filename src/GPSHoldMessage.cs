/*
 * Each frame this decides whether to flash a hold ON/OFF banner from telemetry. Hold counts as
 * active when the takeoff state is Flying and the position estimate is good, meaning the EKF flag
 * from the flight comms or, without them, at least 5 satellites. When that state differs from the
 * last one announced, the banner appears at full opacity with green or red text. It stays up for
 * the timer, then fades. While alpha is above zero the message object is kept in the notification
 * queue, otherwise it is removed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GPSHoldMessage : MonoBehaviour {

    public GameObject messageGameObject;
    public NotificationQueue notificationQueue;

    public bool UseTextMeshPro;
    public Text text;
    public TextMeshProUGUI textPro;
    public Image image;
    public CanvasGroup canvasGroup;
    public Color red;
    public Color green;

    public MavlinkFlightComms mavlinkFlightComms;

    /// <summary>
    /// True while a banner is showing or fading; no new ON/OFF change is detected until the fade
    /// completes.
    /// </summary>
    public bool flashWarning = false;
    /// <summary>
    /// The hold state last announced, compared each frame with the current one so only changes
    /// trigger a banner.
    /// </summary>
    public bool gpsPreviousHoldMessage = false;

    /// <summary>
    /// Seconds of full opacity before fading starts; set back to 2 after each fade.
    /// </summary>
    public float timer = 2f;


    private bool m_TestOn;
    private bool m_TestOff;

    public bool isGPS;
    

	void Start () {        
		messageGameObject.SetActive(false);
		// Starting at zero alpha makes Update remove the message from the queue until the first
		// change is announced.
		canvasGroup.alpha = 0;
    }
    void Update () {
		UpdateVisible();

		UpdateVisibleTest();

        if (canvasGroup.alpha > 0)
        {
            // Runs every frame while visible, so Add is called repeatedly with the same object.
            notificationQueue.Add(messageGameObject, 30);
        }
        else
        {
            notificationQueue.Remove(messageGameObject);
        }
    }
    
    // Determine if the GPS hold message should be shown
    private void UpdateVisible()
    {
        // The Unity object check chooses the source: with no flight comms assigned, five or more
        // satellites stands in for a good estimate.
        bool ekfStatusGood = mavlinkFlightComms ? mavlinkFlightComms.ekfStatusIsGood : JSONInstance.GetInstance().Telemetry_GPS_NumSats >= 5;
        bool currentHoldMessage = JSONInstance.GetInstance().Telemetry_TakeoffState == (int)TelemetryTakeoff.Flying && ekfStatusGood;

        // If we dont have a warning flash up ready
        if (!flashWarning)
        {
            // Set our prompt
            if (currentHoldMessage && !gpsPreviousHoldMessage)
            {
                canvasGroup.alpha = 1f;
                flashWarning = true;
                if (UseTextMeshPro)
                {
                    if (isGPS)
                    {
                        textPro.text = "TXT_GPSHoldOn";
                    }
                    else
                    {
                        textPro.text = "GPS Hold: ON";
                    }
                    textPro.color = green;
                }
                else
                {
                    if (isGPS)
                    {
                        text.text = "TXT_GPSHoldOn";
                    }
                    else
                    {
                        text.text = "GPS Hold: ON";
                    }
                    text.color = green;
                }
                gpsPreviousHoldMessage = true;
            }

            // Falling edge: previous true and current false shows OFF in red and records false.
            if (!currentHoldMessage && gpsPreviousHoldMessage)
            {
                canvasGroup.alpha = 1f;
                flashWarning = true;
                if (UseTextMeshPro)
                {
                    if (isGPS)
                    {
                        textPro.text = "TXT_GPSHoldOff";
                    }
                    else
                    {
                        textPro.text = "GPS Hold: OFF";
                    }
                    textPro.color = red;
                }
                else
                {
                    if (isGPS)
                    {
                        text.text = "TXT_GPSHoldOff";
                    }
                    else
                    {
                        text.text = "GPS Hold: OFF";
                    }
                    text.color = red;
                }
                gpsPreviousHoldMessage = false;
            }
        }



        // flash logic handles fade in/out and when to reset warning
        if (flashWarning)
        {
            // if warning still visible
            if (timer > 0) 
            {
                // The countdown only advances while the message object is active. At 60 fps about
                // 120 active frames pass before the fade begins.
                if (messageGameObject.activeSelf)
                {
                    timer -= Time.deltaTime;
                }
            }
            else if (timer <= 0)
            {
                if (messageGameObject.activeSelf)
                {
                    // Alpha drops by deltaTime each frame, so the fade from 1 to 0 takes about one
                    // second of active time.
                    canvasGroup.alpha -= Time.deltaTime;
                }

                // Once fully faded, the timer and flag reset. A change that happened during the
                // flash is announced next, because gpsPreviousHoldMessage still holds the last
                // announced state.
                if (canvasGroup.alpha <= 0)
                {
                    timer = 2f;
                    flashWarning = false;
                }
            }
        }
    }
    private void UpdateVisibleTest() { }
	public void TestOn() { 

	}
	public void TestOff() { }
}
