/*
 * Shows the angle from minAngle to maxAngle in degrees, wrapped into 0–360. For example, min 300
 * and max 20 give 80.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayRange : MonoBehaviour
{

    public Text text;
    public RectTransform minAngle;
    public RectTransform maxAngle;

    void Update()
    {        
        text.text = Mathf.RoundToInt(Mathf.Repeat(maxAngle.localEulerAngles.z - minAngle.localEulerAngles.z, 360)).ToString();
    }

}
