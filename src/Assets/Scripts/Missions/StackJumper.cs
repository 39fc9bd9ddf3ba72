/*
 * Shows the mission's intro text at Start, and on a click of the mission panel hides it, enables
 * the Control found in the scene and sets the first objective trigger pending.
 */
using UnityEngine;
using UnityEngine.UI;

public class StackJumper : MonoBehaviour
{

    public MissionText mission;
    public ObjectiveTrigger firstTrigger;
    Control copter;

    void Start()
    {
        copter = FindObjectOfType<Control>();
        mission.missionText.text = "Fly to each stack in turn\nand then return to the starting point.";
        mission.onClick.AddListener(delegate(MissionText missionText)
        {
            StartMission(missionText);

        });
    }

    void StartMission(MissionText missionText)
    {
        missionText.gameObject.SetActive(false);
        copter.enabled = true;
        firstTrigger.pending = true;
    }
}
