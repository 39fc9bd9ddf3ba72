/*
 * Runs the menu's update flow one step at a time: an app update check, a question about
 * downloading ublox data, a firmware update check, and then the chosen downloads with a progress
 * bar. Each step is a coroutine that shows a prompt object and polls a status field each frame
 * until a button handler or a downloader callback (wired in Awake) changes it. ControlMenu,
 * started from OnEnable, chains the steps in order. The static EUpdateStatus fields keep each
 * update's stage across scene loads and instances, so a later run resumes rather than asks again.
 * Update mirrors prompt visibility into isShowingDialogue and stops the whole flow once telemetry
 * reports takeoff.
 */
using System.Collections;
using UnityEngine;

public class UbloxDownloadMainMenuController : MonoBehaviour
{
	/// <summary>
	/// Recomputed every frame in Update from the nine prompt objects' own active flags
	/// (activeSelf), so a prompt under an inactive parent still counts.
	/// </summary>
	public bool isShowingDialogue
	{
		get;
		private set;
	} = false;

	/// <summary>
	/// Shared backdrop, shown while any prompt is up; every prompt reference here may be left
	/// unassigned, since the Activate helpers skip null objects.
	/// </summary>
	public GameObject commonDialogueGameObject;
	public GameObject appOptionalUpdatePromptGameObject;
	public GameObject appMandatoryUpdatePromptGameObject;
	public GameObject ubloxDownloadQuestionGameObject;
	public GameObject firmwareDownloadQuestionGameObject;
	public GameObject connectToInternetPromptGameObject;
	public GameObject downloadProgressIndicatorGameObject;
	/// <summary>
	/// Its x scale is used as the bar's fill fraction, from 0 to 1; unlike the GameObjects above it
	/// is used without a null check.
	/// </summary>
	public RectTransform downloadProgressBarTx;
	public GameObject firmwareDownloadFailureRetryQuestionGameObject;
	public GameObject droneConnectionPromptGameObject;
	public GameObject droneDisconnectionPromptGameObject;

	/// <summary>
	/// Chooses ControlMenu's branch: the in-flight scene only asks about ublox data and may reload
	/// the main menu, while the menu branch also handles firmware and runs the downloads.
	/// </summary>
	public bool isInInflightScene = false;
	public string mainMenuLevelName;
	public StreamingGps17MainMenuController streamingGps17MainMenuController;

	private JSONInstance jsonInstance;

	/// <summary>
	/// Required shows the connect-to-internet prompt and makes checks and downloads retry until one
	/// succeeds; the first success moves it to Completed, and None allows a single attempt.
	/// </summary>
	enum EInternetWaitStatus
	{
		None,
		Required,
		Completed
	}

	/// <summary>
	/// Unchecked is the waiting value the check loops poll on; the check callbacks overwrite it
	/// with a result.
	/// </summary>
	enum EUpdateCheckStatus
	{
		Unchecked,
		CheckCompletedWithMandatoryUpdateAvailable,
		CheckCompletedWithOptionalUpdateAvailable,
		CheckCompletedWithNoUpdateAvailable,
		CheckFailed
	}

	enum EUpdateDownloadStatus
	{
		None,
		Completed,
		Failed
	}

	/// <summary>
	/// Unanswered while a prompt waits; the public button handlers set Requested or Refused.
	/// </summary>
	enum EUpdateQuestionStatus
	{
		Unanswered,
		Requested,
		Refused
	}

	/// <summary>
	/// Stage of one kind of update, moved forward by the coroutines below and read by ControlMenu
	/// to decide which steps still need to run.
	/// </summary>
	enum EUpdateStatus
	{
		None,
		Checking,
		CheckFailed,
		Unnecessary,
		Asking,
		Insisting,
		Requested,
		Refused,
		Downloading,
		Downloaded,
		DownloadFailed
	}

	/// <summary>
	/// Static, so stages outlive this component and are shared by every instance; for example a
	/// Requested ublox stage set in the in-flight scene makes the main menu skip both the app check
	/// and the ublox question.
	/// </summary>
	static EUpdateStatus ubloxUpdateStatus = EUpdateStatus.None;
	static EUpdateStatus firmwareUpdateStatus = EUpdateStatus.None;
	static EUpdateStatus appUpdateStatus = EUpdateStatus.None;

	/// <summary>
	/// Stays false until a check succeeds online; while false, UpdateAppIfRequired checks again
	/// even when cached data has already produced a result.
	/// </summary>
	static bool appUpdateCheckHasUsedLiveData = false;

	UbloxDownload ubloxDownloader;
	FirmwareDownload firmwareDownloader;
	AppUpdateCheck appUpdateChecker;

