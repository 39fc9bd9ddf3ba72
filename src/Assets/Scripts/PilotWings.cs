using UnityEngine;
using UnityEngine.UI;

public class PilotWings : MonoBehaviour
{

    //only shows when there is no medals

    public GameObject pilotWings;
    public Image currentImage;

    public Sprite goldImage;
    public Sprite silverImage;
    public Sprite bronzeImage;
    public Sprite blankImage;

    // Use this for initialization
    void Start()
    {
        LookForMedal();

    }

    #region Medal Data manipulation function

    //Pilot wings is saved as an int

    public static void SetPilotWings(string s, int i)
    {
        PlayerPrefs.SetInt(s + "PilotWings", i);
    }

    public static int GetPilotWings(string s)
    {
        return PlayerPrefs.GetInt(s + "PilotWings");
    }

    /// <summary>
    /// Checks the pilot wings current set medal, assignes it to the current image
    /// </summary>
    public void LookForMedal()
    {
        if (GetPilotWings(DroneSelect.selection) == 0)
        {
            pilotWings.SetActive(true);
            currentImage.sprite = blankImage;
        }
        if (GetPilotWings(DroneSelect.selection) == 1)
        {
            currentImage.sprite = bronzeImage;
        }
        if (GetPilotWings(DroneSelect.selection) == 2)
        {
            currentImage.sprite = silverImage;
        }
        if (GetPilotWings(DroneSelect.selection) == 3)
        {
            currentImage.sprite = goldImage;
        }
    }

    /// <summary>
    /// Checks the pilot wings current set medal, assignes it to the current image via a string
    /// </summary>
    public void LookForMedalWithSelectionString(string selection)
    {
        if (GetPilotWings(selection) == 0)
        {
            pilotWings.SetActive(true);
            currentImage.sprite = blankImage;
        }
        if (GetPilotWings(selection) == 1)
        {
            currentImage.sprite = bronzeImage;
        }
        if (GetPilotWings(selection) == 2)
        {
            currentImage.sprite = silverImage;
        }
        if (GetPilotWings(selection) == 3)
        {
            currentImage.sprite = goldImage;
        }
    }
    #endregion
}
