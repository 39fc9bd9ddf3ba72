/*
 * Manages saved offline maps. Saving asks for a name, preloads tiles for the area at the map
 * centre and saves metadata. The name list is rebuilt from MapPreloadManager after every save or
 * delete, and each button's drag and press events are forwarded to the scroller. Picking a map
 * moves the search area there and marks it as loaded. Deleting removes the preload entry, rebuilds
 * the list and deletes its cached tiles a few at a time across frames.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SaveLoadMap : MonoBehaviour 
{
    public GameObject downloadingPanel, spinner, closeButton;
    public Text downloadingText;
    public Slider loading;
    public GameObject DisconnectedPrompt, ProOnlyPrompt;
    public GameObject mapNamesGameObject;
    public MapNameButtonUI mapNameButtonPrefab;
    public Transform mapNameButtonParent;
    public GameObject mapNamePromptGameObject;
    public InputField mapNamePromptInputField;
    public GameObject deleteMapButtonGameObject;

    public GameObject deletingPanel;
    public Slider deletingProgressSlider;
    public GameObject deleteConfirmationGameObject;

    private bool showPrompt = false;
    /// <summary>
    /// Buttons currently built; CreateMapListUI destroys and rebuilds all of them.
    /// </summary>
    public List<MapNameButtonUI> mapNameButtons = new List<MapNameButtonUI>();
    /// <summary>
    /// -1 means no map is loaded; Update enables the delete button only for values of 0 or more.
    /// </summary>
    public int loadedMapIndex;
    public bool usingGPS = false;
    bool loadMapToggle;

    public Animator loadMapPanelAnim;
    public Animator bottomBarAnim;

    LoadedMapsScroller m_LoadedMapScroller;

    void Start () 
    {
        loadedMapIndex = -1;
        MapPreloadManager.LoadMetadata();

        m_LoadedMapScroller = FindObjectOfType<LoadedMapsScroller>();

        CreateMapListUI();
    }

    /// <summary>
    /// Shows the map name prompt that starts saving and downloading the map.
    /// </summary>
    public void SaveMap()
    {
        mapNamePromptGameObject.SetActive(true);
    }

    public void HandleMapNamePromptEntered()
    {
        // An empty name or a cancelled input does nothing.
        if (string.IsNullOrEmpty(mapNamePromptInputField.text) || mapNamePromptInputField.wasCanceled)
        {
            Debug.Log("wasCancelled");
            return;
        }
        StartCoroutine(AutomateCache(mapNamePromptInputField.text, PlayerPrefs.GetString("Location")));
        Debug.Log("wasnt cancelled");
    }

    public void LoadMap()
    {
        if (!usingGPS)
        {
            mapNamesGameObject.SetActive(true);
        }
        else
        {
            // In GPS mode each call flips the panel and bottom bar between out and in.
            loadMapToggle = !loadMapToggle;

            if (loadMapToggle)
            {
                bottomBarAnim.SetTrigger("out");
                loadMapPanelAnim.SetTrigger("out");
            }
            else
            {
                loadMapPanelAnim.SetTrigger("in");
                bottomBarAnim.SetTrigger("in");
            }
        }
    }

    void CreateMapListUI()
    {
        foreach (MapNameButtonUI btn in mapNameButtons)
        {
            // The handler is removed before destroying so the old button no longer calls into this
            // object.
            btn.onClick -= HandleMapNameButtonClick;
            Destroy(btn.gameObject);
        }

        mapNameButtons.Clear();

        string[] preloadNames = MapPreloadManager.GetPreloadNames();
        string[] preloadLocations = MapPreloadManager.GetPreloadLocations();

        // Names and locations are read as parallel arrays: button i gets name i, location i and
        // index i, the same index used for preload lookups and deletion.
        for (int i = 0; i < preloadNames.Length; i++)
        {
            MapNameButtonUI newPreloadButton = Instantiate(mapNameButtonPrefab);
            newPreloadButton.transform.SetParent(mapNameButtonParent, false);
            newPreloadButton.SetMapName(preloadNames[i]);
            newPreloadButton.location = preloadLocations[i];
            newPreloadButton.index = i;
            newPreloadButton.onClick += HandleMapNameButtonClick;

            DeleteMap newPreloadDeleteMap = newPreloadButton.GetComponent<DeleteMap>();
            // Events are only forwarded when the button has a DeleteMap and a scroller exists in
            // the scene.
            if (newPreloadDeleteMap && m_LoadedMapScroller)
            {
                EventTrigger eventTrigger = newPreloadDeleteMap.MainRow.gameObject.GetComponent<EventTrigger>();
                if(eventTrigger == null)
                    eventTrigger = newPreloadDeleteMap.MainRow.gameObject.AddComponent<EventTrigger>();

                EventTrigger.Entry entry = null;

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerDown;
                entry.callback.AddListener(m_LoadedMapScroller.OnPointerDown);
                eventTrigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerUp;
                entry.callback.AddListener(m_LoadedMapScroller.OnPointerUp);
                eventTrigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.Drag;
                // Copies i because the lambda captures the variable, and a C# for loop shares one
                // variable across iterations; without the copy every drag would report the final
                // count.
                int ind = i;
                entry.callback.AddListener((data) => { m_LoadedMapScroller.OnDrag(data, ind); });
                eventTrigger.triggers.Add(entry);
            }

            mapNameButtons.Add(newPreloadButton);
        }
    }

    void HandleMapNameButtonClick(MapNameButtonUI mapNameButton)
    {
        double latitude, longitude;
        MapPreloadManager.GetPreloadLocation(mapNameButton.index, out latitude, out longitude);

        // SetLocation takes longitude first, then latitude.
        FindObjectOfType<SearchArea>().SetLocation((float)longitude, (float)latitude);

        mapNamesGameObject.SetActive(false);

        // The stored location is what HandleMapNamePromptEntered passes to the next save.
        PlayerPrefs.SetString("Location", mapNameButton.location);
        loadedMapIndex = mapNameButton.index;
    }

    public void HandleMapNameCancelClick()
    {
        mapNamesGameObject.SetActive(false);
    }

    public void HandleDeleteButtonClick()
    {
        deleteConfirmationGameObject.SetActive(true);
    }

    public void HandleDeleteConfirmationYesClick()
    {
        deleteConfirmationGameObject.SetActive(false);
        DeleteCurrentlyLoadedMap();
    }

    public void HandleDeleteConfirmationNoClick()
    {
        deleteConfirmationGameObject.SetActive(false);
        //reset the map row that was showing the delete confirmation ui
        m_LoadedMapScroller.ResetSelectedIndex();
    }

    public void HandleDeleteConfirmationClick(int mapIndexToDelete)
    {
        // Keeps loadedMapIndex pointing at the same map after the list shrinks. Example: loaded 3,
        // delete 1 gives 2; delete 3 gives -1; delete 5 leaves 3.
        if (mapIndexToDelete >= 0)
        {
            if (loadedMapIndex == mapIndexToDelete)
            {
                loadedMapIndex = -1;
            }
            else if (loadedMapIndex > mapIndexToDelete)
            {
                loadedMapIndex--;
            }

            StartCoroutine(DoClearCache(mapIndexToDelete));
        }
    }

    void DeleteCurrentlyLoadedMap()
    {
        if (loadedMapIndex >= 0)
        {
            // The selection is cleared before deletion starts, so the delete button is disabled on
            // the next Update.
            int mapIndexToDelete = loadedMapIndex;
            loadedMapIndex = -1;

            StartCoroutine(DoClearCache(mapIndexToDelete));
        }
    }

    // This is currently identical to DeleteCurrentlyLoadedMap.
    void DeleteMapIndex()
    {
        if (loadedMapIndex >= 0)
        {
            int mapIndexToDelete = loadedMapIndex;
            loadedMapIndex = -1;

            StartCoroutine(DoClearCache(mapIndexToDelete));
        }
    }

    System.Collections.IEnumerator AutomateCache(string userDefinedMapName, string location)
    {
        MapTilePreloading preloader = MapTilePreloading.instance;

        downloadingPanel.SetActive(true);
        downloadingText.text = "TXT_DownloadingMap";
        spinner.SetActive(true);
        closeButton.SetActive(false);

        // The slider range is the total tile request count made by this call.
        preloader.PreloadTilesForAreaCentredAtMapCentre(userDefinedMapName, location);
        loading.minValue = 0;
        loading.maxValue = preloader.tilePreloadRequestCount;
        loading.value = 0;

        // Waits one frame before polling isPreloading.
        yield return null;

        while (preloader.isPreloading)
        {
            // Progress counts finished requests. Example: 120 requested with 30 remaining shows
            // 90.
            loading.value = preloader.tilePreloadRequestCount - preloader.tilePreloadRemainingCount;
            yield return null;
        }

        downloadingPanel.SetActive(true);
        downloadingText.text = "TXT_DownloadComplete";

        MapPreloadManager.SaveMetadata();
        CreateMapListUI();
        // Selects the last entry in the rebuilt preload list.
        loadedMapIndex = MapPreloadManager.GetPreloadCount() - 1;

        spinner.SetActive(false);
        closeButton.SetActive(true);
    }

    // Clearing the Cache
    System.Collections.IEnumerator DoClearCache(int mapIndexToDelete)
    {
        // The entry's tile names are taken and the list is rebuilt before any tile is deleted, so
        // the map disappears from the UI at once.
        string[] tilesToDelete = MapPreloadManager.DeletePreload(mapIndexToDelete);

        int deleteCount = 0;
        deletingPanel.SetActive(true);
        deletingProgressSlider.minValue = 0;
        deletingProgressSlider.maxValue = tilesToDelete.Length;
        deletingProgressSlider.value = 0;

		CreateMapListUI();

        yield return null;
        long startTicks = System.DateTime.Now.Ticks;

        foreach (string tileToDelete in tilesToDelete)
        {
            MapTileDiscCache.DeleteTile(tileToDelete);
            deleteCount++;
            Debug.Log("<color=white>Deleted: </color>" + tileToDelete);

            // DateTime ticks are 100 ns, so 20000 ticks is 2 ms. Deletion yields a frame after
            // each 2 ms batch and updates the slider only then.
            if (System.DateTime.Now.Ticks - startTicks > 20000)
            {
                // deleting tiles is taking a long time, so show progress on the UI
                deletingProgressSlider.value = deleteCount;
                yield return null;
                startTicks = System.DateTime.Now.Ticks;
            }
        }

        // Metadata is saved only after all tiles are deleted.
        MapPreloadManager.SaveMetadata();
        deletingPanel.SetActive(false);
    }

    void Update()
    {
        if (!showPrompt && JSONInstance.GetInstance() != null)
        {
            // Until SetPrompt is called, the two prompts and the standard-loader flag are set
            // every frame from the socket status text.
            if(JSONInstance.GetInstance().SocketStatusMessage.Contains("Connected"))
            {
                ProOnlyPrompt.SetActive(false);
                DisconnectedPrompt.SetActive(true);
                MapTilePreloading.instance.doesUseStandardLoader = false;
            }
            else
            {
                ProOnlyPrompt.SetActive(true);
                DisconnectedPrompt.SetActive(false);
                MapTilePreloading.instance.doesUseStandardLoader = true;
            }
        }

        deleteMapButtonGameObject.GetComponent<Button>().interactable = loadedMapIndex >= 0;
    }

    public void SetPrompt()
    {
        showPrompt = true;
    }
}