	/// <summary>
	/// Set when the drone connection prompt is shown after a download and cleared in OnDisable.
	/// </summary>
	bool isPromptingForDroneConnection = false;

	EInternetWaitStatus initialInternetWaitStatus = EInternetWaitStatus.None;

	EUpdateCheckStatus firmwareUpdateCheckStatus;

	EUpdateCheckStatus appUpdateCheckStatus;

	EUpdateQuestionStatus ubloxUpdateQuestionStatus = EUpdateQuestionStatus.Unanswered;
	EUpdateQuestionStatus firmwareUpdateQuestionStatus = EUpdateQuestionStatus.Unanswered;
	EUpdateQuestionStatus failedDownloadRetryQuestionStatus = EUpdateQuestionStatus.Unanswered;
	EUpdateQuestionStatus appUpdateQuestionStatus = EUpdateQuestionStatus.Unanswered;

	EUpdateDownloadStatus ubloxUpdateDownloadStatus;
	EUpdateDownloadStatus firmwareUpdateDownloadStatus;

	/// <summary>
	/// Map the active download's 0-to-1 progress onto its share of the bar;
	/// PerformNecessaryDownloads sets both before each download starts.
	/// </summary>
	float currentDownloadBarFillStart;
	float currentDownloadBarFillContribution;

	/// <summary>
	/// The three components must be on this same GameObject, since their events are subscribed
	/// without a null check; jsonInstance must be set here before Update reads it.
	/// </summary>
	void Awake()
	{
		ubloxDownloader = GetComponent<UbloxDownload>();
		ubloxDownloader.onDownloadCompleted += new System.Action(HandleUbloxDownloadCompleted);
		ubloxDownloader.onDownloadFailed += new System.Action(HandleUbloxDownloadFailed);

		FirmwareDownload.FindSources();

		firmwareDownloader = GetComponent<FirmwareDownload>();
		firmwareDownloader.onUpdateAvailableCheckCompleted += new System.Action<bool>(HandleFirmwareUpdateAvailableCheckCompleted);
		firmwareDownloader.onUpdateAvailableCheckFailed += new System.Action(HandleFirmwareUpdateAvailableCheckFailed);
		firmwareDownloader.onDownloadCompleted += new System.Action(HandleFirmwareDownloadCompleted);
		firmwareDownloader.onDownloadFailed += new System.Action(HandleFirmwareDownloadFailed);

		appUpdateChecker = GetComponent<AppUpdateCheck>();
		appUpdateChecker.onUpdateAvailableCheckCompleted += new System.Action<AppUpdateCheck.EResult>(HandleAppUpdateAvailableCheckCompleted);
		appUpdateChecker.onUpdateAvailableCheckFailed += new System.Action(HandleAppUpdateAvailableCheckFailed);

		jsonInstance = JSONInstance.GetInstance();
	}

	/// <summary>
	/// Each enable restarts the flow, but because stages are static a refused ublox or firmware
	/// update is not asked about again.
	/// </summary>
	void OnEnable()
	{
		StartCoroutine(ControlMenu());
	}

	/// <summary>
	/// Uses Unity's object truth test, so unassigned or destroyed references are silently skipped.
	/// </summary>
	static void Activate(GameObject gameObjectToActivate)
	{
		if (gameObjectToActivate)
		{
			gameObjectToActivate.SetActive(true);
		}
	}

	static void Inactivate(GameObject gameObjectToInactivate)
	{
		if (gameObjectToInactivate)
		{
			gameObjectToInactivate.SetActive(false);
		}
	}

	static void SetActive(GameObject gameObjectToSetActive, bool value)
	{
		if (gameObjectToSetActive)
		{
			gameObjectToSetActive.SetActive(value);
		}
	}

	/// <summary>
	/// Hides every prompt and the backdrop so nothing stays on screen while this controller is
	/// inactive.
	/// </summary>
	void OnDisable()
	{
		Inactivate(commonDialogueGameObject);
		Inactivate(appOptionalUpdatePromptGameObject);
		Inactivate(appMandatoryUpdatePromptGameObject);
		Inactivate(ubloxDownloadQuestionGameObject);
		Inactivate(firmwareDownloadQuestionGameObject);
		Inactivate(connectToInternetPromptGameObject);
		Inactivate(downloadProgressIndicatorGameObject);
		Inactivate(firmwareDownloadFailureRetryQuestionGameObject);
		Inactivate(droneConnectionPromptGameObject);
		Inactivate(droneDisconnectionPromptGameObject);

		isPromptingForDroneConnection = false;
	}

