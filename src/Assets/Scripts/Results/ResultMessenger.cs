/*
 * Measures a challenge's time each frame until SetFullTime stops counting, then carries the
 * results to the Results scene. Non-race challenges copy their times from the scene's Timer. Races
 * never look up a Timer and instead add frame time to fullTime while lapCount is true.
 * AddSectionTime and LoadResults mark the object DontDestroyOnLoad so it survives the scene change
 * through the Loading scene.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class ResultMessenger : MonoBehaviour
{

    public ChallengeType type;
    public List<float> sections;
    public float totalTime;
    public float gold;
    public float silver;
    public float bronze;
    public float fullTime;
    private bool count = true;
    public float sectionTime;
    public int challengeNumber;
    public int[] levelsToUnlock;

    public bool lapCount = false;

    Timer timer;
    TouchControl[] touchControl;
    PadControl padControl;

    void Start()
    {
        if (type != ChallengeType.Race)
        {
            timer = FindObjectOfType<Timer>();
        }

        padControl = FindObjectOfType<PadControl>();
    }

    void AddSection(float f)
    {
        sections.Add(f);
    }


    /// <summary>
    /// Freezes the result: disables every TouchControl and the pad control so input stops, ends
    /// counting, and takes totalTime from the Timer when one exists, otherwise from the accumulated
    /// fullTime.
    /// </summary>
    public void SetFullTime()
    {
        //Touch control
        touchControl = FindObjectsOfType<TouchControl>();

        if (touchControl != null)
        {
            for (int i = 0; i < touchControl.Length; i++)
            {
                touchControl[i].enabled = false;
            }
        }


        if (padControl != null)
        {
            padControl.enabled = false;
        }

        if (timer != null)
        {
            count = false;
            timer.timerActive = false;
            fullTime = timer.timer;
            totalTime = fullTime;
        }
        else
        {
            count = false;
            totalTime = fullTime;
        }
    }

    public void AddSectionTime()
    {
        // With a Timer present, Count overwrites sectionTime from the timer on the next frame.
        AddSection(sectionTime);
        sectionTime = 0;
        DontDestroyOnLoad(this.gameObject);
    }

    void Update()
    {
        if (count == true)
        {
            Count();
        }
    }

    public void LoadResults()
    {
        DontDestroyOnLoad(this.gameObject);

        LoadLevel.next = "Results";
        SceneManager.LoadScene("Loading");
    }

    void Count()
    {
        if (timer != null)
        {
            sectionTime = timer.timer;
        }

        // Non-race types need a Timer in the scene, because timer is read here without a check.
        if (type != ChallengeType.Race)
        {
            fullTime = timer.timer;
        }

        else
        {
            if (timer == null)
            {
                if (lapCount == true)
                {
                    // At 60 frames per second, one second with lapCount true adds 60 × 1/60 = 1 to
                    // fullTime.
                    fullTime += 1 * Time.deltaTime;
                }
            }

            else
            {
                fullTime = timer.timer;
            }
        }


    }
}
