using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PilotsLicenceController : MonoBehaviour
{
    public Text NanoStatus;
    public Text StuntStatus;
    public Text MiniStatus;
    public Text StreamingStatus;
    public Text ProStatus;
    public Text HoverStatus;

    public Text GoldStatus;
    public Text SilverStatus;
    public Text BronzeStatus;

    public List<ChallengeData> challenges = new List<ChallengeData>();

    int amountOfChallenges;

    public Animation a1, a2, a3, a4;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(AnimateUI());

        Invoke("SetStatusText", 0.5f);
    }

    /// <summary>
    /// Set the text of all script based off of CHECKS not from variables saved in the player
    /// 
    /// So checks how many medals you got, and what drone you last selected, and then sets the current
    /// pilot wings medal for that drone
    /// </summary>
    void SetStatusText()
    {
        challenges = ChallengeLock.GetLoadedChalleneges();

        PilotWings.SetPilotWings(DroneSelect.selection, FindObjectOfType<ChallengeLock>().CheckPilotWingProcess());

        NanoStatus.text = StatusString("Nano");
        StuntStatus.text = StatusString("Stunt");
        MiniStatus.text = StatusString("MiniVideo");
        StreamingStatus.text = StatusString("WifiVideoStreaming");
        ProStatus.text = StatusString("ProVideoSeries");
        HoverStatus.text = StatusString("HoverRacer");


        amountOfChallenges = challenges.Count - 3;

        GoldStatus.text = FindObjectOfType<ChallengeLock>().GetMedalProgress(MedalType.Gold) + "/" + amountOfChallenges.ToString();
        SilverStatus.text = FindObjectOfType<ChallengeLock>().GetMedalProgress(MedalType.Silver) + "/" + amountOfChallenges.ToString();
        BronzeStatus.text = FindObjectOfType<ChallengeLock>().GetMedalProgress(MedalType.Bronze) + "/" + amountOfChallenges.ToString();

        FindObjectOfType<PilotWings>().LookForMedal();

    }

    /// <summary>
    /// Gets the pilot wings medal, and sets a string
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    string StatusString(string s)
    {
        int medal = PilotWings.GetPilotWings(s);

        string text = null;

        if (medal == 3)
        {
            text = "CERTIFIED PILOT";
        }
        if (medal == 2)
        {
            text = "ADVANCED PILOT";
        }
        if (medal == 1)
        {
            text = "INTERMEDIATE PILOT";
        }
        if (medal == 0)
        {
            text = "NOVICE PILOT";
        }

        Debug.Log("Status String " + text);
        return text;
    }

    /// <summary>
    /// Animates the board in
    /// </summary>
    /// <returns></returns>
    IEnumerator AnimateUI()
    {
        a1.gameObject.GetComponent<Image>().color = new Color(1, 1, 1, 1);
        a1.Play();
        yield return new WaitForSeconds(0.25f);
        a2.Play();
        a2.gameObject.GetComponent<Text>().color = new Color(1, 1, 1, 1);
        yield return new WaitForSeconds(.25f);
        a3.Play();
        a3.gameObject.GetComponent<Text>().color = new Color(1, 1, 1, 1);
        yield return new WaitForSeconds(.5f);
        a4.Play();
        a4.gameObject.GetComponent<Text>().color = new Color(1, 1, 1, 1);


    }

}