	/// <summary>
	/// isShowingDialogue is computed before the backdrop is toggled, so the backdrop never counts
	/// toward its own visibility.
	/// </summary>
	void Update()
	{
		isShowingDialogue = IsShowingDialogue();
		SetActive(commonDialogueGameObject, isShowingDialogue);

		// Once the drone has left its idle state, stop the update flow and hide its prompts.
		if(jsonInstance.Telemetry_TakeoffState > 0)
		{
			// Runs on every frame the condition holds, ending ControlMenu and any nested
			// coroutine; the flow starts again only on the next OnEnable, and only these two
			// prompts are hidden here.
			StopAllCoroutines();
			Inactivate(droneDisconnectionPromptGameObject);
			Inactivate(ubloxDownloadQuestionGameObject);
		}
	}

	bool IsShowingDialogue()
	{
		// The backdrop is left out of this list so it does not keep itself visible; the order of
		// entries does not matter because any single active entry ends the search.
		GameObject[] dialogueGameObjects =
		{
			appOptionalUpdatePromptGameObject,
			appMandatoryUpdatePromptGameObject,
			ubloxDownloadQuestionGameObject,
			firmwareDownloadQuestionGameObject,
			connectToInternetPromptGameObject,
			downloadProgressIndicatorGameObject,
			firmwareDownloadFailureRetryQuestionGameObject,
			droneConnectionPromptGameObject,
			droneDisconnectionPromptGameObject
		};
		bool isShowingDialogue = false;
		foreach (GameObject dialogueGameObject in dialogueGameObjects)
		{
			if (dialogueGameObject != null && dialogueGameObject.activeSelf)
			{
				isShowingDialogue = true;
				break;
			}
		}
		return isShowingDialogue;
	}

