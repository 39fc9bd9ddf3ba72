/*
 * Runs the startup flow of the Pro launcher screen. Safety messages are re-shown every frame until
 * dismissed. When the authorisation dialogue closes, the code either unblocks the drone straight
 * away or runs an accelerometer step and then a compass step. The compass step is skipped when the
 * Wi-Fi SSID and the drone's SVN version match the pair saved after the last finished calibration.
 * The ublox download controller stays hidden until the tutorial is done, using either the
 * PlayerPrefs flag or the first ProTutorials' onTutorialEnded event. The ublox update controller
 * is shown once the download dialogue is no longer showing.
 */
using UnityEngine;
using UnityEngine.UI;
using TrueNorth.Geographic;
using TMPro;


/// <summary>
/// Controls message triggers and modal behaviour in Pro Launcher screen.
/// </summary>
public class ProSafetyMessage : MonoBehaviour 
{

    /// <summary>
    /// Until this is true, Update re-activates every object in messages each frame, so hiding one
    /// of them elsewhere only lasts until the next frame.
    /// </summary>
    public bool dismiss;
    public GameObject[] messages;
    public GameObject[] tutorials;
    public GameObject accelComplete;
    public GameObject accelPanel;
    public GameObject compassStart;
    public GameObject compassYaw;
    public GameObject compassPitch;
    public GameObject compassRoll;
    public GameObject compassEnd;
    public TextMeshProUGUI compassYawComplete;
    public TextMeshProUGUI compassPitchComplete;
    public TextMeshProUGUI compassRollComplete;

    /// <summary>
    /// Colour for the compass COMPLETE labels; it is only assigned at the end of
    /// AutomateAcclerometerCalibration, from accelComplete's Text component.
    /// </summary>
    Color complete;

    /// <summary>
    /// PlayerPrefs keys for the SSID and SVN version recorded when a compass calibration finished;
    /// CompassCalibrationIsNecessary reads them and HandleCompassCalibrationComplete writes them.
    /// </summary>
    const string Key_SsidOfDroneWithKnownCompassCalibration = "ssidOfDroneWithKnownCompassCalibration";
    const string Key_SvnVersionOfDroneWithKnownCompassCalibration = "svnVersionOfDroneWithKnownCompassCalibration";

    public bool isGPS;
    public UbloxDownloadMainMenuController ubloxDownloadController;
    public GameObject ubloxUpdateControllerGameObject;
    /// <summary>
    /// Set in HandleTutorialEnded when the download dialogue is showing; Update watches it fall
    /// from true to false so HandleUbloxDownloadEnded runs once, on the frame the dialogue closes.
    /// </summary>
    bool ubloxDownloadControllerIsActive;
    bool m_IsTutorialFinished;

    void Start()
    {
        // A missing key reads as 0, so a first launch counts as tutorial not finished.
        m_IsTutorialFinished = PlayerPrefs.GetInt("TutorialCompleted") == 1;
        Debug.Log("TUTORIAL: " + m_IsTutorialFinished);

        if (ubloxDownloadController)
            ubloxDownloadController.gameObject.SetActive(m_IsTutorialFinished);

        // Subscribes only to the first entry that has a ProTutorials component; null entries and
        // entries without one are skipped.
        foreach (var obj in tutorials)
        {
            ProTutorials tuto = null;
            if (obj)
                tuto = obj.GetComponent<ProTutorials>();

            if (tuto)
            {
                tuto.onTutorialEnded += HandleTutorialEnded;
                break;
            }
        }
    }

