using UnityEngine;
using UnityEngine.UI;

// One line of the HUD objective list: its text, and an image shown once it is the current objective.
public class MissionObjective : MonoBehaviour
{
    public Text text;
    public Image image;
    public Color doneColour = new Color(0.478f, 0.756f, 0.262f, 1);

    public void SetDone(bool done)
    {
        image.color = done ? doneColour : Color.white;
    }

    public void EnableImage()
    {
        image.enabled = true;
    }
}
