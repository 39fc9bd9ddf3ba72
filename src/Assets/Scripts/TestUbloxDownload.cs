/*
 * A test screen for UbloxDownload: Start loads the cached data. OnGUI then shows its size and
 * time, a progress label while downloading, and a start button otherwise. The completed and failed
 * events clear isDownloading and set the message.
 */
using UnityEngine;

public class TestUbloxDownload : MonoBehaviour
{
	public UbloxDownload ubloxDownload;

	// Use this for initialization
	void Start ()
	{
		UbloxDownload.LoadCache();

		ubloxDownload.onDownloadCompleted += HandleUbloxDownloadCompleted;
		ubloxDownload.onDownloadFailed += HandleUbloxDownloadFailed;
	}

	void OnDestroy ()
	{
		ubloxDownload.onDownloadCompleted -= HandleUbloxDownloadCompleted;
		ubloxDownload.onDownloadFailed -= HandleUbloxDownloadFailed;
	}

	bool isDownloading;

	string message;

	void OnGUI ()
	{
		var previousMatrix = GUI.matrix;

		var scaleFactor = Screen.height / 300.0f;
		GUI.matrix = Matrix4x4.Scale(new Vector3(scaleFactor, scaleFactor, 1.0f));
		GUILayout.BeginVertical();

		if (UbloxDownload.hasData) {
			GUILayout.Label(string.Format("Data size {0} from time {1}", UbloxDownload.data.Length, UbloxDownload.dataBirth.ToString()));
		} else {
			GUILayout.Label("No data");
		}

		// isDownloading is set only when StartDownload returns true, so a refused start leaves the
		// button in place and shows a message.
		if (isDownloading) {
			GUILayout.Label(string.Format("Downloading: Progress {0}", ubloxDownload.progress));
		} else if (GUILayout.Button("Start download")) {
			var started = ubloxDownload.StartDownload();
			if (started) {
				isDownloading = true;
			} else {
				message = "Did not start";
			}
		}

		if (message != null) {
			GUILayout.Label(message);
		}

		GUILayout.EndVertical();
		GUI.matrix = previousMatrix;
	}

	void HandleUbloxDownloadCompleted ()
	{
		message = "Download completed";
		
		isDownloading = false;
	}

	void HandleUbloxDownloadFailed ()
	{
		message = "Download failed";

		isDownloading = false;
	}
}
