/*
 * Sets up a free-flight mission. It plays the TX boot sound if a TXAudioController exists and
 * fills the mission panel with text. When the panel is clicked, it hides the panel, enables the
 * Control component and plays the paired sound.
 */
using UnityEngine;
using UnityEngine.Events;

public class FreeFlight : MonoBehaviour
{
  public MissionText mission;
  Control copter;

  [Multiline]
  public string text = "Have fun flying your Viper\naround the camp fire.";

  void Start()
  {
    if (FindObjectOfType<TXAudioController>() != null)
    { //Check TX
      FindObjectOfType<TXAudioController>().gSfxBootUp();
    }

    copter = FindObjectOfType<Control>();
    mission.missionText.text = text;
    mission.onClick.AddListener(new UnityAction< MissionText >((MissionText missionText) =>
    {
      StartMission(missionText);
    }));
  }
  void StartMission(MissionText missionText)
  {
    missionText.gameObject.SetActive(false);

    // The copter's Control component is enabled only here, once the mission panel has been
    // clicked.
    copter.enabled = true;

    if (FindObjectOfType<TXAudioController>() != null)
    {
      FindObjectOfType<TXAudioController>().gSfxPaired();
    }
  }
}
