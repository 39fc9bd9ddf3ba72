/*
 * Shows the negated z rotation of angle, wrapped into 0–360 and rounded. For example, z 90 shows
 * 270.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayAngle : MonoBehaviour {
    public Text text;
    public RectTransform angle;

    void Update()
    {        
        text.text = Mathf.RoundToInt(Mathf.Repeat(-angle.localEulerAngles.z, 360)).ToString();
    }

}
