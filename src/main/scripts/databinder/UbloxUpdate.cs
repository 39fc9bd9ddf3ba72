/*
 * Sends requests to the drone's /ajax/command.json at DroneConnection.ipAddress, each in a
 * coroutine that polls for the reply every 0.1 s until it arrives or times out, then logs the
 * outcome. StartUpdateUblox sends assistance bytes as a form with a file field, adding the phone's
 * latitude and longitude when the location service started in Start is running; progress follows
 * that upload. The status query and the time setting are plain requests with a four-second
 * time-out, and the time setting calls onTimeUtcSettingAttempted however it ended.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

// Sends u-blox GPS assistance data, the phone's position and the UTC time to the GPS drone over its HTTP API.
public class UbloxUpdate : MonoBehaviour
{
    public Action onTimeUtcSettingAttempted;

    const string commandUrlFormat = "http://{0}/ajax/command.json";
    const string statusQueryUrlFormat = "http://{0}/ajax/command.json?command1=ublox_status()";
    const string timeUtcUrlFormat = "http://{0}/ajax/command.json?command1=mavlink_message_send(SYSTEM_TIME,{1},0)";

    WWW uploadFormWww;
    /// <summary>
    /// Reset when an upload starts, and set only once it ends done and error-free.
    /// </summary>
    bool uploadHasSucceeded;

    void Start()
    {
        Input.location.Start();
    }

    public bool DoesHaveLocation()
    {
        return Input.location.status == LocationServiceStatus.Running;
    }

    public float progress
    {
        get
        {
            // The WWW is disposed and nulled after an upload, so a success reads 1 and a failure
            // reads 0.
            if (uploadHasSucceeded)
            {
                return 1.0f;
            }
            return uploadFormWww != null ? uploadFormWww.uploadProgress : 0.0f;
        }
    }

    public void StartUpdateUblox(byte[] bytes)
    {
        StartCoroutine(UploadUbloxData(bytes));
    }

    IEnumerator UploadUbloxData(byte[] bytes)
    {
        WWWForm form = new WWWForm();
        form.AddField("command1", "file_upload()");
        form.AddField("uploadtype", "ublox");
        if (DoesHaveLocation())
        {
            // Round-trip format in the invariant culture keeps full precision and a '.' decimal
            // point on any phone locale.
            form.AddField("latitude", Input.location.lastData.latitude.ToString("R", CultureInfo.InvariantCulture));
            form.AddField("longitude", Input.location.lastData.longitude.ToString("R", CultureInfo.InvariantCulture));
        }
        form.AddBinaryData("file", bytes, "ublox.bin", "application/octet-stream");

        string url = string.Format(commandUrlFormat, DroneConnection.ipAddress);
        Debug.Log("Uploading u-blox data size:" + bytes.Length + " URL=" + url);
        uploadHasSucceeded = false;
        uploadFormWww = WWWUtils.UploadForm(url, form);
        yield return StartCoroutine(WaitForReply(uploadFormWww, 90));

        // A time-out leaves isDone false, so it counts as a failure.
        uploadHasSucceeded = uploadFormWww.isDone && string.IsNullOrEmpty(uploadFormWww.error);
        uploadFormWww.Dispose();
        uploadFormWww = null;
    }

    public void StartUbloxStatusRetrieval()
    {
        StartCoroutine(SendQuery(string.Format(statusQueryUrlFormat, DroneConnection.ipAddress), null));
    }

    public void StartTimeUtcSetting()
    {
        // Ticks are 100 ns, so a tenth of the ticks since the Unix epoch gives microseconds: one
        // second after the epoch is 10,000,000 ticks, or 1,000,000 microseconds.
        long unixTimeMicroseconds = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10;
        StartCoroutine(SendQuery(string.Format(timeUtcUrlFormat, DroneConnection.ipAddress, unixTimeMicroseconds), HandleTimeUtcSettingAttempted));
    }

    void HandleTimeUtcSettingAttempted()
    {
        if (onTimeUtcSettingAttempted != null)
        {
            onTimeUtcSettingAttempted();
        }
    }

    IEnumerator SendQuery(string url, Action onAttempted)
    {
        Debug.Log("URL=" + url);
        WWW queryWww = new WWW(url);
        yield return StartCoroutine(WaitForReply(queryWww, 4));
        // WaitForReply only logs the reply, and the callback runs whatever the outcome.
        queryWww.Dispose();
        if (onAttempted != null)
        {
            onAttempted();
        }
    }

    // Waits for the reply until the time-out, then logs it.
    IEnumerator WaitForReply(WWW www, float timeoutSeconds)
    {
        float timeoutAt = Time.time + timeoutSeconds;
        while (!www.isDone && Time.time < timeoutAt)
        {
            yield return new WaitForSeconds(0.1f);
        }
        if (!www.isDone)
        {
            Debug.LogWarning("Timed out: " + www.url);
        }
        else if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning(www.error);
        }
        else
        {
            Debug.Log("Response=" + www.text);
        }
    }
}
