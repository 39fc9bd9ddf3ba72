using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VR;

public class HeadlessModeIcon : MonoBehaviour
{
    public Image image;                 //Access to the image on the Airframe icon
    public Color inactiveColour;        //colour to change to false
    public Color activeColour;          //colour to change to is true

    JSONInstance jsonManager;
    float flashTimer;
    bool waitingForState;

    //Start is called before the first frame update
    void Start()
    {
        jsonManager = JSONInstance.GetInstance();
        flashTimer = 0.0f;
    }

    //Update is called once per frame
    void Update()
    {
        if (flashTimer > 0.0f)
        {
            if (jsonManager.Telemetry_HeadfreeMode == waitingForState )
            {
                flashTimer = 0.0f;
            }
            else
            {
                flashTimer -= Time.deltaTime;
            }
        }

        Color colour;
        if (flashTimer > 0.0f)
        {
            if ( Mathf.RoundToInt( flashTimer*10) % 2 == 0)
            { 
                colour = activeColour;
            }
            else
            {
                colour = inactiveColour;
            }
        }
        else if (jsonManager.Telemetry_HeadfreeMode == true)
        {
            colour = activeColour;
        }
        else
        {
            colour = inactiveColour;
        }

        //Change colour of image but changing color opacity
        image.color = colour;
    }

    public void HandleButtonPressed()
    {
        flashTimer = 2.0f;
        waitingForState = !jsonManager.Telemetry_HeadfreeMode;
    }
}
