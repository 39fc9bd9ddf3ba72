/*
 * Drives uploads from UI buttons. Each public Start method picks the slider that shows progress,
 * sets a status line, loads a bundled resource as bytes and passes it to the FirmwareUpdate or
 * UbloxUpdate component. Update then copies that updater's progress into the chosen slider every
 * frame. The status text also follows FirmwareUpdate's cancel and upload-message callbacks, which
 * are hooked only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;


public class FirmwareUpdateTestUI : MonoBehaviour {

    public FirmwareUpdate firmwareUpdater;
    public UbloxUpdate ubloxUpdater;

    public Slider sliderFwSonix;
    public Slider sliderFwFlight;
    public Slider sliderFwTx;
    public Slider sliderFwGPS;

    public Text textStatus;
    public Text gpsDescriptionText;

    /// <summary>
    /// Set by whichever Start method ran last; null means no slider is driven, as for the
    /// file-system upload.
    /// </summary>
    Slider progressSlider;
    TextAsset firmwareAsset;

    /// <summary>
    /// Latches true, so the GPS description changes only on the first frame a location is reported.
    /// </summary>
    bool ubloxIsReadyWithLocation;

    const string firmwareResourceFolderPath = "StreamingGPS17/";

    void Start () 
    {
        gpsDescriptionText.text = "Update the GPS data without location.";
    }

    void OnEnable()
    {
        firmwareUpdater.onCancelled += HandleUpdateCancelled;
        firmwareUpdater.onUploadMessage += HandleUpdateUploadMessage;
    }

    void OnDisable()
    {
        firmwareUpdater.onCancelled -= HandleUpdateCancelled;
        firmwareUpdater.onUploadMessage -= HandleUpdateUploadMessage;
    }

    void OnDestroy()
    {
        UnloadFirmwareAsset();
    }
    
    void Update () 
    {
        if (progressSlider)
        {
            // GPS progress comes from the ublox updater, and every other upload's progress comes
            // from FirmwareUpdate's weighted progress property.
            if (progressSlider == sliderFwGPS)
            {
                progressSlider.value = ubloxUpdater.progress;
            }
            else
            {
                progressSlider.value = firmwareUpdater.progress;
            }
        }

        if (!ubloxIsReadyWithLocation && ubloxUpdater.DoesHaveLocation())
        {
            ubloxIsReadyWithLocation = true;
            gpsDescriptionText.text = "Update the GPS data with location.";
        }
    }

    public void StartUpdateSonix ()
    {
        progressSlider = sliderFwSonix;
        textStatus.text = "Uploading Wi-Fi firmware";
        byte[] theBytes = LoadResourceAsBytes(firmwareResourceFolderPath + "WiFi/FIRMWARE_660R");
        // A missing resource yields null and the upload is skipped, though the slider choice and
        // status text have already changed.
        if (theBytes != null)
        {
            firmwareUpdater.StartUpdateSonix(theBytes);
        }
    }

    public void StartUpdateRx ()
    {
        progressSlider = sliderFwFlight;
        textStatus.text = "Uploading Flight board firmware";
        byte[] theBytes = LoadResourceAsBytes(firmwareResourceFolderPath + "RX/arducopter");
        if (theBytes != null)
        {
            firmwareUpdater.StartUpdateRx(theBytes);
        }
    }

    public void StartUpdateTx ()
    {
        progressSlider = sliderFwTx;
        textStatus.text = "Uploading TX firmware";
        //N.B. must match file on the SD card current attached at time of upload. This is a security mechanism
        byte[] theBytes = LoadResourceAsBytes(firmwareResourceFolderPath + "TX/txmain");
        if (theBytes != null)
        {
            firmwareUpdater.StartUpdateTx(theBytes);
        }
    }


    public void StartUpdateFS()
    {
        progressSlider = null;
        textStatus.text = "Uploading file 'test_file' to SD card";
        byte[] theBytes = LoadResourceAsBytes(firmwareResourceFolderPath + "FS/test_fs");
        if (theBytes != null)
        {
            firmwareUpdater.StartUpdateFS(theBytes, "test_file");
        }
    }

    public void StartUpdateGPS ()
    {
        progressSlider = sliderFwGPS;

        textStatus.text = "Uploading GPS data";
        byte[] theBytes = LoadResourceAsBytes(firmwareResourceFolderPath + "UBLOX/OFFLINE");

        if (theBytes != null)
        {
            ubloxUpdater.StartUpdateUblox(theBytes);
        }
    }

    /// <summary>
    /// Only the FirmwareUpdate upload is cancelled; a GPS upload through UbloxUpdater is not
    /// affected.
    /// </summary>
    public void CancelUpdate()
    {
        firmwareUpdater.CancelUpdate();
    }


    public void RetrieveVersionInfo ()
    {
        firmwareUpdater.StartFirmwareVersionRetrieval();
    }


    public void RetrieveGpsDataDateInfo ()
    {
        ubloxUpdater.StartUbloxStatusRetrieval();
    }


    public void SetTimeUtc ()
    {
        ubloxUpdater.StartTimeUtcSetting();
    }



    void HandleUpdateCancelled()
    {
        textStatus.text = "Upload cancelled";
    }


    void HandleUpdateUploadMessage(string uploadMessage)
    {
        textStatus.text = uploadMessage;
    }

    // Returns TextAsset bytes whethere the resource is loaded into memory or not.
    byte[] LoadResourceAsBytes (string filenameToLoad)
    {
        Debug.Log("Load file="+filenameToLoad);

        // Make sure any previous filenameToLoad is unloaded
        UnloadFirmwareAsset();

        // Resources.Load returns null when no asset exists at that path, and the cast gives null
        // if the asset is not a TextAsset, so the method then returns null.
        firmwareAsset = Resources.Load (filenameToLoad) as TextAsset; 

        byte[] theBytes = null;
        if (firmwareAsset)
        {
            theBytes = firmwareAsset.bytes;
        }
        return theBytes; 
    }

    void UnloadFirmwareAsset ()
    {
        // Releasing the previous asset before each load keeps at most one firmware resource held
        // at a time.
        if (firmwareAsset != null)
        {
            Resources.UnloadAsset (firmwareAsset);
            firmwareAsset = null;
        }
    }
}
