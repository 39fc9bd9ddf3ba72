/*
 * Keeps three firmware images (WiFi, RX, TX) usable from either a downloaded copy in persistent
 * data or a bundled resource, whichever has the later date, and replaces them with newer files
 * listed on a server directory page. FindSources must run first: it picks each file's source and
 * sets the paths that loading and replacing depend on. StartUpdateAvailableCheck fetches the
 * listing, parses each file's link and date, and reports whether any server date is newer.
 * StartDownload then fetches only those newer files, one after another, writing each to persistent
 * data and storing its date in PlayerPrefs. The three file records are static, so every component
 * instance shares them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

//The FirmwareDownload MonoBehaviour presents file names and contents that can be used immediately
//and later updated with newly downloaded files.

public class FirmwareDownload:MonoBehaviour
{
    public static string directoryUrl = "http://firmware.example/V2450GPS/stable/";
    private static string subscriptionPlayerPrefsKey = "FirmwareDownload.subscription";

    public enum EComponent { Sonix, Rx, Tx }
    /// <summary>
    /// Tracks one firmware image: its chosen source and date, the link and date found on the
    /// server, and any bundled asset loaded into memory.
    /// </summary>
    private class FirmwareFile
    {
        public enum ESource { None, BundledResource, FileInPersistentData }

        /// <summary>
        /// The prefix and suffix are placed into the regex without escaping. For example, prefix
        /// "sonix-" with suffix ".bin" matches href="sonix-NNNN-NN-NN.bin". Group 1 captures the
        /// whole file name and group 2 captures the date.
        /// </summary>
        public FirmwareFile(string name, string serverFilenamePrefix, string serverFilenameSuffix)
        {
            this.name = name;
            dataBirthPlayerPrefsKey = string.Format("FirmwareDownload.{0}.dataBirth", name);
            bundledFirmwareFileInfoResourcePath = string.Format("StreamingGPS17/{0}/bundledFirmwareFile", name);
            linkPattern = string.Format("href\\s*=\\s*\"({0}(\\d\\d\\d\\d-\\d\\d-\\d\\d){1})\"", serverFilenamePrefix, serverFilenameSuffix);
        }

        private string name;
        private string persistentDataFilePath;
        private string bundledFirmwareFileInfoResourcePath;
        private BundledFirmwareFile bundledFirmwareFileInfo;
        private string dataBirthPlayerPrefsKey;
        private TextAsset bundledDataAsset;
        private string linkPattern;

        public ESource source { get; private set; }
        public string dataBirth { get; private set; }

        public bool wasFoundOnServer { get; private set; }
        public string serverUrl { get; private set; }
        /// <summary>
        /// Empty until FindLink matches. ReplaceData records this value as the new data date.
        /// </summary>
        private string serverVersionBirthDate;

        /// <summary>
        /// Considers the persistent file first and the bundled resource second. A candidate
        /// replaces the current choice only when its date is strictly later, so when the dates are
        /// equal the downloaded copy is kept. A downloaded file with no stored date is ignored,
        /// because empty dates never qualify.
        /// </summary>
        public void FindBestSource()
        {
            persistentDataFilePath = Path.Combine(Application.persistentDataPath, string.Format("downloadedFirmware.{0}.bin", name));
            Debug.Log(persistentDataFilePath);
            if(File.Exists(persistentDataFilePath))
            {
                string lastFilePersistentDataBirthString = PlayerPrefs.GetString(dataBirthPlayerPrefsKey);
                ConsiderFirmwareFile(ESource.FileInPersistentData, lastFilePersistentDataBirthString);
            }

            bundledFirmwareFileInfo = Resources.Load<BundledFirmwareFile>(bundledFirmwareFileInfoResourcePath);
            if(bundledFirmwareFileInfo && BundledFirmwareFileDoesExist(bundledFirmwareFileInfo))
            {
                string bundledFirmwareFileBirthString = bundledFirmwareFileInfo.dateString;
                ConsiderFirmwareFile(ESource.BundledResource, bundledFirmwareFileBirthString);
            }

            Debug.Log(name + " " + source + " " + dataBirth);
        }

        /// <summary>
        /// Loads the asset only to test that it exists, then unloads it right away so it does not
        /// stay in memory.
        /// </summary>
        private static bool BundledFirmwareFileDoesExist(BundledFirmwareFile bundledFirmwareFileInfo)
        {
            bool doesExist;
            TextAsset bundledFirmwareFile = Resources.Load<TextAsset>(bundledFirmwareFileInfo.resourcePath);
            doesExist = (bundledFirmwareFile != null);
            Resources.UnloadAsset(bundledFirmwareFile);
            bundledFirmwareFile = null;
            return doesExist;
        }

        /// <summary>
        /// Dates are compared as strings, which orders YYYY-MM-DD values by date. The first source
        /// with a non-empty date always wins. After that, only a strictly later date can replace
        /// it. The method returns whether the source changed.
        /// </summary>
        private bool ConsiderFirmwareFile(ESource sourceToConsider, string fileBirthForConsideration)
        {
            bool valuesWillBeChanged = false;

            if(sourceToConsider != ESource.None && !string.IsNullOrEmpty(fileBirthForConsideration))
            {
                if(source == ESource.None || fileBirthForConsideration.CompareTo(dataBirth) > 0)
                {
                    valuesWillBeChanged = true;
                }
            }

            if(valuesWillBeChanged)
            {
                dataBirth = fileBirthForConsideration;
                source = sourceToConsider;
            }

            return valuesWillBeChanged;
        }

        /// <summary>
        /// A persistent file is read from disk on every call, and a read error returns null. A
        /// bundled asset stays loaded in bundledDataAsset until UnloadData, so callers should pair
        /// the two calls. With no source, the result is null.
        /// </summary>
        public byte[] LoadData()
        {
            byte[] data = null;
            if(source == ESource.FileInPersistentData)
            {
                try
                {
                    data = File.ReadAllBytes(persistentDataFilePath);
                }
                catch(System.Exception)
                {
                }
            }
            else if(source == ESource.BundledResource && bundledFirmwareFileInfo)
            {
                bundledDataAsset = Resources.Load<TextAsset>(bundledFirmwareFileInfo.resourcePath);
                if(bundledDataAsset)
                {
                    data = bundledDataAsset.bytes;
                }
            }
            return data;
        }

        public void UnloadData()
        {
            if(bundledDataAsset)
            {
                Resources.UnloadAsset(bundledDataAsset);
                bundledDataAsset = null;
            }
        }

        /// <summary>
        /// Needs persistentDataFilePath from FindBestSource and serverVersionBirthDate from
        /// FindLink. Any exception is logged and leaves the source and date unchanged. The date is
        /// saved in PlayerPrefs under the same key that FindBestSource reads on the next launch.
        /// </summary>
        public bool ReplaceData(byte[] fileContents)
        {
            bool didSucceed = false;
            try
            {
                File.WriteAllBytes(persistentDataFilePath, fileContents);
                PlayerPrefs.SetString(dataBirthPlayerPrefsKey, serverVersionBirthDate);
                source = ESource.FileInPersistentData;
                dataBirth = serverVersionBirthDate;
                didSucceed = true;
            }
            catch(System.Exception e)
            {
                Debug.LogError(e);
            }

            return didSucceed;
        }

        /// <summary>
        /// Resets the server fields first, so a failed parse leaves no result from an earlier
        /// check. Only the first matching link in the page is used.
        /// </summary>
        public bool FindLink(string pageSource)
        {
            wasFoundOnServer = false;
            serverUrl = string.Empty;
            serverVersionBirthDate = string.Empty;
            try
            {
                Debug.Log(linkPattern);
                Regex regex = new Regex(linkPattern, RegexOptions.IgnoreCase);
                Debug.Log(regex);
                Match match = regex.Match(pageSource);
                Debug.Log(match);
                string wholeLink = match.Value;
                Debug.Log(wholeLink);
                // When nothing matches, the group has no captures and this line throws. The catch
                // below then turns that into a false result.
                string localLinkUrl = match.Groups[1].Captures[0].Value;
                Debug.Log(localLinkUrl);
                serverUrl = directoryUrl + localLinkUrl;
                Debug.Log(serverUrl);
                serverVersionBirthDate = match.Groups[2].Captures[0].Value;
                Debug.Log(serverVersionBirthDate);
                wasFoundOnServer = true;
            }
            catch(System.Exception e)
            {
                Debug.LogWarning("Exception on parsing page source " + e);
            }

            return wasFoundOnServer;
        }

        /// <summary>
        /// With no local source, any file found on the server qualifies. Otherwise the server date
        /// must be strictly later. The short-circuit keeps dataBirth, which is unset when there is
        /// no source, from being compared.
        /// </summary>
        public bool CanBeUpdatedFromServer()
        {
            Debug.Log(name + " " + source + " " + dataBirth + " " + wasFoundOnServer + " " + serverVersionBirthDate);

            bool canBeUpdated = wasFoundOnServer &&
                                (source == ESource.None ||
                                dataBirth.CompareTo(serverVersionBirthDate) < 0);
            return canBeUpdated;
        }
    }

    /// <summary>
    /// Static, so source discovery runs only once per process, however many components call
    /// FindSources.
    /// </summary>
    private static bool bestSourcesHaveBeenFound = false;
    private static FirmwareFile sonixFwFile = new FirmwareFile("WiFi", "sonix-", ".bin");
    private static FirmwareFile rxFwFile = new FirmwareFile("RX", "arducopter-", ".abin");
    private static FirmwareFile txFwFile = new FirmwareFile("TX", "transmitter-", ".img");

    public System.Action onUpdateAvailableCheckFailed;
    public System.Action<bool> onUpdateAvailableCheckCompleted;
    public System.Action onDownloadCompleted;
    public System.Action onDownloadFailed;

    public static void FindSources()
    {
        if(bestSourcesHaveBeenFound)
        {
            return;
        }

        bestSourcesHaveBeenFound = true;

        sonixFwFile.FindBestSource();
        rxFwFile.FindBestSource();
        txFwFile.FindBestSource();
    }

    private WWW updateAvailableCheckWww;
    /// <summary>
    /// Returns false while a check is running. StartCoroutine runs the coroutine up to its first
    /// yield, so the request field is already set when this returns.
    /// </summary>
    public bool StartUpdateAvailableCheck()
    {
        bool didSucceedInStarting = false;
        if(updateAvailableCheckWww == null)
        {
            StartCoroutine(UpdateAvailableCheck());
            didSucceedInStarting = true;
        }
        return didSucceedInStarting;
    }

    private IEnumerator UpdateAvailableCheck()
    {
        bool wasSuccessful = false;
        bool didTimeout = false;

        updateAvailableCheckWww = new WWW(directoryUrl);
        // A fixed two-second limit from the start of the request, checked every 0.1 seconds. A
        // timeout counts as a failed check.
        float downloadTimeoutAt = Time.time + 2.0f;
        while(!updateAvailableCheckWww.isDone)
        {
            if(Time.time > downloadTimeoutAt)
            {
                didTimeout = true;
                break;
            }

            yield return new WaitForSeconds(0.1f);
        }

        if(!didTimeout)
        {
            Debug.Log(updateAvailableCheckWww.text);
            string directoryPage = updateAvailableCheckWww.text;
            wasSuccessful = ParseDirectoryPageSource(directoryPage);
        }

        // Clearing the field after disposing lets StartUpdateAvailableCheck start a new check.
        updateAvailableCheckWww.Dispose();
        updateAvailableCheckWww = null;

        // The check succeeds if at least one link was found. The completed callback then receives
        // whether any file is newer than its local copy.
        if(wasSuccessful)
        {
            bool anyCanBeUpdated = sonixFwFile.CanBeUpdatedFromServer() ||
                                   rxFwFile.CanBeUpdatedFromServer() ||
                                   txFwFile.CanBeUpdatedFromServer();
            if(onUpdateAvailableCheckCompleted != null)
            {
                onUpdateAvailableCheckCompleted(anyCanBeUpdated);
            }
        }
        else
        {
            if(onUpdateAvailableCheckFailed != null)
            {
                onUpdateAvailableCheckFailed();
            }
        }
    }

    /// <summary>
    /// Returns true if at least one of the three links matched, even when the others did not.
    /// </summary>
    private bool ParseDirectoryPageSource(string pageSource)
    {
        bool weHaveUpdatedFilesOnServer = false;

        if(pageSource != null)
        {
            sonixFwFile.FindLink(pageSource);
            rxFwFile.FindLink(pageSource);
            txFwFile.FindLink(pageSource);

            weHaveUpdatedFilesOnServer = sonixFwFile.wasFoundOnServer ||
                                         rxFwFile.wasFoundOnServer ||
                                         txFwFile.wasFoundOnServer;
        }

        return weHaveUpdatedFilesOnServer;
    }

    private bool lastDownloadDidSucceed;
    private int filesToDownloadCount;
    private int filesDownloadedCount;
    private float lastFileDownloadProgress;
    /// <summary>
    /// Returns false while a file request is in flight.
    /// </summary>
    public bool StartDownload()
    {
        bool didSucceedInStarting = false;
        if(downloadWww == null)
        {
            StartCoroutine(Download());
            didSucceedInStarting = true;
        }
        return didSucceedInStarting;
    }

    /// <summary>
    /// Chooses the files to fetch by the same rule as the update check, so this depends on an
    /// earlier successful check having filled the server links.
    /// </summary>
    private IEnumerator Download()
    {
        List<FirmwareFile> filesToDownload = new List<FirmwareFile>();
        if(sonixFwFile.CanBeUpdatedFromServer())
        {
            filesToDownload.Add(sonixFwFile);
        }
        if(rxFwFile.CanBeUpdatedFromServer())
        {
            filesToDownload.Add(rxFwFile);
        }
        if(txFwFile.CanBeUpdatedFromServer())
        {
            filesToDownload.Add(txFwFile);
        }

        filesToDownloadCount = filesToDownload.Count;
        filesDownloadedCount = 0;
        lastFileDownloadProgress = 0.0f;

        lastDownloadDidSucceed = true;

        // With no files to fetch, waits one frame and then reports completion.
        if(filesToDownloadCount == 0)
        {
            yield return null;
        }

        foreach(FirmwareFile fileToDownload in filesToDownload)
        {
            yield return StartCoroutine(DownloadFile(fileToDownload));
            // Stops at the first failure, so later files are not tried. Files already replaced
            // keep their new data.
            if(!lastDownloadDidSucceed)
            {
                break;
            }
            lastFileDownloadProgress = 0.0f;
            filesDownloadedCount++;
        }

        if(lastDownloadDidSucceed)
        {
            if(onDownloadCompleted != null)
            {
                onDownloadCompleted();
            }
        }
        else
        {
            if(onDownloadFailed != null)
            {
                onDownloadFailed();
            }
        }
    }

    //progress as a normalized value
    public float downloadProgress
    {
        // Splits the range evenly across files. Example: with 3 files, 1 done and the current one
        // at 0.5, the result is (0.5 + 1) / 3 = 0.5. Between files it uses
        // lastFileDownloadProgress, which is reset to 0 after each success and kept after a
        // failure.
        get
        {
            if(filesToDownloadCount == 0)
            {
                return 1.0f; //complete
            }

            float progressOfCurrentFile = downloadWww == null ? lastFileDownloadProgress : GetProgress(downloadWww);
            float progressIncludingCompleted = (progressOfCurrentFile + filesDownloadedCount) / filesToDownloadCount;
            return progressIncludingCompleted;
        }
    }

    private WWW downloadWww;
    /// <summary>
    /// Uses an inactivity timeout rather than a total one. The four-second deadline restarts
    /// whenever progress rises, so a slow but steady transfer can take longer than four seconds.
    /// </summary>
    private IEnumerator DownloadFile(FirmwareFile fileToDownload)
    {
        bool didSucceed = false;
        bool didTimeout = false;

        Debug.Log(fileToDownload.serverUrl);
        downloadWww = new WWW(fileToDownload.serverUrl);
        float downloadTimeoutAt = Time.time + 4.0f;

        float previousProgress = 0.0f;
        Debug.Log("Start download at " + Time.time);

        while(!downloadWww.isDone)
        {
            if(downloadWww.progress > previousProgress)
            {
                Debug.Log("downloadWww.progress " + downloadWww.progress + " at " + Time.time);
                //still downloading
                downloadTimeoutAt = Time.time + 4.0f;
                previousProgress = downloadWww.progress;
            }
            else if(Time.time > downloadTimeoutAt)
            {
                Debug.LogWarning("Time-out at " + Time.time);
                didTimeout = true;
                break;
            }

            yield return new WaitForSeconds(0.1f);
        }

        // Success needs no timeout, no request error, a non-empty body, and a successful write to
        // disk.
        if(!didTimeout && string.IsNullOrEmpty(downloadWww.error) && downloadWww.bytes != null && downloadWww.bytes.Length > 0)
        {
            byte[] downloadedBytes = downloadWww.bytes;
            didSucceed = fileToDownload.ReplaceData(downloadedBytes);
        }

        // Progress is read before Dispose, so downloadProgress can still report the last file
        // after the request is released.
        lastFileDownloadProgress = GetProgress(downloadWww);
        downloadWww.Dispose();
        downloadWww = null;

        if(didSucceed)
        {
            Debug.Log("Downloaded");
        }
        else
        {
            Debug.LogWarning("Failed to download");
        }

        lastDownloadDidSucceed = didSucceed;
    }

    private static float GetProgress(WWW www)
    {
        // A request that finished with no bytes reports 0 rather than its own progress value, so a
        // failed file does not count as complete.
        float progress = (www.isDone && (www.bytes == null || www.bytes.Length == 0)) ? 0.0f : www.progress;
        return progress;
    }

    /// <summary>
    /// Any value outside the three enum cases returns null. The public callers then return an empty
    /// string or null, or do nothing.
    /// </summary>
    private static FirmwareFile FwFileForComponent(EComponent component)
    {
        FirmwareFile fwFile = null;

        if(component == EComponent.Sonix)
        {
            fwFile = sonixFwFile;
        }
        else if(component == EComponent.Rx)
        {
            fwFile = rxFwFile;
        }
        else if(component == EComponent.Tx)
        {
            fwFile = txFwFile;
        }

        return fwFile;
    }

    /// <summary>
    /// Returns the chosen source's date. This is empty for an unknown component, and unset when no
    /// source was found.
    /// </summary>
    public static string GetFileDateString(EComponent component)
    {
        string fileDateString = string.Empty;
        FirmwareFile fwFile = FwFileForComponent(component);
        if(fwFile != null)
        {
            fileDateString = fwFile.dataBirth;
        }
        return fileDateString;
    }

    //Calling this method initirely depends on being able to retrieve previously loaded data later.
    public static byte[] LoadFileContents(EComponent component)
    {
        byte[] fileContents = null;
        FirmwareFile fwFile = FwFileForComponent(component);
        if(fwFile != null)
        {
            fileContents = fwFile.LoadData();
        }
        return fileContents;
    }

    public static void UnloadFileContents(EComponent component)
    {
        FirmwareFile fwFile = FwFileForComponent(component);
        if(fwFile != null)
        {
            fwFile.UnloadData();
        }
    }

    public static void UnloadAllFiles()
    {
        sonixFwFile.UnloadData();
        rxFwFile.UnloadData();
        txFwFile.UnloadData();
    }

    /// <summary>
    /// Only stores the flag in PlayerPrefs. IsSubscribed treats any non-zero value as subscribed
    /// and a missing key as not subscribed.
    /// </summary>
    public static void Subscribe()
    {
        PlayerPrefs.SetInt(subscriptionPlayerPrefsKey, 1);
    }

    public static bool IsSubscribed()
    {
        return PlayerPrefs.GetInt(subscriptionPlayerPrefsKey, 0) != 0;
    }

	/// <summary>
	/// Disposes any request still in flight and clears the fields, so the start guards allow new
	/// runs later.
	/// </summary>
	void OnDisable()
    {
		if(updateAvailableCheckWww != null)
        {
            updateAvailableCheckWww.Dispose();
            updateAvailableCheckWww = null;
        }

        if(downloadWww != null)
        {
            downloadWww.Dispose();
            downloadWww = null;
        }
	}
}
