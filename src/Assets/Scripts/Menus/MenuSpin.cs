using UnityEngine;

// Turns a menu drone slowly about its up axis, except in the menu's manual mode.
public class MenuSpin : MonoBehaviour
{
    public float speed = 20;

    Quaternion startRotation;
    SwipeSelect swipeSelect;

    void Awake()
    {
        startRotation = transform.localRotation;
    }

    void Start()
    {
        swipeSelect = FindObjectOfType<SwipeSelect>();
    }

    void Update()
    {
        if (swipeSelect == null || !swipeSelect.manualMode)
        {
            transform.Rotate(Vector3.up * speed * Time.deltaTime);
        }
    }

    public void ResetDroneSpin()
    {
        transform.localRotation = startRotation;
    }
}
