/*
 * Downloads GPS assistance data from serverUrl in a coroutine, writes it to a file in persistent
 * data, and loads that file into the static data and dataBirth, which every instance shares.
 * CachedDataIsOld reloads the file and counts missing data, or a file last written over seven days
 * ago, as old. A download fails after four seconds with no progress and ends by calling
 * onDownloadCompleted or onDownloadFailed.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

// Downloads u-blox GPS assistance data and keeps the last download in a file in persistent data.
public class UbloxDownload : MonoBehaviour
{
	public static string serverUrl = "http://ublox.example/GetOfflineData.ashx?gnss=gps&format=mga&period=5&resolution=1";

	static string subscriptionPlayerPrefsKey = "UbloxDownload.subscription";
	static TimeSpan maximumDataAge = TimeSpan.FromDays(7);

	public static bool hasData { get { return data != null; } }
	public static byte[] data { get; private set; }
	public static DateTime dataBirth { get; private set; }

	public Action onDownloadCompleted;
	public Action onDownloadFailed;

	WWW downloadWww;
	float lastProgress;

	static string cacheFilePath
	{
		get { return Path.Combine(Application.persistentDataPath, "downloadedUbloxData.bin"); }
	}

	public static void Subscribe()
	{
		PlayerPrefs.SetInt(subscriptionPlayerPrefsKey, 1);
	}

	public static bool IsSubscribed()
	{
		return PlayerPrefs.GetInt(subscriptionPlayerPrefsKey, 0) != 0;
	}

	public static void LoadCache()
	{
		// A missing file leaves any data already loaded as it was.
		if (File.Exists(cacheFilePath))
		{
			data = File.ReadAllBytes(cacheFilePath);
			dataBirth = File.GetLastWriteTimeUtc(cacheFilePath);
		}
	}

	public static bool CachedDataIsOld()
	{
		LoadCache();
		// Age runs from the file's last write, so a file written eight days ago is old.
		return !hasData || DateTime.UtcNow - dataBirth > maximumDataAge;
	}

	// Progress of the current or last download, from 0 to 1.
	public float progress
	{
		// After a download this is 1 if it succeeded, else 0.
		get { return downloadWww != null ? downloadWww.progress : lastProgress; }
	}

	public bool StartDownload()
	{
		if (downloadWww != null)
		{
			return false;
		}
		StartCoroutine(Download());
		return true;
	}

	IEnumerator Download()
	{
		bool didSucceed = false;
		lastProgress = 0.0f;
		downloadWww = new WWW(serverUrl);
		float previousProgress = 0.0f;
		// Each rise in progress moves the deadline four seconds on: a rise at 3 s gives a deadline
		// at 7 s.
		float downloadTimeoutAt = Time.time + 4.0f;

		while (downloadWww != null && !downloadWww.isDone && Time.time <= downloadTimeoutAt)
		{
			if (downloadWww.progress > previousProgress)
			{
				previousProgress = downloadWww.progress;
				downloadTimeoutAt = Time.time + 4.0f;
			}
			yield return new WaitForSeconds(0.1f);
		}

		if (downloadWww == null)
		{
			// disabled meanwhile: OnDisable has disposed of the download
			if (onDownloadFailed != null)
			{
				onDownloadFailed();
			}
			yield break;
		}

		if (downloadWww.isDone && string.IsNullOrEmpty(downloadWww.error) && downloadWww.bytes != null && downloadWww.bytes.Length > 0)
		{
			try
			{
				File.WriteAllBytes(cacheFilePath, downloadWww.bytes);
				// Reloading takes data and dataBirth from the file just written; a failed write is
				// logged and counts as a failure.
				LoadCache();
				didSucceed = true;
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
		else
		{
			Debug.LogWarning("u-blox data download failed: " + (downloadWww.isDone ? downloadWww.error : "time-out"));
		}

		lastProgress = didSucceed ? 1.0f : 0.0f;
		downloadWww.Dispose();
		// Clearing it lets StartDownload run again and makes progress read lastProgress.
		downloadWww = null;

		Action handler = didSucceed ? onDownloadCompleted : onDownloadFailed;
		if (handler != null)
		{
			handler();
		}
	}

	void OnDisable()
	{
		if (downloadWww != null)
		{
			downloadWww.Dispose();
			downloadWww = null;
		}
	}
}
