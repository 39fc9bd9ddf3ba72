/*
 * A test screen for FirmwareDownload: Start looks up sources and subscribes to its four result
 * events, and OnDestroy unsubscribes them. OnGUI offers buttons to check for an update and to
 * download it. An Idle/Checking/Downloading state hides the buttons while a request runs. Each
 * event handler sets a message and returns the state to Idle.
 */
using UnityEngine;

public class TestFirmwareDownload : MonoBehaviour
{
	public FirmwareDownload firmwareDownload;

	// Use this for initialization
	void Start ()
	{
		FirmwareDownload.FindSources();

		firmwareDownload.onUpdateAvailableCheckCompleted += HandleUpdateAvailableCheckCompleted;
		firmwareDownload.onUpdateAvailableCheckFailed += HandleUpdateAvailableCheckFailed;
		firmwareDownload.onDownloadCompleted += HandleDownloadCompleted;
		firmwareDownload.onDownloadFailed += HandleDownloadFailed;
	}

	void OnDestroy ()
	{
		firmwareDownload.onUpdateAvailableCheckCompleted -= HandleUpdateAvailableCheckCompleted;
		firmwareDownload.onUpdateAvailableCheckFailed -= HandleUpdateAvailableCheckFailed;
		firmwareDownload.onDownloadCompleted -= HandleDownloadCompleted;
		firmwareDownload.onDownloadFailed -= HandleDownloadFailed;
	}

	enum EState
	{
		Idle,
		Checking,
		Downloading,
	}

	EState state;

	string message;

	bool updateIsAvailable;

	void OnGUI ()
	{
		var previousMatrix = GUI.matrix;

		// Scales the GUI so layout works in a 300-unit-high space; a 1080-pixel screen gives 3.6.
		// The old matrix is restored at the end.
		var scaleFactor = Screen.height / 300.0f;
		GUI.matrix = Matrix4x4.Scale(new Vector3(scaleFactor, scaleFactor, 1.0f));
		GUILayout.BeginVertical();

		if (state == EState.Checking) {
			GUILayout.Label("Checking");
		} else if (state == EState.Downloading) {
			GUILayout.Label(string.Format("Downloading - progress {0}", firmwareDownload.downloadProgress));
		} else {
			if (GUILayout.Button("Check for available update")) {
				// State is set before the call and put back to Idle if the start call returns
				// false.
				state = EState.Checking;
				var started = firmwareDownload.StartUpdateAvailableCheck();
				if (! started) {
					message = "Did not start check";
					state = EState.Idle;
				}
			}
			// The download button appears only after a check reports an update, and goes away
			// again once a download completes.
			if (updateIsAvailable) {
				if (GUILayout.Button("Download update")) {
					state = EState.Downloading;
					var started = firmwareDownload.StartDownload();
					if (! started) {
						message = "Did not start download";
						state = EState.Idle;
					}
				}
			}
		}

		if (message != null) {
			GUILayout.Label(message);
		}

		GUILayout.EndVertical();
		GUI.matrix = previousMatrix;
	}

	void HandleUpdateAvailableCheckCompleted (bool updateIsAvailable)
	{
		message = "Check completed - updateIsAvailable=" + updateIsAvailable;
		this.updateIsAvailable = updateIsAvailable;

		state = EState.Idle;
	}

	void HandleUpdateAvailableCheckFailed ()
	{
		message = "Check failed";

		state = EState.Idle;
	}

	void HandleDownloadCompleted ()
	{
		message = "Download completed";

		state = EState.Idle;
		updateIsAvailable = false;
	}

	void HandleDownloadFailed ()
	{
		message = "Download failed";

		state = EState.Idle;
	}
}
