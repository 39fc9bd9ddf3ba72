/*
 * Displays a finished challenge's result and records its reward. Start loads the saved challenge
 * list, then GetResults runs 0.1 s later, copies the run's data from a ResultMessenger and calls
 * SetUI. SetUI grades the run: for Camera challenges totalTime holds a percentage where higher is
 * better, otherwise seconds where lower is better. The medal methods run cumulatively, each
 * raising the stored reward, unlocking the next challenge and saving. SetFail sets
 * challengeFailed, which makes Update pulse the retry button and stops GoToNext from loading the
 * next challenge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine.SceneManagement;

public class ResultsController : MonoBehaviour
{

    public ChallengeType type;
    public List<float> sections;
    public float totalTime;
    public float gold;
    public float silver;
    public float bronze;
    public int[] levelsToUnlock;

    public GameObject resultsObject;
    public UnityEngine.UI.Text resultsMessage;
    public UnityEngine.UI.Text[] times;
    public UnityEngine.UI.Text totalTimeText;
    public UnityEngine.UI.Text goldTime;
    public UnityEngine.UI.Text silverTime;
    public UnityEngine.UI.Text bronzeTime;
    public GameObject[] finalResult;
    public UnityEngine.UI.Text awardText;
    public Color highlight;
    Color defaultColor;
    /// <summary>
    /// Indexed at both challengeIndex and challengeIndex + 1, so there must be an entry after the
    /// current challenge.
    /// </summary>
    public List<ChallengeData> challenges = new List<ChallengeData>();

    int challengeIndex;
    bool challengeFailed = false;

    public Color highlightColour;
    public Color unhighlightColour;
    public UnityEngine.UI.Image challenegeImage;
    public Sprite[] nextChallengeImage;
    public string[] nextChallengeName;
    public UnityEngine.UI.Text nextChallengeText;
    public UnityEngine.UI.Button nextChallengeButton;
    Color lerpedColor = Color.white;
    public string retryName;
    ResultMessenger results;


    void Start()
    {
        challenges = ChallengeLock.GetLoadedChalleneges();
        results = FindObjectOfType<ResultMessenger>();
        // GetResults indexes challenges, so it has to run after the list is loaded on the line
        // above.
        Invoke("GetResults", 0.1f);
    }

    void Update()
    {
        if (challengeFailed == true)
        {

            // Find returns null when no active object is named TryButton, so that object must
            // exist whenever challengeFailed is true.
            UnityEngine.UI.Image image = GameObject.Find("TryButton").GetComponent<UnityEngine.UI.Image>();
            // PingPong(Time.time, 0.5) rises from 0 to 0.5 and falls back over one second, so the
            // colour only reaches halfway to highlightColour; at 0.25 s it is a quarter of the way
            // there.
            lerpedColor = Color.Lerp(Color.white, highlightColour, Mathf.PingPong(Time.time, 0.5f));
            image.color = lerpedColor;

        }
    }

    void GetResults()
    {
        // When no messenger is found, the values already set on the fields are kept, so the scene
        // can be run on its own.
        ResultMessenger results = FindObjectOfType<ResultMessenger>();

        //chreck if it is null, for testing purposes
        if (results != null)
        {
            type = results.type;
            sections = results.sections;
            totalTime = results.totalTime;
            gold = results.gold;
            silver = results.silver;
            bronze = results.bronze;
            challengeIndex = results.challengeNumber;
            Debug.Log("SET CHALLENGE NUMBER AS : " + results.challengeNumber);
            levelsToUnlock = results.levelsToUnlock;
        }

        // SetUI reads type and the medal thresholds, so it has to come after they are copied
        // above.
        SetUI();

        // For retry button
        retryName = challenges[challengeIndex].name;
        // levelsToUnlock[0] indexes both the sprite and the name arrays, so it must be valid for
        // each of them.
        challenegeImage.sprite = nextChallengeImage[levelsToUnlock[0]];
        nextChallengeText.text = nextChallengeName[levelsToUnlock[0]];

        if (results != null)
        {
            Destroy(results.gameObject);
        }
        Debug.Log("Challenge Number Display!!!!:" + challengeIndex);
    }

    void SetUI()
    {
        // Set before grading, so the challenge counts as complete even when it fails.
        challenges[challengeIndex].isComplete = true;

        if (type != ChallengeType.Camera)
        {
            StartCoroutine(CountDisplaySeconds(totalTimeText, totalTime, " sec"));
            goldTime.text = gold.ToString() + "sec";
            silverTime.text = silver.ToString() + "sec";
            bronzeTime.text = bronze.ToString() + "sec";

            // Checks run in sequence rather than as else-if. With bronze 60, silver 45, gold 30
            // and a time of 40, SetBronze and then SetSilver run, leaving a reward of 2.
            if (totalTime > bronze)
            {
                SetFail();
            }

            if (totalTime <= bronze)
            {
                SetBronze();
            }

            if (totalTime <= silver)
            {
                SetSilver();
            }

            if (totalTime <= gold)
            {
                SetGold();
            }
        }
        else
        {
            // The heading is the Text on the parent of the counter text.
            totalTimeText.transform.parent.GetComponent<UnityEngine.UI.Text>().text = "YOUR AVERAGE WAS";
            // The cast truncates for display, so an average of 87.9 counts up to 87.
            StartCoroutine(CountDisplayPercentage(totalTimeText, (int)totalTime, "%"));
            goldTime.text = gold.ToString() + "%";
            silverTime.text = silver.ToString() + "%";
            bronzeTime.text = bronze.ToString() + "%";

            // Thresholds are reversed here: with bronze 50, silver 70, gold 90 and an average of
            // 75, bronze and silver are awarded.
            if (totalTime < bronze)
            {
                SetFail();
            }

            if (totalTime >= bronze)
            {
                SetBronze();
            }

            if (totalTime >= silver)
            {
                SetSilver();
            }

            if (totalTime >= gold)
            {
                SetGold();
            }
        }

        // Saves on every path, including a failure, so the completed flag persists.
        ChallengeLock.SaveResults(challenges);
    }

    void SetBronze()
    {
        // The reward only ever rises: a stored 3 stays 3, while a stored 0 becomes 1.
        if (challenges[challengeIndex].rewardNumber <= 1)
        {
            challenges[challengeIndex].rewardNumber = 1;
        }

        challenges[challengeIndex + 1].unlocked = true;
        Debug.Log("UNLOCKED!!! " + challenges[challengeIndex + 1].name);

        // pass the challenges back to the challenge lock
        FindObjectOfType<ChallengeLock>().challenges = challenges;

        ChallengeLock.SaveResults(challenges);

        // Pilot wings are recomputed from ChallengeLock after it receives the updated list.
        PilotWings.SetPilotWings(DroneSelect.selection, FindObjectOfType<ChallengeLock>().CheckPilotWingProcess());
    }

    void SetSilver()
    {
        if (challenges[challengeIndex].rewardNumber <= 2)
        {
            challenges[challengeIndex].rewardNumber = 2;
        }

        challenges[challengeIndex + 1].unlocked = true;
        Debug.Log("UNLOCKED!!! " + challenges[challengeIndex + 1].name);

        // pass the challenges back to the challenge lock
        FindObjectOfType<ChallengeLock>().challenges = challenges;

        ChallengeLock.SaveResults(challenges);

        PilotWings.SetPilotWings(DroneSelect.selection, FindObjectOfType<ChallengeLock>().CheckPilotWingProcess());
    }

    void SetGold()
    {
        if (challenges[challengeIndex].rewardNumber <= 3)
        {
            challenges[challengeIndex].rewardNumber = 3;
        }

        challenges[challengeIndex + 1].unlocked = true;
        Debug.Log("UNLOCKED!!! " + challenges[challengeIndex + 1].name);

        // pass the challenges back to the challenge lock
        FindObjectOfType<ChallengeLock>().challenges = challenges;

        ChallengeLock.SaveResults(challenges);

        PilotWings.SetPilotWings(DroneSelect.selection, FindObjectOfType<ChallengeLock>().CheckPilotWingProcess());
    }

    void SetFail()
    {
        if (results != null)
        {
            Destroy(results.gameObject);
        }
        resultsMessage.text = "CHALLENGE FAILED!";
        challengeFailed = true;

        // disable the next challenge button
        nextChallengeButton.interactable = false;
    }

    public void NextChallenge()
    {
        // The scene change happens 0.1 s after the button is pressed.
        Invoke("GoToNext", 0.1f);
    }

    void GoToNext()
    {
        if (challengeFailed == false)
        {
            // The Loading scene reads LoadLevel.next to find which scene to open.
            LoadLevel.next = challenges[challengeIndex + 1].name;
            ChallengeLock.SaveResults(challenges);

            if (IsVideoDrone() == false)
            {
                // Non-video drones go to PilotsLicence after index 23, and video drones after
                // index 29.
                if (challengeIndex == 23)
                {
                    LoadLevel.next = "PilotsLicence";
                }
            }
            else //challenge includes a video
            {
                if (challengeIndex == 29)
                {
                    LoadLevel.next = "PilotsLicence";
                }

            }


            SceneManager.LoadScene("Loading");
        }

    }

    /// <summary>
    /// Each frame adds value * deltaTime, so the count takes about one second whatever the value
    /// is. A dot becomes a colon, so 40.50 shows as "40:50 sec".
    /// </summary>
    IEnumerator CountDisplaySeconds(UnityEngine.UI.Text text, float value, string s)
    {
        float i = 0;
        while (i <= value)
        {
            string display = i.ToString("N2") + s;
            text.text = display.Replace(".", ":");
            i += 1 * Time.deltaTime * value;

            // Each medal time dims once the running count passes it.
            if (i > gold)
            {
                goldTime.color = unhighlightColour;
            }

            if (i > silver)
            {
                silverTime.color = unhighlightColour;
            }

            if (i > bronze)
            {
                bronzeTime.color = unhighlightColour;
            }

            yield return 0;
        }

        string displayFinished = value.ToString("N2") + s;
        text.text = displayFinished.Replace(".", ":");
        resultsObject.SetActive(true);

        // After a 0.5 s pause, badges appear using the same cascade: index 3 for a fail, and 0, 1
        // and 2 for bronze, silver and gold. A gold result therefore shows all three medal badges.
        yield return new WaitForSeconds(0.5f);
        if (totalTime > bronze)
        {
            finalResult[3].SetActive(true);
            // show try again
        }

        if (totalTime <= bronze)
        {
            finalResult[0].SetActive(true);
        }

        if (totalTime <= silver)
        {
            finalResult[1].SetActive(true);
        }

        if (totalTime <= gold)
        {
            finalResult[2].SetActive(true);
        }



    }

    IEnumerator CountDisplayPercentage(UnityEngine.UI.Text text, float value, string s)
    {
        int i = 0;
        while (i <= value)
        {
            // Steps by at least 1 per frame. With value 80 and deltaTime 0.016 the step is 1.28,
            // truncated to 1, which takes 80 frames. Min keeps the shown number from passing
            // value.
            i += (int)Mathf.Max(value * Time.deltaTime, 1);
            text.text = Mathf.Min(i, value).ToString();

            // These checks test the final value rather than the running count, so missed medals
            // dim on the first frame.
            if (value < gold)
            {
                goldTime.color = unhighlightColour;
            }

            if (value < silver)
            {
                silverTime.color = unhighlightColour;
            }

            if (value < bronze)
            {
                bronzeTime.color = unhighlightColour;
            }

            yield return 0;
        }

        resultsObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        if (totalTime < bronze)
        {
            finalResult[3].SetActive(true);
            // show try again
        }

        if (totalTime >= bronze)
        {
            finalResult[0].SetActive(true);
        }

        if (totalTime >= silver)
        {
            finalResult[1].SetActive(true);
        }

        if (totalTime >= gold)
        {
            finalResult[2].SetActive(true);
        }



    }

    /// <summary>
    /// Returns true for only three selections; GoToNext uses it to choose the index after which
    /// PilotsLicence loads.
    /// </summary>
    bool IsVideoDrone()
    {
        if (DroneSelect.selection == "MiniVideo")
        {

            return true;
        }

        else if (DroneSelect.selection == "WifiVideoStreaming")
        {
            return true;
        }

        else if (DroneSelect.selection == "ProVideoSeries")
        {
            return true;
        }

        return false;
    }
}
