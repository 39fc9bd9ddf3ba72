/*
 * Shows a small form for latitude, longitude and height as text. The Calculate button turns these
 * into a magnetic declination for the current local time via MagVar and shows it in degrees. OnGUI
 * rebuilds the form on every GUI event, and the result label appears only once a calculation has
 * succeeded.
 */
using System;
using TrueNorth.Geographic;
using UnityEngine;

/// <summary>
/// Test mag variation.
/// </summary>
public class TestMagVar : MonoBehaviour {
    private bool hasCalculated;
    private float magneticDeclination;
    private string latitudeString = "51.38333";
    private string longitudeString = "-0.1";
    private string heightString = ".84";

    private void OnGUI () {
        // Scales the GUI as if the screen were 300 pixels tall, so at 1080 the factor is 3.6. The
        // old matrix is restored at the end so other GUI code is unaffected.
        var trueScale = Screen.height / 300f;
        var oldMatx = GUI.matrix;
        GUI.matrix = Matrix4x4.Scale (new Vector3 (trueScale, trueScale, 1f));
        GUILayout.BeginVertical ();
        GUILayout.BeginHorizontal ();
        GUILayout.Label ("Latitude");
        latitudeString = GUILayout.TextField (latitudeString);
        GUILayout.EndHorizontal ();
        GUILayout.BeginHorizontal ();
        GUILayout.Label ("Longitude");
        longitudeString = GUILayout.TextField (longitudeString);
        GUILayout.EndHorizontal ();
        GUILayout.BeginHorizontal ();
        GUILayout.Label ("Height");
        heightString = GUILayout.TextField (heightString);
        GUILayout.EndHorizontal ();
        if (GUILayout.Button ("Calculate"))
            Calculate ();
        if (hasCalculated)
            GUILayout.Label (magneticDeclination.ToString ());
        GUILayout.EndVertical ();
        GUI.matrix = oldMatx;
    }

    private void Calculate () {
        // Parse throws on non-numeric text, which leaves the previous result and hasCalculated
        // unchanged.
        var latitude = float.Parse (latitudeString);
        var longitude = float.Parse (longitudeString);
        var height = float.Parse (heightString);
        var radLat = Mathf.Deg2Rad * latitude;
        var radLon = Mathf.Deg2Rad * longitude;
        var now = DateTime.Now;
        // The cast drops the day fraction, so the date passed on is a whole Julian day number.
        var julianDate = (long) ToJulianDate (now);
        var order = 10;
        MagVar mv = new MagVar ();
        // Latitude and longitude are passed in radians, and the returned variation is also in
        // radians.
        var variation = (float) mv.SGMagVar (radLat, radLon, height, julianDate, order, null);
        magneticDeclination = Mathf.Rad2Deg * variation;
        hasCalculated = true;
    }

    private static double ToJulianDate (DateTime date) {
        // Adding this constant moves the OLE Automation day count onto the Julian Day count.
        return date.ToOADate () + 2415018.5;
    }
}
