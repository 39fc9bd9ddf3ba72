/*
 * Builds a Unity challenge-selection menu. On Start it clones each prefab in `buttons` under this
 * object, adds a spacer after every slot, routes clicks to Select, and preselects a button. Select
 * fills the preview image, title and medal-time texts from the chosen button and stores its level
 * in the static levelName. Because levelName and NextLevelName are static, they outlive scene
 * loads, so a later visit can preselect the following challenge. DoLoadLevel fades out, waits one
 * second, passes levelName to LoadLevel.next and loads the Loading scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class ChallengeSelector : MonoBehaviour
{
    public string currentChallenge = string.Empty;
    public ChallengeSelectButton[] buttons;
    public Image challengePreviewWindow;
    public Text title;
    public Text challenge;
    /// <summary>
    /// Static, so every selector shares it; Delay reads it when the level is loaded.
    /// </summary>
    public static string levelName = "PlainLevel";
    public RectTransform spacer;

    AudioSource audio;

    FadeInOut fade;

    public Text bronze;
    public Text silver;
    public Text gold;

    public GameObject challengeInfo;
    public Text freeFlight;
    public Text challenges;

    public Color white;
    public Color grey;

    ChallengeLock challengeLock;
    ChallengeSelector[] challengeSelector;

    public bool setNextButton;
    /// <summary>
    /// Written only in Select when setNextButton is true; it is null when the selected challenge is
    /// the last slot or the next slot is empty.
    /// </summary>
    static string NextLevelName;

    void Start()
    {
        audio = this.gameObject.GetComponent<AudioSource>();
        fade = GameObject.FindObjectOfType<FadeInOut>();
        challengeLock = GameObject.FindObjectOfType<ChallengeLock>();
        challengeSelector = GameObject.FindObjectsOfType<ChallengeSelector>();

        if (DroneSelect.selection != "MiniVideo" && DroneSelect.selection != "WifiVideoStreaming" && DroneSelect.selection != "ProVideoSeries")
        {
            Debug.Log(DroneSelect.selection);

            // For drones other than the three named, slots 24 to 29 are cleared, so an array
            // longer than 24 must hold at least 30 entries.
            if (buttons.Length > 24)
            {
                buttons[24] = null;
                buttons[25] = null;
                buttons[26] = null;
                buttons[27] = null;
                buttons[28] = null;
                buttons[29] = null;
            }
        }

        ChallengeSelectButton selectButton = null;
        foreach (ChallengeSelectButton s in buttons)
        {
            if (s != null)
            {
                ChallengeSelectButton c = GameObject.Instantiate(s);
                c.transform.SetParent(this.transform);
                c.transform.localScale = Vector3.one;

                if (!string.IsNullOrEmpty(c.title))
                {
                    // Only buttons with a title respond to clicks; untitled clones are shown but
                    // cannot be selected.
                    c.onClick.AddListener(challengeButton =>
                    {
                        Select(challengeButton);
                    });
                }

                // Every selector's currentChallenge is overwritten for each clone, so the last
                // non-null button decides the final value.
                foreach(ChallengeSelector cS in challengeSelector)
                {
                    cS.currentChallenge = challengeLock.GetCurrentChallenge(c.challengeNumber);
                }

                // The first clone whose level matches the recorded next level is preselected.
                if (selectButton == null && c.levelName == NextLevelName)
                {
                    selectButton = c;
                }

                // With no recorded next level, the PlainLevel clone is chosen, and a later match
                // replaces an earlier one.
                if (string.IsNullOrEmpty(NextLevelName) && c.levelName == "PlainLevel")
                {
                    selectButton = c;
                }
            }

            // Runs for null slots too, so the spacing stays the same when entries are removed.
            AddSpace();
        }

        if (selectButton != null)
        {
            selectButton.SplitText();
            Select(selectButton);
        }

    }

    void Update()
    {
        if(Input.GetButtonUp("Cancel"))
        {
            SelectDrone();
        }
    }

    internal void Select(ChallengeSelectButton selected)
    {
        ChallengeSelectButton[] allButtons = GameObject.FindObjectsOfType<ChallengeSelectButton>();

        foreach (ChallengeSelectButton b in allButtons)
        {
            b.SetSelected(false);
        }

        challengePreviewWindow.sprite = selected.thumbnail;
        title.text = selected.title.ToUpper();
        challenge.text = selected.challengeNumberText.ToUpper();

        bronze.text = selected.bronzeTime.ToString() + "sec.";
        silver.text = selected.silverTime.ToString() + "sec.";
        gold.text = selected.goldTime.ToString() + "sec.";

        levelName = selected.levelName;

        if (setNextButton)
        {
            // challengeNumber is used as an index into buttons; for example, challenge 3 reads
            // buttons[4].
            int next = selected.challengeNumber + 1;
            NextLevelName = next < buttons.Length && buttons[next] != null ? buttons[next].levelName : null;
            Debug.Log("OI YO! HELLO!### " + NextLevelName);
        }

        // These three levels are treated as free flight, so the medal-time panel is hidden.
        if (selected.levelName == "CabinInTheWoods" || selected.levelName == "CreepyCastle_FF" || selected.levelName == "PlainLevel")
        {
            challengeInfo.SetActive(false);
            freeFlight.color = white;
            challenges.color = grey;
        }
        else
        {
            challengeInfo.SetActive(true);
            challenges.color = white;
            freeFlight.color = grey;
            selected.ResetIconColour();
        }

        // Highlights the selected button and, when setNextButton is true, the next level's button.
        // The sound restarts once for each child button.
        ChallengeSelectButton[] selectionButton = this.gameObject.GetComponentsInChildren<ChallengeSelectButton>();
        foreach (ChallengeSelectButton button in selectionButton)
        {
            button.SetSelected(button == selected || (setNextButton && button.levelName == NextLevelName));
            audio.Play();
        }
    }

    void AddSpace()
    {
        RectTransform s = GameObject.Instantiate(spacer);
        s.name = "Space";
        s.SetParent(this.transform);
    }

    public void SelectDrone()
    {
        SceneManager.LoadScene("SelectViper");
    }

    public void DoLoadLevel()
    {
        // The fade starts before the one-second wait, so it plays during the delay.
        fade.fadeOut = true;
        audio.Play();
        StartCoroutine(Delay());
    }

    IEnumerator Delay()
    {
        yield return new WaitForSeconds(1);
        LoadLevel.next = levelName;
        SceneManager.LoadScene("Loading");
    }
}
