/*
 * Geofence radius control driven by a slider whose value is in tens of feet. The text shows feet
 * (value times 10) or metres (value times 3.048, rounded), chosen by the static IsInFeet flag, and
 * Update redraws the text when that flag changes. SetGeofence toggles the edit panel, disabling
 * map dragging while it is open and showing the full-screen map on opening. SetInteractable can
 * disable the button and close the panel.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GeofenceRadiusSetting : MonoBehaviour, IFenceRadiusSetting
{
    public static bool IsInFeet = true;
    public TextMeshProUGUI text;
    public Slider slider;
    public GameObject control;
    public Button button;
    public OnlineMaps fullScreenMapApi;

    public OnlineMapsUIRawImageControl mapControls;

	public MavlinkFlightComms mavlinkFlightComms;

    private bool updatedDisplayIsInFeet;
    private JSONInstance jsonManager;
    private InflightMapController mapController;

    [Header("DEBUG")]
    public bool gartarixDebug = false;

    void Awake()
    {
        jsonManager = JSONInstance.GetInstance();
        mapController = FindObjectOfType<InflightMapController>();
    }

    public void UpdateValue(float value)
    {
        // Values below 10 raise the slider to 10, a 100 ft minimum; the text is then built from
        // slider.value rather than the argument.
        if (value < 10)
        {
            slider.value = 10;
        }

        float sliderValue = slider.value;
        string textValue;

        if (IsInFeet)
        {
            textValue = String.Format("{0}ft", sliderValue * 10);
        }
        else
        {
            // For example, 15 gives 150 ft, or 45.72 m, which rounds to 46 m.
            textValue = String.Format("{0}m", Mathf.RoundToInt(sliderValue * 3.048f));
        }

        text.text = textValue;
        // Records which unit was drawn, so Update redraws only after IsInFeet changes.
        updatedDisplayIsInFeet = IsInFeet;
    }

    private void ActivateGeofenceInterface(bool setActive)
    {
        // The map cannot be dragged while the fence panel is open.
        mapControls.allowUserControl = !setActive;
        control.SetActive(setActive);
    }

    public void SetGeofence()
    {
        if (!gartarixDebug)
        {
            bool setActive = control.activeSelf;
            setActive = !setActive;
            ActivateGeofenceInterface(setActive);

            if (setActive)
            {
                mapController.ShowFullScreenMapView();
            }
        }
        else
        {
            // Debug mode always opens the panel and ignores SetInteractable.
            ActivateGeofenceInterface(true);
        }
    }

    public void SetInteractable(bool isInteractable)
    {
        if (!gartarixDebug)
        {
            button.interactable = isInteractable;

            if (!isInteractable)
            {
                ActivateGeofenceInterface(false);
            }
        }
    }

    public void SetValue(int radiusInTensOfFeet)
    {
        slider.value = radiusInTensOfFeet;
    }

    public int GetValue()
    {
        return (int)slider.value;
    }

    void Update()
    {
        if (IsInFeet != updatedDisplayIsInFeet)
        {
            UpdateValue(slider.value);
        }
    }
}
