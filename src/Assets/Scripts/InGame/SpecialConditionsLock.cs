/*
 * At start, if the selected drone is one of three names, challenges 18 to 22 are force-locked and
 * every PopUpWindow in the scene is marked locked. PopUp shows a popup object for a set number of
 * seconds.
 */
using UnityEngine;
using System.Collections;

public class SpecialConditionsLock : MonoBehaviour
{

    public PopUpWindow[] popUpWindow;
    public GameObject popUp;
    public float seconds;

    void Start()
    {
        popUpWindow = FindObjectsOfType<PopUpWindow>();
        ChallengeLock challengeLock = FindObjectOfType<ChallengeLock>();

        if (DroneSelect.selection == "HoverRacer" || DroneSelect.selection == "Nano" || DroneSelect.selection == "Stunt")
        {
            challengeLock.ForceLock(18);
            challengeLock.ForceLock(19);
            challengeLock.ForceLock(20);
            challengeLock.ForceLock(21);
            challengeLock.ForceLock(22);

            foreach (PopUpWindow p in popUpWindow)
            {
                p.locked = true;
            }
        }
    }

    public void PopUp()
    {
        // Each call starts a separate coroutine, and each one hides the popup when its own wait
        // ends.
        StartCoroutine (OpenPopUp());
    }


    IEnumerator OpenPopUp()
    {
        popUp.SetActive(true);

        yield return new WaitForSeconds(seconds);

        popUp.SetActive(false);
    }
}