    void Update()
    {
        //Handles message display
        if(GameObject.Find("Connecting") != null)
        {
            return;
        }
        if(!dismiss)
        {
            foreach(GameObject obj in messages)
            {
                obj.SetActive(true);
            }
            
        }
 
        // Nothing ublox-related runs until the tutorial is finished, either from the stored flag
        // in Start or via HandleTutorialEnded.
        if (m_IsTutorialFinished == false)
            return;

        if (ubloxDownloadController)
        {
            // Detect the end of the ublox download to activate the ublox update controller.
            if (ubloxDownloadControllerIsActive)
            {
                ubloxDownloadControllerIsActive = ubloxDownloadController.isShowingDialogue;
                if (ubloxDownloadControllerIsActive == false)
                {
                    HandleUbloxDownloadEnded();
                }
            }
            
            ubloxDownloadController.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Dismisses modal and displays standard UI.
    /// </summary>
    public void SetDissmiss()
    {
        // Setting dismiss stops Update from re-showing the messages; every tutorial object is then
        // shown.
        dismiss = true;
        foreach(GameObject obj in tutorials)
        {
            obj.SetActive(true);
        }
    }

    public void HandleAuthorisationDialogueDismissed()
    {
        // GPS mode skips both calibration steps and goes straight to dismissing and unblocking.
        if (isGPS == false)
        {
            if (CompassCalibrationIsNecessary())
            {
                // This path sets dismiss but leaves the tutorials hidden; the unblock call is sent
                // at the end of AutomateCompassCalibration instead.
                dismiss = true;
                accelPanel.SetActive(true);
                StartAutomatedAccelerometerCalibration();
            }
            else
            {
                SetDissmiss();
                JSONInstance.GetInstance().Call_unblockPermanently();
            }
        }
        else
        {
            SetDissmiss();
            JSONInstance.GetInstance().Call_unblockPermanently();
        }
    }

    private bool CompassCalibrationIsNecessary()
    {
        // Starts true and becomes false only if every check passes: Wi-Fi connected, a non-empty
        // current SSID equal to the stored one, and a non-zero stored SVN version equal to the
        // drone's. Example: same SSID but no saved version (reads 0) keeps it true.
        bool compassCalibrationIsNecessary = true;

        if (WiFiManager.WiFiIsConnected())
        {
            string currentSsid = WiFiManager.GetCurrentNetworkSsid();
            string ssidOfDroneWithKnownCompassCalibration = PlayerPrefs.GetString(Key_SsidOfDroneWithKnownCompassCalibration);
            Debug.Log("COMPASS: currentSsid=" + currentSsid + " ssidOfDroneWithKnownCompassCalibration=" + ssidOfDroneWithKnownCompassCalibration);

            if (string.IsNullOrEmpty(currentSsid) == false && currentSsid == ssidOfDroneWithKnownCompassCalibration)
            {
                int svnVersionOfDroneWithKnownCompassCalibration = PlayerPrefs.GetInt(Key_SvnVersionOfDroneWithKnownCompassCalibration);
                int currentSvnVersion = JSONInstance.GetInstance().Telemetry_DroneSvnVersion;
                Debug.Log("COMPASS: currentSvnVersion=" + currentSvnVersion + " svnVersionOfDroneWithKnownCompassCalibration=" + svnVersionOfDroneWithKnownCompassCalibration);

                if (svnVersionOfDroneWithKnownCompassCalibration != 0 &&
                    svnVersionOfDroneWithKnownCompassCalibration == currentSvnVersion)
                {
                    compassCalibrationIsNecessary = false;
                }
            }
        }

        return compassCalibrationIsNecessary;
    }

    /// <summary>
    /// Begins automated accelerometer calibration.
    /// </summary>
    public void StartAutomatedAccelerometerCalibration()
    {
        StartCoroutine(AutomateAcclerometerCalibration());
    }
    /// <summary>
    /// Coroutine for automating accelaration calibration
    /// </summary>
    /// <returns>On completion, updates UI.</returns>
    private System.Collections.IEnumerator AutomateAcclerometerCalibration()
    {
        // Polls every frame, with no timeout, until the RF strength telemetry reaches at least 1.
        while (JSONInstance.GetInstance().Telemetry_RF_Strength < 1)
        {
            yield return null;
        }
        accelComplete.SetActive(true);
        yield return new WaitForSeconds(1.0f);   
        accelPanel.SetActive(false);
        // Showing compassStart ends this step; the compass coroutine starts only when
        // StartAutomateCompassCalibration is called.
        compassStart.SetActive(true);
        complete = accelComplete.GetComponent<Text>().color;
    }

    /// <summary>
    /// Begins compass calibration sequence.
    /// </summary>
    public void StartAutomateCompassCalibration()
    {
        StartCoroutine(AutomateCompassCalibration());
    }
    /// <summary>
    /// Coroutine for automating compass calibration
    /// </summary>
    /// <returns>On completion, updates UI.</returns>
    private System.Collections.IEnumerator AutomateCompassCalibration()
    {
        Debug.Log("Starting calibration");
        // Stage trace: wait for stage 0 after the request, then its change away from 0 marks yaw
        // done, leaving 1 marks pitch done, leaving 2 marks roll done. Each label is shown for one
        // second before the next panel.
        JSONInstance.GetInstance().Call_callibrateMagnetometer();
        while (JSONInstance.GetInstance().Telemetry_MagnetometerCalibrationStage != 0)
        {
            yield return null;
        }
        Debug.Log("2nd calibration");
        while (JSONInstance.GetInstance().Telemetry_MagnetometerCalibrationStage == 0)
        {
            yield return null;
        }
        compassYawComplete.text = "COMPLETE";
        compassYawComplete.color = complete;
        yield return new WaitForSeconds(1.0f);
        compassYaw.SetActive(false);
        compassPitch.SetActive(true);

        while (JSONInstance.GetInstance().Telemetry_MagnetometerCalibrationStage == 1)
        {
            yield return null;
        }
        compassPitchComplete.text = "COMPLETE";
        compassPitchComplete.color = complete;
        yield return new WaitForSeconds(1.0f);
        compassPitch.SetActive(false);
        compassRoll.SetActive(true);

        while (JSONInstance.GetInstance().Telemetry_MagnetometerCalibrationStage == 2)
        {
            yield return null;
        }
        compassRollComplete.text = "COMPLETE";
        compassRollComplete.color = complete;

        yield return new WaitForSeconds(1.0f);
        compassRoll.SetActive(false);
        compassEnd.SetActive(true);
        // Unblocks only after all three stages, then records this drone so the next
        // CompassCalibrationIsNecessary call can skip calibration.
        JSONInstance.GetInstance().Call_unblockPermanently();

        HandleCompassCalibrationComplete();
    }

    private void HandleCompassCalibrationComplete()
    {
        if (WiFiManager.WiFiIsConnected())
        {
            string currentSsid = WiFiManager.GetCurrentNetworkSsid();
            int currentSvnVersion = JSONInstance.GetInstance().Telemetry_DroneSvnVersion;
            Debug.Log("COMPASS: currentSvnVersion=" + currentSvnVersion + " currentSsid=" + currentSsid);

            // Both values must be known; storing an empty SSID or version 0 could never satisfy
            // the later match anyway.
            if (string.IsNullOrEmpty(currentSsid) == false && currentSvnVersion != 0)
            {
                PlayerPrefs.SetString(Key_SsidOfDroneWithKnownCompassCalibration, currentSsid);
                PlayerPrefs.SetInt(Key_SvnVersionOfDroneWithKnownCompassCalibration, currentSvnVersion);
            }
        }
    }

    /// <summary>
    /// Handles the end of tutorials.
    /// Called (via delegate) when the last tutorial ends.
    /// </summary>
    void HandleTutorialEnded()
    {
        m_IsTutorialFinished = true;

        // Consider ublox download.
        if (ubloxDownloadController)
        {
            // If the dialogue is already closed, the update controller is shown at once; otherwise
            // Update notices when it closes.
            ubloxDownloadControllerIsActive = ubloxDownloadController.isShowingDialogue;
            if (ubloxDownloadControllerIsActive == false)
            {
                HandleUbloxDownloadEnded();
            }
        }
    }

    /// <summary>
    /// Handles the end of the ublox download.
    /// Unhides the ublox update controller. It searches for a new update if necessary.
    /// </summary>
    void HandleUbloxDownloadEnded()
    {
        if (ubloxUpdateControllerGameObject)
        {
            ubloxUpdateControllerGameObject.SetActive(true);
        }
    }
}
