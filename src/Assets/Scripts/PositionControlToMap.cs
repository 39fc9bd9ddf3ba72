using UnityEngine;
using UnityEngine.UI;

public class PositionControlToMap : MonoBehaviour
{
    public InflightMapController flightMapControl;
    public MavlinkFlightComms mavlinkComms;
    public OnlineMapsControlBase mapControl;
    public OnlineMaps mapApi;
    public GameObject displayGameObject;

    public float mapSize = 2048f;

    public Slider sliderToCopyFrom;
    public Slider sliderToCopyTo;

    public GameObject alternativeControl;

    // Update is called once per frame
    void Update()
    {
        // With MAVLink present, the display needs GPS or RTL mode plus a good EKF status.
        // Otherwise it reads JSON telemetry and needs takeoff state 2 and at least 5 satellites.
        bool canDisplay = mavlinkComms
            ? (mavlinkComms.currentFlightMode == (int)EFlightMode.GPS || mavlinkComms.currentFlightMode == (int)EFlightMode.RTL) &&
            mavlinkComms.ekfStatusIsGood
            : JSONInstance.GetInstance().Telemetry_TakeoffState == 2 &&
            !(JSONInstance.GetInstance().Telemetry_GPS_NumSats < 5);

        bool shouldDisplay = flightMapControl.fenceCentreIsSet &&
            canDisplay;

        // Any active alternative control always hides this display.
        shouldDisplay &= !alternativeControl.activeInHierarchy;

        displayGameObject.SetActive(shouldDisplay);

        // The slider is mirrored every frame, even while the display is hidden.
        sliderToCopyTo.value = sliderToCopyFrom.value;

        if (shouldDisplay)
        {
            Vector2 pos = flightMapControl.fenceCentrePosition;

            // Display bounds of map, as LatLong

            double tlLng, tlLat;
            mapApi.GetTopLeftPosition(out tlLng, out tlLat);

            double brLng, brLat;
            mapApi.GetBottomRightPosition(out brLng, out brLat);

            // Convert LatLong to tiled coordinates
            double posx, posz;
            // Vector2 x is passed as longitude and y as latitude, matching the corner calls below.
            OnlineMapsUtils.LatLongToTiled(pos.x, pos.y, mapApi.zoom, out posx, out posz);

            double tlx, tlz;
            OnlineMapsUtils.LatLongToTiled(tlLng, tlLat, mapApi.zoom, out tlx, out tlz);

            double brx, brz;
            OnlineMapsUtils.LatLongToTiled(brLng, brLat, mapApi.zoom, out brx, out brz);

            // Because there's a longitude wrap around
            int maxWorldCoordinate = (2 << mapApi.zoom) / 2;

            // Width of the map, store difference of TL and BR longitude tiled coordinates (x)
            double tiledMapWidth = brx - tlx;
            if (tiledMapWidth < 0)
            {
                // A view crossing the wrap has its right edge below its left, e.g. tlx 7.5 and brx
                // 0.5 at zoom 3 give -7 + 8 = 1.
                tiledMapWidth += maxWorldCoordinate;
            }

            // Calculate the x axis position of the bubble on the map by vector manipulation 
            double tiledX = posx - tlx;
            if (tiledX < 0)
            {
                tiledX += maxWorldCoordinate;
            }

            double positionXRatio = tiledX / tiledMapWidth;

            // Map height, store difference of TL and BR latitude tiled coordinates (z)
            double tiledMapHeight = tlz - brz;

            // Tiled z grows southward, so numerator and denominator are both negative and the
            // ratio runs 0 at the top to 1 at the bottom.
            double positionYRatio = (tlz - posz) / tiledMapHeight;

            // Set bubbles position within map display
            Vector2 mapPos = new Vector2((float)positionXRatio, -(float)positionYRatio);
            // The origin is the top-left corner; ratios (0.5, 0.5) on 2048 give (0, 0), the
            // centre.
            transform.localPosition = new Vector2(-mapSize / 2f, mapSize / 2f) + mapPos * mapSize;
        }
    }
}
