using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the user's search location in the map.
/// </summary>
public class SearchArea : MonoBehaviour
{
    private string searchedText;
    private bool locationHasBeenSet;
    public InputField SearchField;
    
    void Start()
    {
        // starting the location service at the beginning to be ready for GetLocation function
        Input.location.Start(0.1f, 0.1f);
        // Zoom is limited to levels 16 through 19.
        OnlineMaps.instance.zoomRange = new OnlineMapsRange(16, 19);

        MapTilePreloading map = FindObjectOfType<MapTilePreloading>();
        map.ApplyToMap(OnlineMaps.instance);

        StartCoroutine(GoToLocation());
    }

    private void OnDestroy()
    {
        // stopping the location service while leaving the scene
        Input.location.Stop();
    }

    /// <summary>
    /// Coroutine for moving the map to the user's location.
    /// </summary>
    /// <returns>Zooms to to the user's location in the API map.</returns>
    private IEnumerator GoToLocation()
    {
        // In the macOS editor the location service is skipped; a fixed wait is followed by the
        // hard-coded coordinates below.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            // Delay before initialising for editor
            // so the zoom in doesn't happen twice.
            // This isn't required on device or Windows.
            yield return new WaitForSeconds(5.0f);
        }
        else
        {
            // wait until service is ready
            while (Input.location.status == LocationServiceStatus.Initializing)
            {
                yield return null;
            }

            // no location when it is refused or off
            if (Input.location.status != LocationServiceStatus.Running)
            {
                // If location is refused, off or failed, the coroutine ends and the map keeps its
                // current view; OnDestroy still stops the service.
                yield break;
            }
        }

        // x holds longitude and y holds latitude, the order OnlineMaps expects.
        Vector2 position = new Vector2();

        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            // Default location for editor is UK.
            position.x = -0.0911317f; // Longitude
            position.y = 51.37472f;   // Latitutde
        }
        else
        {
            // Read out the location.
            position.x = Input.location.lastData.longitude;  // Longitude
            position.y = Input.location.lastData.latitude;   // Latitude
        }

        // A search result or SetLocation call that arrives while waiting for a fix takes priority,
        // and the device position is then not applied.
        if (locationHasBeenSet == false)
        {
            // setting the map origin to the current location and zooming in
            OnlineMaps.instance.position = position;
            OnlineMaps.instance.zoom = 16;
            OnlineMaps.instance.needRedraw = true;
            OnlineMaps.instance.RedrawImmediately();
        }

        // stop the location service, not needed anymore
        Input.location.Stop();
    }

    /// <summary>
    /// Requests the location from the map based on the search field's text.
    /// </summary>
    /// <param name="t">Search field text</param>
    public void DoSearch(Text t)
    {
        if (string.IsNullOrEmpty(t.text))
        {
            Debug.Log("no input");
            return;
        }
        if (SearchField && SearchField.wasCanceled)
        {
            Debug.Log("search wasCanceled");
            return;
        }
        string text;
        text = t.text;
        // Stored so the marker label can be set when the asynchronous result arrives.
        searchedText = text;
        // Request the location from the call
        OnlineMapsGoogleAPIQuery query = OnlineMapsFindLocation.Find(text);
        query.OnComplete += OnFindLocationComplete;
    }

    /// <summary>
    /// Adds a marker to the map centered at the user's searched location.
    /// </summary>
    /// <param name="result"></param>
    private void OnFindLocationComplete(string result)
    {
        Debug.Log("Result: " + result);

        // Reads coordinates from an XML response
        Vector2 position = OnlineMapsFindLocation.GetCoordinatesFromResult(result);
        // A zero vector is treated as no result, so a location exactly at 0,0 is never marked.
        if (position != Vector2.zero)
        {
            OnlineMaps.instance.AddMarker(position, searchedText);
            OnlineMaps.instance.position = position;
            OnlineMaps.instance.zoom = 16;
            locationHasBeenSet = true;
        }
    }

    /// <summary>
    /// Sets the map's origin.
    /// </summary>
    /// <param name="longitude">User's longitude</param>
    /// <param name="latitude">User's latitude</param>
    public void SetLocation(float longitude, float latitude)
    {
        // Centre the map on the specified position and zoom
        OnlineMaps.instance.SetPositionAndZoom(longitude, latitude, 16);
        // Redraw the map immediately
        OnlineMaps.instance.RedrawImmediately();
        // Stops the startup coroutine from overriding this position.
        locationHasBeenSet = true;
    }
}
