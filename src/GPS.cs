/*
 * Shows the device's latest location on a UI text every frame. The location service starts once in
 * Start, and Update writes N/S and E/W letters followed by degrees, minutes and seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class GPS : MonoBehaviour {

    public Text text;

    void Start () {
        Input.location.Start();
    }

    /// <summary>
    /// The sign is dropped here because the hemisphere letter carries it. Example: 12.5 gives 12°
    /// 30' 0.00".
    /// </summary>
    string DegreesMinutesSeconds (float value) {
        value = Mathf.Abs(value);
        var degrees = Mathf.Floor(value);
        var minutes = (value - degrees) * 60f;
        var seconds = (minutes - Mathf.Floor(minutes)) * 60f;
        return string.Format("{0}° {1}' {2:N2}\"", Mathf.FloorToInt(degrees), Mathf.FloorToInt(minutes), seconds);
        
    }

    
	void Update ()
    {
        var data = Input.location.lastData;
        text.text = string.Format("{0} {1}\n{2} {3}", data.latitude < 0 ? "S" : "N", DegreesMinutesSeconds(data.latitude), data.longitude < 0 ? "W" : "E", DegreesMinutesSeconds(data.longitude));
	}
}
