/*
 * Shows the auto launch and auto land mission text; when it is clicked, hides it, enables the
 * scene's Control component and marks the first objective trigger as pending.
 */
using UnityEngine.UI;
using UnityEngine;

public class Challenge_01 : MonoBehaviour
{
    public MissionText mission;
	public ObjectiveTrigger firstTrigger;
    Control copter;

    void Start()
    {
        copter = GameObject.FindObjectOfType<Control>();
        mission.missionText.text = "AUTO LAUNCH" + "\n" + "AUTO LAND";

        mission.onClick.AddListener(missionText =>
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
