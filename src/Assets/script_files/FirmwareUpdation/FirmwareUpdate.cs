/*
 * Uploads a file to the drone's web interface and reports progress, completion, failure or
 * cancellation through public Action callbacks; it also reads firmware build dates. Each Start
 * method clears the cancel flag and starts the UploadFirmware coroutine with an upload type, a
 * form file name and the reply texts that mean success or failure. The coroutine first posts a
 * multipart form, then polls a JSON progress endpoint until a reply matches one of those texts, a
 * request fails or times out, or a cancel is seen. The progress property merges both phases into
 * one 0 to 1 value for a UI to poll.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FirmwareUpdate : MonoBehaviour {

    /// <summary>
    /// Raised from inside the polling loop when a cancel is seen; no failure or completion callback
    /// follows it.
    /// </summary>
    public Action onCancelled;
    /// <summary>
    /// Receives every non-empty upload_message from a progress reply, before it is matched against
    /// the success and error texts.
    /// </summary>
    public Action<string> onUploadMessage;

    public Action onUpdateComplete;
    public Action<string> onUpdateFailed;

    public Action<string /* sonix date */, string /* Rx FW date */, string /* Tx FW date */ > onFirmwareVersionRetrieved;

    const string upgradeUrlFormat = "http://{0}:80/ajax/command.json";
    const string progressQueryUrlFormat = "http://{0}:80/ajax/upgrade.json";
    const string fwQueryUrlFormat = "http://{0}/ajax/command.json?command1=sonix_version()&command2=mavlink_message(AUTOPILOT_VERSION)";

    WWW uploadFormWww;
    /// <summary>
    /// While false, progress reflects the form's upload progress; once true, it reflects
    /// queryProgress from the polling phase.
    /// </summary>
    bool formUploadHasFinished = false;
    float queryProgress = 0;
    /// <summary>
    /// Set by CancelUpdate and checked only at the top of each polling pass, so a cancel during the
    /// form post waits until polling starts.
    /// </summary>
    bool pleaseCancel = false;

    /// <summary>
    /// Static, so the dates outlive any instance; they are overwritten only by non-empty results of
    /// RetrieveFirmwareVersion.
    /// </summary>
    public static string SonixFwDateString = null;
    public static string RxFwDateString = null;

    void Awake() {
        ResetFirmwareUpdate();
    }

    void OnDestroy() {
        ResetFirmwareUpdate();
    }

    private void ResetFirmwareUpdate()
    {
        uploadFormWww = null;
        formUploadHasFinished = false;
    }

    public void StartUpdateSonix(byte[] bytes)
    {
        pleaseCancel = false;
        Debug.Log("Updating Sonix firmware");
        // Completion is recognised when a progress reply contains "starting upgrade", matched
        // case-insensitively.
        PerformFirmwareUpload(bytes, "firmware_660r.bin", "sonix",
                              "starting upgrade",
                              new string[] { "Failed to write image to microSD", "Bad MD5 on image" }
                             );

    }

    public void StartUpdateRx(byte[] bytes)
    {
        pleaseCancel = false;
        Debug.Log("Updating Rx firmware");
        PerformFirmwareUpload(bytes, "arducopter.abin", "ArduPilot",
                              "upgrade finished",
                              new string[] { "Failed to send mavlink reboot", "Bad MD5 on image" }
                             );
    }

    public void StartUpdateTx(byte[] bytes)
    {
        pleaseCancel = false;
        Debug.Log("Updating Tx firmware");

        // With no error texts, a TX upload ends only on the success text, a failed or timed-out
        // query, or a cancel.
        PerformFirmwareUpload(bytes, "txmain.img", "TX",
                              "Finished transfer to transmitter", null
                             );
    }

    public void StartUpdateFS(byte[] bytes, string targetFilename)
    {
        pleaseCancel = false;
        Debug.Log("Updating file");

        // The caller's file name becomes the form file name and also, for "fs", the FILENAME
        // field.
        PerformFirmwareUpload(bytes, targetFilename, "fs",
                              "file upload complete",
                              new string[] { "Failed to write file to microSD" }
                             );
    }

    public void CancelUpdate()
    {
        pleaseCancel = true;
        Debug.Log("Wanting to cancel update");
    }

    void PerformFirmwareUpload(byte[] bytes,
                               string filenameForForm,
                               string uploadtype,
                               string successfulUploadMessage,
                               string[] errorUploadMessages)
    {
        // bytes must be non-null, because its Length is read here before the coroutine starts.
        Debug.Log("Uploading firmware " + filenameForForm + " size:" + bytes.Length);
        StartCoroutine(UploadFirmware(bytes, filenameForForm, uploadtype,
                                      successfulUploadMessage,
                                      errorUploadMessages)
                      );
    }


    //This one does both the form upload and the progress queries

    IEnumerator UploadFirmware(byte[] bytes,
                               string filename,
                               string uploadtype,
                               string successfulUploadMessage,
                               string[] errorUploadMessages)
    {
        //Pre-processing
        string successfulUploadMessageToLower = successfulUploadMessage == null ? null : successfulUploadMessage.ToLower();
        // The texts are lower-cased once here so that replies can be matched case-insensitively by
        // substring; a null error array gives zero entries.
        int errorUploadMessageCount = errorUploadMessages == null ? 0 : errorUploadMessages.Length;
        string[] errorUploadMessagesToLower = new string[errorUploadMessageCount];
        for(int i = 0; i < errorUploadMessageCount; i++)
        {
            errorUploadMessagesToLower[i] = errorUploadMessages[i].ToLower();
        }

        //Form...
        queryProgress = 0.02f; //Move the progress bar off zero.

        WWWForm form = new WWWForm();

        form.AddField("command1", "file_upload()");
        form.AddField("uploadtype", uploadtype);

        //data field is for "fs" only
        if (uploadtype == "fs")
        {
            // Only "fs" uploads name the target file and use a text content type; firmware images
            // are sent as tar archives.
            form.AddField("FILENAME", filename);
            form.AddBinaryData("file", bytes, filename, "text/plain");
        }
        else
        {
            form.AddBinaryData("file", bytes, filename, "application/x-tar");
        }

        string upgradeUrl = string.Format(upgradeUrlFormat, DroneConnection.ipAddress);
        Debug.Log("URL=" + upgradeUrl);

        formUploadHasFinished = false;
        uploadFormWww = WWWUtils.UploadForm(upgradeUrl, form);

        // The form phase may last 90 seconds of game time. The loop ends early once all upload
        // bytes are sent, even if the response has not yet arrived.
        float uploadTimeout = Time.time + 90;
        bool didTimeout = false;

        while (uploadFormWww.uploadProgress < 1.0f && uploadFormWww.isDone == false)
        {
            Debug.Log("wait. up=" + uploadFormWww.uploadProgress + " down=" + uploadFormWww.progress);

            if (Time.time > uploadTimeout)
            {
                didTimeout = true;
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log("done. up=" + uploadFormWww.uploadProgress + " down=" + uploadFormWww.progress);

        if (didTimeout)
        {
            Debug.LogError("didTimeout - disposing of WWW");
            uploadFormWww.Dispose();
            Debug.Log("Disposed of WWW");

            SignalUpdateFailed("Form upload timed out");
            yield break;
        }

        // If the form has not completed, its response is still pending and is checked again after
        // polling.
        if (uploadFormWww.isDone)
        {
            if (!string.IsNullOrEmpty(uploadFormWww.error))
            {
                Debug.LogError(uploadFormWww.error);
                SignalUpdateFailed(uploadFormWww.error);
                yield break;
            }
            else
            {
                Debug.Log("uploadFormWww.isDone");
            }
        }
        else
        {
            Debug.Log("No timeout posting form");
        }
        // From here progress switches to the polling formula, starting at 0.22.
        formUploadHasFinished = true;
        queryProgress = 0.0f; //Reset the progress.


        //Queries progress while form is finished.

        string progressQueryUrl = string.Format(progressQueryUrlFormat, DroneConnection.ipAddress);
        Debug.Log("URL=" + progressQueryUrl);

        // didTimeout is false here, because the timeout case has already returned, so polling
        // always starts.
        bool alldone = didTimeout;
        string errorMessage = null;
        while (!alldone && errorMessage == null)
        {
            // A cancel breaks out with errorMessage null and alldone false, so post-processing
            // raises neither completion nor failure.
            if (pleaseCancel)
            {
                if (onCancelled != null)
                {
                    onCancelled();
                }
                pleaseCancel = false;
                break;
            }

            WWW progressQueryWww = new WWW (progressQueryUrl);

            // Each query gets 4 seconds; a timeout becomes an error and ends polling.
            float queryTimeout = Time.time + 4;

            while (!progressQueryWww.isDone)
            {
                if (Time.time > queryTimeout)
                {
                    didTimeout = true;
                    break;
                }
                yield return new WaitForSeconds(0.1f);
            }

            yield return null;

            if (didTimeout)
            {
                Debug.Log("didTimeout - disposing of WWW");
                progressQueryWww.Dispose();
                Debug.Log("Disposed of WWW");
                errorMessage = "Progress query timed out";
            }
            else if (string.IsNullOrEmpty(progressQueryWww.error))
            {
                Debug.Log("Query=" + progressQueryWww.text);

                String txt = progressQueryWww.text;
                // The reply's upload_progress and upload_message fields fill the private
                // UploadProgressReply class.
                UploadProgressReply reply = JsonUtility.FromJson<UploadProgressReply> (txt);

                // upload_progress is a percentage. For example, 50 gives queryProgress 0.5, which
                // the progress property shows as 0.22 + 0.5 × 0.78 = 0.61.
                queryProgress = reply.upload_progress * 0.01f;

                if (reply.upload_message != null && reply.upload_message.Length > 0 && onUploadMessage != null)
                {
                    Debug.Log("Got upload message: \"" + reply.upload_message + "\"");
                    onUploadMessage(reply.upload_message);
                }

                if (reply.upload_message != null)
                {
                    string lowerCaseReplyUploadMessage = reply.upload_message.ToLower();
                    // When a reply matches both the success text and an error text, completion
                    // wins, because alldone is checked first after the loop.
                    if (successfulUploadMessageToLower != null && lowerCaseReplyUploadMessage.Contains(successfulUploadMessageToLower))
                    {
                        Debug.LogFormat("reply.upload_message == successfulUploadMessage == \"{0}\"", successfulUploadMessage);
                        queryProgress = 1.0f;
                        alldone = true;
                    }
                    // The first matching error text in list order is reported, in its original
                    // casing.
                    for (int i = 0; i < errorUploadMessageCount; i++)
                    {
                        if (lowerCaseReplyUploadMessage.Contains(errorUploadMessagesToLower[i]))
                        {
                            errorMessage = errorUploadMessages[i];
                            Debug.LogErrorFormat("reply.upload_message == errorUploadMessages[{0}] == \"{1}\"",
                                                  i, errorMessage);
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.LogError(progressQueryWww.error);
                errorMessage = progressQueryWww.error;
            }
            progressQueryWww.Dispose();

            // Polling repeats every 0.2 seconds plus the time each request takes.
            yield return new WaitForSeconds(0.2f);
        }

        //Post-processing

        // Form upload might still be in progress at the point when we have uploaded
        // with a successful alldone == true so...
        if (uploadFormWww.isDone)
        {
            Debug.Log("uploadFormWww.isDone");
            if (!string.IsNullOrEmpty(uploadFormWww.error))
            {
                Debug.LogWarning(uploadFormWww.error);
            }

            if (string.IsNullOrEmpty(uploadFormWww.text))
            {
                Debug.Log("Empty reply");
                string wwwErrorMessage = uploadFormWww.error;
                Debug.LogWarning (wwwErrorMessage);
            }
            else
            {
                Debug.Log("Finished uploading firmware");
                Debug.Log("uploadFormWww.text = \"" + uploadFormWww.text + "\"");
            }
        }
        else
        {
            // The form response never arrived, so the request is dropped. formUploadHasFinished
            // stays true, so progress keeps using the polling formula.
            Debug.Log("!uploadFormWww.isDone - response is no longer expected or important");
            uploadFormWww.Dispose();
            uploadFormWww = null;
            Debug.Log("Disposed of WWW");
        }

        // With neither completion nor an error, the loop was ended by a cancel and only
        // onCancelled has fired.
        if (alldone)
        {
            if (onUpdateComplete != null)
            {
                onUpdateComplete();
            }
        }
        else if (errorMessage != null) // cancelled otherwise
        {
            SignalUpdateFailed(errorMessage);
        }
    }
    void SignalUpdateFailed(string errorMessage)
    {
        if (onUpdateFailed != null)
        {
            onUpdateFailed(errorMessage);
        }
    }

    class UploadProgressReply
    {
        public int upload_progress;
        public string upload_message;
    }

    /// <summary>
    /// Form upload fills 0 to 0.20; for example, half the bytes sent gives 0.10. Polling then maps
    /// 0 to 1 onto 0.22 to 1.0. The value is 0 before any upload has started.
    /// </summary>
    public float progress
    {
        get 
        {
            if (formUploadHasFinished)
            {
                return 0.22f + queryProgress * 0.78f;
            }
            else if (uploadFormWww != null)
            {
                return uploadFormWww.uploadProgress * 0.20f;
            }
            else
            {
                return 0;
            }
        }
    }

    public void StartFirmwareVersionRetrieval()
    {
        StartCoroutine(RetrieveFirmwareVersion());
    }

    /// <summary>
    /// One query carries two commands, and the reply is read as several JSON values: the first
    /// holds the Sonix build date, the second the AUTOPILOT_VERSION message.
    /// </summary>
    IEnumerator RetrieveFirmwareVersion()
    {
        string retrievedSonixFwDateString = null;
        string retrievedRxFwDateString = null;
        string retrievedTxFwDateString = null;

        bool didTimeout = false;

        string fwQueryUrl = string.Format(fwQueryUrlFormat, DroneConnection.ipAddress);
        Debug.Log("URL="+ fwQueryUrl);

        WWW fwQueryWww = new WWW(fwQueryUrl);

        // Same 4-second limit as the progress queries. On timeout all three dates stay null, but
        // the callback still fires with them.
        float queryTimeoutAt = Time.time + 4;

        while (!fwQueryWww.isDone)
        {
            Debug.Log("qwait. up=" + fwQueryWww.uploadProgress + " down=" + fwQueryWww.progress);

            if (Time.time > queryTimeoutAt)
            {
                didTimeout = true;
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        yield return null;

        if (didTimeout)
        {
            Debug.Log("didTimeout - disposing of WWW");
            fwQueryWww.Dispose();
            Debug.Log("Disposed of WWW");
        }
        else
        {
            Debug.Log("No timeout querying firmware versions");
            if (!string.IsNullOrEmpty(fwQueryWww.error))
            {
                Debug.LogWarning(fwQueryWww.error);
            }

            Debug.Log("Response=" + fwQueryWww.text);

            //Where vendor_id = (year - 2017)<<12 | month<<8 | day

            object[] json = null;
            try
            {
                // Each field is parsed in its own try block, so one bad field leaves the others
                // intact. If this parse throws, json stays null, and the later blocks fail and log
                // too.
                json = MiniJSON.Json.DeserializeMultiple (fwQueryWww.text);
                var dictionary = json[0] as Dictionary<string, object>;
                retrievedSonixFwDateString = dictionary["sonix_build_date"] as string;
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Unable to parse Sonix firmware date " + ex);
            }

            Dictionary<string, object> commandValue2 = null;
            try
            {
                var dictionary2 = json[1] as Dictionary<string, object>;

                commandValue2 = dictionary2["AUTOPILOT_VERSION"] as Dictionary<string, object>;

                // os_sw_version must print as exactly 8 digits; for example, 20180315 becomes
                // "2018-03-15".
                long latestOs_sw_version = (long)commandValue2["os_sw_version"];
                string dateStringWithoutHyphens = latestOs_sw_version.ToString();
                if (dateStringWithoutHyphens.Length != 8)
                {
                    throw new Exception("dateStringWithoutHyphens.Length != 8");
                }
                retrievedRxFwDateString = dateStringWithoutHyphens.Substring(0, 4) + "-" +
                                          dateStringWithoutHyphens.Substring(4, 2) + "-" +
                                          dateStringWithoutHyphens.Substring(6, 2);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Unable to parse Autopilot firmware date " + ex);
            }
            try
            {
                // This throws, and the exception is caught, when commandValue2 is null because the
                // previous block failed before assigning it.
                long vendorIdAsLong = (long)commandValue2["vendor_id"];

                if (vendorIdAsLong <= 0)
                {
                    throw new Exception("vendorIdAsLong <= 0");
                }

                // Example: vendor_id 4611 (0x1203) gives year 2017 + 1 = 2018, month (0x1203 >> 8)
                // & 0x0F = 2 and day 0x03 = 3, so the date is "2018-02-03".
                retrievedTxFwDateString = (2017 + (vendorIdAsLong >> 12)).ToString("0000") + "-" +
                                          ((vendorIdAsLong >> 8) & 0x0F).ToString("00") + "-" +
                                          (vendorIdAsLong & 0xFF).ToString("00");
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Unable to parse tx firmware date " + ex);
            }

            Debug.Log("retrievedSonixFwDateString = " + retrievedSonixFwDateString);
            Debug.Log("retrievedRxFwDateString = " + retrievedRxFwDateString);
            Debug.Log("retrievedTxFwDateString = " + retrievedTxFwDateString);
        }

        // Only non-empty results update the static fields, so a failed query keeps the previously
        // known dates; the TX date has no static field.
        if (!string.IsNullOrEmpty(retrievedSonixFwDateString))
        {
            SonixFwDateString = retrievedSonixFwDateString;
        }
        if (!string.IsNullOrEmpty(retrievedRxFwDateString))
        {
            RxFwDateString = retrievedRxFwDateString;
        }

        if (onFirmwareVersionRetrieved != null)
        {
            onFirmwareVersionRetrieved(retrievedSonixFwDateString, retrievedRxFwDateString, retrievedTxFwDateString);
        }
    }
}
