/*
 * Drives an inset map and a full-screen map from drone telemetry, the phone's location service and
 * an optional ReturnToPilotPosition controller. Each Update works out the drone, pilot and home
 * positions, picks a point to centre on, crops the inset so it shows a fixed radius in metres, and
 * moves the markers on whichever map is active. The class also swaps the inset and full-screen
 * layouts, checks web reachability in a coroutine that restarts itself, and sends return-to-home,
 * return-to-pilot and headfree commands, through MavlinkFlightComms when one is in the scene and
 * through the JSON manager otherwise. Start creates the textures, markers and references that
 * Update relies on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CurrentFlightMode = MavlinkFlightComms.CurrentFlightMode;
using TMPro;

public class InflightMapController : MonoBehaviour
{
    //================================================================================================================//
    // External References
    //================================================================================================================//

    public OnlineMaps       insetMapApi                 = null;
    public RawImage         insetMapImage               = null;
    public OnlineMaps       fullScreenMapApi            = null;
    public RawImage         fullScreenMapImage          = null;
    public GameObject       fullScreenVideo             = null;
    public GameObject       insetVideo                  = null;
    public GameObject       geofencingInterface         = null;
    public GameObject       fullScreenVideoText         = null;
    public TextMeshProUGUI  debug                       = null;
    public TextMeshProUGUI  debug2                      = null;
    /// <summary>
    /// Half the height, in metres, of the ground area the inset map shows; used by
    /// UpdateInsetMapUVForLatitude to crop the inset texture.
    /// </summary>
    public float            mapViewRadiusInMeters       = 152.4f;
    public TextMeshProUGUI  lL                          = null;
    /// <summary>
    /// Flipped by ToggleDebug, which shows or hides debugObject to match.
    /// </summary>
    public bool             showDebug;
    public GameObject       debugObject                 = null;
    public Transform        heading                     = null;
    /// <summary>
    /// Written by CheckWebConnection after each ping attempt; false until the first attempt
    /// finishes.
    /// </summary>
    public bool             hasWebConnection;
    public Texture2D        droneMarkerTexture          = null;
    public Texture2D        pilotMarkerTexture          = null;
    public Texture2D        homeMarkerTexture           = null;
    public LineRenderer     line                        = null;

    // The host pinged to tell whether the phone has a web connection
    public static string    webConnectionCheckHost      = "www.google.com";

    /// <summary>
    /// The geofence centre is the same point as the return-to-launch position, so it is only set
    /// while the telemetry home location is.
    /// </summary>
    public Vector2 fenceCentrePosition
    {
        get { return rtlPosition; }
    }

    public bool fenceCentreIsSet
    {
        get { return rtlPositionIsSet; }
    }


    /// <summary>
    /// Set in Update from the telemetry home longitude and latitude (x = longitude, y = latitude)
    /// only while home is set with GPS lock; keeps its last value otherwise.
    /// </summary>
    public Vector2 rtlPosition
    {
        get; private set;
    }

    /// <summary>
    /// Recomputed at the start of every Update from GPS lock and the telemetry home-set flag.
    /// </summary>
    public bool rtlPositionIsSet
    {
        get; private set;
    }

    /// <summary>
    /// Holds the geofencing panel's active state saved by UpdateFullScreenAndInsetViews so it can
    /// be restored on the next layout switch.
    /// </summary>
    bool m_FenceWasActive;

    /// <summary>
    /// Haversine great-circle distance in metres, reading x as latitude and y as longitude in
    /// degrees; e.g. two points 0.001 degrees of latitude apart give about 111 m.
    /// </summary>
    public static float GetDistance(Vector2 dronePosition, Vector2 devicePosition)
    {
        float lat1 = dronePosition.x;
        float lon1 = dronePosition.y;
        float lat2 = devicePosition.x;
        float lon2 = devicePosition.y;
        
        // Radius of the Earth in kilometres
        float R = 6378.137f;

        // Convert to radian 
        float dLat = (lat2 - lat1) * Mathf.PI / 180;
        float dLon = (lon2 - lon1) * Mathf.PI / 180;

        float A = Mathf.Sin(dLat / 2) * Mathf.Sin(dLat / 2) + Mathf.Cos(lat1 * Mathf.PI / 180)
                * Mathf.Cos(lat2 * Mathf.PI / 180) * Mathf.Sin(dLon / 2) * Mathf.Sin(dLon / 2);

        // Central angle in radians between the two points; the Atan2 form stays well behaved for
        // very small separations.
        float C = 2 * Mathf.Atan2(Mathf.Sqrt(A), Mathf.Sqrt(1 - A));

        float F = R * C;

        // R is in kilometres, so the result is scaled to metres.
        return F *1000;// Meter
    }

    //================================================================================================================//
    // Data
    //================================================================================================================//

    private class MarkerCollection
    {
        public OnlineMapsMarker droneMarker = null;
        public OnlineMapsMarker pilotMarker = null;
        public OnlineMapsMarker homeMarker  = null;
    }

    /// <summary>
    /// Upper bound of the full-screen map's zoom range set in Start.
    /// </summary>
    private const int maxZoomLevel = 20;
    /// <summary>
    /// Equatorial circumference, used with the zoom level to turn pixels into metres for the inset
    /// crop.
    /// </summary>
    private const float kCircumferenceOfEarthMeters = 40075016f;

    private Compass deviceCompass = null;
    private bool hasDroneMarker = false;
    /// <summary>
    /// Takeoff state saved at the end of each Update; -1 until the first frame has run.
    /// </summary>
    private int lastTakeOffState = -1;

    /// <summary>
    /// Last drone fix seen while GPS lock held; kept when lock drops so the drone marker stays at
    /// its last known place.
    /// </summary>
    private bool hasLocatedDrone;
    private Vector2 lastSeenDronePosition;
    private float lastSeenDroneRotation;

    private MavlinkFlightComms mavlinkFlightComms;
    private ReturnToPilotPosition rtlController;

    private MarkerCollection insetMapMarkers;
    private MarkerCollection fullScreenMapMarkers;
    /// <summary>
    /// Set once the full-screen map has been auto-centred, so later frames leave its position to
    /// the user.
    /// </summary>
    private bool fullScreenMapHasSetPosition;

    private Texture2D insetMapTexture;
    private Texture2D fullScreenMapTexture;

    /// <summary>
    /// Chooses which map is active in UpdateFullScreenAndInsetViews; changed only through the
    /// toggle, show and hide methods.
    /// </summary>
    internal bool isFullScreenMapView;

    //================================================================================================================//
    // Internal Interface
    //================================================================================================================//

    void Start()
    {
        // Both maps render into their own 1024 by 1024 RGB texture without mipmaps, shown through
        // the matching RawImage.
        var dimension = 1024;

        insetMapTexture = new Texture2D(dimension, dimension, TextureFormat.RGB24, false);
        insetMapApi.SetTexture(insetMapTexture);
        insetMapImage.texture = insetMapTexture;

        fullScreenMapTexture = new Texture2D(dimension, dimension, TextureFormat.RGB24, false);
        fullScreenMapApi.SetTexture(fullScreenMapTexture);
        fullScreenMapImage.texture = fullScreenMapTexture;

        {

            // StreamingGPS drones allow one more level of zooming out (16 instead of 17).
            int minZoom = ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS ? 16 : 17;

            fullScreenMapApi.zoomRange = new OnlineMapsRange(minZoom, maxZoomLevel);
        }

        // One marker set per map; the Update helpers move only the set belonging to the active
        // map.
        insetMapMarkers         = SetupMarkers(insetMapApi);
        fullScreenMapMarkers    = SetupMarkers(fullScreenMapApi);
        // Starts the reachability check, which keeps rescheduling itself for the life of the
        // component.
        StartCoroutine(CheckWebConnection());
        deviceCompass = new Compass();
        deviceCompass.enabled = true;

        // Either lookup may find nothing; every use below checks for null and falls back to JSON
        // telemetry or the telemetry home point.
        mavlinkFlightComms = FindObjectOfType<MavlinkFlightComms>();
        rtlController = FindObjectOfType<ReturnToPilotPosition>();

        //pre-load map tiles

        MapTilePreloading preloader = FindObjectOfType<MapTilePreloading>();

        // Preloading is optional; without a preloader the maps fetch tiles as they need them.
        if (preloader)
        {
            preloader.ApplyToMap(insetMapApi);
            preloader.ApplyToMap(fullScreenMapApi);
        }

        // Asks for 0.1 m accuracy and update distance so the pilot marker follows small moves;
        // OnDestroy stops the service again.
        Input.location.Start(desiredAccuracyInMeters: 0.1f, updateDistanceInMeters: 0.1f);
    }

    void OnDestroy()
    {
        Input.location.Stop();
        // The textures were created with new in Start, so this component owns them and destroys
        // them with itself.
        Destroy(fullScreenMapTexture);
        Destroy(insetMapTexture);
    }


    void Update()
    {
        var jsonManager = JSONInstance.GetInstance();

        // GPS lock comes from the EKF status when MavlinkFlightComms exists, otherwise from seeing
        // at least one satellite.
        bool hasGpsLock = mavlinkFlightComms ? (mavlinkFlightComms.ekfStatusIsGood)
                                             : (jsonManager.Telemetry_GPS_NumSats > 0);
        // Home only counts as set while GPS lock holds, even if telemetry reports it set.
        bool homeLocationIsSet = hasGpsLock && jsonManager.Telemetry_GPS_home_set;
        bool dronePositionIsKnown = false;
        bool pilotPositionIsKnown = false;
        Vector2 pilotPosition;
        // Always true here; passed through to the return-to-pilot controller.
        bool canTryAndFindDronePosition = true;

        //Heading----------------------------------------------------------------
        //Get Drone gloval heading 

        if (hasGpsLock)
        {
            hasLocatedDrone = true;
            // Heading in degrees mapped to 0..1, e.g. 90 becomes 0.25; values outside 0..360 are
            // clamped by InverseLerp.
            lastSeenDroneRotation = Mathf.InverseLerp(0, 360, jsonManager.Telemetry_MAG_Y);
            // Positions in Update are stored as x = longitude, y = latitude.
            lastSeenDronePosition = new Vector2(jsonManager.Telemetry_GPS_LON, jsonManager.Telemetry_GPS_LAT);
        }

        {
            // Once the drone has been located it counts as known for the rest of the session, even
            // after lock is lost.
            dronePositionIsKnown = hasLocatedDrone;
            Vector2 dronePosition = lastSeenDronePosition;
            float droneRotation = lastSeenDroneRotation;

            //Get Phone position and convert it for use
            pilotPositionIsKnown = Input.location.status == LocationServiceStatus.Running;
            pilotPosition.x = Input.location.lastData.longitude;
            pilotPosition.y = Input.location.lastData.latitude;

            //Drone readings------------------------------------------------------

            rtlPositionIsSet = homeLocationIsSet;

            if (rtlPositionIsSet)
            {
                rtlPosition = new Vector2(jsonManager.Telemetry_GPS_home_LON, jsonManager.Telemetry_GPS_home_LAT);
            }

            bool hasHomePosition;
            Vector2 homePosition;

            // With a controller, it is handed this frame's positions first and then supplies the
            // home point; otherwise the telemetry home is used.
            if (rtlController)
            {
                rtlController.HandleLocationData(canTryAndFindDronePosition,
                                                 dronePosition, pilotPositionIsKnown,
                                                 pilotPosition,
                                                 rtlPositionIsSet, rtlPosition);
                //drone location

                hasHomePosition = rtlController.hasHomePosition;
                homePosition = rtlController.homePosition;
            }
            else
            {
                hasHomePosition = rtlPositionIsSet;
                homePosition = rtlPosition;
            }

            //------------------------------------------------

            Vector2? positionToCentreOn = new Vector2?();


            // Centre priority is fence centre, then home, then pilot, then drone; when none is
            // known both maps keep their current position.
            if (fenceCentreIsSet)
            {
                positionToCentreOn = fenceCentrePosition;
            }
            else if (hasHomePosition)
            {
                positionToCentreOn = homePosition;
            }
            else if (pilotPositionIsKnown)
            {
                positionToCentreOn = pilotPosition;
            }
            else if (dronePositionIsKnown)
            {
                positionToCentreOn = dronePosition;
            }

            if( positionToCentreOn.HasValue)
            {
                // The inset is re-centred on every frame that has a position.
                insetMapApi.SetPositionAndZoom(positionToCentreOn.Value.x,
                                               positionToCentreOn.Value.y,
                                               0);

                // While the geofencing panel is open, the full-screen map keeps following the
                // fence centre at a fixed zoom.
                if( geofencingInterface.activeSelf)
                {
                    int fenceMapZoom = ConnectedDroneType.type == ConnectedDroneType.EType.StreamingGPS ? 16 : 18;
                    CentreOnFence( fenceMapZoom);
                }
                //we ONLY want to centre the map view on the pilots position and subsequently USER interaction with the map
                // i.e. we don't automatically centre on the home & drone position
                else if( !fullScreenMapHasSetPosition)
                {
                    Debug.LogFormat( "fullScreenMapApi.SetPositionAndZoom({0},{1}) fenceCentreIsSet={2} pilotPositionIsKnown={3} dronePositionIsKnown={4}",
                                     positionToCentreOn.Value.x,
                                     positionToCentreOn.Value.y,
                                     fenceCentreIsSet,
                                     pilotPositionIsKnown,
                                     dronePositionIsKnown);

                    fullScreenMapApi.SetPositionAndZoom(positionToCentreOn.Value.x,
                                                        positionToCentreOn.Value.y,
                                                        0);
                    fullScreenMapHasSetPosition = true;
                }
            }
            // Recomputed every frame because the shown ground area depends on the map's current
            // latitude and zoom.
            UpdateInsetMapUVForLatitude(insetMapApi.position.y);

            //Heading----------------------------------------------------------------
            //Rotate the center image of arrow, based on the global compass

            if (heading)
            {
                // The heading arrow uses raw degrees, unlike the drone marker, which takes the
                // 0..1 value.
                heading.transform.rotation = Quaternion.Euler(new Vector3(0, 0, jsonManager.Telemetry_MAG_Y));
            }

            // Each helper writes to the markers of whichever map is active, so the inactive map's
            // markers keep their last state.
            UpdateDronePosition(dronePositionIsKnown, dronePosition, droneRotation);
            UpdatePilotPosition(pilotPositionIsKnown, pilotPosition);
            UpdateHomePosition(hasHomePosition, homePosition);

            //Display debug in text box ----------------------------------
            UpdateDebugInfo();

        }
        lastTakeOffState = jsonManager.Telemetry_TakeoffState;

    }//End of Update

    void UpdateDebugInfo()
    {
        if (debug != null)
        {
            debug.text = "Debug -\nGPS HOLD: " + JSONInstance.GetInstance().Telemetry_PosHoldMode;
        }
    }

    /// <summary>
    /// Falls back to the last drone fix seen with GPS lock when no fence centre is set.
    /// </summary>
    public void CentreOnFence( int zoom)
    {
        Vector2? positionToCentreOn = new Vector2?();

        if ( fenceCentreIsSet )
        {
            positionToCentreOn = fenceCentrePosition;
        }
        else // fall back to centering on the drone position..
        {
            positionToCentreOn = lastSeenDronePosition;
        }

        if( positionToCentreOn.HasValue)
        {
            fullScreenMapApi.SetPositionAndZoom(   positionToCentreOn.Value.x,
                                                   positionToCentreOn.Value.y,
                                                   zoom);
        }
    }
    
    //-------------------------------------------------------------------- LOCATION

    MarkerCollection SetupMarkers(OnlineMaps mapApi)
    {
        // Creates drone, pilot and home markers, all hidden until Update enables them; the drone
        // icon is centred on its point, the other two sit on it by their bottom edge.
        var result = new MarkerCollection();

        {
            result.droneMarker              = new OnlineMapsMarker();
            result.droneMarker.enabled      = false;
            result.droneMarker.texture      = droneMarkerTexture;
            result.droneMarker.align        = OnlineMapsAlign.Center;
            result.droneMarker.label        = "Pro Series";
            mapApi.AddMarker(result.droneMarker);
        }

        {
            result.pilotMarker = new OnlineMapsMarker();
            result.pilotMarker.enabled = false;
            result.pilotMarker.texture = pilotMarkerTexture;
            result.pilotMarker.align = OnlineMapsAlign.Bottom;
            result.pilotMarker.label = "Pilot";
            mapApi.AddMarker(result.pilotMarker);
        }

        {
            result.homeMarker = new OnlineMapsMarker();
            result.homeMarker.enabled = false;
            result.homeMarker.texture = homeMarkerTexture;
            result.homeMarker.align = OnlineMapsAlign.Bottom;
            result.homeMarker.label = "Home";
            mapApi.AddMarker(result.homeMarker);
        }
        return result;
    }

    void UpdateDronePosition(bool dronePositionIsKnown, Vector2 dronePosition, float droneRotation)
    {
        OnlineMapsMarker droneMarker;

        if ( insetMapApi.gameObject.activeSelf)
        {
            droneMarker = insetMapMarkers.droneMarker;
        }
        else
        {
            droneMarker = fullScreenMapMarkers.droneMarker;
        }

        droneMarker.enabled = dronePositionIsKnown;

        if (dronePositionIsKnown)
        {
            // When the drone is unknown the marker is just hidden and its last position left
            // unchanged.
            droneMarker.position = dronePosition;
            droneMarker.rotation = droneRotation;
        }
    }

    void UpdatePilotPosition(bool pilotPositionIsKnown, Vector2 pilotPosition)
    {
        OnlineMapsMarker pilotMarker;

        if (insetMapApi.gameObject.activeSelf)
        {
            pilotMarker = insetMapMarkers.pilotMarker;
        }
        else
        {
            pilotMarker = fullScreenMapMarkers.pilotMarker;
        }

        pilotMarker.enabled = pilotPositionIsKnown;
        // Written even while unknown, so the hidden marker follows the latest location reading.
        pilotMarker.position = pilotPosition;
    }

    void UpdateHomePosition(bool homePositionIsKnown, Vector2 homePosition)
    {
        OnlineMapsMarker homeMarker;

        if (insetMapApi.gameObject.activeSelf)
        {
            homeMarker = insetMapMarkers.homeMarker;
        }
        else
        {
            homeMarker = fullScreenMapMarkers.homeMarker;
        }

        homeMarker.enabled = homePositionIsKnown;
        homeMarker.position = homePosition;
    }

    void UpdateInsetMapUVForLatitude(float latitude)
    {
        // World width in pixels at this zoom, with 256-pixel tiles doubling per level, e.g.
        // 33,554,432 at zoom 17.
        var numTilesPerAxis = 256 << insetMapApi.zoom;

        // Metres per pixel shrink with cos(latitude); e.g. at the equator and zoom 17, 40075016 /
        // 33554432 is about 1.19 m.
        var metersPerPixelTileArea = Mathf.Cos(Mathf.Deg2Rad * latitude) * kCircumferenceOfEarthMeters / numTilesPerAxis;

        // Radius in pixels: 152.4 / 1.19 is about 128, so sizeV is about 255 pixels.
        var v = mapViewRadiusInMeters / metersPerPixelTileArea;

        var sizeV = v * 2.0f;

        var aspectRatio = insetMapImage.rectTransform.rect.width / insetMapImage.rectTransform.rect.height;

        // Width follows the on-screen aspect ratio so the map is not stretched; a 2:1 image gives
        // sizeU of about 510 pixels.
        var sizeU = sizeV * aspectRatio;

        var texture = insetMapImage.texture;

        var textureWidth = texture.width;
        var textureHeight = texture.height;

        var newWidthUV = sizeU / textureWidth;
        var newHeightUV = sizeV / textureHeight;

        // Centred crop of the texture: with the numbers above on a 1024 texture, uvRect is about
        // (0.251, 0.375, 0.498, 0.249).
        insetMapImage.uvRect = new Rect(   (0.5f - newWidthUV * 0.5f), 
                                    (0.5f - newHeightUV * 0.5f),
                                    newWidthUV,
                                    newHeightUV);
    }

    //-------------------------------------------------------------------- HELPERS

    public void ToggleDebug()
    {
        Debug.Log("Button Pressed");
        showDebug = !showDebug;
        debugObject.SetActive(showDebug);
    }    

    string CurrentFlightMode(int i)
    {
        // Returns the enum member's name, or null when no member has that value.
        return System.Enum.GetName(typeof(CurrentFlightMode), i);
    }

    /// <summary>
    /// Waits a second, pings the host for up to 10 s of frame time, records the result, then starts
    /// a new copy of itself.
    /// </summary>
    IEnumerator CheckWebConnection()
    {
        yield return new WaitForSeconds(1);

        float responceTime = 0;

        Ping ping = new Ping(webConnectionCheckHost);

        while (!ping.isDone)
        {
            responceTime += Time.deltaTime;

            if (responceTime > 10)
            {
                break;
            }

            yield return null;
        }

        // Counts as connected only if the ping finished within 10 s and reported a non-negative
        // time; a ping already done on the first check leaves responceTime at 0 and counts as
        // offline.
        if (responceTime > 0 && responceTime < 10 && ping.time >= 0)
        {
            hasWebConnection = true;
        }
        else
        {
            hasWebConnection = false;
        }

        // Starts a fresh coroutine instead of looping, so each run ends after scheduling the next.
        StartCoroutine(CheckWebConnection());
    }

    private bool DroneCanRtl()
    {
        var jsonManager = JSONInstance.GetInstance();

        // Return needs a good EKF with MavlinkFlightComms, or at least 5 satellites without it, a
        // stricter count than the single satellite Update needs for lock.
        bool droneCanRtl = mavlinkFlightComms ? mavlinkFlightComms.ekfStatusIsGood
                                              : (jsonManager.Telemetry_GPS_NumSats >= 5);
        bool hasTakenOff = jsonManager.Telemetry_TakeoffState > 0;

        // A drone that has not taken off (takeoff state 0 or below) can never return.
        droneCanRtl &= hasTakenOff;

        return droneCanRtl;
    }

    public bool canReturnToHome
    {
        get
        {
            // Returning home also needs a destination: the controller's own check when present,
            // else the telemetry home being set.
            return DroneCanRtl() && (rtlController ? rtlController.canRtlToHome : rtlPositionIsSet);
        }
    }

    //called by buttons on Inflight UI
    public void CallReturnToHome()
    {
        // The controller's destination is set to home before the shared return command is sent.
        if (rtlController)
        {
            rtlController.SetRtlDestinationToHome();
        }

        CallRtl();
    }

    public bool canReturnToPilot
    {
        get
        {
            // Without a controller, returning to the pilot is never offered.
            return DroneCanRtl() && (rtlController ? rtlController.canRtlToPilot : false);
        }
    }

    public void CallReturnToPilot()
    {
        // Without a controller no command is sent, since there is no pilot destination to set.
        if ( rtlController)
        {
            rtlController.SetRtlDestinationToPilot();

            CallRtl();
        }
    }

    private void CallRtl()
    {
        Debug.Log( "InflightMapController CallRtl");

        // The same return mode command serves both destinations; which one is used depends on what
        // the controller was set to just before.
        if (mavlinkFlightComms)
        {
            mavlinkFlightComms.SetFlightMode(   (int)MavlinkFlightComms.CurrentFlightMode.Return_to_home);
        }
        else
        {
            JSONInstance.GetInstance().Call_enterReturnToHomeMode();
        }
    }

    public void CallAutoLaunch()
    {
        Debug.Log("Called Auto launch.");
    }

    public void CallManual()
    {
        Debug.Log("Called Manual.");
    }

    public void CallHeadsFree()
    {
        JSONInstance jsonmanager = JSONInstance.GetInstance();

        Debug.Log("Called Heads Free");

        // Toggles against the current telemetry state, so a press before telemetry updates sends
        // the same request again.
        if( jsonmanager.Telemetry_HeadfreeMode)
        {
            jsonmanager.Call_leaveHeadfreeMode();
        }
        else
        {
            jsonmanager.Call_enterHeadfreeMode();
        }
    }

    public void HandleInsetClicked()
    {
        // The inset click toggles between layouts; the show and hide methods only act when the
        // layout actually changes.
        isFullScreenMapView = !isFullScreenMapView;

        UpdateFullScreenAndInsetViews();
    }

    public void HideFullScreenMapView()
    {
        if (isFullScreenMapView)
        {
            isFullScreenMapView = false;
            UpdateFullScreenAndInsetViews();
        }
    }

    public void ShowFullScreenMapView()
    {
        if (!isFullScreenMapView)
        {
            isFullScreenMapView = true;
            UpdateFullScreenAndInsetViews();
        }
    }

    private void UpdateFullScreenAndInsetViews()
    {
        // Both map image objects are hidden first, then the selected map's object is activated and
        // redrawn at once.
        fullScreenMapImage.gameObject.SetActive(false);
        insetMapImage.gameObject.SetActive(false);

        var mapApi = isFullScreenMapView ? fullScreenMapApi : insetMapApi;

        mapApi.gameObject.SetActive(true);
        mapApi.RedrawImmediately();

        // The video swaps the other way: full screen while the map is inset, and inset while the
        // map is full screen.
        fullScreenVideo.SetActive(!isFullScreenMapView);
        insetVideo.SetActive(isFullScreenMapView);
        fullScreenVideoText.SetActive(!isFullScreenMapView);

        //we want to disable the geofencing interface while in full-screen map mode
        if (geofencingInterface)
        {
            if (!isFullScreenMapView)
            {
                // Saved before hiding the panel and restored on the next switch to the full-screen
                // layout.
                m_FenceWasActive = geofencingInterface.activeSelf;

                geofencingInterface.SetActive(false);
            }
            else
            {
                geofencingInterface.SetActive(m_FenceWasActive);
            }
        }
    }



}