	/// <summary>
	/// Called once per enable; every step checks the static stages first, so steps that already
	/// finished are skipped.
	/// </summary>
	IEnumerator ControlMenu()
	{
		if (!isInInflightScene && ubloxUpdateStatus != EUpdateStatus.Requested)  // Do not check app update if transitioning from a TakeOff button click (we've already checked for it)
		{
			yield return StartCoroutine(UpdateAppIfRequired());
		}

		// The ublox stage is decided only once while it is None; afterwards the recorded stage is
		// reused.
		if (ubloxUpdateStatus == EUpdateStatus.None)
		{
			// Note: UbloxDownload.CachedDataIsOld depends on the app having been updated
			if (UbloxDownload.IsSubscribed() && UbloxDownload.CachedDataIsOld())
			{
				ubloxUpdateStatus = EUpdateStatus.Asking;
			}
			else
			{
				ubloxUpdateStatus = EUpdateStatus.Unnecessary;
			}
		}

		if (ubloxUpdateStatus == EUpdateStatus.Asking)
		{
			yield return StartCoroutine(RequestUbloxDownloadPermission());
		}

		if (isInInflightScene)  // Don't set next scene to InFlight, we're already there. Also grab new GPS17 data if required
		{
			if (ubloxUpdateStatus == EUpdateStatus.Requested)
			{
				// We wait for disconnection from the drone before grabbing GPS17 data so we know we can do so
				// without being disconnected from the drone at the last minute when finally reconnecting,
				// and thereby risking missing some of the data.

				yield return StartCoroutine(WaitForDroneDisconnection());

				// Sets the scene to open after the Loading scene, then loads Loading without
				// blocking.
				LoadLevel.next = mainMenuLevelName;
				UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Loading");
			}
		}
		else  // Not in inflight scene
		{
			if (ubloxUpdateStatus == EUpdateStatus.Requested)  // User chose to update now instead of inflight
			{
				// Makes the next check or download show the connect-to-internet prompt and retry
				// until it succeeds; if the app check already used live data, no app check runs
				// and the flag carries on to the firmware check or the ublox download.
				initialInternetWaitStatus = EInternetWaitStatus.Required;

				yield return StartCoroutine(UpdateAppIfRequired());
			}

			// A failed firmware check is retried on each later enable, because CheckFailed counts
			// like an unchecked stage here.
			if (firmwareUpdateStatus == EUpdateStatus.None || firmwareUpdateStatus == EUpdateStatus.CheckFailed)
			{
				if (FirmwareDownload.IsSubscribed())
				{
					yield return StartCoroutine(CheckForFirmwareUpdateAvailability());
				}
				else
				{
					firmwareUpdateStatus = EUpdateStatus.Unnecessary;
				}
			}

			if (firmwareUpdateStatus == EUpdateStatus.Asking)
			{
				yield return StartCoroutine(RequestFirmwareDownloadPermission());
			}

			if (ubloxUpdateStatus == EUpdateStatus.Requested || firmwareUpdateStatus == EUpdateStatus.Requested)
			{
				yield return StartCoroutine(PerformNecessaryDownloads());

				// If the ublox download failed and retry was refused, the firmware download was
				// never attempted and its stage stays Requested, so the next enable goes straight
				// to PerformNecessaryDownloads for it.
				if (ubloxUpdateStatus == EUpdateStatus.Downloaded || firmwareUpdateStatus == EUpdateStatus.Downloaded)  // If we have actually downloaded new things...
				{
					// Prompt for drone connection so that it doesn't go back to asking user to connect in OnEnable before going to the inflight scene
					isPromptingForDroneConnection = true;
					Activate(droneConnectionPromptGameObject);

					if (ubloxUpdateStatus == EUpdateStatus.Downloaded && streamingGps17MainMenuController)
					{
						streamingGps17MainMenuController.SetToGoToInflightSceneAutomatically();
					}
				}
			}
		}

		// Keeps the coroutine alive, yielding each frame, until StopAllCoroutines or deactivation
		// of the object ends it.
		while (true)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Prompts until the user refuses an optional update or no update is needed;
	/// AppUpdateCheck.PerformUpdate is called each time the user says yes.
	/// </summary>
	IEnumerator UpdateAppIfRequired()
	{
		EUpdateStatus previousAppUpdateStatus = appUpdateStatus;

		// Checks again after a failure, or when the last result came only from cached data.
		if (appUpdateStatus == EUpdateStatus.None || appUpdateStatus == EUpdateStatus.CheckFailed || !appUpdateCheckHasUsedLiveData)
		{
			yield return StartCoroutine(CheckForAppUpdateAvailability());
		}

		if (appUpdateStatus == EUpdateStatus.Asking && previousAppUpdateStatus == EUpdateStatus.Refused)  // If app update was previously declined, don't ask for it again to be declined again and don't do it
		{
			appUpdateStatus = EUpdateStatus.Refused;
		}

		// After a yes the stage is set back to Asking or Insisting, so the loop ends only when
		// Refused, or when there was nothing to ask in the first place.
		while (appUpdateStatus == EUpdateStatus.Asking || appUpdateStatus == EUpdateStatus.Insisting)
		{
			bool isMandatory = appUpdateStatus == EUpdateStatus.Insisting;
			yield return StartCoroutine(RequestAppDownloadPermission(isMandatory)); // isMandatory will prevent answer ever being no

			if (appUpdateStatus == EUpdateStatus.Requested)
			{
				AppUpdateCheck.PerformUpdate();
				appUpdateStatus = isMandatory ? EUpdateStatus.Insisting : EUpdateStatus.Asking;  // This will never actually be displayed since one will be quitting the app
			}
		}
	}

	/// <summary>
	/// Leaves appUpdateStatus at Insisting, Asking, Unnecessary or CheckFailed; while the internet
	/// wait is Required, a failure keeps the stage at Checking so the loop starts another check.
	/// </summary>
	IEnumerator CheckForAppUpdateAvailability()
	{
		appUpdateStatus = EUpdateStatus.Checking;

		if (initialInternetWaitStatus == EInternetWaitStatus.Required)
		{
			Activate(connectToInternetPromptGameObject);
		}

		while (appUpdateStatus == EUpdateStatus.Checking)
		{
			// Reset before the check starts so a stale result is not read, even if the callback
			// fires from inside StartUpdateAvailableCheck.
			appUpdateCheckStatus = EUpdateCheckStatus.Unchecked;
			appUpdateChecker.StartUpdateAvailableCheck();

			while (appUpdateCheckStatus == EUpdateCheckStatus.Unchecked)
			{
				yield return null;
			}

			if (appUpdateCheckStatus == EUpdateCheckStatus.CheckFailed)
			{
				if (initialInternetWaitStatus != EInternetWaitStatus.Required)  // No point in trying to repeat things if we already retried until success during initialInternetWaitStatus
				{
					AppUpdateCheck.EResult checkResult;
					// Offline fallback: a cached result goes through the same handler and mapping
					// as a live one, but appUpdateCheckHasUsedLiveData stays false so the next run
					// checks online again.
					bool cachedDataIsAvailableAndCheckCanBeStarted = AppUpdateCheck.CheckAgainstCachedData(out checkResult);

					if (cachedDataIsAvailableAndCheckCanBeStarted)
					{
						HandleAppUpdateAvailableCheckCompleted(checkResult);  // So the real check never ran - but at least we've checked against potentially old data cached previously
						ConsumeAppUpdateCheckStatus();
					}
					else
					{
						appUpdateStatus = EUpdateStatus.CheckFailed;
					}
				}
			}
			else  // Can only have been CheckCompleted
			{
				if (initialInternetWaitStatus == EInternetWaitStatus.Required)
				{
					initialInternetWaitStatus = EInternetWaitStatus.Completed;
					Inactivate(connectToInternetPromptGameObject);
				}

				appUpdateCheckHasUsedLiveData = true;

				ConsumeAppUpdateCheckStatus();
			}
		}
	}

	/// <summary>
	/// Call only after a completed check; any other status, including CheckFailed or Unchecked,
	/// falls into the last branch and counts as no update needed.
	/// </summary>
	void ConsumeAppUpdateCheckStatus()
	{
		if (appUpdateCheckStatus == EUpdateCheckStatus.CheckCompletedWithMandatoryUpdateAvailable)
		{
			appUpdateStatus = EUpdateStatus.Insisting;
		}
		else if (appUpdateCheckStatus == EUpdateCheckStatus.CheckCompletedWithOptionalUpdateAvailable)
		{
			appUpdateStatus = EUpdateStatus.Asking;
		}
		else  // Can only have been CheckCompletedWithNoUpdateAvailable
		{
			appUpdateStatus = EUpdateStatus.Unnecessary;
		}
	}

	/// <summary>
	/// Any result other than the two update values is treated as no update available.
	/// </summary>
	void HandleAppUpdateAvailableCheckCompleted(AppUpdateCheck.EResult result)
	{
		if (result == AppUpdateCheck.EResult.MandatoryUpdateAvailable)
		{
			appUpdateCheckStatus = EUpdateCheckStatus.CheckCompletedWithMandatoryUpdateAvailable;
		}
		else if (result == AppUpdateCheck.EResult.OptionalUpdateAvailable)
		{
			appUpdateCheckStatus = EUpdateCheckStatus.CheckCompletedWithOptionalUpdateAvailable;
		}
		else
		{
			appUpdateCheckStatus = EUpdateCheckStatus.CheckCompletedWithNoUpdateAvailable;
		}
	}

	void HandleAppUpdateAvailableCheckFailed()
	{
		appUpdateCheckStatus = EUpdateCheckStatus.CheckFailed;
	}

	/// <summary>
	/// While the update is mandatory, the no button is ignored, so this wait can end only with
	/// Requested.
	/// </summary>
	IEnumerator RequestAppDownloadPermission(bool isMandatory)
	{
		GameObject appUpdatePromptGameObject = isMandatory ? appMandatoryUpdatePromptGameObject : appOptionalUpdatePromptGameObject;

		appUpdateQuestionStatus = EUpdateQuestionStatus.Unanswered;
		Activate(appUpdatePromptGameObject);

		while (appUpdateQuestionStatus == EUpdateQuestionStatus.Unanswered)
		{
			yield return null;
		}

		if (appUpdateQuestionStatus == EUpdateQuestionStatus.Requested)
		{
			appUpdateStatus = EUpdateStatus.Requested;
		}
		else  // Can only have been Refused, since mandatory won't ask for Yes/No
		{
			appUpdateStatus = EUpdateStatus.Refused;
		}

		Inactivate(appUpdatePromptGameObject);
	}

	public void HandleAppYesButtonClicked()
	{
		appUpdateQuestionStatus = EUpdateQuestionStatus.Requested;
	}

	public void HandleAppNoButtonClicked()
	{
		// Currently, even with a NO button, can't turn down a mandatory update, if required
		if (appUpdateStatus != EUpdateStatus.Insisting)
		{
			appUpdateQuestionStatus = EUpdateQuestionStatus.Refused;
		}
	}

	/// <summary>
	/// Waits for the ublox yes or no button, records the answer as the static stage, then hides the
	/// question.
	/// </summary>
	IEnumerator RequestUbloxDownloadPermission()
	{
		ubloxUpdateQuestionStatus = EUpdateQuestionStatus.Unanswered;
		Activate(ubloxDownloadQuestionGameObject);

		while (ubloxUpdateQuestionStatus == EUpdateQuestionStatus.Unanswered)
		{
			yield return null;
		}

		if (ubloxUpdateQuestionStatus == EUpdateQuestionStatus.Requested)
		{
			ubloxUpdateStatus = EUpdateStatus.Requested;
		}
		else
		{
			ubloxUpdateStatus = EUpdateStatus.Refused;
		}

		Inactivate(ubloxDownloadQuestionGameObject);
	}

	public void HandleUbloxYesButtonClicked()
	{
		ubloxUpdateQuestionStatus = EUpdateQuestionStatus.Requested;
	}

	public void HandleUbloxNoButtonClicked()
	{
		ubloxUpdateQuestionStatus = EUpdateQuestionStatus.Refused;

		Inactivate(droneDisconnectionPromptGameObject);  // Hide if showing. Note, OnDisable would also do this, but we're not disabling to enable this to work from WiFiListPanel's instance
	}

	/// <summary>
	/// Unlike the app check, there is no cached fallback: a failure without the internet wait ends
	/// in CheckFailed, which ControlMenu retries on a later enable.
	/// </summary>
	IEnumerator CheckForFirmwareUpdateAvailability()
	{
		firmwareUpdateStatus = EUpdateStatus.Checking;

		if (initialInternetWaitStatus == EInternetWaitStatus.Required)
		{
			Activate(connectToInternetPromptGameObject);
		}

		while (firmwareUpdateStatus == EUpdateStatus.Checking)
		{
			firmwareUpdateCheckStatus = EUpdateCheckStatus.Unchecked;
			firmwareDownloader.StartUpdateAvailableCheck();

			while (firmwareUpdateCheckStatus == EUpdateCheckStatus.Unchecked)
			{
				yield return null;
			}

			if (firmwareUpdateCheckStatus == EUpdateCheckStatus.CheckFailed)
			{
				if (initialInternetWaitStatus != EInternetWaitStatus.Required)  // No point in trying to repeat things if we already retried until success during initialInternetWaitStatus
				{
					firmwareUpdateStatus = EUpdateStatus.CheckFailed;
				}
			}
			else  // Can only be CheckCompleted
			{
				if (initialInternetWaitStatus == EInternetWaitStatus.Required)
				{
					initialInternetWaitStatus = EInternetWaitStatus.Completed;
					Inactivate(connectToInternetPromptGameObject);
				}

				// A mandatory result skips the question and goes straight to download.
				if (firmwareUpdateCheckStatus == EUpdateCheckStatus.CheckCompletedWithMandatoryUpdateAvailable)  // Required for minimum functionality
				{
					firmwareUpdateStatus = EUpdateStatus.Requested;
				}
				else if (firmwareUpdateCheckStatus == EUpdateCheckStatus.CheckCompletedWithOptionalUpdateAvailable)  // Optional real-time enhanced functionality
				{
					firmwareUpdateStatus = EUpdateStatus.Asking;
				}
				else  // Can only be CheckCompletedWithNoUpdateAvailable
				{
					firmwareUpdateStatus = EUpdateStatus.Unnecessary;
				}
			}
		} // end while firmwareUpdateStatus == EUpdateStatus.Checking
	}

	/// <summary>
	/// Only ever reports an optional update or none, never a mandatory one.
	/// </summary>
	void HandleFirmwareUpdateAvailableCheckCompleted(bool updateIsAvailable)
	{
		firmwareUpdateCheckStatus = updateIsAvailable ? EUpdateCheckStatus.CheckCompletedWithOptionalUpdateAvailable : EUpdateCheckStatus.CheckCompletedWithNoUpdateAvailable;
	}

	void HandleFirmwareUpdateAvailableCheckFailed()
	{
		firmwareUpdateCheckStatus = EUpdateCheckStatus.CheckFailed;
	}

	IEnumerator RequestFirmwareDownloadPermission()
	{
		firmwareUpdateQuestionStatus = EUpdateQuestionStatus.Unanswered;
		Activate(firmwareDownloadQuestionGameObject);

		while (firmwareUpdateQuestionStatus == EUpdateQuestionStatus.Unanswered)
		{
			yield return null;
		}

		if (firmwareUpdateQuestionStatus == EUpdateQuestionStatus.Requested)
		{
			firmwareUpdateStatus = EUpdateStatus.Requested;
		}
		else
		{
			firmwareUpdateStatus = EUpdateStatus.Refused;
		}

		Inactivate(firmwareDownloadQuestionGameObject);
	}

	public void HandleFirmwareYesButtonClicked()
	{
		firmwareUpdateQuestionStatus = EUpdateQuestionStatus.Requested;
	}

	public void HandleFirmwareNoButtonClicked()
	{
		firmwareUpdateQuestionStatus = EUpdateQuestionStatus.Refused;
	}

	/// <summary>
	/// Polls every 1.35 seconds and ends when Wi-Fi is off or the current network's SSID is not
	/// recognized as a drone.
	/// </summary>
	IEnumerator WaitForDroneDisconnection()
	{
		Activate(droneDisconnectionPromptGameObject);

		while (true)
		{
			yield return new WaitForSeconds(1.35f);  // This differs from WiFiListPanel's 1.5f to make sure not to overlap and prevent this coroutine from ever finishing. It's only for visual updates anyway, so no worries.

			if (WiFiManager.WiFiIsConnected())
			{
				string currentNetworkSsid = WiFiManager.GetCurrentNetworkSsid();
				ConnectedDroneType.EType currentDroneType = ConnectedDroneType.DetectFromSsid(currentNetworkSsid);

				if (currentDroneType == ConnectedDroneType.EType.None)
				{
					break;
				}
			}
			else
			{
				break;
			}
		}

		Inactivate(droneDisconnectionPromptGameObject);
	}

	/// <summary>
	/// When both downloads are requested, ublox fills the first quarter of the bar and firmware the
	/// rest; with only one, that download fills the whole bar.
	/// </summary>
	IEnumerator PerformNecessaryDownloads()
	{
		float ubloxDownloadBarFillStart;
		float ubloxDownloadBarFillContribution;
		float firmwareDownloadBarFillStart;
		float firmwareDownloadBarFillContribution;

		if (ubloxUpdateStatus == EUpdateStatus.Requested && firmwareUpdateStatus == EUpdateStatus.Requested)
		{
			ubloxDownloadBarFillStart = 0.0f;
			ubloxDownloadBarFillContribution = 0.25f;

			firmwareDownloadBarFillStart = 0.25f;
			firmwareDownloadBarFillContribution = 0.75f;
		}
		else
		{
			ubloxDownloadBarFillStart = 0.0f;
			ubloxDownloadBarFillContribution = 1.0f;

			firmwareDownloadBarFillStart = 0.0f;
			firmwareDownloadBarFillContribution = 1.0f;
		}

		// A failed download asks whether to retry; yes turns on the internet wait so the next
		// attempt retries until data flows, and no leaves the stage at DownloadFailed, which ends
		// the loop.
		while (ubloxUpdateStatus == EUpdateStatus.Requested)
		{
			currentDownloadBarFillStart = ubloxDownloadBarFillStart;
			currentDownloadBarFillContribution = ubloxDownloadBarFillContribution;

			yield return StartCoroutine(DownloadUbloxData());

			if (ubloxUpdateDownloadStatus == EUpdateDownloadStatus.Completed)
			{
				ubloxUpdateStatus = EUpdateStatus.Downloaded;
			}
			else
			{
				ubloxUpdateStatus = EUpdateStatus.DownloadFailed;

				yield return StartCoroutine(RequestFailedDownloadRetryPermission());

				if (failedDownloadRetryQuestionStatus == EUpdateQuestionStatus.Requested)
				{
					ubloxUpdateStatus = EUpdateStatus.Requested;

					initialInternetWaitStatus = EInternetWaitStatus.Required;
				}
			}
		}

		// Firmware is downloaded only if the ublox stage did not end in failure.
		if (ubloxUpdateStatus != EUpdateStatus.DownloadFailed)
		{
			while (firmwareUpdateStatus == EUpdateStatus.Requested)
			{
				currentDownloadBarFillStart = firmwareDownloadBarFillStart;
				currentDownloadBarFillContribution = firmwareDownloadBarFillContribution;

				yield return StartCoroutine(DownloadFirmwareFiles());

				if (firmwareUpdateDownloadStatus == EUpdateDownloadStatus.Completed)
				{
					firmwareUpdateStatus = EUpdateStatus.Downloaded;
				}
				else
				{
					firmwareUpdateStatus = EUpdateStatus.DownloadFailed;

					yield return StartCoroutine(RequestFailedDownloadRetryPermission());

					if (failedDownloadRetryQuestionStatus == EUpdateQuestionStatus.Requested)
					{
						firmwareUpdateStatus = EUpdateStatus.Requested;

						initialInternetWaitStatus = EInternetWaitStatus.Required;
					}
				}
			}
		}
	}

	/// <summary>
	/// Worked example: a firmware download at progress 0.5 sharing the bar gives 0.25 + 0.5 × 0.75
	/// = 0.625.
	/// </summary>
	void DisplayCurrentDownloadProgress(float progress)
	{
		float scaleX = currentDownloadBarFillStart + (progress * currentDownloadBarFillContribution);
		downloadProgressBarTx.localScale = new Vector3(scaleX, 1, 1);
	}

	IEnumerator DownloadUbloxData()
	{
		ubloxUpdateStatus = EUpdateStatus.Downloading;

		if (initialInternetWaitStatus == EInternetWaitStatus.Required)
		{
			Activate(connectToInternetPromptGameObject);
		}
		else
		{
			Activate(downloadProgressIndicatorGameObject);
		}

		// Waits until data starts arriving or a result comes in; only under the internet wait does
		// a failure restart the download, otherwise a single attempt is made.
		do
		{
			ubloxUpdateDownloadStatus = EUpdateDownloadStatus.None;
			ubloxDownloader.StartDownload();
			while (ubloxDownloader.progress <= 0.0f && ubloxUpdateDownloadStatus == EUpdateDownloadStatus.None)
			{
				yield return null;
			}
		}
		while (initialInternetWaitStatus == EInternetWaitStatus.Required && ubloxUpdateDownloadStatus == EUpdateDownloadStatus.Failed);

		// Once data flows, the internet prompt gives way to the progress bar.
		if (initialInternetWaitStatus == EInternetWaitStatus.Required)
		{
			initialInternetWaitStatus = EInternetWaitStatus.Completed;
			Inactivate(connectToInternetPromptGameObject);
			Activate(downloadProgressIndicatorGameObject);
		}

		// Skipped entirely if the download finished before any progress was seen; the result in
		// ubloxUpdateDownloadStatus is read by PerformNecessaryDownloads.
		while (ubloxUpdateDownloadStatus == EUpdateDownloadStatus.None)  // The UbloxDownloadedFile holds the download progress
		{
			DisplayCurrentDownloadProgress(ubloxDownloader.progress);
			yield return null;
		}
		
		Inactivate(downloadProgressIndicatorGameObject);
	}

	void HandleUbloxDownloadCompleted()
	{
		ubloxUpdateDownloadStatus = EUpdateDownloadStatus.Completed;
	}

	void HandleUbloxDownloadFailed()
	{
		ubloxUpdateDownloadStatus = EUpdateDownloadStatus.Failed;
	}

	/// <summary>
	/// Same sequence as DownloadUbloxData, reading the firmware downloader's downloadProgress
	/// instead.
	/// </summary>
	IEnumerator DownloadFirmwareFiles()
	{
		firmwareUpdateStatus = EUpdateStatus.Downloading;

		if (initialInternetWaitStatus == EInternetWaitStatus.Required)
		{
			Activate(connectToInternetPromptGameObject);
		}
		else
		{
			Activate(downloadProgressIndicatorGameObject);
		}

		do
		{
			firmwareUpdateDownloadStatus = EUpdateDownloadStatus.None;
			firmwareDownloader.StartDownload();
			while (firmwareDownloader.downloadProgress <= 0.0f && firmwareUpdateDownloadStatus == EUpdateDownloadStatus.None)
			{
				yield return null;
			}
		}
		while (initialInternetWaitStatus == EInternetWaitStatus.Required && firmwareUpdateDownloadStatus == EUpdateDownloadStatus.Failed);

		if (initialInternetWaitStatus == EInternetWaitStatus.Required)
		{
			initialInternetWaitStatus = EInternetWaitStatus.Completed;
			Inactivate(connectToInternetPromptGameObject);
			Activate(downloadProgressIndicatorGameObject);
		}

		while (firmwareUpdateDownloadStatus == EUpdateDownloadStatus.None)
		{
			DisplayCurrentDownloadProgress(firmwareDownloader.downloadProgress);
			yield return null;
		}
		
		Inactivate(downloadProgressIndicatorGameObject);
	}

	void HandleFirmwareDownloadCompleted()
	{
		firmwareUpdateDownloadStatus = EUpdateDownloadStatus.Completed;
	}

	void HandleFirmwareDownloadFailed()
	{
		firmwareUpdateDownloadStatus = EUpdateDownloadStatus.Failed;
	}

	/// <summary>
	/// Shared by the ublox and firmware downloads; the caller reads
	/// failedDownloadRetryQuestionStatus after this returns.
	/// </summary>
	IEnumerator RequestFailedDownloadRetryPermission()
	{
		failedDownloadRetryQuestionStatus = EUpdateQuestionStatus.Unanswered;
		Activate(firmwareDownloadFailureRetryQuestionGameObject);

		while (failedDownloadRetryQuestionStatus == EUpdateQuestionStatus.Unanswered)
		{
			yield return null;
		}

		Inactivate(firmwareDownloadFailureRetryQuestionGameObject);
	}

	public void HandleFailedDownloadRetryYesButtonClicked()
	{
		failedDownloadRetryQuestionStatus = EUpdateQuestionStatus.Requested;
	}

	public void HandleFailedDownloadRetryNoButtonClicked()
	{
		failedDownloadRetryQuestionStatus = EUpdateQuestionStatus.Refused;
	}
}
