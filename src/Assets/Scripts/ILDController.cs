using UnityEngine;
using UnityEngine.UI;

public class ILDController : MonoBehaviour
{
    public RectTransform leftEye;
    public RectTransform rightEye;

    public Slider ild;
    
    private float leftX;    //Default page pos Left
    private float rightX;   //Default page pos Right

    // Use this for initialization
    void Start ()
    {
        leftX = leftEye.anchoredPosition.x;
        rightX = rightEye.anchoredPosition.x;

        ild.value = 0;
    }

    // Update is called once per frame
    void Update ()
    {
        leftEye.anchoredPosition = new Vector2(leftX - ild.value, leftEye.anchoredPosition.y);  //Because the calibration is in reverse mode
        rightEye.anchoredPosition = new Vector2(rightX + ild.value, rightEye.anchoredPosition.y);
    }
}
