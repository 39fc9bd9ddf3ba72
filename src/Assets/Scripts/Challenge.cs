/*
 * Runs one tutorial challenge. On Start it plays a boot sound if a TXAudioController exists,
 * chooses which control image to highlight, finds the Control component and subscribes to the
 * mission text's click. Clicking the text starts the mission: it plays a paired sound, hides the
 * text, and enables the Control component, switching it to manual mode for the MiniVideo
 * selection. It also tints the chosen image and attaches DissmissHighlight to it, then marks the
 * first ObjectiveTrigger as pending.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class Challenge : MonoBehaviour
{
    public MissionText mission;
    public ObjectiveTrigger firstTrigger;
    public Image nextHighlightImage;
    Color highlightColour;
    Control copter;
    public HighlightButtonType highlightButton;

    void Start()
    {
        if (FindObjectOfType<TXAudioController>() != null)
        {
            FindObjectOfType<TXAudioController>().gSfxBootUp();
        }

        highlightColour = new Color(0.478f, 0.756f, 0.262f, 1);

        // FindButton runs before the listener is added, so the highlight target is settled before
        // any mission can start.
        FindButton();

        // copter is looked up once here and reused by StartMission, so a Control component must
        // exist when Start runs.
        copter = FindObjectOfType<Control>();
        
        mission.onClick.AddListener((MissionText missionText) =>
        {
            StartMission(missionText);
        });

    }

    private void StartMission(MissionText missionText)
    {
        if (FindObjectOfType<TXAudioController>() != null)
        {
            FindObjectOfType<TXAudioController>().gSfxPaired();
        }

        // Only the MiniVideo selection forces manual mode; any other selection leaves manualMode
        // as it was.
        if (DroneSelect.selection == "MiniVideo")
        {
            copter.manualMode = true;
        }

        if (nextHighlightImage != null)
        {
            // Each start adds another DissmissHighlight component to the image, and the tint is
            // applied after the component is added.
            nextHighlightImage.gameObject.AddComponent<DissmissHighlight>();
            nextHighlightImage.color =  highlightColour;
        }

        missionText.gameObject.SetActive(false);

        copter.enabled = true;

        if (firstTrigger != null)
        {
            firstTrigger.pending = true;
        }

    }

    /// <summary>
    /// highlightButton holds a single value, so at most one branch assigns. If the matching object
    /// is not in the scene, the image set in the Inspector is kept; None clears it so nothing gets
    /// tinted.
    /// </summary>
    void FindButton()
    {
        if (highlightButton == HighlightButtonType.AutoLaunch && GameObject.Find("AUTOFUNCTIONBUTTON") != null)
        {
            nextHighlightImage = GameObject.Find("AUTOFUNCTIONBUTTON").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.ThrottleUp && GameObject.Find("UpIcon") != null)
        {
            nextHighlightImage = GameObject.Find("UpIcon").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.ThrottleDown && GameObject.Find("DownIcon") != null)
        {
            nextHighlightImage = GameObject.Find("DownIcon").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.YawLeft && GameObject.Find("YawCCW") != null)
        {
            nextHighlightImage = GameObject.Find("YawCCW").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.YawRight && GameObject.Find("YawCW") != null)
        {
            nextHighlightImage = GameObject.Find("YawCW").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.PitchForward && GameObject.Find("ForwardIcon") != null)
        {
            nextHighlightImage = GameObject.Find("ForwardIcon").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.PitchBack && GameObject.Find("BackIcon") != null)
        {
            nextHighlightImage = GameObject.Find("BackIcon").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.RollRight && GameObject.Find("RightIcon") != null)
        {
            nextHighlightImage = GameObject.Find("RightIcon").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.RollLeft && GameObject.Find("LeftIcon") != null)
        {
            nextHighlightImage = GameObject.Find("LeftIcon").GetComponent<Image>();
        }
        if (highlightButton == HighlightButtonType.None)
        {
            nextHighlightImage = null;
        }
    }
}
