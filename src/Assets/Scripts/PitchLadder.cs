/*
 * Drives an attitude HUD each frame from the drone's inertial unit. The slider follows pitch, and
 * both the HUD parent and the roll indicator are rotated to the roll angle. The horizon line moves
 * down by height divided by 100, and each ladder rung fades with its distance from the current
 * pitch.
 */
using UnityEngine;
using UnityEngine.UI;

public class PitchLadder : MonoBehaviour
{

    public RectTransform horizonLine;
    public Transform hudCounterRotation;
    public Transform rollIndicator;

    Control controlSystem;
    Slider slider;

    public PitchAngleDisplay[] pitchLadderParts;

    float roll;

    // Use this for initialization
    void Start()
    {
        controlSystem = FindObjectOfType<Control>();
        slider = GetComponent<Slider>();
    }

    // Update is called once per frame
    void Update()
    {
        slider.value = controlSystem.inertialMeasurementUnit.GetPitchInclination();
        CounterRotateParent();
        SetHorizonLine();
        SetRollInidcator();
        CheckPitchLadderPart();
    }
   

    void CounterRotateParent()
    {

        roll = controlSystem.inertialMeasurementUnit.GetRollInclination();
        Quaternion rot = Quaternion.Euler(0, 0, roll);
        hudCounterRotation.rotation = rot;
    }

    void SetHorizonLine()
    {
        float height = controlSystem.height / 100;

        horizonLine.transform.localPosition = new Vector3(0, -height, 0);
    }

    void CheckPitchLadderPart()
    {
        foreach(var marker in pitchLadderParts)
        {
            // A rung is fully opaque when its number equals the negated slider value and fades out
            // over 25 units: slider -10 and rung 20 give |10-20|/25 = 0.4, so alpha 0.6; Lerp
            // clamps anything farther to 0.
            float posValue = (Mathf.Abs(-slider.value - marker.number) / 25);
            float val = Mathf.Lerp(1, 0, posValue);
            marker.GetComponent<CanvasGroup>().alpha = val;
        }
    }

    void SetRollInidcator()
    {
        roll = controlSystem.inertialMeasurementUnit.GetRollInclination();

        Quaternion rot = Quaternion.Euler(0, 0, roll);
        rollIndicator.rotation = rot;
    }
}
