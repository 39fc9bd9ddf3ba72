/*
 * Hides the tutorial once the TutorialCompleted PlayerPrefs flag is 1 and invokes onTutorialEnded.
 * It does this in Awake if the flag is already set; otherwise SetClosed stores the flag and
 * signals, and Update hides the object on a later frame.
 */
using System;
using UnityEngine;

/// <summary>
/// Controls visibility of in-app tutorials.
/// </summary>
public class ProTutorials : MonoBehaviour 
{
    public Action onTutorialEnded;
    private bool closed;
    
    private void Awake()
    {
        if (PlayerPrefs.GetInt("TutorialCompleted") == 1)
        {
            gameObject.SetActive(false);
            closed = true;
            SignalTutorialEnded();
        }
    }

    private void Update()
    {
        // Update only acts after closed is set, so the hiding follows a SetClosed call.
        if (closed == false)
            return;

        if (PlayerPrefs.GetInt("TutorialCompleted") == 1)
        {
            closed = true;
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Completes, closes and stores tutorials.
    /// </summary>
    public void SetClosed()
    {
        closed = true;
        PlayerPrefs.SetInt("TutorialCompleted", 1);
        SignalTutorialEnded();
    }

    private void SignalTutorialEnded()
    {
        // Only handlers attached at the moment of the call are notified.
        if (onTutorialEnded != null)
        {
            onTutorialEnded();
        }
    }
}
