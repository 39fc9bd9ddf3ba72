/*
 * Keeps the per-drone list of challenge records, reads and writes it as a binary file under the
 * persistent data path, and turns each record's reward and unlocked flags into sprites, colours
 * and button lock states. Start picks the file name from the selected drone. Outside the Results
 * and PilotsLicence scenes it trims the list for non-video drones. It then writes the list if no
 * file exists yet and loads it back. Load replaces the list when the file exists and pushes lock
 * states to the selector buttons. The static file name is shared with the static
 * GetLoadedChalleneges and SaveResults, so those read and write the file of whichever drone Start
 * last set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class ChallengeLock : MonoBehaviour
{
    string challenge = "Challenge";

    public List<ChallengeData> challenges = new List<ChallengeData>();
    /// <summary>
    /// Set in Start to the same list object as challenges, taken before Load replaces challenges;
    /// OverwriteData writes this list back as the fresh data.
    /// </summary>
    private List<ChallengeData> defaultChallenges = new List<ChallengeData>();

    List<ChallengeData> nonVideoChallenges = new List<ChallengeData>();
    List<ChallengeData> videoChallenges = new List<ChallengeData>();

    public int[] challengeNum;

    public Sprite gold;
    public Sprite silver;
    public Sprite bronze;

    public Color goldColor;
    public Color silverColor;
    public Color bronzeColor;

    public Color activeColor;

    public Color lockedColour;

    public Sprite notCompleted;
    public UnityEngine.UI.Image challengeRewardImage;

    /// <summary>
    /// Index of the challenge last clicked; ChallengeSelectButton sets it on every click, locked or
    /// not.
    /// </summary>
    public static int currentChallenge;

    /// <summary>
    /// Static so the static load and save helpers use the same path; set only in Start, from the
    /// drone selection.
    /// </summary>
    public static string fileName;

	void Start()
    {
        Debug.Log("ChallengeLOCK STARTS");
        fileName = this.GetName();

        // In these two scenes the saved list is read straight away and not trimmed; elsewhere the
        // inspector list is first trimmed to match the drone type.
        if (SceneManager.GetActiveScene().name == "Results" || SceneManager.GetActiveScene().name == "PilotsLicence")
        {
            Load();
        }
        else
        {
            SetVideoChallenges();
        }
                    

       // Plain reference assignment, so both fields share one list until Load assigns a new one.
       defaultChallenges = challenges;

        // On the first run for a drone the current list is written out, so the Load below finds a
        // file either way.
        if (!File.Exists(Application.persistentDataPath + fileName))
        {
            Save();
        }

        Load();  
	}

    public void UnlockChallenge(int i)
    {
        
        Save();
    }

    public void CheckLocked(int i)
    {
        if (SceneManager.GetActiveScene().name == "SelectChallenge")
        {
            // Buttons come from the ChallengeSelector on the same object; i must be a valid index
            // into both challenges and this array.
            ChallengeSelectButton[] button = this.gameObject.GetComponent<ChallengeSelector>().buttons;

            if (challenges[i].unlocked == true)
            {
                if (button != null && button[i] != null)
                {
                    button[i].locked = false;
                }
            }
            else
            {
                if (button != null && button[i] != null)
                {
                    button[i].locked = true;
                }
            }
        }
    }

    public void UnlockAll()
    {
    }

    public void CheckReward(int i)
    {
        // Reward values outside 0 to 3 leave the current sprite as it is.
        if (challenges[i].rewardNumber == 0)
        {
            challengeRewardImage.sprite = notCompleted;
        }
        if (challenges[i].rewardNumber == 1)
        {
            challengeRewardImage.sprite = bronze;
        }
        if (challenges[i].rewardNumber == 2)
        {
            challengeRewardImage.sprite = silver;
        }
        if (challenges[i].rewardNumber == 3)
        {
            challengeRewardImage.sprite = gold;
        }

        Debug.Log("Setting reward: " + challenges[i].name);
    }

    public void Save()
    {
        Debug.Log("Saved: " + Application.persistentDataPath + fileName );
        BinaryFormatter bf = new BinaryFormatter();
        // File.Create truncates an existing file, so the whole list is rewritten on each save.
        FileStream file = File.Create(Application.persistentDataPath + fileName);
        bf.Serialize(file, challenges);
        file.Close();
    }

    public void Load()
    {
        if (File.Exists(Application.persistentDataPath + fileName))
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(Application.persistentDataPath + fileName, FileMode.Open);
            // Replaces the list object; defaultChallenges still refers to the list from before the
            // load.
            challenges = (List<ChallengeData>)bf.Deserialize(file);
            file.Close();
        }

        Debug.Log("ChallengeLock.cs Loaded: " + Application.persistentDataPath + fileName + " Count: " + challenges.Count.ToString());

        for (int i = 0; i < challenges.Count; i++)
        {
            CheckLocked(i);
            
        }
    }

    /// <summary>
    /// Reads the file named by the static fileName without touching any instance; returns an empty
    /// list when the file is missing.
    /// </summary>
    public static List<ChallengeData> GetLoadedChalleneges()
    {
        List<ChallengeData> c = new List<ChallengeData>();

        if (File.Exists(Application.persistentDataPath + fileName))
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Open(Application.persistentDataPath + fileName, FileMode.Open);
            c = (List<ChallengeData>)bf.Deserialize(file);
            file.Close();
        }

        return c;
    }

    /// <summary>
    /// Overwrites the current drone's file with the given list.
    /// </summary>
    public static void SaveResults(List<ChallengeData> c)
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + fileName);
        bf.Serialize(file, c);
        file.Close();
        Debug.Log("SAVED: " + c + " " + fileName);
    }

    public void OverwriteData()
    {
        // Writes the list captured in Start, makes it current, saves it again through Save, then
        // refreshes the button locks.
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + fileName);
        bf.Serialize(file, defaultChallenges);
        file.Close();
        challenges = defaultChallenges;
        Save();

        for (int i = 0; i < challenges.Count; i++)
        {
            CheckLocked(i);
        }
    }

    public Color RewardColour(int i)
    {
        // Any reward value other than 0 to 3 stays white.
        Color c = Color.white;

        if (challenges[i].rewardNumber == 0)
        {
            c = activeColor;
        }

        if (challenges[i].rewardNumber == 1)
        {
            c = bronzeColor;
        }
        if (challenges[i].rewardNumber == 2)
        {
            c = silverColor;
        }
        if (challenges[i].rewardNumber == 3)
        {
            c = goldColor;
        }

        // Locked overrides the reward colour: a challenge with reward 3 that is locked still gets
        // lockedColour.
        if(!challenges[i].unlocked)
        {
            c = lockedColour;
        }

        return c;
    }

    public void ForceLock(int i)
    {
        challenges[i].unlocked = false;
    }

    string GetName()
    {
        Debug.Log("GETTING NAME FOR FILE");

        string s = string.Empty;

        // Every check runs, so the last matching one wins; a selection matching none leaves s
        // empty.
        if (DroneSelect.selection == "Nano")
        {
            s = "/NanoChallenges.sim";
        }
        
        if (DroneSelect.selection == "Stunt")
        {
            s = "/StuntChallenges.sim";
        }
        if (DroneSelect.selection == "HoverRacer")
        {
            s = "/HoverChallenges.sim";
        }     

        if (DroneSelect.selection == "MiniVideo")
        {
            s = "/MiniVideoChallenges.sim";
        }
        if (DroneSelect.selection == "WifiVideoStreaming")
        {
            s = "/WifiStreamingChallenges.sim";
        }
        if (DroneSelect.selection == "ProVideoSeries")
        {
            s = "/ProVideoChallenges.sim";
        }

        return s;
    }

    void SetVideoChallenges()
    {
        Debug.Log("SELECT DRONE: " + DroneSelect.selection);
        // MiniVideo, WifiVideoStreaming and ProVideoSeries contain "Video" and keep the full list.
        if (DroneSelect.selection.Contains("Video"))
        {
            videoChallenges = challenges;
        }
        else
        {
            // Each RemoveAt(24) shifts the rest down, so six calls drop the entries originally at
            // indices 24 to 29. The list needs at least 30 entries, or this throws
            // ArgumentOutOfRangeException.
            challenges.RemoveAt(24);
            challenges.RemoveAt(24);
            challenges.RemoveAt(24);
            challenges.RemoveAt(24);
            challenges.RemoveAt(24);
            challenges.RemoveAt(24);
            nonVideoChallenges = challenges;
        }
    }

    /// <summary>
    /// Returns the lowest reward among challenges whose names lack "Free Flight ", or 3 when there
    /// are none.
    /// </summary>
    public int CheckPilotWingProcess()
    {
        int reward = 3;

        List<int> myNumbers = new List<int>();

        for (int i = 0; i < challenges.Count; i++)
        {
            if (!challenges[i].name.Contains("Free Flight "))
            {
                myNumbers.Add(challenges[i].rewardNumber);
            }
        }

        myNumbers.Sort();

        for (int i = 0; i < myNumbers.Count; i++)
        {
            Debug.Log("Number Orderer " + myNumbers[i]);
        }

        // Because the list is sorted ascending, only the first value below 4 passes the test and
        // sets reward; every later value is equal or larger. Example: rewards 2, 3, 1 sort to 1,
        // 2, 3, giving 1.
        int previouscount = 4;
        foreach (int i in myNumbers)
        {
            if (i < previouscount)
            {
                if (i == 3)
                {
                    reward = 3;
                }
                if (i == 2)
                {
                    reward = 2;
                }
                if (i == 1)
                {
                    reward = 1;
                }
                if (i == 0)
                {
                    reward = 0;
                }
                previouscount = i;

                Debug.Log("PreviousCount -:- " + previouscount);
            }
        }

        return reward;
    }

    /// <summary>
    /// True when every challenge is unlocked, including for an empty list.
    /// </summary>
    bool AllChallengesUnlocked()
    {
        bool c = true;

        for (int i = 0; i < challenges.Count; i++)
        {
            if (challenges[i].unlocked == false)
            {
                c = false;
            }
        }

        return c;
    }

    /// <summary>
    /// Counts the challenges with rewardNumber 3, 2, 1 or 0 for Gold, Silver, Bronze and None
    /// respectively; each list gathers one entry per match.
    /// </summary>
    public int GetMedalProgress(MedalType m)
    {
        List<int> goldCount = new List<int>();
        List<int> silverCount = new List<int>();
        List<int> bronzeCount = new List<int>();
        List<int> noneCount = new List<int>();

        int count = 0;

        for (int i = 0; i < challenges.Count; i++)
        {
            if(challenges[i].rewardNumber == 3)
            {
                goldCount.Add(1);
            }
            if (challenges[i].rewardNumber == 2)
            {
                silverCount.Add(1);
            }
            if (challenges[i].rewardNumber == 1)
            {
                bronzeCount.Add(1);
            }
            if (challenges[i].rewardNumber == 0)
            {
                noneCount.Add(1);
            }
        }

        if(m == MedalType.Gold)
        {
            count = goldCount.Count;
        }
        if (m == MedalType.Silver)
        {
            count = silverCount.Count;
        }
        if (m == MedalType.Bronze)
        {
            count = bronzeCount.Count;
        }
        if (m == MedalType.None)
        {
            count = noneCount.Count;
        }

        return count;

    }

    public string GetCurrentChallenge(int i)
    {
        string currentChallengeName = string.Empty;

        // Scans the whole list, so the name returned is the last unlocked, incomplete challenge in
        // list order, or empty if there is none.
        for (i = 0; i < challenges.Count; i++)
        {
            if(challenges[i].unlocked && challenges[i].isComplete == false)
            {
                currentChallengeName = challenges[i].name;
            }
        }

        return currentChallengeName;
    }
}
