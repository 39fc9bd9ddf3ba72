/*
 * Drives the main menu from the drone connection state by polling SetMenu every 0.1 seconds, which
 * Start schedules only when the active scene is the main-menu scene. Each poll reads the connected
 * drone type and the ping check. It then shows either the offline lane (the selector or the
 * offline warning) or the lane for the detected type, toggling online panels, firmware checks,
 * password panels and two sub-controllers. PlayerPrefs keys keep one-time state across sessions,
 * while private fields hold per-session state such as the ping failure streak. Android data and
 * flight-mode checks decide whether mobile-data warnings appear, unless ChangeDataHandlingBool has
 * marked them handled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    //Animators
    public Animator menuAnim;

    //Server Online Pages
    public GameObject proOnline;

    //Password panels
    public GameObject whatIsMyPassword;
    public GameObject connectionPanel;
    public GameObject menuPanel;

    //Conditional Objects - left within mainmenu remove from regex lock
    public GameObject streamingOffline;
    public GameObject streaming2015Online;
    public GameObject streaming2016Online;
    public GameObject streaming2017Online;
    public GameObject streamingProOnline;
    public GameObject streamingGPSOnline;
    public GameObject updateGPSMessage;

    public GameObject infoButton;

    public GameObject offline;

    /// <summary>
    /// Decides which animation MenuOpenClose plays next; it starts false, so the first call opens
    /// the menu.
    /// </summary>
    private bool menuIsOpen;

    //testing menu accessible if drone not connected - this must be set to false before units leave the factory
    [Tooltip("Debug option for accessing online menu if no drone is connected.\nSet true for testing")]
    public bool debugOnlineMenu;

    //set interactable
    public Button[] inflightButtons;

    //connection warning
    public CanvasGroup offlineGroup;

    //tutorial overlay
    public GameObject hoverInfo;

    //check firmware
    public GameObject maiden;
    public GameObject fwCheck;

    //downloads onclick
    public GoToLevel level2015;

    public JSONManager manager;

    //repair controller
    public GameObject rePairController;

    //what drone is it
    public GameObject whatDroneIsIt;

    public GameObject checking2017Firmware;
    public GameObject firmwareCheck2017;

    public GameObject checking2017HFirmware;
    public GameObject firmwareCheck2017H;

    //set password
    public bool passwordSet;
    public ChangePassword changePassword;
    public GameObject passwordSetupSuccessful;

    //show infographic for pro series once
    public GameObject infographicPro;

    //show infographic for 2017 once
    public GameObject Infographic2017;

    //ping check
    public Pinger InfoButtonPinger;

    //support panel
    public GameObject SupportPanel;

    //Ping indicates not connected
    public DronePingCheck dronePingCheck;

    //Fields for the ping check
    private int m_PingCheckFailCount;

    //Make and Model
    public string[] androidMake;
    /// <summary>
    /// CheckAndroidMakeAndModel matches make and model lists independently, so any listed make
    /// combined with any listed model counts as a match.
    /// </summary>
    public string[] androidModel;

    //Date Usage GameObject
    public GameObject usingDataMessageToUpdate;
    public GameObject usingDataMessageToStream;

    /// <summary>
    /// Once true, both Android check methods hide the message they are given instead of testing the
    /// device, so the warnings do not return on the next poll.
    /// </summary>
    private bool m_IsDataUsageHandled; //Sets to TRUE for One Main Menu Flow

    //Gps17 main menu handling
    public StreamingGps17MainMenuController streamingGps17MainMenuController;

    //u - MainMenu
    public UbloxDownloadMainMenuController ubloxDownloadMainMenuController;

    /// <summary>
    /// Static, so it survives scene loads and is shared by every instance; SetMenu reads it to stop
    /// showing the maiden and firmware-check panels once an update has finished.
    /// </summary>
    public static bool fwUpdateComplete = false;

    /// <summary>
    /// Loaded from the VirginFlow PlayerPrefs key in Start; within a session it changes only in the
    /// 2017 lane of SetMenu and in ResetVirginFlow.
    /// </summary>
    private bool hasDoneVirginFlow; // If true, this means that we have already seen the menu selector. Indicates no need to bring up menu selector (virgin flow)

    public WiFiConnectionController wifiConnectionController;
    public ConnectWifiDrone connectWifiDrone;

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    public void Start()
    {
        //set interactable off
        foreach (Button b in inflightButtons)
        {
            // Buttons start non-interactable until SetMenu sees a connected drone, but their
            // GoToLevel stays enabled here; the offline lane of SetMenu is what disables it.
            b.interactable = false;
            b.GetComponent<GoToLevel>().enabled = true;
        }

        //the warning should be active by default
        streamingOffline.SetActive(true);

      // Check and see if the user has already gone through the virgin flow
      if (PlayerPrefs.GetInt("VirginFlow") == 1)
        hasDoneVirginFlow = true;

        // SetMenu is scheduled by its name as a string, so renaming the method stops the polling
        // without a compile error; the first call runs at once and then repeats every 0.1 seconds.
        if (SceneManager.GetActiveScene() == SceneManager.GetSceneByName("provideo_mainmenu"))
            InvokeRepeating("SetMenu", 0, 0.1f);
    }

    //Open and close the menu panel
    public void MenuOpenClose(Image image)
    {
        if (!menuIsOpen)
        {
            menuAnim.Play("MenuOpen");
            // A negative x scale mirrors the image while the menu is open; scale 1 restores it on
            // close.
            image.GetComponent<RectTransform>().localScale = new Vector3(-1, 1, 1);
            menuIsOpen = true;
        }
        else
        {
            menuAnim.Play("MenuClose");
            image.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            menuIsOpen = false;
        }
    }

    /// <summary>
    /// Rebuilds the whole menu state on each call. addUbloxScreen and needPasswordLane start false
    /// every time and are applied at the end, so a sub-controller stays active only while some lane
    /// sets its flag on that poll.
    /// </summary>
    void SetMenu()
    {
        ConnectedDroneType.EType type = ConnectedDroneType.type;
        bool pingCheckIsFailing = dronePingCheck.pingCheckIsFailing;

        //set knowledge of the ping check failing
        if (pingCheckIsFailing)
        {
          // Counts consecutive failing polls, and one passing poll resets it. The drone counts as
          // lost only when the count passes 3. For example, fail, fail, fail gives 3 and stays
          // online; the fourth failing poll gives 4 and switches to the offline lane, about 0.3
          // seconds after the first failure.
          m_PingCheckFailCount++;
        }
        else
        {
          m_PingCheckFailCount = 0;
        }

        bool addUbloxScreen = false;
        bool needPasswordLane = false;
        bool extraDialogueIsOnScreen = false;

        //Start looking for the Drone //The Ping is Failing
        if (type == ConnectedDroneType.EType.None || m_PingCheckFailCount > 3)
		{
            // Restart the wifi connection
            if (connectWifiDrone.canRestart)
            {
                // Runs on every offline poll while canRestart is true, so that flag alone limits
                // how often the restart happens.
                wifiConnectionController.Restart();
            }

            // If the user has not completed the virgin flow yet, that means that we need to display the menu selector panel.
            if (!hasDoneVirginFlow)
            {
                // Selector not yet completed: show it alone and hide the menu, the offline warning
                // and the offline overlay.
                whatIsMyPassword.SetActive(true);
                ActivateOfflineGroup(false);
                menuPanel.SetActive(false);
                streamingOffline.SetActive(false);
            }
            else
            {
                checking2017Firmware.SetActive(false);
                checking2017HFirmware.SetActive(false);
                whatIsMyPassword.SetActive(false);
                menuPanel.SetActive(true);
                streamingOffline.SetActive(true);

                // Skipped while the password-success or support panel is open, so the button
                // lockdown and offline overlay do not land on top of them.
                if (!passwordSetupSuccessful.activeInHierarchy && !SupportPanel.activeInHierarchy)
                {
                    foreach (Button b in inflightButtons)
                    {
                        b.interactable = false;
                        b.GetComponent<GoToLevel>().enabled = false;
                    }

                    // FindObjectOfType searches the scene on each offline poll; it does not use
                    // the connectWifiDrone field.
                    var foundConnectWifiDrone = FindObjectOfType<ConnectWifiDrone>();
                    foundConnectWifiDrone.RefreshUIState();

                    fwCheck.SetActive(false);

                  // The offline overlay stays hidden while the download dialogue is showing, and
                  // needPasswordLane keeps ubloxDownloadMainMenuController active at the end of
                  // this poll.
                  extraDialogueIsOnScreen = ubloxDownloadMainMenuController.isShowingDialogue;
                  needPasswordLane = true;
                  ActivateOfflineGroup(!extraDialogueIsOnScreen);
                }
              
            }
        }
		else
		{
            foreach (Button b in inflightButtons)
            {
              // Re-enabled on every connected poll, which undoes the offline lockdown.
              b.interactable = true;
              b.GetComponent<GoToLevel>().enabled = true;
            }

            // set the flag that says the user has already gone through the virgin flow
            PlayerPrefs.SetInt("VirginFlow", 1);

            // STREAMING

            //Bebop v2015
            if (type == ConnectedDroneType.EType.Streaming2015)
            {
                whatIsMyPassword.SetActive(false);
                connectionPanel.SetActive(true);
                menuPanel.SetActive(true);

                streamingOffline.SetActive(false);
                streamingProOnline.SetActive(false);
                streaming2016Online.SetActive(false);
                // This lane and the Pro, 2016 and fallback lanes set all five online panels on
                // each poll, so only the current type's panel can stay visible. The 2017 lane
                // touches them only once its password and firmware conditions hold.
                streaming2015Online.SetActive(true);
                streaming2017Online.SetActive(false);
                streamingGPSOnline.SetActive(false);
                
              ActivateOfflineGroup(false);

              // This method only turns mobile-data warnings on, and only when UsingMobileData is
              // true; with mobile data off the message is left as it was.
              if (WiFiManager.UsingMobileData())
                  CheckAndroidFlightMode(usingDataMessageToStream);
            }
            //Bebop 1 Pro
            else if (type == ConnectedDroneType.EType.ProSeries)
            {
                whatIsMyPassword.SetActive(false);
                connectionPanel.SetActive(true);
                menuPanel.SetActive(true);

                streamingOffline.SetActive(false);
                streamingProOnline.SetActive(false);
                streaming2015Online.SetActive(false);
                streaming2016Online.SetActive(false);
                streaming2017Online.SetActive(false);
                streamingGPSOnline.SetActive(false);
                
              ActivateOfflineGroup(false);

                manager.enabled = true;

              // MaidenFlight stays 0 until the Pro panel is first shown, so until then the maiden
              // panel is used instead of fwCheck. Either panel is hidden once an update has
              // completed or been skipped.
              if (PlayerPrefs.GetInt("MaidenFlight") == 0)
              {
                //MAIDEN
                if (WiFiManager.UsingMobileData())
                    CheckAndroidFlightMode(usingDataMessageToUpdate);

                maiden.SetActive(!fwUpdateComplete && !FirmwareUpdateController.fwUpdateSkipped);
                fwCheck.SetActive(false);
              }
              else
              {
                //SUBSEQUENT FLY
                if (WiFiManager.UsingMobileData())
                    CheckAndroidFlightMode(usingDataMessageToUpdate);

                fwCheck.SetActive(!fwUpdateComplete && !FirmwareUpdateController.fwUpdateSkipped);
              }

              // The Pro online panel waits until no maiden, firmware-check or re-pair panel is
              // active; the maiden panel is only updated while MaidenFlight is 0.
              if (!maiden.activeSelf && !fwCheck.activeSelf && !rePairController.activeSelf)
                {
                    streamingProOnline.SetActive(true);

                  if (WiFiManager.UsingMobileData())
                      CheckAndroidFlightMode(usingDataMessageToStream);

                    // SHOW PRO INFOGRAPHIC
                    if (PlayerPrefs.GetInt("FirstRunPro") == 0)
                    {
                        // The first Pro run shows the infographic once and also marks the maiden
                        // flight done, which moves later polls to the fwCheck path.
                        infographicPro.SetActive(true);
                        PlayerPrefs.SetInt("FirstRunPro", 1);
                        PlayerPrefs.SetInt("MaidenFlight", 1);
                    }
                }
            }
            //Bebop 1 v2016
            else if (type == ConnectedDroneType.EType.Streaming2016)
            {
                whatIsMyPassword.SetActive(false);
                connectionPanel.SetActive(true);
                menuPanel.SetActive(true);

                streamingOffline.SetActive(false);
                streamingProOnline.SetActive(false);
                streaming2015Online.SetActive(false);
                streaming2016Online.SetActive(true);
                streaming2017Online.SetActive(false);
                streamingGPSOnline.SetActive(false);

                ActivateOfflineGroup(false);

              if (WiFiManager.UsingMobileData())
                  CheckAndroidFlightMode(usingDataMessageToStream);

              // The FirstRun key makes the hover tutorial appear only on the first 2016
              // connection.
              if (PlayerPrefs.GetInt("FirstRun") == 0)
                {
                    hoverInfo.SetActive(true);

                    PlayerPrefs.SetInt("FirstRun", 1);
                }
            }
            //Bebop 2017
            else if (type == ConnectedDroneType.EType.Streaming2017)
            {
                whatIsMyPassword.SetActive(false);
                ActivateOfflineGroup(false);

                // With a password entered and no firmware check open, show the success panel.
                // Otherwise show the checking panel chosen by a substring test on the current
                // SSID, and hide the menu.
                if (changePassword.passwordHasBeenEntered && (firmwareCheck2017.activeInHierarchy == false && firmwareCheck2017H.activeInHierarchy == false))
                {
                    checking2017Firmware.SetActive(false);
                    checking2017HFirmware.SetActive(false);
                    passwordSetupSuccessful.SetActive(true);
                    menuPanel.SetActive(true);
                }
                else
                {
                    string currentSSID = WiFiManager.GetCurrentNetworkSsid();
                    if (currentSSID.Contains("SKYVIPER17H"))
                    {
                        checking2017HFirmware.SetActive(true);
                    }
                    else
                    {
                        checking2017Firmware.SetActive(true);
                    }
                    menuPanel.SetActive(false);
                }


                if (WiFiManager.UsingMobileData())
                    CheckAndroidFlightMode(usingDataMessageToStream);

                JSONInstance instance = JSONInstance.GetInstance();

                manager.enabled = true;

                bool telemetryValid;
                bool droneInfoValid;
                bool deviceParametersValid;
                bool wifiModeIsDefault = false;

                // Validity flags and the wifi mode are copied into locals while the instance's
                // locks are held, so the decisions below use one snapshot and no lock is held
                // during the UI changes.
                lock (instance.TelemetryLock)
                {
                    telemetryValid = FirmwareUpdateCheck.DroneSvnVersionIsKnown();
                    droneInfoValid = FirmwareUpdateCheck.DroneSvnVersionIsValid();
                }
                int wifiMode;
                lock (instance.DeviceParametersLock)
                {
                    deviceParametersValid = instance.DeviceParametersValid;
                    wifiMode = instance.DP.wifimode;
                }

                // Telemetry and device parameters must both be valid before anything is decided;
                // otherwise the else branch requests fresh telemetry and wifi channel data on
                // every poll until they are.
                if (telemetryValid && deviceParametersValid)
                {
                    // A wifi mode of 0 counts as the default; any other value sets passwordSet in
                    // the branch below.
                    wifiModeIsDefault = wifiMode == 0;

                    if (droneInfoValid && wifiModeIsDefault)
                    {
                        // The change-password panel is skipped after a password has been entered
                        // or while the success panel is up. Marking hasDoneVirginFlow here keeps a
                        // later disconnect from returning to the selector.
                        if (!changePassword.passwordHasBeenEntered && !passwordSetupSuccessful.activeInHierarchy)
                        {
                            checking2017Firmware.SetActive(false);
                            checking2017HFirmware.SetActive(false);
                            changePassword.gameObject.SetActive(true);
                            streamingOffline.SetActive(false);
                            ActivateOfflineGroup(false);
                            hasDoneVirginFlow = true;
                        }
                    }
                    else
                    {
                        if (!wifiModeIsDefault)
                        {
                            // Nothing in this class clears passwordSet, so once set here it holds
                            // unless another component changes it.
                            passwordSet = true;
                        }
                        // The firmware check panel uses the same SSID substring test as above and
                        // replaces the checking and success panels.
                        if (!FirmwareUpdateController.fwUpdateSkipped && !fwUpdateComplete)
                        {
                            if (WiFiManager.UsingMobileData())
                                CheckAndroidFlightMode(usingDataMessageToUpdate);

                            checking2017Firmware.SetActive(false);
                            checking2017HFirmware.SetActive(false);
                            passwordSetupSuccessful.SetActive(false);

                            string currentSSID = WiFiManager.GetCurrentNetworkSsid();
                            if (currentSSID.Contains("SKYVIPER17H"))
                            {
                                firmwareCheck2017H.SetActive(true);
                            }
                            else
                            {
                                firmwareCheck2017.SetActive(true);
                            }

                            streamingOffline.SetActive(false);
                            ActivateOfflineGroup(false);
                            hasDoneVirginFlow = true;
                        }

                        changePassword.gameObject.SetActive(false);
                    }
                }
                else
                {
                    instance.Call_getTelemetryData();
                    instance.Call_getWifiChannel();
                    changePassword.gameObject.SetActive(false);
                }

                // && binds tighter than ||, so this reads passwordSet && (fwUpdateComplete ||
                // fwUpdateSkipped): the 2017 online panel needs a set password and a finished or
                // skipped update.
                if (passwordSet && fwUpdateComplete || passwordSet && FirmwareUpdateController.fwUpdateSkipped)
                {
                    connectionPanel.SetActive(true);
                    menuPanel.SetActive(true);
                    checking2017Firmware.SetActive(false);
                    checking2017HFirmware.SetActive(false);

                    streamingOffline.SetActive(false);
                    streamingProOnline.SetActive(false);
                    streaming2015Online.SetActive(false);
                    streaming2016Online.SetActive(false);
                    streaming2017Online.SetActive(true);
                    streamingGPSOnline.SetActive(false);
                    passwordSetupSuccessful.SetActive(false);

                    ActivateOfflineGroup(false);

                    if (WiFiManager.UsingMobileData())
                        CheckAndroidFlightMode(usingDataMessageToStream);

                    // Show 2017 infographic
                    if (PlayerPrefs.GetInt("FirstRun2017") == 0)
                    {
                        // FirstRun2017 limits the infographic to the first time the 2017 panel
                        // appears.
                        Infographic2017.SetActive(true);
                        PlayerPrefs.SetInt("FirstRun2017", 1);
                    }

                }
            }
            else
            {
                whatIsMyPassword.SetActive(false);
                connectionPanel.SetActive(true);
                menuPanel.SetActive(true);

                streamingOffline.SetActive(false);
                streamingProOnline.SetActive(false);
                streaming2015Online.SetActive(false);
                streaming2016Online.SetActive(false);
                streaming2017Online.SetActive(false);
                // Fallback for every other drone type. Its online panel appears only after
                // streamingGps17MainMenuController reports all firmware update processes complete,
                // and addUbloxScreen keeps that controller active.
                streamingGPSOnline.SetActive(streamingGps17MainMenuController.allFirmwareUpdateProcessesAreComplete);

                updateGPSMessage.SetActive(false);

                manager.enabled = true;

                addUbloxScreen = true;

                ActivateOfflineGroup(false);

                if (WiFiManager.UsingMobileData())
                    CheckAndroidFlightMode(usingDataMessageToStream);
            }
        }

        // Double Check if StreamingGps17 MainMenu Popup is active
        if (addUbloxScreen && !streamingGps17MainMenuController.gameObject.activeInHierarchy)
	    {
            Debug.Log("Activating streamingGps17MainMenuGameObject");
	    }
	    else if (!addUbloxScreen && streamingGps17MainMenuController.gameObject.activeInHierarchy)
	    {
            Debug.Log("Inactivating streamingGps17MainMenuGameObject");
	    }
        // Applied on every poll whatever the branch; the logs above fire only when the active
        // state actually changes.
        streamingGps17MainMenuController.gameObject.SetActive(addUbloxScreen);

        // Double Check if ublox Popup is active
        if (needPasswordLane == true && !ubloxDownloadMainMenuController.gameObject.activeInHierarchy)
	    {
            Debug.Log("Activating ubloxDownloadMainMenuController");
	    }
	    else if (needPasswordLane == false && ubloxDownloadMainMenuController.gameObject.activeInHierarchy)
	    {
            Debug.Log("Inactivating ubloxDownloadMainMenuController");
	    }
        // needPasswordLane is true only in the offline lane, after the selector flow, with no
        // success or support panel open; every other path deactivates
        // ubloxDownloadMainMenuController.
        ubloxDownloadMainMenuController.gameObject.SetActive(needPasswordLane);
    }

    // This method will reset the state of the menu flow.  (For example, if we need to repeat the menu selector arbitrarily...)
    public void ResetVirginFlow(bool isBackButton)
    {
      // False sends the next offline poll back to the selector, and true skips it. Only the field
      // changes, so the VirginFlow key, if saved, restores true on the next Start.
      if (isBackButton == false)
      {
        hasDoneVirginFlow = false;
      }
      else
      {
        hasDoneVirginFlow = true;
      }

    }

    public void ActivateOfflineGroup(bool activate)
    {
        if (activate == true)
        {
            // Fading the group and turning off interaction and raycasts hides the overlay while
            // its GameObject stays active, so the invisible overlay does not block taps on what is
            // behind it.
            offlineGroup.alpha = 1;
            offlineGroup.interactable = true;
            offlineGroup.blocksRaycasts = true;
        }
        else
        {
            offlineGroup.alpha = 0;
            offlineGroup.interactable = false;
            offlineGroup.blocksRaycasts = false;
        }
    }

    public void GoToScene()
    {
        // The target scene is handed over through static fields: LoadLevel.next takes
        // DetectConnectedDrone.sceneToLoad before the Loading scene is requested.
        LoadLevel.next = DetectConnectedDrone.sceneToLoad;
        SceneManager.LoadScene("Loading");
    }

    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            // On pause, RePairDone moves from 0 to 1 and then stays at 1; nothing here resets it.
            if (PlayerPrefs.GetInt("RePairDone") == 0)
            {
                PlayerPrefs.SetInt("RePairDone", 1);
            }
        }
    }


    //What Drone Is It Main Menu
    public void ConfirmDroneType(int index)
    {
        // Index 0 sets firmwareUpdate and clears checkDrone; any other index only clears
        // checkDrone. Both fields start true.
        if (index == 0)
        {
            firmwareUpdate = true;
            checkDrone = false;
        }
        else
        {
            checkDrone = false;
        }
    }

    bool checkDrone = true;
    bool firmwareUpdate = true;

    //Mobile Data
    public void CheckAndroidMakeAndModel(GameObject obj)
    {
        // Calls CheckAndroidDataRoaming once for each listed make and model that both equal the
        // device's. For example, with makes A and B and model X, a B device of model X matches
        // once. Nothing happens if either list is empty or nothing matches.
        for (int i = 0; i < androidMake.Length; i++)
        {
            if (androidMake[i] == WiFiManager.GetManufacturer())
            {
                for (int j = 0; j < androidModel.Length; j++)
                {
                    if (androidModel[j] == WiFiManager.GetModel())
                    {
                        CheckAndroidDataRoaming(obj);
                    }
                }
            }
        }
    }

    public void CheckAndroidDataRoaming(GameObject obj)
    {
        // Once data handling is marked, the message is forced off before the device is queried.
        if (m_IsDataUsageHandled)
        {
          obj.SetActive(false);
          return;
        }

        // Shown only while the device is on mobile data.
        if (WiFiManager.UsingMobileData())
        {
            Debug.Log("YOU ARE USING DATA!");
            obj.SetActive(true);
        }
        else
        {
            obj.SetActive(false);
        }
    }

   public void CheckAndroidFlightMode(GameObject obj)
    {
      if (m_IsDataUsageHandled)
      {
        obj.SetActive(false);
        return;
      }

      // Flight mode hides the message and any other state shows it. SetMenu calls this only when
      // UsingMobileData is true, so the warning appears on mobile data outside flight mode.
      if (WiFiManager.IsInFlightMode())
        {
            Debug.Log("YOU ARE IN FLIGHT MODE!");
            obj.SetActive(false);
        }
        else
        {
            Debug.Log("YOU ARE NOT IN FLIGHT MODE!");
            obj.SetActive(true);
        }
    }

    public void ChangeDataHandlingBool(bool isTrue)
    {
        // True keeps both Android checks hiding their messages on every later poll; false lets
        // them test the device again.
        m_IsDataUsageHandled = isTrue;
    }
}
