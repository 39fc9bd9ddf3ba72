/*
 * Runs the startup sequence for a drone with a streaming GPS transmitter. It waits for an HTTP
 * connection, shows the terms once and checks controller pairing. It then reads the Sonix, Rx and
 * Tx firmware dates and flashes any component whose date sorts below the bundled file's date,
 * shows an infographic once and loads the inflight scene. ControlMainMenu is one coroutine that
 * drives the whole flow by yielding to smaller Wait, Update and Retrieve coroutines, most of which
 * show one panel and poll until a condition holds. Button handlers and FirmwareUpdate events only
 * increment counters or store values, and the waiting coroutines compare each counter with a
 * snapshot taken before they started. Two static flags keep the firmware flow and the automatic
 * jump to the inflight scene to once per app run across scene reloads, while PlayerPrefs make the
 * terms and infographic screens appear once across runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// This controller controls the startup workflow for users that have a Streaming GPS Tx.

// Users are first asked to accept the terms of use.
// After that, the firmware versions are read and compared to a list of known most recent versions.
// If any firmware can be updated, users are asked to disarm their drone and to press the update button.
// If the Sonix identifies new firmware, it is then updated, and then users are asked to reconnect to the drone in the WiFi settings.
// If the Rx identifies new firmware, it is then updated, and then users are asked to wait until the new Rx software is ready before continuing.
// If the Tx identifies new firmware, it is then updated, and then users are asked to power-cycle their drone.
// Inflight scene is then loaded.
public class StreamingGps17MainMenuController : MonoBehaviour
{
    /// <summary>
    /// Scene references for each prompt, progress indicator and message; all showing, hiding and
    /// interactable changes go through helpers that ignore a null reference, so an unassigned entry
    /// leaves that step without visible UI.
    /// </summary>
    public GameObject connectingActivityIndicatorGameObject;
    public GameObject termsOfUseGameObject;
    public GameObject repairControllerPromptGameObject;
    public Button repairControllerSkipButton;
    public Button repairControllerContinueButton;
    public GameObject firmwareCheckGameObject;
    public GameObject firmwareUpdateConfirmationPromptGameObject;
    public Button firmwareUpdateConfirmationSkipButton;
    public Button firmwareUpdateConfirmationUpdateButton;
    public GameObject sdCardInsertionPromptGameObject;
    public GameObject sonixFirmwareUpdateProgressIndicatorGameObject;
    /// <summary>
    /// Progress bars are driven by setting their x scale to FirmwareUpdate.progress each frame, so
    /// the bar's pivot decides which edge it grows from.
    /// </summary>
    public RectTransform sonixFirmwareUpdateProgressBarTx;
    public GameObject wifiReconnectionPromptGameObject;
    public GameObject landingPromptGameObject;
    public GameObject rxFirmwareUpdateProgressIndicatorGameObject;
    public RectTransform rxFirmwareUpdateProgressBarTx;
    public GameObject rxRebootingMessageGameObject;
    public GameObject txFirmwareUpdateProgressIndicatorGameObject;
    public RectTransform txFirmwareUpdateProgressBarTx;
    public GameObject txPowerCyclePromptGameObject;
    public GameObject firmwareUpdateSuccessMessageGameObject;
    public GameObject firmwareUpdateFailureMessageGameObject;
    /// <summary>
    /// WaitForInfographicClose shows only the first element; OnDisable hides the whole array.
    /// </summary>
    public GameObject[] infographicsGPS;

    /// <summary>
    /// Its doesSkipCheck flag is set while the firmware flow runs and cleared afterwards and in
    /// OnDisable.
    /// </summary>
    public DronePingCheck pingCheck;

    string sonixFirmwareDateString;   // Date-time string of the released Sonix firmware. We must not find something older than this.
    string rxFirmwareDateString;      // Date-time string of the released Rx firmware. We must not find something older than this.
    string txFirmwareDateString;      // Date-time string of the released Tx firmware. We must not find something older than this.

    /// <summary>
    /// Scene name written to LoadLevel.next before the Loading scene is loaded.
    /// </summary>
    public string inflightLevelName;

    /// <summary>
    /// Set true only once ControlMainMenu has passed the firmware steps; reset at the start of each
    /// run and in OnDisable, so other code can poll it.
    /// </summary>
    public bool allFirmwareUpdateProcessesAreComplete { get; private set; }

    /// <summary>
    /// Taken from the same GameObject in Awake, which also subscribes to its three events.
    /// </summary>
    FirmwareUpdate firmwareUpdater;

    /// <summary>
    /// Latest dates stored by HandleFirmwareVersionRetrieved; every retrieval overwrites all three,
    /// including with null or empty values when a component did not answer.
    /// </summary>
    string retrievedSonixFwDateString;
    string retrievedRxFwDateString;
    string retrievedTxFwDateString;

    /// <summary>
    /// True when the Rx reported no date. It makes the Rx update mandatory, disables the skip
    /// button, lifts the disarm requirement on the Update button and forces a full restart after
    /// the Rx reboot.
    /// </summary>
    bool rxWasUnresponsiveDuringFirmwareCheck;
    bool controllerIsPaired;
    bool sdCardIsPresent;
    bool droneIsDisarmed;
    bool updateDidComplete;
    /// <summary>
    /// Shared by the update prompt and the SD card prompt; once true, the Tx, Sonix and
    /// success-message steps are skipped, and the Rx step too unless the Rx was unresponsive.
    /// </summary>
    bool skipUpdateWasSelected;
    /// <summary>
    /// Survives RestartControlMainMenu because it is an instance field, so after a skip the
    /// restarted flow bypasses the pairing check and the version check stops requiring a Tx date;
    /// it is also passed to Disconnect at the end.
    /// </summary>
    bool skipControllerRepairWasSelected;
    bool doesGoToInflightSceneAutomatically;

    /// <summary>
    /// Static so it outlives a scene reload: once set, every later OnEnable jumps straight past the
    /// terms, pairing and firmware steps.
    /// </summary>
    static bool fwUpdateHasBeenCompletedOrSkipped = false;
    static bool hasGoneToInflightSceneAutomaticallyFirstTime;

    /// <summary>
    /// Handlers only increment these counters; a waiting coroutine snapshots a value first and
    /// loops until it differs, so a click arriving between frames is still seen and extra clicks
    /// have no further effect.
    /// </summary>
    int firmwareVersionRetrievalCount;
    int termsAcceptanceButtonClickCount;
    int repairControllerContinueButtonClickCount;
    int repairControllerSkipButtonClickCount;
    int firmwareUpdateConfirmationButtonClickCount;
    int firmwareUpdateSkipButtonClickCount;
    int sdCardInsertionContinueButtonClickCount;
    int sdCardInsertionSkipButtonClickCount;
    int firmwareUpdateCompletedCount;
    int firmwareUpdateErrorCount;
    int landingContinueButtonClickCount;
    int txRebootContinueButtonClickCount;
    int firmwareUpdateSuccessMessageContinueButtonClickCount;
    int infographicCloseCount;


    /// <summary>
    /// Runs before OnEnable, so the event subscriptions and released date strings exist before
    /// ControlMainMenu starts.
    /// </summary>
    void Awake()
    {
        firmwareUpdater = GetComponent<FirmwareUpdate>();
        firmwareUpdater.onFirmwareVersionRetrieved += HandleFirmwareVersionRetrieved;
        firmwareUpdater.onUpdateComplete += HandleFirmwareUpdateComplete;
        firmwareUpdater.onUpdateFailed += HandleFirmwareUpdateFailed;
        FirmwareDownload.FindSources();
        
        // The firmware update logic requires a database of the file release dates for each component.
        // The specific format and values of these strings are important, so derive the strings from a sample file.
        sonixFirmwareDateString = FirmwareDownload.GetFileDateString(FirmwareDownload.EComponent.Sonix);
        rxFirmwareDateString = FirmwareDownload.GetFileDateString(FirmwareDownload.EComponent.Rx);
        txFirmwareDateString = FirmwareDownload.GetFileDateString(FirmwareDownload.EComponent.Tx);
    }

    void OnEnable()
    {
        // Each enable starts a fresh ControlMainMenu; the static flags decide how much of it
        // repeats.
        StartCoroutine(ControlMainMenu());
    }

    /// <summary>
    /// Null-tolerant helpers for panels and buttons; an unassigned reference is ignored rather than
    /// throwing.
    /// </summary>
    void Activate(GameObject gameObjectToActivate)
    {
        if (gameObjectToActivate) gameObjectToActivate.SetActive(true);
    }

    void Inactivate(GameObject gameObjectToInactivate)
    {
        if (gameObjectToInactivate) gameObjectToInactivate.SetActive(false);
    }

    void MakeInteractable(Button buttonToMakeInteractable)
    {
        if (buttonToMakeInteractable) buttonToMakeInteractable.interactable = true;
    }

    void MakeUninteractable(Button buttonToMakeUninteractable)
    {
        if (buttonToMakeUninteractable) buttonToMakeUninteractable.interactable = false;
    }

    void SetInteractable(Button buttonToSetInteractable, bool isInteractable)
    {
        if (buttonToSetInteractable) buttonToSetInteractable.interactable = isInteractable;
    }

    /// <summary>
    /// Hides every panel and infographic and unloads the firmware files, so re-enabling starts from
    /// a blank screen; the ping check is restored in case the flow stopped midway.
    /// </summary>
    void OnDisable()
    {
        Inactivate(connectingActivityIndicatorGameObject);
        Inactivate(termsOfUseGameObject);
        Inactivate(repairControllerPromptGameObject);
        Inactivate(firmwareCheckGameObject);
        Inactivate(firmwareUpdateConfirmationPromptGameObject);
        Inactivate(sdCardInsertionPromptGameObject);
        Inactivate(sonixFirmwareUpdateProgressIndicatorGameObject);
        Inactivate(wifiReconnectionPromptGameObject);
        Inactivate(landingPromptGameObject);
        Inactivate(rxFirmwareUpdateProgressIndicatorGameObject);
        Inactivate(rxRebootingMessageGameObject);
        Inactivate(txFirmwareUpdateProgressIndicatorGameObject);
        Inactivate(txPowerCyclePromptGameObject);
        Inactivate(firmwareUpdateSuccessMessageGameObject);
        Inactivate(firmwareUpdateFailureMessageGameObject);
        foreach (GameObject infographic in infographicsGPS)
        {
            Inactivate(infographic);
        }

        if (pingCheck)
        {
            pingCheck.doesSkipCheck = false;
        }

        allFirmwareUpdateProcessesAreComplete = false;

        FirmwareDownload.UnloadAllFiles();
    }

    /// <summary>
    /// Takes effect only if called before ControlMainMenu reaches its final scene check; after that
    /// the coroutine just idles.
    /// </summary>
    public void SetToGoToInflightSceneAutomatically()
    {
        doesGoToInflightSceneAutomatically = true;
    }

    /// <summary>
    /// StopAllCoroutines also stops the calling flow and any polling child coroutines still
    /// running, so no stale loop keeps writing shared fields during the new run.
    /// </summary>
    void RestartControlMainMenu()
    {
        StopAllCoroutines();
        StartCoroutine(ControlMainMenu());
    }

    IEnumerator ControlMainMenu()
    {
        // At present, once firmware is updated, the new firmware is cached by Android, and so subsequent usages of the app
        // result in the update process immediately completing.

        // This downside is understood to be an acceptable risk.

        // Crucially, there should be no chance of an infinite loop, i.e. conditions under which the code always restarts at the Firmware Check scene.

        // Legacy scene flow:
        // This coroutine checks the pairing status of the drone and controller,
        // and controls the user interactions required to update the pairing.
        // After the pairing has been updated, firmware for each element of the setup are checked,
        // and, if necessary, updated.
        string termsAcceptedPlayerPrefsKey = "StreamingGps17MainMenuController.termsAccepted";
        string infographicSeenPlayerPrefsKey = "StreamingGps17MainMenuController.infographicSeen";
        // Cleared first so observers see false while a restarted flow runs.
        allFirmwareUpdateProcessesAreComplete = false;

        // Skipped entirely after the first completion in this app run, so a reload goes straight
        // to the Disconnect, infographic and scene steps.
        if (!fwUpdateHasBeenCompletedOrSkipped)
        {
            // Blocks until the drone answers SYS_STATUS without a WWW error; there is no timeout.
            yield return StartCoroutine(WaitForFullConnection());

            // GetInt returns 0 for a missing key, so the terms show on first use and never again
            // once accepted.
            if (PlayerPrefs.GetInt(termsAcceptedPlayerPrefsKey) == 0)
            {
                yield return StartCoroutine(WaitForTermsAcceptanceButtonClick());
                PlayerPrefs.SetInt(termsAcceptedPlayerPrefsKey, 1);
            }

            UbloxDownload.Subscribe();
            FirmwareDownload.Subscribe();

            // Set for the whole firmware flow, whose reboots drop the connection, and cleared at
            // its end.
            if (pingCheck)
            {
                pingCheck.doesSkipCheck = true;
            }

            // When Skip is chosen inside WaitForPairedController, the flow restarts from the top
            // with this flag now true, so this block is bypassed and the version check no longer
            // waits for a Tx date.
            if (!skipControllerRepairWasSelected)
            {
                yield return StartCoroutine(WaitForPairedController());

                if (skipControllerRepairWasSelected)
                {
                    RestartControlMainMenu();
                    yield break;
                }
            }

            yield return StartCoroutine(WaitForFirmwareVersionRetrieval());

            // String.Compare orders null before any string, so a missing Sonix date also counts as
            // needing an update; the comparison is textual, which is why the released strings are
            // taken from sample files in the same format.
            bool sonixFirmwareDoesRequireUpdating = (String.Compare(retrievedSonixFwDateString, sonixFirmwareDateString) < 0);
            rxWasUnresponsiveDuringFirmwareCheck = String.IsNullOrEmpty(retrievedRxFwDateString);
            // An Rx that reported nothing is treated as needing an update and is flagged as
            // unresponsive for the later steps.
            bool rxFirmwareDoesRequireUpdating = rxWasUnresponsiveDuringFirmwareCheck || (String.Compare(retrievedRxFwDateString, rxFirmwareDateString) < 0);
            // By contrast, a missing Tx date, as when pairing was skipped, never triggers a Tx
            // update.
            bool txFirmwareDoesRequireUpdating =
                !String.IsNullOrEmpty(retrievedTxFwDateString) &&
                (String.Compare(retrievedTxFwDateString, txFirmwareDateString) < 0);
            bool anyFirmwareDoesRequireUpdating = (sonixFirmwareDoesRequireUpdating || rxFirmwareDoesRequireUpdating || txFirmwareDoesRequireUpdating);

            if (anyFirmwareDoesRequireUpdating)
            {
                // Shown while the SD card query runs.
                Activate(firmwareCheckGameObject);

                // The SD Card is used to store firmware updates for Sonix and Rx.
                // If potential updates exist, check whether an SD card is inserted into the drone.
                yield return StartCoroutine(RetrieveSDCardPresence());

                Inactivate(firmwareCheckGameObject);

                // Example: only Sonix is older and no card is found, so the condition is false, no
                // prompt appears and the flow continues to the end as if nothing were due. The Tx
                // and Rx steps do not depend on the card.
                if (sdCardIsPresent || txFirmwareDoesRequireUpdating || rxFirmwareDoesRequireUpdating)
                {
                    yield return StartCoroutine(WaitForFirmwareUpdateButtonClick());

                    // The disarm prompt is shown here only if another component follows, since the
                    // Update button already required a disarmed drone.
                    if (txFirmwareDoesRequireUpdating && !skipUpdateWasSelected)
                    {
                        if (sonixFirmwareDoesRequireUpdating || rxFirmwareDoesRequireUpdating)
                        {
                            yield return StartCoroutine(WaitForDisarmButtonClick());
                        }

                        // The Tx update is handled first, because the connection to the drone is lost after the drone reboot.
                        yield return StartCoroutine(UpdateTxFirmware());

                        // ShowUpdateFailureMessage never finishes, so a failed update halts the
                        // flow on the failure panel.
                        if (!updateDidComplete)
                        {
                            yield return StartCoroutine(ShowUpdateFailureMessage());
                        }

                        yield return StartCoroutine(WaitForTxReboot());
                    }

                    // The Rx step still runs after a skip when the Rx was unresponsive, though the
                    // skip button is disabled in that case.
                    if (rxFirmwareDoesRequireUpdating)
                    {
                        if (!skipUpdateWasSelected || rxWasUnresponsiveDuringFirmwareCheck)
                        {
                            if (sonixFirmwareDoesRequireUpdating)
                            {
                                yield return StartCoroutine(WaitForDisarmButtonClick());
                            }

                            yield return StartCoroutine(UpdateRxFirmware());

                            if (!updateDidComplete)
                            {
                                yield return StartCoroutine(ShowUpdateFailureMessage());
                            }

                            yield return StartCoroutine(WaitForRxReboot());

                            // Restarts with pairing re-enabled so that every version is read again
                            // and pairing is re-checked now that the Rx reports a date.
                            if (rxWasUnresponsiveDuringFirmwareCheck)
                            {
                                skipControllerRepairWasSelected = false;
                                RestartControlMainMenu();
                                yield break;
                            }
                        }
                    }

                    // Sonix is flashed only with a card present, and last, because its reboot
                    // drops the WiFi link that the other steps rely on.
                    if (sdCardIsPresent)
                    {
                        if (sonixFirmwareDoesRequireUpdating)
                        {
                            if (!skipUpdateWasSelected)
                            {
                                yield return StartCoroutine(UpdateSonixFirmware());

                                if (!updateDidComplete)
                                {
                                    yield return StartCoroutine(ShowUpdateFailureMessage());
                                }

                                // The Sonix update is left for last, because the connection to the drone is lost after the drone reboot.
                                yield return StartCoroutine(WaitForWifiReconnection());
                            }
                        }

                    }

                    // Shown after an update pass; skipped when the user chose Skip.
                    if (!skipUpdateWasSelected)
                    {
                        yield return StartCoroutine(WaitForFirmwareUpdateSuccessMessageContinueButtonClick());
                    }
                }
            }

            if (pingCheck)
            {
                pingCheck.doesSkipCheck = false;
            }
        }
        // Set even when nothing needed updating or the user skipped, so later runs in this process
        // bypass the firmware block.
        fwUpdateHasBeenCompletedOrSkipped = true;
        allFirmwareUpdateProcessesAreComplete = true;

        // Passes whether pairing was skipped, the instance flag that survived any restart.
        Disconnect.SetToWaitForStreamingWithGpsTxConnection(skipControllerRepairWasSelected);

        // At this  point the connection to the Tx firmware is restored.
        // Show the user infographics relevant to the Streaming GPS Tx.
        if (PlayerPrefs.GetInt(infographicSeenPlayerPrefsKey) == 0)
        {
            yield return StartCoroutine(WaitForInfographicClose());
            PlayerPrefs.SetInt(infographicSeenPlayerPrefsKey, 1);
        }

        // The first time the firmware update process is complete, advance automatically to the inflight scene.
        // This boolean must be static otherwise it will be reset to false when FirmwareCheck reloads.
        if (!hasGoneToInflightSceneAutomaticallyFirstTime)
        {
            hasGoneToInflightSceneAutomaticallyFirstTime = true;
            doesGoToInflightSceneAutomatically = true;
        }

        // Either the first completion or an earlier SetToGoToInflightSceneAutomatically call sends
        // the app through the Loading scene, with LoadLevel.next naming the target.
        if (doesGoToInflightSceneAutomatically)
        {
            LoadLevel.next = inflightLevelName;
            SceneManager.LoadSceneAsync("Loading");
        }
        while (true) // The idea is to leave this coroutine active so that the user can load the inflight scene manually.
        {
            yield return null;
        }
    }

    /// <summary>
    /// Repeats the SYS_STATUS request back to back, with no pause or limit, until one returns
    /// without a WWW error; the response body is not inspected.
    /// </summary>
    IEnumerator WaitForFullConnection()
    {
        Activate(connectingActivityIndicatorGameObject);
        while (true)
        {
            WWW www = new WWW(DroneConnection.httpPrefix + "ajax/command.json?command1=mavlink_message(SYS_STATUS)");
            yield return www;
            Debug.Log("StreamingGps17MainMenuController WaitForFullConnection www.error " + www.error);
            if (String.IsNullOrEmpty(www.error))
            {
                break;
            }
        }
        Inactivate(connectingActivityIndicatorGameObject);
    }

    /// <summary>
    /// Waits for the next HandleFirmwareVersionRetrieved call after starting a retrieval; because
    /// the snapshot is taken first, a callback raised inside StartFirmwareVersionRetrieval also
    /// ends the wait. With no callback it waits forever.
    /// </summary>
    IEnumerator RetrieveFirmwareVersions()
    {
        int previousFirmwareVersionRetrievalCount = firmwareVersionRetrievalCount;

        firmwareUpdater.StartFirmwareVersionRetrieval();

        while (firmwareVersionRetrievalCount == previousFirmwareVersionRetrievalCount)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Raised by the FirmwareUpdate event; bumping the counter is what releases
    /// RetrieveFirmwareVersions.
    /// </summary>
    void HandleFirmwareVersionRetrieved(string retrievedSonixFwDateString, string retrievedRxFwDateString, string retrievedTxFwDateString)
    {
        firmwareVersionRetrievalCount++;

        this.retrievedSonixFwDateString = retrievedSonixFwDateString;
        this.retrievedRxFwDateString = retrievedRxFwDateString;
        this.retrievedTxFwDateString = retrievedTxFwDateString;
    }

    /// <summary>
    /// Exits when the Sonix and Rx dates are present plus the Tx date unless pairing was skipped,
    /// or when Sonix answered but Rx stayed empty after seven attempts. Example: Rx silent, Sonix
    /// fine, attempts one to six each end with a 1.5 s pause and the seventh exits, about 9 s of
    /// pauses plus the retrievals. If Sonix never answers, or Rx answers but Tx does not while
    /// pairing is required, it keeps retrying.
    /// </summary>
    IEnumerator WaitForFirmwareVersionRetrieval()
    {
        int attemptsCount = 0;

        Activate(firmwareCheckGameObject);

        while (true)
        {
            yield return StartCoroutine(RetrieveFirmwareVersions());

            attemptsCount++;

            bool didRetrieveSonixFwDate = !String.IsNullOrEmpty(retrievedSonixFwDateString);
            bool didRetrieveRxFwDate = !String.IsNullOrEmpty(retrievedRxFwDateString);
            bool didRetrieveTxFwDate = !String.IsNullOrEmpty(retrievedTxFwDateString);

            // The Rx is very slow to report its firmware version, so only check seven times before assuming it must have been fitted
            // with older firmware before the Rx/Tx chip pair started to report their firmware version.
            if (didRetrieveSonixFwDate && didRetrieveRxFwDate && (skipControllerRepairWasSelected || didRetrieveTxFwDate))
            {
                break;
            }

            if (didRetrieveSonixFwDate && !didRetrieveRxFwDate && attemptsCount >= 7)
            {
                break;
            }

            yield return new WaitForSeconds(1.5f);
        }

        Inactivate(firmwareCheckGameObject);
    }

    /// <summary>
    /// Sets controllerIsPaired from bit 16 (value 65536) of onboard_control_sensors_health in the
    /// SYS_STATUS JSON; the cast needs a long, which MiniJSON produces for whole numbers. On a WWW
    /// error, a missing key or any other exception the field keeps its previous value rather than
    /// becoming false.
    /// </summary>
    IEnumerator GetControllerPairing()
    {
        WWW www = new WWW(DroneConnection.httpPrefix + "ajax/command.json?command1=mavlink_message(SYS_STATUS)");

        Debug.Log("StreamingGps17MainMenuController GetControllerPairing www.url " + www.url);
        float timeAtStart = Time.realtimeSinceStartup;

        yield return www;

        float timeTaken = Time.realtimeSinceStartup - timeAtStart;
        Debug.Log("StreamingGps17MainMenuController GetControllerPairing www.error " + www.error);
        Debug.Log("StreamingGps17MainMenuController GetControllerPairing www.text " + www.text);
        Debug.Log("StreamingGps17MainMenuController GetControllerPairing timeTaken " + timeTaken);

        if (String.IsNullOrEmpty(www.error))
        {
            try
            {
                Dictionary<string, object> mavlinkJson = Json.Deserialize(www.text) as Dictionary<string, object>;
                Dictionary<string, object> sysStatus = mavlinkJson["SYS_STATUS"] as Dictionary<string, object>;
                long onboardControlSensorsHealth = (long) sysStatus["onboard_control_sensors_health"];

                controllerIsPaired = ((onboardControlSensorsHealth & 65536L) == 65536L);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Shows the terms until HandleTermsAcceptanceButtonClicked moves the counter past the
    /// snapshot.
    /// </summary>
    IEnumerator WaitForTermsAcceptanceButtonClick()
    {
        int previousTermsAcceptanceButtonClickCount = termsAcceptanceButtonClickCount;

        Activate(termsOfUseGameObject);

        while (termsAcceptanceButtonClickCount == previousTermsAcceptanceButtonClickCount)
        {
            yield return null;
        }

        Inactivate(termsOfUseGameObject);
    }

    public void HandleTermsAcceptanceButtonClicked()
    {
        termsAcceptanceButtonClickCount++;
    }

    /// <summary>
    /// Returns at once if already paired. Otherwise it shows the repair prompt and re-checks
    /// pairing every second; Continue is enabled only while paired and Skip only while unpaired,
    /// and either click ends the loop.
    /// </summary>
    IEnumerator WaitForPairedController()
    {
        yield return StartCoroutine(GetControllerPairing());

        if (controllerIsPaired)
        {
            yield break;
        }

        Activate(repairControllerPromptGameObject);

        Coroutine updateControllerPairingCoroutine = StartCoroutine(UpdateControllerPairing());

        int previousRepairControllerContinueButtonClickCount = repairControllerContinueButtonClickCount;
        int previousRepairControllerSkipButtonClickCount = repairControllerSkipButtonClickCount;
        do
        {
            SetInteractable(repairControllerContinueButton, controllerIsPaired);
            SetInteractable(repairControllerSkipButton, !controllerIsPaired);
            yield return null;
            // Read after the yield so that a Skip click in the previous frame ends the loop on
            // this pass.
            skipControllerRepairWasSelected = (repairControllerSkipButtonClickCount != previousRepairControllerSkipButtonClickCount);
        }
        while (repairControllerContinueButtonClickCount == previousRepairControllerContinueButtonClickCount && !skipControllerRepairWasSelected);

        Inactivate(repairControllerPromptGameObject);

        // Stops the one-second pairing poll so it cannot change controllerIsPaired later.
        StopCoroutine(updateControllerPairingCoroutine);
    }

    IEnumerator UpdateControllerPairing()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(GetControllerPairing());
        }
    }

    public void HandleRepairControllerContinueButtonClicked()
    {
        repairControllerContinueButtonClickCount++;
    }

    public void HandleRepairControllerSkipButtonClicked()
    {
        repairControllerSkipButtonClickCount++;
    }

    /// <summary>
    /// Update is enabled only while the drone reads disarmed, except when the Rx was unresponsive,
    /// where both the disarm gate and the skip option are lifted. UpdateArmedState starts from
    /// false, so Update stays disabled for at least a second.
    /// </summary>
    IEnumerator WaitForFirmwareUpdateButtonClick()
    {
        int previousFirmwareUpdateConfirmationButtonClickCount = firmwareUpdateConfirmationButtonClickCount;
        int previousFirmwareUpdateSkipButtonClickCount = firmwareUpdateSkipButtonClickCount;

        bool updateMayBeSkipped = !rxWasUnresponsiveDuringFirmwareCheck;
        Activate(firmwareUpdateConfirmationPromptGameObject);
        SetInteractable(firmwareUpdateConfirmationSkipButton, updateMayBeSkipped);

        Coroutine updateArmedStateCoroutine = StartCoroutine(UpdateArmedState());

        do
        {
            bool updateMayBegin = droneIsDisarmed || rxWasUnresponsiveDuringFirmwareCheck;
            SetInteractable(firmwareUpdateConfirmationUpdateButton, updateMayBegin);
            yield return null;
            skipUpdateWasSelected = (firmwareUpdateSkipButtonClickCount != previousFirmwareUpdateSkipButtonClickCount);
        }
        while (firmwareUpdateConfirmationButtonClickCount == previousFirmwareUpdateConfirmationButtonClickCount && !skipUpdateWasSelected);

        Inactivate(firmwareUpdateConfirmationPromptGameObject);

        StopCoroutine(updateArmedStateCoroutine);
    }

    public void HandleFirmwareUpdateConfirmationButtonClicked()
    {
        firmwareUpdateConfirmationButtonClickCount++;
    }

    public void HandleFirmwareUpdateSkipButtonClicked()
    {
        firmwareUpdateSkipButtonClickCount++;
    }

    /// <summary>
    /// Sends getSDSpace and waits until the telemetry timestamp is no earlier than the request, so
    /// an older reading is not reused; a total space above zero means a card is present. Without a
    /// fresh reply it waits indefinitely.
    /// </summary>
    IEnumerator RetrieveSDCardPresence()
    {
        JSONInstance jSONInstance = JSONInstance.GetInstance();
        System.DateTime timeAtStart = System.DateTime.Now;
        jSONInstance.Call_getSDSpace();
        do
        {
            yield return null;
        }
        while (jSONInstance.Telemetry_SDSpace_Timestamp < timeAtStart);

        sdCardIsPresent = (jSONInstance.Telemetry_SDSpace_TotalSpace > 0);
    }

    /// <summary>
    /// Checks once and returns if a card is present; otherwise it shows the insertion prompt,
    /// re-checks every second and enables its first child Button only while a card is found. Its
    /// Skip sets the same skipUpdateWasSelected as the update prompt, so it also suppresses the
    /// later update steps.
    /// </summary>
    IEnumerator WaitForSdCardInsertionButtonClick()
    {
        yield return StartCoroutine(RetrieveSDCardPresence());

        if (sdCardIsPresent)
        {
            yield break;
        }

        Activate(sdCardInsertionPromptGameObject);

        Coroutine updateSdCardPresenceCoroutine = StartCoroutine(UpdateSdCardPresence());

        int previousSdCardInsertionContinueButtonClickCount = sdCardInsertionContinueButtonClickCount;
        int previousSdCardInsertionSkipButtonClickCount = sdCardInsertionSkipButtonClickCount;
        Button continueButton = sdCardInsertionPromptGameObject ? sdCardInsertionPromptGameObject.GetComponentInChildren<Button>() : null;
        do
        {
            SetInteractable(continueButton, sdCardIsPresent);
            yield return null;
            skipUpdateWasSelected = (sdCardInsertionSkipButtonClickCount != previousSdCardInsertionSkipButtonClickCount);
        }
        while (sdCardInsertionContinueButtonClickCount == previousSdCardInsertionContinueButtonClickCount && !skipUpdateWasSelected);

        Inactivate(sdCardInsertionPromptGameObject);

        StopCoroutine(updateSdCardPresenceCoroutine);
    }

    IEnumerator UpdateSdCardPresence()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(RetrieveSDCardPresence());
        }
    }

    public void HandleSdCardIntertionContinueButtonClicked()
    {
        sdCardInsertionContinueButtonClickCount++;
    }

    public void HandleSdCardIntertionSkipButtonClicked()
    {
        sdCardInsertionSkipButtonClickCount++;
    }

    /// <summary>
    /// Only counts; the Update*Firmware coroutines tell success from failure by which counter
    /// moved.
    /// </summary>
    void HandleFirmwareUpdateComplete()
    {
        firmwareUpdateCompletedCount++;
    }

    /// <summary>
    /// The message is not kept; only the counter change is used.
    /// </summary>
    void HandleFirmwareUpdateFailed(string errorMessage)
    {
        firmwareUpdateErrorCount++;
    }

    /// <summary>
    /// Loads the Sonix file, and with no file the step counts as failed. Otherwise it starts the
    /// flash, scales the bar by progress each frame and stops when either the complete or the
    /// failed counter moves; success means the complete counter moved. The file is unloaded on both
    /// paths.
    /// </summary>
    IEnumerator UpdateSonixFirmware()
    {
        byte[] fwBytes = FirmwareDownload.LoadFileContents(FirmwareDownload.EComponent.Sonix);

        if (fwBytes == null)
        {
            updateDidComplete = false;
        }
        else
        {
            int previousFirmwareUpdateCompletedCount = firmwareUpdateCompletedCount;
            int previousFirmwareUpdateErrorCount = firmwareUpdateErrorCount;

            Activate(sonixFirmwareUpdateProgressIndicatorGameObject);
            firmwareUpdater.StartUpdateSonix(fwBytes);

            while (firmwareUpdateCompletedCount == previousFirmwareUpdateCompletedCount && firmwareUpdateErrorCount == previousFirmwareUpdateErrorCount)
            {
                sonixFirmwareUpdateProgressBarTx.localScale = new Vector3(firmwareUpdater.progress, 1f, 1f);
                yield return null;
            }

            Inactivate(sonixFirmwareUpdateProgressIndicatorGameObject);

            updateDidComplete = !(firmwareUpdateCompletedCount == previousFirmwareUpdateCompletedCount);
        }

        FirmwareDownload.UnloadFileContents(FirmwareDownload.EComponent.Sonix);
    }

    /// <summary>
    /// Polls versions every 3 s until Sonix reports a date not older than the released one, so it
    /// ends only once the connection is back and the new firmware answers; there is no timeout.
    /// </summary>
    IEnumerator WaitForWifiReconnection()
    {
        Activate(wifiReconnectionPromptGameObject);

        while (true)
        {
            yield return new WaitForSeconds(3f);
            yield return StartCoroutine(RetrieveFirmwareVersions());

            // Detect successful WiFi reconnection after a Sonix reboot into the bootloader and then into the new firmware.
            // This firmware file is the only one that contains the Sonix number demarcated file release date values at the present time.
            if (!String.IsNullOrEmpty(retrievedSonixFwDateString) && (String.Compare(retrievedSonixFwDateString, sonixFirmwareDateString) >= 0))
            {
                break;
            }
        }

        Inactivate(wifiReconnectionPromptGameObject);
    }

    /// <summary>
    /// Reads HEARTBEAT and treats the drone as disarmed only when bit 7 (value 128) of base_mode is
    /// clear. Any WWW error or parse failure leaves the default false, so an unreachable drone
    /// counts as armed and disarm-gated buttons stay disabled.
    /// </summary>
    IEnumerator RetrieveArmedState()
    {
        WWW www = new WWW(DroneConnection.httpPrefix + "ajax/command.json?command1=mavlink_message(HEARTBEAT)");

        Debug.Log("StreamingGps17MainMenuController RetrieveArmedState www.url " + www.url);
        float timeAtStart = Time.realtimeSinceStartup;

        bool didRetrieveDisarmedConfirmation = false;

        yield return www;

        float timeTaken = Time.realtimeSinceStartup - timeAtStart;

        Debug.Log("StreamingGps17MainMenuController RetrieveArmedState www.error " + www.error);
        Debug.Log("StreamingGps17MainMenuController RetrieveArmedState www.text " + www.text);
        Debug.Log("StreamingGps17MainMenuController RetrieveArmedState timeTaken " + timeTaken);

        if (String.IsNullOrEmpty(www.error))
        {
            try
            {
                Dictionary<string, object> mavlinkJson = Json.Deserialize(www.text) as Dictionary<string, object>;
                Dictionary<string, object> heartbeat = mavlinkJson["HEARTBEAT"] as Dictionary<string, object>;
                long baseMode = (long)heartbeat["base_mode"];

                didRetrieveDisarmedConfirmation = ((baseMode & 128L) == 0);
            }
            catch (Exception)
            {
            }
        }

        droneIsDisarmed = didRetrieveDisarmedConfirmation;
    }

    /// <summary>
    /// Returns at once when the Rx was unresponsive or the drone already reads disarmed; otherwise
    /// it shows the landing prompt with Continue enabled only while disarmed and waits for a
    /// Continue click. UpdateArmedState resets the flag to false, so Continue stays disabled until
    /// its first poll a second later.
    /// </summary>
    IEnumerator WaitForDisarmButtonClick()
    {
        // Don't attempt to retrieve the armed state if we know we can't retrieve firmware version numbers
        if (rxWasUnresponsiveDuringFirmwareCheck)
        {
            yield break;
        }

        yield return StartCoroutine(RetrieveArmedState());

        if (droneIsDisarmed)
        {
            yield break;
        }

        Activate(landingPromptGameObject);

        Coroutine updateArmedStateCoroutine = StartCoroutine(UpdateArmedState());

        int previousLandingContinueButtonClickCount = landingContinueButtonClickCount;

        Button continueButton = landingPromptGameObject ? landingPromptGameObject.GetComponentInChildren<Button>() : null;

        do
        {
            SetInteractable(continueButton, droneIsDisarmed);
            yield return null;
        }
        while (landingContinueButtonClickCount == previousLandingContinueButtonClickCount);

        Inactivate(landingPromptGameObject);

        StopCoroutine(updateArmedStateCoroutine);
    }

    /// <summary>
    /// Polls every second until the coroutine that started it stops it.
    /// </summary>
    IEnumerator UpdateArmedState()
    {
        droneIsDisarmed = false;

        while (true)
        {
            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(RetrieveArmedState());
        }
    }

    public void HandleLandingContinueButtonClicked()
    {
        landingContinueButtonClickCount++;
    }

    /// <summary>
    /// Same pattern as UpdateSonixFirmware, with the Rx file and a null-checked progress bar.
    /// </summary>
    IEnumerator UpdateRxFirmware()
    {
        byte[] fwBytes = FirmwareDownload.LoadFileContents(FirmwareDownload.EComponent.Rx);

        if (fwBytes == null)
        {
            updateDidComplete = false;
        }
        else
        {
            int previousFirmwareUpdateCompletedCount = firmwareUpdateCompletedCount;
            int previousFirmwareUpdateErrorCount = firmwareUpdateErrorCount;

            Activate(rxFirmwareUpdateProgressIndicatorGameObject);
            firmwareUpdater.StartUpdateRx(fwBytes);

            while (firmwareUpdateCompletedCount == previousFirmwareUpdateCompletedCount && firmwareUpdateErrorCount == previousFirmwareUpdateErrorCount)
            {
                // The Rx and Tx use the same prefabs
                if (rxFirmwareUpdateProgressBarTx)
                {
                    rxFirmwareUpdateProgressBarTx.localScale = new Vector3(firmwareUpdater.progress, 1f, 1f);
                }

                yield return null;
            }

            Inactivate(rxFirmwareUpdateProgressIndicatorGameObject);

            updateDidComplete = !(firmwareUpdateCompletedCount == previousFirmwareUpdateCompletedCount);
        }

        FirmwareDownload.UnloadFileContents(FirmwareDownload.EComponent.Rx);
    }

    /// <summary>
    /// Waits a fixed 10 s, then polls versions every second until the Rx reports a date not older
    /// than the released one; no timeout.
    /// </summary>
    IEnumerator WaitForRxReboot()
    {
        Activate(rxRebootingMessageGameObject);

        Debug.Log("WaitForRxReboot start wait for ten seconds");
        yield return new WaitForSeconds(10f);
        Debug.Log("WaitForRxReboot end wait for ten seconds");

        while (true)
        {
            yield return StartCoroutine(RetrieveFirmwareVersions());

            // Detect successful connection to the Rx after it has rebooted into its new firmware.
            // This firmware file is the only one that contains the Rx number demarcated file release date values at the present time.
            if (!String.IsNullOrEmpty(retrievedRxFwDateString) && (String.Compare(retrievedRxFwDateString, rxFirmwareDateString) >= 0))
            {
                break;
            }
            yield return new WaitForSeconds(1f);
        }

        Inactivate(rxRebootingMessageGameObject);
    }

    /// <summary>
    /// Same pattern as UpdateRxFirmware, with the Tx file and bar.
    /// </summary>
    IEnumerator UpdateTxFirmware()
    {
        byte[] fwBytes = FirmwareDownload.LoadFileContents(FirmwareDownload.EComponent.Tx);

        if (fwBytes == null)
        {
            updateDidComplete = false;
        }
        else
        {
            int previousFirmwareUpdateCompletedCount = firmwareUpdateCompletedCount;
            int previousFirmwareUpdateErrorCount = firmwareUpdateErrorCount;

            Activate(txFirmwareUpdateProgressIndicatorGameObject);
            firmwareUpdater.StartUpdateTx(fwBytes);

            while (firmwareUpdateCompletedCount == previousFirmwareUpdateCompletedCount && firmwareUpdateErrorCount == previousFirmwareUpdateErrorCount)
            {
                // The Rx and Tx use the same prefabs
                if (txFirmwareUpdateProgressBarTx)
                {
                    txFirmwareUpdateProgressBarTx.localScale = new Vector3(firmwareUpdater.progress, 1f, 1f);
                }

                yield return null;
            }

            Inactivate(txFirmwareUpdateProgressIndicatorGameObject);

            updateDidComplete = !(firmwareUpdateCompletedCount == previousFirmwareUpdateCompletedCount);
        }

        FirmwareDownload.UnloadFileContents(FirmwareDownload.EComponent.Tx);
    }

    /// <summary>
    /// Continue is disabled before the panel shows. It is enabled only once the Tx reports a date
    /// not older than the released one, after a 4 s wait and one-second polls, and the panel then
    /// stays until it is clicked.
    /// </summary>
    IEnumerator WaitForTxReboot()
    {
        Button continueButton = txPowerCyclePromptGameObject ? txPowerCyclePromptGameObject.GetComponentInChildren<Button>() : null;
        MakeUninteractable(continueButton);

        Activate(txPowerCyclePromptGameObject);

        yield return new WaitForSeconds(4f);

        while (true)
        {
            yield return StartCoroutine(RetrieveFirmwareVersions());

            // Detect successful connection to the Tx after it has rebooted into its new firmware.
            // This firmware file is the only one that contains the Tx number demarcated file release date values at the present time.
            if (!String.IsNullOrEmpty(retrievedTxFwDateString) && (String.Compare(retrievedTxFwDateString, txFirmwareDateString) >= 0))
            {
                break;
            }
            yield return new WaitForSeconds(1f);
        }

        MakeInteractable(continueButton);
        int previousTxRebootContinueButtonClickCount = txRebootContinueButtonClickCount;

        while (txRebootContinueButtonClickCount == previousTxRebootContinueButtonClickCount)
        {
            yield return null;
        }

        Inactivate(txPowerCyclePromptGameObject);
    }

    public void HandleTxRebootContinueButtonClicked()
    {
        txRebootContinueButtonClickCount++;
    }

    /// <summary>
    /// Shows the success panel until its Continue handler runs.
    /// </summary>
    IEnumerator WaitForFirmwareUpdateSuccessMessageContinueButtonClick()
    {
        int previousFirmwareUpdateSuccessMessageContinueButtonClickCount = firmwareUpdateSuccessMessageContinueButtonClickCount;

        Activate(firmwareUpdateSuccessMessageGameObject);

        while (firmwareUpdateSuccessMessageContinueButtonClickCount == previousFirmwareUpdateSuccessMessageContinueButtonClickCount)
        {
            yield return null;
        }

        Inactivate(firmwareUpdateSuccessMessageGameObject);
    }

    public void HandleFirmwareUpdateSuccessMessageContinueButtonClicked()
    {
        firmwareUpdateSuccessMessageContinueButtonClickCount++;
    }

    /// <summary>
    /// Never completes, so the caller's flow halts here with the failure panel shown.
    /// </summary>
    IEnumerator ShowUpdateFailureMessage()
    {
        Activate(firmwareUpdateFailureMessageGameObject);

        while (true)
        {
            yield return null;
        }
    }

    public void HandleInfographicClosed()
    {
        Debug.Log("StreamingGps17MainMenuController HandleInfographicClosed");
        infographicCloseCount++;
    }

    /// <summary>
    /// Shows only the first infographic, if assigned, and waits until HandleInfographicClosed is
    /// called.
    /// </summary>
    IEnumerator WaitForInfographicClose()
    {
        int previousInfographicCloseCount = infographicCloseCount;

        if ((infographicsGPS != null) && (infographicsGPS.Length > 0) && infographicsGPS[0])
        {
            infographicsGPS[0].SetActive(true);
        }

        while (infographicCloseCount == previousInfographicCloseCount)
        {
            yield return null;
        }

        Debug.Log("Infographic closed");
    }

    bool QuickCheckForSDCard()
    {
        bool sdState = false;
        JSONInstance jSON = JSONInstance.GetInstance();

        float sdTimer = 0.0f;
        sdTimer += Time.deltaTime;
        while (sdTimer <= 5.0f)
        {
            sdState = (jSON.Telemetry_SDSpace_TotalSpace > 0);
        }
        return sdState;
    }
}
