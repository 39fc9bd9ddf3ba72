/*
 * Drives the firmware update screen. Each frame it enables the start button only while telemetry
 * shows the drone in a state that allows updating. The start handler switches the UI to its
 * updating view and runs one of two coroutines, chosen by drone type. Both coroutines use the
 * shared JSONInstance singleton to announce the firmware size, stream the resource to the port
 * given in its reply, trigger the upgrade and then compare the reported version with
 * versionNumber. Success shows the finished text and continue button; failure goes through
 * HandleError, which stops the coroutine and hides this screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class FirmwareUpdateController : MonoBehaviour {
    public GameObject spinner;
    public GameObject firstText;
    public GameObject updatingText;
    public GameObject finishedText;
    public GameObject continueButton;
    public GameObject startButton;
    public GameObject skipButton;
    /// <summary>
    /// Resource name of the first firmware image; its size is sent first, then the same name is
    /// streamed. path_alt is used only by AutomatedUpdate2017 when the first image does not raise
    /// the reported version to versionNumber.
    /// </summary>
    public string path;
    public string path_alt;
    /// <summary>
    /// Target version; an update counts as done once Telemetry_DroneSvnVersion is at least this
    /// value.
    /// </summary>
    public int versionNumber;
    public GameObject parent;
    public CanvasGroup group;
    public GameObject firmwareCheck;
    public CanvasGroup firmwareUpdateCanvasGroup;
    public GameObject checking;
    public GameObject error;
    /// <summary>
    /// Static, so once set it stays set for the rest of the run across instances and scenes until
    /// some code clears it.
    /// </summary>
    public static bool fwUpdateSkipped = false;
    public MainMenuController mmController;

    /// <summary>
    /// Cached in Start; when startButton is unassigned it stays null and Update leaves
    /// interactivity alone.
    /// </summary>
    Selectable startSelectable;

    private void Start() {
        if (startButton)
        {
            startSelectable = startButton.GetComponent<Selectable>();
        }
    }

    private void Update() {
        bool canStartUpdate = false;

        var jsoninst = JSONInstance.GetInstance();
        bool telemetryValid;
        int takeoffState;
        int rfStrength;

        // The three values are copied under TelemetryLock so the checks below see one consistent
        // snapshot rather than fields changed mid-read by whatever writes telemetry.
        lock (jsoninst.TelemetryLock)
        {
            telemetryValid = jsoninst.TelemetryValid;
            takeoffState = jsoninst.Telemetry_TakeoffState;
            rfStrength = jsoninst.Telemetry_RF_Strength;
        }

        if (telemetryValid)
        {
            // Example: takeoffState 0 enables the button on any drone; for ProSeries, takeoffState
            // 1 with rfStrength 0 also enables it, while takeoffState 1 with any other strength
            // does not. Invalid telemetry leaves it disabled.
            canStartUpdate = takeoffState == 0;

            if (ConnectedDroneType.type == ConnectedDroneType.EType.ProSeries)
            {
                canStartUpdate |= (rfStrength == 0 && takeoffState == 1);
            }
        }

        if (startSelectable)
        {
            startSelectable.interactable = canStartUpdate;
        }
    }

    /// <summary>
    /// Has no body, so binding it to a UI event has no effect.
    /// </summary>
    public void UnlockFirmware() {
    }

    public void StartFirmwareUpdate()
    {
        spinner.SetActive(true);
        firstText.SetActive(false);
        startButton.SetActive(false);
        if (skipButton != null)
        {
            skipButton.SetActive(false);
        }
        updatingText.SetActive(true);
        // Drones for which Is_JSON_Type_2016_Drone is true get the fixed-delay sequence; all
        // others get the reply-checked sequence with a fallback image.
        if(JSONInstance.Is_JSON_Type_2016_Drone())
        {
            StartCoroutine(AutomatedUpdate2016());
        }
        else
        {
            StartCoroutine(AutomatedUpdate2017());
        }
    }

    public void SkipFirmwareUpdate() {
        fwUpdateSkipped = true;
        spinner.SetActive(false);
        updatingText.SetActive(false);
        firstText.SetActive(true);
        checking.SetActive(true);
        // Hides the whole parent panel, not just this object; the text and checking objects are
        // reset first so the panel shows its initial state if it is shown again.
        transform.parent.gameObject.SetActive(false);
    }

    IEnumerator AutomatedUpdate2017()
    {
        Debug.Log("2017 Updater regular attempt");
        JSONInstance TelemetryAndVideo = JSONInstance.GetInstance();
        yield return new WaitForSeconds(1);

        string FWName = path;
        Debug.Log(string.Format("FU: path: {0}", path));

        int fwsize = TelemetryAndVideo.GetResourceSize(FWName);
        Debug.Log(string.Format("FU: fwsize: {0}", fwsize));

        int sendFwBinCounter = 0;
        // Set at the start of each send attempt; a reply is accepted only if SFWBR_Timestamp is
        // not earlier than this, so a reply left over from an earlier attempt is ignored.
        System.DateTime timeAtStart;

        // Repeats while no fresh reply arrived, or the reply type is empty or contains "not
        // found"; the port from an accepted reply is used for streaming below.
        do
        {
            timeAtStart = System.DateTime.Now;

            TelemetryAndVideo.Call_sendFWBin(fwsize);

            // Waits frame by frame for a fresh reply, giving up on this attempt after 5 seconds.
            while (TelemetryAndVideo.SFWBR_Timestamp < timeAtStart && (System.DateTime.Now - timeAtStart).TotalSeconds < 5)
            {
                yield return null;
            }

            sendFwBinCounter++;

            // The counter check runs before the loop condition, so after five rejected replies the
            // sixth send ends in HandleError whatever its reply.
            if (sendFwBinCounter > 5)
            {
                HandleError();
                yield break;
            }
        }
        while (TelemetryAndVideo.SFWBR_Timestamp < timeAtStart || string.IsNullOrEmpty(TelemetryAndVideo.SFWBR.type) || TelemetryAndVideo.SFWBR.type.Contains("not found"));

        Debug.Log(string.Format("FU: sent bin"));
        Debug.Log(string.Format("FU: sending resource stream to port: {0}", TelemetryAndVideo.SFWBR.port));
        TelemetryAndVideo.SendResourceStream(FWName, TelemetryAndVideo.SFWBR.port);
        yield return new WaitForSeconds(1);
        Debug.Log(string.Format("FU: upgrading firmware"));
        TelemetryAndVideo.Call_upgradeFW();
        yield return new WaitForSeconds(1);

        int updateCount = 0;
        float timeAtVersionCheckStart = Time.time;

        // Polls once per second, requesting fresh telemetry each time, for at most 60 polls (about
        // a minute) until the version reaches versionNumber.
        while (TelemetryAndVideo.Telemetry_DroneSvnVersion < versionNumber && updateCount < 60)
        {
            yield return new WaitForSeconds(1);
            TelemetryAndVideo.Call_getTelemetryData();
            updateCount++;

            Debug.LogFormat("FIRMWARE VERSION CHECK(A) count {0} time {1} Current {2} Wanted {3}",
                updateCount, Time.time - timeAtVersionCheckStart, TelemetryAndVideo.Telemetry_DroneSvnVersion, versionNumber);
        }

        if (TelemetryAndVideo.Telemetry_DroneSvnVersion >= versionNumber)
        {
            spinner.SetActive(false);
            updatingText.SetActive(false);
            finishedText.SetActive(true);
            continueButton.SetActive(true);
            PlayerPrefs.SetInt("MaidenFlight", 1);

            MainMenuController.fwUpdateComplete = true;
        }
        else
        {
            // Fallback: repeats the same send, stream, upgrade and poll sequence with path_alt,
            // with the retry and poll counters reset so it gets its own full budget.
            Debug.Log("2017 alt attempt");
            FWName = path_alt;
            Debug.Log(string.Format("FU: path: {0}", path_alt));
            fwsize = TelemetryAndVideo.GetResourceSize(FWName);
            Debug.Log(string.Format("FU: fwsize: {0}", fwsize));

            sendFwBinCounter = 0;

            do
            {
                timeAtStart = System.DateTime.Now;

                TelemetryAndVideo.Call_sendFWBin(fwsize);

                while (TelemetryAndVideo.SFWBR_Timestamp < timeAtStart && (System.DateTime.Now - timeAtStart).TotalSeconds < 5)
                {
                    yield return null;
                }

                sendFwBinCounter++;

                if (sendFwBinCounter > 5)
                {
                    HandleError();
                    yield break;
                }
            }
            while (TelemetryAndVideo.SFWBR_Timestamp < timeAtStart || string.IsNullOrEmpty(TelemetryAndVideo.SFWBR.type) || TelemetryAndVideo.SFWBR.type.Contains("not found"));

            Debug.Log(string.Format("FU: sent bin"));
            Debug.Log(string.Format("FU: sending resource stream to port: {0}", TelemetryAndVideo.SFWBR.port));
            TelemetryAndVideo.SendResourceStream(FWName, TelemetryAndVideo.SFWBR.port);
            yield return new WaitForSeconds(1);
            Debug.Log(string.Format("FU: upgrading firmware"));
            TelemetryAndVideo.Call_upgradeFW();
            yield return new WaitForSeconds(1);

            updateCount = 0;
            timeAtVersionCheckStart = Time.time;

            while (TelemetryAndVideo.Telemetry_DroneSvnVersion < versionNumber && updateCount < 60)
            {
                yield return new WaitForSeconds(1);
                TelemetryAndVideo.Call_getTelemetryData();
                updateCount++;

                Debug.LogFormat("FIRMWARE VERSION CHECK(B) count {0} time {1} Current {2} Wanted {3}",
                    updateCount, Time.time - timeAtVersionCheckStart, TelemetryAndVideo.Telemetry_DroneSvnVersion, versionNumber);
            }

            if (TelemetryAndVideo.Telemetry_DroneSvnVersion >= versionNumber)
            {
                spinner.SetActive(false);
                updatingText.SetActive(false);
                finishedText.SetActive(true);
                continueButton.SetActive(true);
                PlayerPrefs.SetInt("MaidenFlight", 1);

                MainMenuController.fwUpdateComplete = true;
            }
            else
            {
                // The alternate image also left the version below versionNumber, so the update
                // fails.
                HandleError();
            }
        }
    }

    /// <summary>
    /// Uses fixed waits instead of checking replies: 2 seconds, send size, 3 seconds, stream to
    /// whatever port SFWBR holds then, 6 seconds, upgrade, 60 seconds, then a single version check
    /// with no polling, no telemetry request and no alternate image, about 71 seconds before any
    /// result shows.
    /// </summary>
    IEnumerator AutomatedUpdate2016()
    {
        Debug.Log("Pro Updater");
        JSONInstance TelemetryAndVideo = JSONInstance.GetInstance();
        yield return new WaitForSeconds(2);

        string FWName = path;
        Debug.Log(string.Format("FU: path: {0}", path));

        int fwsize = TelemetryAndVideo.GetResourceSize(FWName);
        Debug.Log(string.Format("FU: fwsize: {0}", fwsize));
        TelemetryAndVideo.Call_sendFWBin(fwsize);

        yield return new WaitForSeconds(3);
        Debug.Log(string.Format("FU: sent bin"));

        Debug.Log(string.Format("FU: sending resource stream to port: {0}", TelemetryAndVideo.SFWBR.port));
        TelemetryAndVideo.SendResourceStream(FWName, TelemetryAndVideo.SFWBR.port);
        yield return new WaitForSeconds(6);

        Debug.Log(string.Format("FU: upgrading firmware"));
        TelemetryAndVideo.Call_upgradeFW();
        yield return new WaitForSeconds(60);

        if (JSONInstance.GetInstance().Telemetry_DroneSvnVersion >= versionNumber)
        {
            spinner.SetActive(false);
            updatingText.SetActive(false);
            finishedText.SetActive(true);
            continueButton.SetActive(true);
            PlayerPrefs.SetInt("MaidenFlight", 1);
        }
        else
        {
            HandleError();
        }
    }

    /// <summary>
    /// Called from inside the update coroutines; StopAllCoroutines ends every coroutine on this
    /// component, and each caller returns right after so nothing further runs.
    /// </summary>
    private void HandleError()
    {
        StopAllCoroutines();

        spinner.SetActive(false);
        updatingText.SetActive(false);

        if (error != null)
        {
            // The canvas group is faded out only when an error object exists; otherwise this
            // object is just disabled.
            group.alpha = 0;
            error.SetActive(true);
        }

        // Disabling this object also halts its coroutines and stops Update from running.
        gameObject.SetActive(false);
    }
}
